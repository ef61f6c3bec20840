/*
 * Base class for the setup tests. Each test instance gets a fresh Target folder under the temp
 * directory and records every path it makes with BesideExe. Dispose clears Program.CustomUrl,
 * deletes the uninstall key and removes those paths and the folder. Install clicks through the
 * wizard, then PumpUntil runs the message loop until the form settles, while OnOpenForms timers
 * answer dialogs that would otherwise block. Parallel runs are off for the assembly because tests
 * share Program's static URL, the files beside the exe and the registry key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the real forms as a user does: finds their controls, clicks them and pumps the message loop.
// Files put beside the exe and the install folder are removed after each test.
public abstract class SetupTest : IDisposable
{
    protected const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\YouTubeDownloader";
    protected static readonly InstallLang En = I18n.Get("en");
    /// <summary>
    /// The Guid's N format gives 32 hex digits without hyphens, so each test instance gets its own
    /// folder name.
    /// </summary>
    protected readonly string Target = Path.Combine(Path.GetTempPath(), "yt-setup-test-" + Guid.NewGuid().ToString("N"));
    private readonly List<string> besideExe = new List<string>();

    /// <summary>
    /// The path is recorded before any file exists, so Dispose removes whatever the test writes
    /// there.
    /// </summary>
    protected string BesideExe(string name)
    {
        string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
        besideExe.Add(path);
        return path;
    }

    protected string InTarget(string name) { return Path.Combine(Target, name); }

    public void Dispose()
    {
        Program.CustomUrl = null;
        Program.RegDel(UninstallKey);
        foreach (string path in besideExe) File.Delete(path);
        if (Directory.Exists(Target)) Directory.Delete(Target, true);
    }

    /// <summary>
    /// The search is depth-first and returns the first match in pre-order, or null. The root itself
    /// is never tested.
    /// </summary>
    protected static T Find<T>(Control root, Func<T, bool> match) where T : Control
    {
        foreach (Control c in root.Controls)
        {
            T found = c as T;
            if (found != null && match(found)) return found;
            found = Find(c, match);
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>
    /// DoEvents runs pending messages, timer ticks included. The assert fails the test after 30
    /// seconds.
    /// </summary>
    protected static void PumpUntil(Func<bool> done)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(watch.Elapsed.TotalSeconds < 30, "timed out");
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    // Calls act for each open form on every tick, also while a modal dialog runs its own loop.
    protected static System.Windows.Forms.Timer OnOpenForms(Action<Form> act)
    {
        var timer = new System.Windows.Forms.Timer { Interval = 50 };
        // The list is copied first because act may close forms, which changes OpenForms during the
        // loop.
        timer.Tick += delegate { foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) act(f); };
        timer.Start();
        return timer;
    }

    protected static System.Windows.Forms.Timer CloseMessageBoxes(List<string> captions)
    {
        // A message box is recognised by its form type's name. Closing it lets the modal call
        // return.
        return OnOpenForms(f => { if (f.GetType().Name.Contains("MessageBox") && f.Visible) { captions.Add(f.Text); f.Close(); } });
    }

    protected static bool OnDonePage(Form form, InstallLang lang)
    {
        return Find<Label>(form, l => l.Text == lang.InstallDone && l.Visible) != null;
    }

    // Ticks through the wizard into Target; returns the form on its done page, or on its first page after an error.
    protected ModernInstaller Install(InstallLang lang, bool launch = false, Action<ModernInstaller> before = null)
    {
        var form = new ModernInstaller(lang);
        form.Show();
        // The first TextBox found is the folder box.
        Find<TextBox>(form, t => true).Text = Target;
        Find<CheckBox>(form, c => c.Text == lang.LaunchAfter).Checked = launch;
        if (before != null) before(form);
        Button action = Find<Button>(form, b => b.Text == lang.InstallNow);
        action.PerformClick();
        // The wait ends on the Finish text or on the button being enabled again. Callers read the
        // second case as a return to the first page after an error.
        PumpUntil(() => action.Text == lang.Finish || action.Enabled);
        return form;
    }

    protected static byte[] ZipBytes(params string[] namesAndContents)
    {
        using (var buffer = new MemoryStream())
        {
            // Arguments alternate between entry name and content, so an odd count would index past
            // the end. The archive must be disposed before ToArray, because it writes its central
            // directory then.
            using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create))
                for (int i = 0; i < namesAndContents.Length; i += 2)
                    using (var writer = new StreamWriter(zip.CreateEntry(namesAndContents[i]).Open())) writer.Write(namesAndContents[i + 1]);
            return buffer.ToArray();
        }
    }
}
