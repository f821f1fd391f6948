/*
 * Declares callback signatures for disk prompts, error reports, installer progress and status,
 * downloads, feature selection, feature cost and directory choices, plus small enums used
 * alongside them. Callbacks returning bool, such as diskChange, reportError, closeSLM and
 * downloadReady, let the receiver give the caller an answer; the void ones only pass progress,
 * status, messages or results along.
 */
using System.Net;
using System.Windows.Media.Imaging;

namespace SetupBootstrapper {

    public delegate bool diskChange(string volumeLabel, string packageName, string driveLetter, BitmapImage diskPicture);
    public delegate void currentPackage(WindowsInstallerPackage package, ICustomizable group);
    /// <summary>
    /// reportError and closeSLM share one signature, so a method can fit both, yet the two delegate
    /// types do not convert into each other.
    /// </summary>
    public delegate bool reportError(string productName, string error, string message, int errorCode);
    public delegate bool closeSLM(string productName, string error, string message, int errorCode);
    public delegate void msiError(string productName, string error, string message, int errorCode);
    public delegate void msiProgress(string[] messages);
    public delegate void msiStatus(string status, string actuator);
    public delegate void downloadProgress(DownloadProgressChangedEventArgs progress);
    /// <summary>
    /// Unlike downloadProgress, this passes the percent and byte counts as plain values instead of
    /// the WebClient event args.
    /// </summary>
    public delegate void completeDownloadProgress(int percent, long bytesReceived, long totalBytesToReceive);
    public delegate void downloadComplete(bool success);
    public delegate void msiMessage(string message);
    public delegate void updateSelectionState();
    public delegate void changeRequest();
    public delegate void updateFeatureSelection(bool state);
    /// <summary>
    /// Returns a long for a CustomDir and a proposed new path.
    /// </summary>
    public delegate long featureCost(CustomDir dir, string newPath);
    public delegate void installation_state(bool result);
    public delegate bool downloadReady(DownloadState state);
    public delegate void setDir(CustomDir dir);
    public enum pre_or_post_run_type { pre, post }
    public enum BatchFileType { Install, Advertise };
    public enum MSIProperty { ProductName, ARPCOMMENTS, ARPPRODUCTICON, BUILD, Manufacturer, ProductCode, ProductVersion, UpgradeCode, VERSION, DisplayName, ManufacturerName, Classification, TargetProductName };
    public enum DocumentType { button, checkbox, download, unknown };
    public enum DownloadState { Success, Aborted, Failed, Supressed, Unknown };
}
