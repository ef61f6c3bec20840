/*
 * A two-step uninstall window that first shows a prompt and then, when the red action button is
 * pressed, stops running YouTube_Downloader processes and deletes their shortcuts for every
 * language title. It also removes two uninstall registry entries and schedules deletion of an
 * install folder for after the window closes. The work runs in a one-shot Timer tick on the UI
 * thread, so the marquee bar and the new labels can paint before the blocking calls start.
 * Afterwards the same button becomes Finish and closes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

public class ModernUninstaller : Form {
    private readonly InstallLang _lang;
    private Panel panelHeader, panelFooter, panelContent;
    private PictureBox picIcon;
    private Label lblTitle, lblSub, lblPrompt, lblDetail;
    private ProgressBar progressBar;
    private Button btnAction, btnCancel;

    public ModernUninstaller(InstallLang lang = null) {
        // A null argument falls back to the saved or detected language; this object supplies every
        // visible string and also marks the Finish state.
        _lang = lang ?? I18n.GetSavedOrDetectedLanguage();
        this.Text = string.Format(_lang.UninstallWizardTitle, _lang.AppTitle); Size = new Size(500, 310);
        StartPosition = FormStartPosition.CenterScreen;
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        this.BackColor = Color.FromArgb(249, 250, 252);
        this.Font = new Font("Microsoft JhengHei UI", 9F);
        TopMost = true;
        // Right-to-left languages mirror both text and control layout, so the fixed x positions
        // below are flipped.
        if (_lang.IsRtl) { this.RightToLeft = RightToLeft.Yes; this.RightToLeftLayout = true; }

        panelHeader = new Panel { Dock = DockStyle.Top, Height = 75, BackColor = Color.White };
        // The panel is 75 pixels high, so y = 74 is its last pixel row, where a one-pixel bottom
        // separator is drawn.
        panelHeader.Paint += (s, e) => { using (Pen p = new Pen(Color.FromArgb(229, 231, 235), 1)) { e.Graphics.DrawLine(p, 0, 74, panelHeader.Width, 74); } };

        picIcon = new PictureBox { Size = new Size(44, 44), Location = new Point(24, 16), SizeMode = PictureBoxSizeMode.Zoom };
        // If a resource is missing or unreadable, the form keeps its default icon and an empty
        // picture box, and any exception is ignored.
        try { 
            Assembly assembly = Assembly.GetExecutingAssembly();
            using (Stream resStream = assembly.GetManifestResourceStream("app_logo.png")) {
                if (resStream != null) picIcon.Image = Image.FromStream(resStream);
            }
            using (Stream iconStream = assembly.GetManifestResourceStream("app_icon.ico")) {
                if (iconStream != null) this.Icon = new Icon(iconStream);
            }
        } catch {}

        lblTitle = new Label { Text = string.Format(_lang.UninstallHeaderTitle, _lang.AppTitle), Font = new Font("Microsoft JhengHei UI", 12.5F, FontStyle.Bold), ForeColor = Color.FromArgb(24, 24, 27), Location = new Point(80, 16), AutoSize = true };
        lblSub = new Label { Text = _lang.UninstallHeaderSub, ForeColor = Color.FromArgb(113, 113, 122), Location = new Point(81, 42), AutoSize = true };
        panelHeader.Controls.Add(picIcon); panelHeader.Controls.Add(lblTitle); panelHeader.Controls.Add(lblSub);

        panelFooter = new Panel { Dock = DockStyle.Bottom, Height = 60, BackColor = Color.FromArgb(244, 245, 247) };
        // This draws a one-pixel separator along the footer's top edge, matching the header's
        // bottom line.
        panelFooter.Paint += (s, e) => { using (Pen p = new Pen(Color.FromArgb(229, 231, 235), 1)) { e.Graphics.DrawLine(p, 0, 0, panelFooter.Width, 0); } };
        
        btnCancel = new Button { Text = _lang.Cancel, Size = new Size(80, 32), Location = new Point(390, 14), FlatStyle = FlatStyle.Flat, BackColor = Color.White, ForeColor = Color.FromArgb(55, 65, 81), Cursor = Cursors.Hand };
        btnCancel.FlatAppearance.BorderColor = Color.FromArgb(209, 213, 219);
        btnCancel.Click += (s, e) => Close();

        // The action button spans x 265 to 380, which leaves a 10-pixel gap before Cancel at x
        // 390.
        btnAction = new Button { Text = _lang.UninstallAction, Size = new Size(115, 32), Location = new Point(265, 14), FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(220, 38, 38), ForeColor = Color.White, Cursor = Cursors.Hand, Font = new Font("Microsoft JhengHei UI", 9F, FontStyle.Bold) };
        btnAction.FlatAppearance.BorderSize = 0;
        btnAction.Click += new EventHandler(BtnAction_Click);

        panelFooter.Controls.Add(btnCancel); panelFooter.Controls.Add(btnAction);

        panelContent = new Panel { Dock = DockStyle.Fill, BackColor = Color.FromArgb(249, 250, 252) };
        lblPrompt = new Label { Text = string.Format(_lang.UninstallPrompt, _lang.AppTitle), Font = new Font("Microsoft JhengHei UI", 10F, FontStyle.Bold), ForeColor = Color.FromArgb(24, 24, 27), Location = new Point(28, 26), AutoSize = true };
        lblDetail = new Label { Text = _lang.UninstallDetail, Font = new Font("Microsoft JhengHei UI", 9F), ForeColor = Color.FromArgb(100, 116, 139), Location = new Point(30, 56), Size = new Size(430, 45) };
        progressBar = new ProgressBar { Location = new Point(30, 105), Size = new Size(430, 16), Style = ProgressBarStyle.Marquee, Visible = false };

        panelContent.Controls.Add(lblPrompt); panelContent.Controls.Add(lblDetail); panelContent.Controls.Add(progressBar);
        // WinForms docks controls in reverse z-order, so the Fill panel added first is docked last
        // and takes the space left between the header and the footer.
        this.Controls.Add(panelContent); this.Controls.Add(panelHeader); this.Controls.Add(panelFooter);
    }

    private void BtnAction_Click(object sender, EventArgs e) {
        // The handler's state is read from the button text, so a second click after completion
        // only closes the form.
        if (btnAction.Text == _lang.Finish) { this.Close(); return; }

        // Disabling both buttons stops the uninstall from being started twice while it runs.
        btnAction.Enabled = false; btnCancel.Enabled = false;
        progressBar.Visible = true;
        lblPrompt.Text = _lang.UninstallProgressTitle;
        lblDetail.Text = _lang.UninstallProgressDetail;

        // The 600 ms delay lets the relabeled UI and the marquee bar paint before the blocking
        // work below.
        Timer t = new Timer { Interval = 600 };
        t.Tick += (ts, te) => {
            // Stopping the timer first makes the tick body run exactly once.
            t.Stop();
            try {
                // Each process gets up to 1.5 seconds to exit, and a failure to kill one does not
                // stop the rest.
                foreach (var p in Process.GetProcessesByName("YouTube_Downloader")) { try { p.Kill(); p.WaitForExit(1500); } catch {} }

                string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                string startmenu = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
                // The shortcut name depends on the language used at install time, so every
                // language's title is tried.
                foreach (var menuLang in I18n.All) {
                    string desk = Path.Combine(desktop, menuLang.AppTitle + ".lnk"); if (File.Exists(desk)) { try { File.Delete(desk); } catch {} }
                    string smenu = Path.Combine(startmenu, menuLang.AppTitle + ".lnk"); if (File.Exists(smenu)) { try { File.Delete(smenu); } catch {} }
                }

                string installed = null;
                // InstallLocation has to be read before the next line deletes this key.
                try { using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\YouTubeDownloader")) { if (key != null) installed = key.GetValue("InstallLocation") as string; } } catch {}
                Program.RegDel(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\YouTubeDownloader");
                Program.RegDel(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\{D3F982A1-5E4C-4B71-9C3E-812C45F20E77}_is1");
                // Trailing separators are trimmed so this path compares equal to the stored
                // InstallLocation.
                string current = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
                string root = null;

                // The running directory is used only if it contains the product folder name and
                // equals the recorded location; otherwise the per-user
                // LocalAppData\Programs\YouTube Downloader folder is used if it exists.
                if (current.IndexOf("YouTube Downloader", StringComparison.OrdinalIgnoreCase) >= 0 && installed != null && current.Equals(installed.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase)) {
                    root = current;
                } else {
                    string fallback = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "YouTube Downloader");
                    if (Directory.Exists(fallback)) root = fallback;
                }

                if (!string.IsNullOrEmpty(root)) {
                    // Deletion waits for FormClosed and then about one second more inside a hidden
                    // cmd, so this process can exit and release its own files before rd removes
                    // the tree.
                    this.FormClosed += (fs, fe) => { try { Process.Start(new ProcessStartInfo("cmd.exe", "/c timeout /t 1 /nobreak >nul & rd /s /q \"" + root + "\"") { WindowStyle = ProcessWindowStyle.Hidden, CreateNoWindow = true }); } catch {} };
                }
            } catch {}

            // Because the work above swallows all exceptions, the done state is always shown, even
            // if some steps failed.
            progressBar.Visible = false;
            lblPrompt.Text = _lang.UninstallDoneTitle;
            lblDetail.Text = string.Format(_lang.UninstallDoneDetail, _lang.AppTitle);
            // The button text now equals Finish, which sends the next click down the early-close
            // path.
            btnAction.Text = _lang.Finish; btnAction.BackColor = Color.FromArgb(22, 163, 74); btnAction.Enabled = true; btnCancel.Visible = false;
        };
        t.Start();
    }
}
