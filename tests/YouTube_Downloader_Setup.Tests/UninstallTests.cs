/*
 * Tests the uninstaller against an install made in the constructor: a folder under the local app
 * data Programs path, holding an app file, plus an uninstall registry entry. The constructor also
 * puts a stubs folder at the front of PATH. Uninstall drives the form to its done page, checks the
 * folder outlives that page, clicks Finish and waits for the folder to disappear.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

public class UninstallTests : SetupTest
{
    /// <summary>
    /// A second per-user uninstall entry, which the first test expects the uninstaller to delete.
    /// </summary>
    private const string InnoKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{D3F982A1-5E4C-4B71-9C3E-812C45F20E77}_is1";

    // test.runsettings gives the tests a home of their own: this is not the user's install.
    private readonly string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "YouTube Downloader");

    public UninstallTests()
    {
        // The test refuses to go on unless the folder lies under the test home, so nothing outside
        // it is removed.
        Assert.StartsWith("/tmp/youtube-setup-tests/", folder);
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "YouTube_Downloader.exe"), "app");
        Program.RegisterApp(folder, "", "", En.AppTitle);
        // The stubs folder sits five levels above the test's base directory.
        string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs"));
        // Entries are joined with a colon, the Unix PATH separator, so programs looked up on PATH
        // are found in stubs first.
        Environment.SetEnvironmentVariable("PATH", stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
    }

    // Clicks Uninstall, waits on the done page for longer than the removal's delay, then clicks Finish and waits for the folder to go.
    private void Uninstall()
    {
        using (var form = new ModernUninstaller(En))
        {
            form.Show();
            Button action = Find<Button>(form, b => b.Text == En.UninstallAction);
            action.PerformClick();
            PumpUntil(() => action.Text == En.Finish);
            Assert.NotNull(Find<Label>(form, l => l.Text == En.UninstallDoneTitle));
            Stopwatch onDonePage = Stopwatch.StartNew();
            // The form stays on its done page for 1.5 seconds before the folder is checked.
            PumpUntil(() => onDonePage.ElapsedMilliseconds >= 1500);
            Assert.True(Directory.Exists(folder), "removed while the uninstaller still runs from it");
            action.PerformClick();
        }
        // The folder is removed only after the form is closed, so the test pumps until it is gone.
        PumpUntil(() => !Directory.Exists(folder));
    }

    [Fact]
    public void UninstallRemovesEntriesShortcutsAndTheInstallFolderOnFinish()
    {
        string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        Directory.CreateDirectory(desktop);
        // One shortcut per language title is placed on the desktop. All of them must be removed.
        foreach (InstallLang lang in I18n.All) File.WriteAllText(Path.Combine(desktop, lang.AppTitle + ".lnk"), "");
        Registry.CurrentUser.CreateSubKey(InnoKey).Close();

        Uninstall();
        Assert.Null(Registry.CurrentUser.OpenSubKey(UninstallKey));
        Assert.Null(Registry.CurrentUser.OpenSubKey(InnoKey));
        Assert.Empty(Directory.GetFiles(desktop, "*.lnk"));
    }

    [Fact]
    public void UninstallStartedFromAnotherFolderNamedAfterTheAppLeavesItAndRemovesTheInstall()
    {
        // The folder is named after the app but lies inside Target, apart from the install folder.
        string other = Directory.CreateDirectory(InTarget("YouTube Downloader Setup")).FullName;
        File.WriteAllText(Path.Combine(other, "payload.zip"), "kept");
        // Mono keeps the base directory in this setup object: the uninstaller runs as if started from that folder.
        var setup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppDomain.CurrentDomain);
        string appBase = setup.ApplicationBase;
        // The finally block restores the real base directory for later tests.
        setup.ApplicationBase = other + "/";
        try { Uninstall(); }
        finally { setup.ApplicationBase = appBase; }
        // The file in the folder the uninstaller ran from must survive.
        Assert.True(File.Exists(Path.Combine(other, "payload.zip")));
    }
}
