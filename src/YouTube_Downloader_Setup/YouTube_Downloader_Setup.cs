/*
 * Holds the setup wizard's text in each supported language and provides a small dialog for
 * choosing one. InstallLang carries every user-facing string for one language, along with its code
 * and a right-to-left flag. I18n keeps a fixed table of three languages and resolves a code to an
 * entry. It picks a starting language from a setup_config.ini beside the executable, or otherwise
 * from the current UI culture. LanguagePicker shows its own controls in that starting language,
 * lists every table entry in a drop-down and exposes the chosen entry once the dialog closes.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

/// <summary>
/// One language's strings, filled through object initializers in I18n.All. Several are composite
/// format patterns: WizardTitle, UninstallHeaderTitle, UninstallPrompt and UninstallDoneDetail take
/// one argument, ErrorPrompt takes one, and DownloadingChunk takes two.
/// </summary>
public class InstallLang {
    /// <summary>
    /// Compared case-insensitively by I18n.Get, so "ZH-tw" still finds the "zh-TW" entry.
    /// </summary>
    public string Code;
    public string DisplayName;
    /// <summary>
    /// When true, LanguagePicker switches the whole form to right-to-left layout.
    /// </summary>
    public bool IsRtl;
    // Window / header
    public string AppTitle, WizardTitle, HeaderSubtitle;
    // Wizard pages
    public string DestFolder, Browse, BrowseDesc;
    public string ShortcutDesktop, ShortcutStart, LaunchAfter, InstallNow;
    // Buttons
    public string Cancel, Ok;
    // Language picker page
    public string SelectLangTitle, SelectLangPrompt;
    // Install progress stages
    public string Preparing, Connecting, CreatingFolder, ExtractingLocal, CopyingLocal;
    /// <summary>
    /// DownloadingChunk expects part index then part count: with 2 and 5 the English pattern yields
    /// "Downloading part 2 of 5...".
    /// </summary>
    public string Downloading, DownloadingChunk, ExtractingDeploying;
    public string CreatingShortcuts, ShortcutsDetail, Registering, RegisterDetail;
    // done / error
    public string InstallDone, InstallDoneDetail, Finish;
    /// <summary>
    /// ErrorPrompt puts a line break before {0}, so the error text appears on its own line.
    /// </summary>
    public string ErrorTitle, ErrorPrompt;
    // Uninstall
    public string UninstallWizardTitle, UninstallHeaderTitle, UninstallHeaderSub;
    public string UninstallPrompt, UninstallDetail, UninstallAction;
    public string UninstallProgressTitle, UninstallProgressDetail;
    public string UninstallDoneTitle, UninstallDoneDetail;

    /// <summary>
    /// The ComboBox in LanguagePicker displays each item through ToString, so the list shows each
    /// language in its own script.
    /// </summary>
    public override string ToString() {
        return DisplayName;
    }
}

public static class I18n {
    /// <summary>
    /// Index 0 (English) is the fallback for Get, and this order is the order the picker lists
    /// languages.
    /// </summary>
    public static readonly InstallLang[] All = {
        new InstallLang {
            Code = "en", DisplayName = "English", IsRtl = false,
            AppTitle = "YouTube Downloader", WizardTitle = "{0} Setup", HeaderSubtitle = "Setup Wizard",
            DestFolder = "Install to:", Browse = "Browse...", BrowseDesc = "Choose the installation folder.",
            ShortcutDesktop = "Create a desktop shortcut", ShortcutStart = "Create a Start menu shortcut",
            LaunchAfter = "Launch the program when setup finishes", InstallNow = "Install",
            Cancel = "Cancel", Ok = "OK",
            SelectLangTitle = "Setup Language", SelectLangPrompt = "Select the language to use during setup:",
            Preparing = "Preparing to install...", Connecting = "Connecting to the download server...",
            CreatingFolder = "Creating the install folder...", ExtractingLocal = "Extracting the bundled package...",
            CopyingLocal = "Copying the program files...", Downloading = "Downloading...",
            DownloadingChunk = "Downloading part {0} of {1}...", ExtractingDeploying = "Extracting and installing files...",
            CreatingShortcuts = "Creating shortcuts...", ShortcutsDetail = "Adding the desktop and Start menu shortcuts.",
            Registering = "Registering the program...", RegisterDetail = "Adding the entry to Apps & Features.",
            InstallDone = "Installation complete", InstallDoneDetail = "YouTube Downloader has been installed on this computer.",
            Finish = "Finish", ErrorTitle = "Setup Error", ErrorPrompt = "Setup could not be completed:\n{0}",
            UninstallWizardTitle = "{0} Uninstall", UninstallHeaderTitle = "Uninstall {0}",
            UninstallHeaderSub = "Remove the program from this computer.", UninstallPrompt = "Remove {0} from this computer?",
            UninstallDetail = "The program, its shortcuts and its settings will be deleted.", UninstallAction = "Uninstall",
            UninstallProgressTitle = "Uninstalling...",
            UninstallProgressDetail = "Closing the program and removing its files, shortcuts and registry entries.",
            UninstallDoneTitle = "Uninstall complete", UninstallDoneDetail = "{0} has been removed from this computer."
        },
        new InstallLang {
            Code = "zh-TW", DisplayName = "繁體中文", IsRtl = false,
            AppTitle = "YouTube 下載器", WizardTitle = "{0} 安裝程式", HeaderSubtitle = "安裝精靈",
            DestFolder = "安裝位置：", Browse = "瀏覽...", BrowseDesc = "請選擇安裝資料夾。",
            ShortcutDesktop = "建立桌面捷徑", ShortcutStart = "建立開始功能表捷徑",
            LaunchAfter = "安裝完成後啟動程式", InstallNow = "立即安裝",
            Cancel = "取消", Ok = "確定",
            SelectLangTitle = "安裝語言", SelectLangPrompt = "請選擇安裝期間使用的語言：",
            Preparing = "正在準備安裝...", Connecting = "正在連線至下載伺服器...",
            CreatingFolder = "正在建立安裝資料夾...", ExtractingLocal = "正在解壓縮內建安裝包...",
            CopyingLocal = "正在複製程式檔案...", Downloading = "正在下載...",
            DownloadingChunk = "正在下載第 {0} / {1} 部分...", ExtractingDeploying = "正在解壓縮並部署檔案...",
            CreatingShortcuts = "正在建立捷徑...", ShortcutsDetail = "正在新增桌面與開始功能表捷徑。",
            Registering = "正在註冊程式...", RegisterDetail = "正在新增至「應用程式與功能」。",
            InstallDone = "安裝完成", InstallDoneDetail = "YouTube 下載器已成功安裝到這台電腦。",
            Finish = "完成", ErrorTitle = "安裝錯誤", ErrorPrompt = "無法完成安裝：\n{0}",
            UninstallWizardTitle = "{0} 解除安裝", UninstallHeaderTitle = "解除安裝 {0}",
            UninstallHeaderSub = "從這台電腦移除程式。", UninstallPrompt = "確定要從這台電腦移除 {0} 嗎？",
            UninstallDetail = "程式、捷徑與設定都將被刪除。", UninstallAction = "解除安裝",
            UninstallProgressTitle = "正在解除安裝...",
            UninstallProgressDetail = "正在關閉程式並移除檔案、捷徑與登錄項目。",
            UninstallDoneTitle = "解除安裝完成", UninstallDoneDetail = "{0} 已從這台電腦移除。"
        },
        new InstallLang {
            Code = "ar", DisplayName = "العربية", IsRtl = true,
            AppTitle = "برنامج تنزيل YouTube", WizardTitle = "إعداد {0}", HeaderSubtitle = "معالج الإعداد",
            DestFolder = "مجلد التثبيت:", Browse = "استعراض...", BrowseDesc = "اختر مجلد التثبيت.",
            ShortcutDesktop = "إنشاء اختصار على سطح المكتب", ShortcutStart = "إنشاء اختصار في قائمة ابدأ",
            LaunchAfter = "تشغيل البرنامج بعد انتهاء الإعداد", InstallNow = "تثبيت",
            Cancel = "إلغاء", Ok = "موافق",
            SelectLangTitle = "لغة الإعداد", SelectLangPrompt = "اختر اللغة التي ستُستخدم أثناء الإعداد:",
            Preparing = "جارٍ التحضير للتثبيت...", Connecting = "جارٍ الاتصال بخادم التنزيل...",
            CreatingFolder = "جارٍ إنشاء مجلد التثبيت...", ExtractingLocal = "جارٍ استخراج الحزمة المرفقة...",
            CopyingLocal = "جارٍ نسخ ملفات البرنامج...", Downloading = "جارٍ التنزيل...",
            DownloadingChunk = "جارٍ تنزيل الجزء {0} من {1}...", ExtractingDeploying = "جارٍ استخراج الملفات وتثبيتها...",
            CreatingShortcuts = "جارٍ إنشاء الاختصارات...", ShortcutsDetail = "إضافة اختصارات سطح المكتب وقائمة ابدأ.",
            Registering = "جارٍ تسجيل البرنامج...", RegisterDetail = "إضافة الإدخال إلى التطبيقات والميزات.",
            InstallDone = "اكتمل التثبيت", InstallDoneDetail = "تم تثبيت برنامج تنزيل YouTube على هذا الكمبيوتر.",
            Finish = "إنهاء", ErrorTitle = "خطأ في الإعداد", ErrorPrompt = "تعذّر إكمال الإعداد:\n{0}",
            UninstallWizardTitle = "إلغاء تثبيت {0}", UninstallHeaderTitle = "إلغاء تثبيت {0}",
            UninstallHeaderSub = "إزالة البرنامج من هذا الكمبيوتر.", UninstallPrompt = "هل تريد إزالة {0} من هذا الكمبيوتر؟",
            UninstallDetail = "سيتم حذف البرنامج واختصاراته وإعداداته.", UninstallAction = "إلغاء التثبيت",
            UninstallProgressTitle = "جارٍ إلغاء التثبيت...",
            UninstallProgressDetail = "جارٍ إغلاق البرنامج وإزالة ملفاته واختصاراته وإدخالات السجل.",
            UninstallDoneTitle = "اكتمل إلغاء التثبيت", UninstallDoneDetail = "تمت إزالة {0} من هذا الكمبيوتر."
        }
    };

    /// <summary>
    /// Linear search with ordinal ignore-case matching. An unknown code such as "fr", an empty
    /// string or null matches nothing and returns English rather than failing. The returned object
    /// is the shared instance from All, not a copy.
    /// </summary>
    public static InstallLang Get(string code) {
        foreach (var lang in All) {
            if (string.Equals(lang.Code, code, StringComparison.OrdinalIgnoreCase)) return lang;
        }
        return All[0];
    }

    public static string DetectLanguageCode() {
        CultureInfo culture = CultureInfo.CurrentUICulture;
        string name = culture.Name;
        // Prefix tests cover "zh-TW", "zh-HK" and script-tagged names such as "zh-Hant-TW". Other
        // Chinese cultures such as "zh-CN" fall through to English.
        if (name.StartsWith("zh-TW", StringComparison.OrdinalIgnoreCase) || name.StartsWith("zh-HK", StringComparison.OrdinalIgnoreCase) || name.StartsWith("zh-Hant", StringComparison.OrdinalIgnoreCase)) return "zh-TW";
        // Any Arabic regional culture, for example "ar-EG" or "ar-SA", reduces to the two-letter
        // name "ar".
        if (culture.TwoLetterISOLanguageName == "ar") return "ar";
        return "en";
    }

    public static InstallLang GetSavedOrDetectedLanguage() {
        // Resolved against the application's base directory rather than the current working
        // directory, so launching from another folder still finds it.
        string cfgPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "setup_config.ini");
        try {
            if (File.Exists(cfgPath)) {
                foreach (string line in File.ReadAllLines(cfgPath)) {
                    // The first line starting with "lang=" wins. The rest is trimmed and passed to
                    // Get, so "lang= ar " selects Arabic. An unrecognised value yields English
                    // instead of falling back to culture detection. Lines with leading spaces do
                    // not match.
                    if (line.StartsWith("lang=", StringComparison.OrdinalIgnoreCase)) return Get(line.Substring(5).Trim());
                }
            }
        } catch {}
        // Reached when the file is absent, has no lang= line, or reading it threw; read errors are
        // swallowed so setup can still start.
        return Get(DetectLanguageCode());
    }
}

/// <summary>
/// Modal chooser: clicking OK or Cancel closes it with that DialogResult, and SelectedLang holds
/// the entry chosen in the list.
/// </summary>
public class LanguagePicker : Form {
    private ComboBox cboLang;
    private Button btnOk, btnCancel;

    public LanguagePicker() {
        // The picker's own captions use this starting language and do not change while the user
        // moves through the list.
        InstallLang lang = I18n.GetSavedOrDetectedLanguage();
        this.Text = lang.SelectLangTitle; Size = new Size(380, 200);
        StartPosition = FormStartPosition.CenterScreen;
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false; MinimizeBox = false;
        this.BackColor = Color.FromArgb(249, 250, 252);
        this.Font = new Font("Microsoft JhengHei UI", 9F);
        // RightToLeftLayout only mirrors control positions when RightToLeft is Yes, so both are
        // set together.
        if (lang.IsRtl) { this.RightToLeft = RightToLeft.Yes; this.RightToLeftLayout = true; }
        try {
            // Reads an embedded resource named app_icon.ico. A missing resource returns null and
            // leaves the default icon, and any load error is ignored.
            using (Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("app_icon.ico")) {
                if (iconStream != null) this.Icon = new Icon(iconStream);
            }
        } catch {}

        Label lblPrompt = new Label { Text = lang.SelectLangPrompt, ForeColor = Color.FromArgb(55, 65, 81), Location = new Point(24, 20), AutoSize = true };
        cboLang = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(26, 48), Size = new Size(310, 23) };
        // The items are the InstallLang objects themselves, so SelectedLang can cast the selection
        // straight back.
        cboLang.Items.AddRange(I18n.All);
        // Selecting by reference works because GetSavedOrDetectedLanguage returns an instance
        // taken from All, which is exactly what the list holds.
        cboLang.SelectedItem = lang;

        btnOk = new Button { Text = lang.Ok, DialogResult = DialogResult.OK, Size = new Size(80, 32), Location = new Point(166, 104), FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(0, 103, 192), ForeColor = Color.White, Cursor = Cursors.Hand };
        btnOk.FlatAppearance.BorderSize = 0;
        btnCancel = new Button { Text = lang.Cancel, DialogResult = DialogResult.Cancel, Size = new Size(80, 32), Location = new Point(256, 104), FlatStyle = FlatStyle.Flat, BackColor = Color.White, ForeColor = Color.FromArgb(55, 65, 81), Cursor = Cursors.Hand };
        btnCancel.FlatAppearance.BorderColor = Color.FromArgb(209, 213, 219);
        // Enter activates OK and Esc activates Cancel; together with each button's DialogResult,
        // either one closes the form.
        AcceptButton = btnOk; CancelButton = btnCancel;

        this.Controls.Add(lblPrompt); this.Controls.Add(cboLang); this.Controls.Add(btnOk); this.Controls.Add(btnCancel);
    }

    /// <summary>
    /// DropDownList style prevents free text, so the value is always one of the All entries. It is
    /// readable whether the dialog ended with OK or Cancel, so the DialogResult must be checked
    /// first.
    /// </summary>
    public InstallLang SelectedLang {
        get { return (InstallLang)cboLang.SelectedItem; }
    }
}
