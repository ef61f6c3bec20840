using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

public class UninstallTests : SetupTest
{
    private const string InnoKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{D3F982A1-5E4C-4B71-9C3E-812C45F20E77}_is1";

    [Fact]
    public void UninstallRemovesEntriesShortcutsAndTheInstallFolder()
    {
        // test.runsettings gives the tests a home of their own: this is not the user's install.
        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "YouTube Downloader");
        Assert.StartsWith("/tmp/youtube-setup-tests/", folder);
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "YouTube_Downloader.exe"), "app");
        string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        Directory.CreateDirectory(desktop);
        foreach (InstallLang lang in I18n.All) File.WriteAllText(Path.Combine(desktop, lang.AppTitle + ".lnk"), "");
        Program.RegisterApp(folder, "", "", En.AppTitle);
        Registry.CurrentUser.CreateSubKey(InnoKey).Close();

        string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs"));
        Environment.SetEnvironmentVariable("PATH", stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
        using (var form = new ModernUninstaller(En))
        {
            form.Show();
            Button action = Find<Button>(form, b => b.Text == En.UninstallAction);
            action.PerformClick();
            PumpUntil(() => action.Text == En.Finish);
            Assert.NotNull(Find<Label>(form, l => l.Text == En.UninstallDoneTitle));
        }
        Assert.Null(Registry.CurrentUser.OpenSubKey(UninstallKey));
        Assert.Null(Registry.CurrentUser.OpenSubKey(InnoKey));
        Assert.Empty(Directory.GetFiles(desktop, "*.lnk"));
        PumpUntil(() => !Directory.Exists(folder));
    }
}
