namespace SetupBootstrapper.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources_eng {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources_eng() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SetupBootstrapper.Resources.Resources_eng", typeof(Resources_eng).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AdminBatchSettingsText {
            get {
                return ResourceManager.GetString("AdminBatchSettingsText", resourceCulture);
            }
        }
        
        internal static string AdminSetupstring {
            get {
                return ResourceManager.GetString("AdminSetupstring", resourceCulture);
            }
        }
        
        internal static string batchfileSettings {
            get {
                return ResourceManager.GetString("batchfileSettings", resourceCulture);
            }
        }
        
        internal static string browse_tooltip {
            get {
                return ResourceManager.GetString("browse_tooltip", resourceCulture);
            }
        }
        
        internal static string browser_text {
            get {
                return ResourceManager.GetString("browser_text", resourceCulture);
            }
        }
        
        internal static string bt_open_Manual {
            get {
                return ResourceManager.GetString("bt_open_Manual", resourceCulture);
            }
        }
        
        internal static string bt_open_NewFeatures {
            get {
                return ResourceManager.GetString("bt_open_NewFeatures", resourceCulture);
            }
        }
        
        internal static string bt_open_ReadMe {
            get {
                return ResourceManager.GetString("bt_open_ReadMe", resourceCulture);
            }
        }
        
        internal static string bt_open_VersionHistory {
            get {
                return ResourceManager.GetString("bt_open_VersionHistory", resourceCulture);
            }
        }
        
        internal static string btn_Back {
            get {
                return ResourceManager.GetString("btn_Back", resourceCulture);
            }
        }
        
        internal static string btn_batchOptions {
            get {
                return ResourceManager.GetString("btn_batchOptions", resourceCulture);
            }
        }
        
        internal static string btn_batchOptions_tooltip {
            get {
                return ResourceManager.GetString("btn_batchOptions_tooltip", resourceCulture);
            }
        }
        
        internal static string btn_Cancel {
            get {
                return ResourceManager.GetString("btn_Cancel", resourceCulture);
            }
        }
        
        internal static string btn_cancelDownload {
            get {
                return ResourceManager.GetString("btn_cancelDownload", resourceCulture);
            }
        }
        
        internal static string btn_CheckUpdate {
            get {
                return ResourceManager.GetString("btn_CheckUpdate", resourceCulture);
            }
        }
        
        internal static string btn_CheckUpdate_tooltip {
            get {
                return ResourceManager.GetString("btn_CheckUpdate_tooltip", resourceCulture);
            }
        }
        
        internal static string btn_eject {
            get {
                return ResourceManager.GetString("btn_eject", resourceCulture);
            }
        }
        
        internal static string btn_Finish {
            get {
                return ResourceManager.GetString("btn_Finish", resourceCulture);
            }
        }
        
        internal static string btn_Install {
            get {
                return ResourceManager.GetString("btn_Install", resourceCulture);
            }
        }
        
        internal static string btn_Next {
            get {
                return ResourceManager.GetString("btn_Next", resourceCulture);
            }
        }
        
        internal static string btn_resetFolder {
            get {
                return ResourceManager.GetString("btn_resetFolder", resourceCulture);
            }
        }
        
        internal static string ButtonText_OK {
            get {
                return ResourceManager.GetString("ButtonText_OK", resourceCulture);
            }
        }
        
        internal static string Cancel_Text {
            get {
                return ResourceManager.GetString("Cancel_Text", resourceCulture);
            }
        }
        
        internal static string cb_32bit {
            get {
                return ResourceManager.GetString("cb_32bit", resourceCulture);
            }
        }
        
        internal static string cb_64bit {
            get {
                return ResourceManager.GetString("cb_64bit", resourceCulture);
            }
        }
        
        internal static string cb_advertiseScript {
            get {
                return ResourceManager.GetString("cb_advertiseScript", resourceCulture);
            }
        }
        
        internal static string cb_Allusers {
            get {
                return ResourceManager.GetString("cb_Allusers", resourceCulture);
            }
        }
        
        internal static string cb_batchAlluser {
            get {
                return ResourceManager.GetString("cb_batchAlluser", resourceCulture);
            }
        }
        
        internal static string cb_batchFiles {
            get {
                return ResourceManager.GetString("cb_batchFiles", resourceCulture);
            }
        }
        
        internal static string cb_content {
            get {
                return ResourceManager.GetString("cb_content", resourceCulture);
            }
        }
        
        internal static string cb_feature {
            get {
                return ResourceManager.GetString("cb_feature", resourceCulture);
            }
        }
        
        internal static string cb_installScript {
            get {
                return ResourceManager.GetString("cb_installScript", resourceCulture);
            }
        }
        
        internal static string cb_intune {
            get {
                return ResourceManager.GetString("cb_intune", resourceCulture);
            }
        }
        
        internal static string cb_intune_json {
            get {
                return ResourceManager.GetString("cb_intune_json", resourceCulture);
            }
        }
        
        internal static string cb_intunewin {
            get {
                return ResourceManager.GetString("cb_intunewin", resourceCulture);
            }
        }
        
        internal static string cb_LaunchElc {
            get {
                return ResourceManager.GetString("cb_LaunchElc", resourceCulture);
            }
        }
        
        internal static string cb_msi {
            get {
                return ResourceManager.GetString("cb_msi", resourceCulture);
            }
        }
        
        internal static string cb_open_Manual {
            get {
                return ResourceManager.GetString("cb_open_Manual", resourceCulture);
            }
        }
        
        internal static string cb_open_NewFeatures {
            get {
                return ResourceManager.GetString("cb_open_NewFeatures", resourceCulture);
            }
        }
        
        internal static string cb_open_QuickStart {
            get {
                return ResourceManager.GetString("cb_open_QuickStart", resourceCulture);
            }
        }
        
        internal static string cb_open_ReadMe {
            get {
                return ResourceManager.GetString("cb_open_ReadMe", resourceCulture);
            }
        }
        
        internal static string cb_open_VersionHistory {
            get {
                return ResourceManager.GetString("cb_open_VersionHistory", resourceCulture);
            }
        }
        
        internal static string cm_resetPaths {
            get {
                return ResourceManager.GetString("cm_resetPaths", resourceCulture);
            }
        }
        
        internal static string cm_resetPaths_tooltip {
            get {
                return ResourceManager.GetString("cm_resetPaths_tooltip", resourceCulture);
            }
        }
        
        internal static string ConditionFailedText {
            get {
                return ResourceManager.GetString("ConditionFailedText", resourceCulture);
            }
        }
        
        internal static string descLabel {
            get {
                return ResourceManager.GetString("descLabel", resourceCulture);
            }
        }
        
        internal static string diskSpaceLabel {
            get {
                return ResourceManager.GetString("diskSpaceLabel", resourceCulture);
            }
        }
        
        internal static string download_completed {
            get {
                return ResourceManager.GetString("download_completed", resourceCulture);
            }
        }
        
        internal static string download_intune {
            get {
                return ResourceManager.GetString("download_intune", resourceCulture);
            }
        }
        
        internal static string errorCode {
            get {
                return ResourceManager.GetString("errorCode", resourceCulture);
            }
        }
        
        internal static string execution_exception {
            get {
                return ResourceManager.GetString("execution_exception", resourceCulture);
            }
        }
        
        internal static string fbd_getUpdatesDescription {
            get {
                return ResourceManager.GetString("fbd_getUpdatesDescription", resourceCulture);
            }
        }
        
        internal static string FilesInUse_Text {
            get {
                return ResourceManager.GetString("FilesInUse_Text", resourceCulture);
            }
        }
        
        internal static string FilesInUse_Title {
            get {
                return ResourceManager.GetString("FilesInUse_Title", resourceCulture);
            }
        }
        
        internal static string installation_failed {
            get {
                return ResourceManager.GetString("installation_failed", resourceCulture);
            }
        }
        
        internal static string IntuneSettingsText {
            get {
                return ResourceManager.GetString("IntuneSettingsText", resourceCulture);
            }
        }
        
        internal static string lb_admin_view {
            get {
                return ResourceManager.GetString("lb_admin_view", resourceCulture);
            }
        }
        
        internal static string lb_adminCustomizeDesc {
            get {
                return ResourceManager.GetString("lb_adminCustomizeDesc", resourceCulture);
            }
        }
        
        internal static string lb_AdminWelcome {
            get {
                return ResourceManager.GetString("lb_AdminWelcome", resourceCulture);
            }
        }
        
        internal static string lb_Customize {
            get {
                return ResourceManager.GetString("lb_Customize", resourceCulture);
            }
        }
        
        internal static string lb_Disk_Insert {
            get {
                return ResourceManager.GetString("lb_Disk_Insert", resourceCulture);
            }
        }
        
        internal static string lb_Download {
            get {
                return ResourceManager.GetString("lb_Download", resourceCulture);
            }
        }
        
        internal static string lb_Finish {
            get {
                return ResourceManager.GetString("lb_Finish", resourceCulture);
            }
        }
        
        internal static string lb_Install_PackagesToInstall {
            get {
                return ResourceManager.GetString("lb_Install_PackagesToInstall", resourceCulture);
            }
        }
        
        internal static string lb_Install_PackagesToReinstall {
            get {
                return ResourceManager.GetString("lb_Install_PackagesToReinstall", resourceCulture);
            }
        }
        
        internal static string lb_Install_PackagesToUninstall {
            get {
                return ResourceManager.GetString("lb_Install_PackagesToUninstall", resourceCulture);
            }
        }
        
        internal static string lb_Install_PackagesToUpdate {
            get {
                return ResourceManager.GetString("lb_Install_PackagesToUpdate", resourceCulture);
            }
        }
        
        internal static string lb_NetworkLocation {
            get {
                return ResourceManager.GetString("lb_NetworkLocation", resourceCulture);
            }
        }
        
        internal static string lb_OS64bit {
            get {
                return ResourceManager.GetString("lb_OS64bit", resourceCulture);
            }
        }
        
        internal static string lb_progress {
            get {
                return ResourceManager.GetString("lb_progress", resourceCulture);
            }
        }
        
        internal static string lb_update_found {
            get {
                return ResourceManager.GetString("lb_update_found", resourceCulture);
            }
        }
        
        internal static string lb_update_not_found {
            get {
                return ResourceManager.GetString("lb_update_not_found", resourceCulture);
            }
        }
        
        internal static string lb_Update_Title {
            get {
                return ResourceManager.GetString("lb_Update_Title", resourceCulture);
            }
        }
        
        internal static string lb_Welcome {
            get {
                return ResourceManager.GetString("lb_Welcome", resourceCulture);
            }
        }
        
        internal static string License_Desc {
            get {
                return ResourceManager.GetString("License_Desc", resourceCulture);
            }
        }
        
        internal static string mbox_DownloadAbortedCaption {
            get {
                return ResourceManager.GetString("mbox_DownloadAbortedCaption", resourceCulture);
            }
        }
        
        internal static string mbox_DownloadAbortedText {
            get {
                return ResourceManager.GetString("mbox_DownloadAbortedText", resourceCulture);
            }
        }
        
        internal static string mbox_DownloadAvailableCaption {
            get {
                return ResourceManager.GetString("mbox_DownloadAvailableCaption", resourceCulture);
            }
        }
        
        internal static string mbox_DownloadAvailableText {
            get {
                return ResourceManager.GetString("mbox_DownloadAvailableText", resourceCulture);
            }
        }
        
        internal static string mbox_DownloadFailedCaption {
            get {
                return ResourceManager.GetString("mbox_DownloadFailedCaption", resourceCulture);
            }
        }
        
        internal static string mbox_DownloadFailedText {
            get {
                return ResourceManager.GetString("mbox_DownloadFailedText", resourceCulture);
            }
        }
        
        internal static string mbox_NoConnectionCaption {
            get {
                return ResourceManager.GetString("mbox_NoConnectionCaption", resourceCulture);
            }
        }
        
        internal static string mbox_NoConnectionText {
            get {
                return ResourceManager.GetString("mbox_NoConnectionText", resourceCulture);
            }
        }
        
        internal static string msg_Canceled_Text {
            get {
                return ResourceManager.GetString("msg_Canceled_Text", resourceCulture);
            }
        }
        
        internal static string msg_Canceled_Title {
            get {
                return ResourceManager.GetString("msg_Canceled_Title", resourceCulture);
            }
        }
        
        internal static string NetworkLocationBrowser_text {
            get {
                return ResourceManager.GetString("NetworkLocationBrowser_text", resourceCulture);
            }
        }
        
        internal static string osConditionFailed {
            get {
                return ResourceManager.GetString("osConditionFailed", resourceCulture);
            }
        }
        
        internal static string outOfDiskspaceText {
            get {
                return ResourceManager.GetString("outOfDiskspaceText", resourceCulture);
            }
        }
        
        internal static string pathdescription {
            get {
                return ResourceManager.GetString("pathdescription", resourceCulture);
            }
        }
        
        internal static string pn_64bit_Title {
            get {
                return ResourceManager.GetString("pn_64bit_Title", resourceCulture);
            }
        }
        
        internal static string pn_AdminWelcome_Title {
            get {
                return ResourceManager.GetString("pn_AdminWelcome_Title", resourceCulture);
            }
        }
        
        internal static string pn_Customize_Title {
            get {
                return ResourceManager.GetString("pn_Customize_Title", resourceCulture);
            }
        }
        
        internal static string pn_Finish_Title {
            get {
                return ResourceManager.GetString("pn_Finish_Title", resourceCulture);
            }
        }
        
        internal static string pn_Install_Nothing_Todo {
            get {
                return ResourceManager.GetString("pn_Install_Nothing_Todo", resourceCulture);
            }
        }
        
        internal static string pn_Install_Text {
            get {
                return ResourceManager.GetString("pn_Install_Text", resourceCulture);
            }
        }
        
        internal static string pn_Install_Title {
            get {
                return ResourceManager.GetString("pn_Install_Title", resourceCulture);
            }
        }
        
        internal static string pn_License_Agreement_Title {
            get {
                return ResourceManager.GetString("pn_License_Agreement_Title", resourceCulture);
            }
        }
        
        internal static string pn_Welcome_Title {
            get {
                return ResourceManager.GetString("pn_Welcome_Title", resourceCulture);
            }
        }
        
        internal static string print_tooltip {
            get {
                return ResourceManager.GetString("print_tooltip", resourceCulture);
            }
        }
        
        internal static string Progress_Descr {
            get {
                return ResourceManager.GetString("Progress_Descr", resourceCulture);
            }
        }
        
        internal static string progrInstall {
            get {
                return ResourceManager.GetString("progrInstall", resourceCulture);
            }
        }
        
        internal static string progrReinstall {
            get {
                return ResourceManager.GetString("progrReinstall", resourceCulture);
            }
        }
        
        internal static string progrUninstall {
            get {
                return ResourceManager.GetString("progrUninstall", resourceCulture);
            }
        }
        
        internal static string progrUpdate {
            get {
                return ResourceManager.GetString("progrUpdate", resourceCulture);
            }
        }
        
        internal static string rb_32bit {
            get {
                return ResourceManager.GetString("rb_32bit", resourceCulture);
            }
        }
        
        internal static string rb_64bit {
            get {
                return ResourceManager.GetString("rb_64bit", resourceCulture);
            }
        }
        
        internal static string rb_Agree {
            get {
                return ResourceManager.GetString("rb_Agree", resourceCulture);
            }
        }
        
        internal static string rb_Disagree {
            get {
                return ResourceManager.GetString("rb_Disagree", resourceCulture);
            }
        }
        
        internal static string removal_failed {
            get {
                return ResourceManager.GetString("removal_failed", resourceCulture);
            }
        }
        
        internal static string saveLogDialogTitle {
            get {
                return ResourceManager.GetString("saveLogDialogTitle", resourceCulture);
            }
        }
        
        internal static string saveLogMBoxMessage {
            get {
                return ResourceManager.GetString("saveLogMBoxMessage", resourceCulture);
            }
        }
        
        internal static string saveLogMBoxMessageTitle {
            get {
                return ResourceManager.GetString("saveLogMBoxMessageTitle", resourceCulture);
            }
        }
        
        internal static string SetupString {
            get {
                return ResourceManager.GetString("SetupString", resourceCulture);
            }
        }
        
        internal static string size_bytes {
            get {
                return ResourceManager.GetString("size_bytes", resourceCulture);
            }
        }
        
        internal static string size_EB {
            get {
                return ResourceManager.GetString("size_EB", resourceCulture);
            }
        }
        
        internal static string size_GB {
            get {
                return ResourceManager.GetString("size_GB", resourceCulture);
            }
        }
        
        internal static string size_KB {
            get {
                return ResourceManager.GetString("size_KB", resourceCulture);
            }
        }
        
        internal static string size_MB {
            get {
                return ResourceManager.GetString("size_MB", resourceCulture);
            }
        }
        
        internal static string size_PB {
            get {
                return ResourceManager.GetString("size_PB", resourceCulture);
            }
        }
        
        internal static string size_TB {
            get {
                return ResourceManager.GetString("size_TB", resourceCulture);
            }
        }
        
        internal static string statAlready {
            get {
                return ResourceManager.GetString("statAlready", resourceCulture);
            }
        }
        
        internal static string statCancel {
            get {
                return ResourceManager.GetString("statCancel", resourceCulture);
            }
        }
        
        internal static string statDone {
            get {
                return ResourceManager.GetString("statDone", resourceCulture);
            }
        }
        
        internal static string statFailure {
            get {
                return ResourceManager.GetString("statFailure", resourceCulture);
            }
        }
        
        internal static string statIgnore {
            get {
                return ResourceManager.GetString("statIgnore", resourceCulture);
            }
        }
        
        internal static string statInstall {
            get {
                return ResourceManager.GetString("statInstall", resourceCulture);
            }
        }
        
        internal static string statReboot {
            get {
                return ResourceManager.GetString("statReboot", resourceCulture);
            }
        }
        
        internal static string statReinstall {
            get {
                return ResourceManager.GetString("statReinstall", resourceCulture);
            }
        }
        
        internal static string statUninstall {
            get {
                return ResourceManager.GetString("statUninstall", resourceCulture);
            }
        }
        
        internal static string statUpdate {
            get {
                return ResourceManager.GetString("statUpdate", resourceCulture);
            }
        }
        
        internal static string tab_Customize {
            get {
                return ResourceManager.GetString("tab_Customize", resourceCulture);
            }
        }
        
        internal static string todoInstall {
            get {
                return ResourceManager.GetString("todoInstall", resourceCulture);
            }
        }
        
        internal static string todoReinstall {
            get {
                return ResourceManager.GetString("todoReinstall", resourceCulture);
            }
        }
        
        internal static string todoUninstall {
            get {
                return ResourceManager.GetString("todoUninstall", resourceCulture);
            }
        }
        
        internal static string todoUpdate {
            get {
                return ResourceManager.GetString("todoUpdate", resourceCulture);
            }
        }
        
        internal static string versionLabel {
            get {
                return ResourceManager.GetString("versionLabel", resourceCulture);
            }
        }
    }
}
