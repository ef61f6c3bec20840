/*
 * Tests language handling: the start-up picker, the three translations, the language saved in
 * setup_config.ini beside the exe, and detection from the UI culture. The picker test runs
 * Program.Main while an OnOpenForms timer answers the picker and closes the installer it opens,
 * recording what it saw for comparison. Other tests build the forms directly in Arabic to check
 * right-to-left layout.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class LanguageTests : SetupTest
{
    [Fact]
    public void StartShowsThePickerAndOpensTheInstallerInTheChosenLanguageOrEnds()
    {
        InstallLang ar = I18n.Get("ar");
        // OK must open the installer; Cancel must end Main without one.
        foreach (DialogResult answer in new[] { DialogResult.OK, DialogResult.Cancel })
        {
            var seen = new List<string>();
            // The timer keeps ticking inside the loops Main runs. Disposing it after Main returns
            // stops it.
            using (OnOpenForms(f =>
            {
                if (f is LanguagePicker && f.Visible)
                {
                    ComboBox list = Find<ComboBox>(f, c => true);
                    // The item count and the preselected entry are recorded before the selection
                    // changes to Arabic.
                    seen.Add(list.Items.Count + " " + list.SelectedItem);
                    list.SelectedItem = ar;
                    Find<Button>(f, b => b.DialogResult == answer).PerformClick();
                }
                // The installer's title and direction are recorded, then it is closed so Main can
                // return.
                if (f is ModernInstaller) { seen.Add(f.Text + " " + f.RightToLeft); f.Close(); }
            }))
                Program.Main(new string[0]);

            var expected = new List<string> { I18n.All.Length + " " + I18n.GetSavedOrDetectedLanguage().DisplayName };
            // After Cancel, only the picker's entry is expected.
            if (answer == DialogResult.OK) expected.Add(string.Format(ar.WizardTitle, ar.AppTitle) + " " + RightToLeft.Yes);
            Assert.Equal(expected, seen);
        }
    }

    [Fact]
    public void EveryLanguageFillsEveryStringAndArabicLaysOutRightToLeft()
    {
        Assert.Equal(new[] { "en", "zh-TW", "ar" }, I18n.All.Select(l => l.Code));
        // Each language has its own title.
        Assert.Equal(3, I18n.All.Select(l => l.AppTitle).Distinct().Count());
        foreach (InstallLang lang in I18n.All)
            foreach (FieldInfo field in typeof(InstallLang).GetFields().Where(f => f.FieldType == typeof(string)))
                Assert.False(string.IsNullOrEmpty((string)field.GetValue(lang)), lang.Code + "." + field.Name);

        InstallLang ar = I18n.Get("ar");
        using (var installer = new ModernInstaller(ar))
        using (var uninstaller = new ModernUninstaller(ar))
        {
            Assert.True(installer.RightToLeft == RightToLeft.Yes && installer.RightToLeftLayout);
            Assert.True(uninstaller.RightToLeft == RightToLeft.Yes && uninstaller.RightToLeftLayout);
            Assert.NotNull(Find<Button>(installer, b => b.Text == ar.InstallNow));
            Assert.NotNull(Find<Label>(uninstaller, l => l.Text == string.Format(ar.UninstallPrompt, ar.AppTitle)));
        }
    }

    [Fact]
    public void SavedLanguageComesFromSetupConfigBesideTheExeElseDetected()
    {
        string config = BesideExe("setup_config.ini");
        // A valid saved code returns the very instance I18n.Get gives.
        File.WriteAllText(config, "lang=ar\r\nurl=http://localhost:8/\r\n", Encoding.UTF8);
        Assert.Same(I18n.Get("ar"), I18n.GetSavedOrDetectedLanguage());
        // An unknown saved code gives "en".
        File.WriteAllText(config, "lang=xx\r\n");
        Assert.Equal("en", I18n.GetSavedOrDetectedLanguage().Code);
        File.Delete(config);
        // Without the file, detection decides.
        Assert.Equal(I18n.DetectLanguageCode(), I18n.GetSavedOrDetectedLanguage().Code);
    }

    [Fact]
    public void DetectedLanguageFollowsTheUiCulture()
    {
        CultureInfo before = Thread.CurrentThread.CurrentUICulture;
        try
        {
            // Traditional Chinese cultures map to zh-TW, zh-CN maps to en, any Arabic region to
            // ar, and anything else to en.
            var expected = new Dictionary<string, string> { { "zh-TW", "zh-TW" }, { "zh-HK", "zh-TW" }, { "zh-Hant", "zh-TW" }, { "zh-CN", "en" }, { "ar-EG", "ar" }, { "fr-FR", "en" } };
            foreach (var pair in expected)
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(pair.Key);
                Assert.Equal(pair.Value, I18n.DetectLanguageCode());
            }
        }
        finally { Thread.CurrentThread.CurrentUICulture = before; }
    }
}
