using System.IO.Compression;
using System.Runtime.InteropServices.ComTypes;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

public class InstallLang {
    public string Code;
    public string DisplayName;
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
    public string Downloading, DownloadingChunk, ExtractingDeploying;
    public string CreatingShortcuts, ShortcutsDetail, Registering, RegisterDetail;
    // done / error
    public string InstallDone, InstallDoneDetail, Finish;
    public string ErrorTitle, ErrorPrompt;
    // Uninstall
    public string UninstallWizardTitle, UninstallHeaderTitle, UninstallHeaderSub;
    public string UninstallPrompt, UninstallDetail, UninstallAction;
    public string UninstallProgressTitle, UninstallProgressDetail;
    public string UninstallDoneTitle, UninstallDoneDetail;

    public override string ToString() {
        return DisplayName;
    }
}
