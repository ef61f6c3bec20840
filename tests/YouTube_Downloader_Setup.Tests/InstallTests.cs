/*
 * Tests the local install paths: a blank folder rejected, a payload.zip beside the setup exe
 * extracted without letting an entry escape the folder, and a bare exe and icon copied and started
 * on Finish. It also checks the files and per-user uninstall registry values a finished install
 * leaves, and the embedded logo on both forms. Inputs are placed with BesideExe, the wizard runs
 * into Target through Install, and SetupTest.Dispose removes the files and the registry key.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

public class InstallTests : SetupTest
{
    [Fact]
    public void EmptyFolderWarnsAndInstallsNothing()
    {
        var captions = new List<string>();
        using (var form = new ModernInstaller(En))
        using (CloseMessageBoxes(captions))
        {
            form.Show();
            // A whitespace-only path must be rejected like an empty one.
            Find<TextBox>(form, t => true).Text = "  ";
            Button action = Find<Button>(form, b => b.Text == En.InstallNow);
            action.PerformClick();
            // The caption is a fixed literal rather than a string from En.
            Assert.Equal(new[] { "路徑錯誤" }, captions);
            // The wizard stays on its first page with the button usable again.
            Assert.True(action.Enabled && Find<TextBox>(form, t => true).Visible);
        }
    }

    [Fact]
    public void PayloadZipBesideSetupIsExtractedIntoTheFolderOnly()
    {
        string outside = Target + "-outside.txt";
        // The third entry climbs out with "../" plus the outside file's name, so resolved from
        // Target it lands at Target + "-outside.txt" in the temp folder. The test passes only if
        // extraction does not write it.
        File.WriteAllBytes(BesideExe("payload.zip"), ZipBytes("YouTube_Downloader.exe", "app", "lib/core.dll", "core", "../" + Path.GetFileName(outside), "escaped"));
        using (var form = Install(En)) Assert.True(OnDonePage(form, En));
        Assert.Equal("app", File.ReadAllText(InTarget("YouTube_Downloader.exe")));
        Assert.Equal("core", File.ReadAllText(InTarget("lib/core.dll")));
        Assert.False(File.Exists(outside));
    }

    [Fact]
    public void BareExeBesideSetupIsCopiedWithItsIconAndStartedOnFinish()
    {
        string exe = BesideExe("YouTube_Downloader.exe");
        // This "exe" is a shell script that creates a file named started in its working directory,
        // so the launch is seen as that file appearing in Target.
        File.WriteAllText(exe, "#!/bin/sh\ntouch started\n");
        // The script needs execute permission to be started.
        Process.Start("chmod", "+x \"" + exe + "\"").WaitForExit();
        File.WriteAllBytes(BesideExe("app_icon.ico"), new byte[] { 1, 2, 3 });
        using (var form = Install(En, launch: true))
        {
            Assert.True(OnDonePage(form, En));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(InTarget("app_icon.ico")));
            Find<Button>(form, b => b.Text == En.Finish).PerformClick();
            // Clicking Finish hides the form.
            Assert.False(form.Visible);
        }
        // The launch runs on its own, so the test pumps until the file appears.
        PumpUntil(() => File.Exists(InTarget("started")));
    }

    [Fact]
    public void FinishedInstallLeavesConfigIconSetupCopyAndUninstallEntry()
    {
        InstallLang lang = I18n.Get("zh-TW");
        // The URL has no trailing slash, and the saved config is expected to gain one.
        Program.CustomUrl = "http://localhost:8/files";
        File.WriteAllBytes(BesideExe("payload.zip"), ZipBytes("YouTube_Downloader.exe", "app"));
        using (var form = Install(lang)) Assert.True(OnDonePage(form, lang));

        Assert.Equal(new[] { "lang=zh-TW", "url=http://localhost:8/files/" }, File.ReadAllLines(InTarget("setup_config.ini")));
        // With no icon placed beside the exe, the installed icon must match the assembly's
        // embedded resource byte for byte.
        using (Stream icon = typeof(ModernInstaller).Assembly.GetManifestResourceStream("app_icon.ico"))
        using (var bytes = new MemoryStream())
        {
            icon.CopyTo(bytes);
            Assert.Equal(bytes.ToArray(), File.ReadAllBytes(InTarget("app_icon.ico")));
        }
        Assert.True(File.Exists(InTarget("YouTube_Downloader_Setup.exe")));
        // These are the values stored under the per-user uninstall key.
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(UninstallKey))
        {
            Assert.Equal(lang.AppTitle, key.GetValue("DisplayName"));
            Assert.Equal(InTarget("app_icon.ico"), key.GetValue("DisplayIcon"));
            Assert.Equal("1.2.0", key.GetValue("DisplayVersion"));
            Assert.Equal(Target, key.GetValue("InstallLocation"));
            Assert.Equal("\"" + InTarget("YouTube_Downloader_Setup.exe") + "\" /uninstall", key.GetValue("UninstallString"));
        }
    }

    [Fact]
    public void BothFormsShowTheEmbeddedLogo()
    {
        using (var installer = new ModernInstaller(En))
        using (var uninstaller = new ModernUninstaller(En))
        {
            // Find returns null when no PictureBox holds an image.
            Assert.NotNull(Find<PictureBox>(installer, p => p.Image != null));
            Assert.NotNull(Find<PictureBox>(uninstaller, p => p.Image != null));
        }
    }
}
