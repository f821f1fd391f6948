// Stand-in for WixToolset.Dtf used when building off Windows (reads MSIs through libmsi):
// the enums, the external UI delegate and the exceptions, with the values of Windows Installer.
using System;

namespace WixToolset.Dtf.WindowsInstaller
{
    /// <summary>
    /// Level of the internal user interface (INSTALLUILEVEL).
    /// </summary>
    [Flags]
    public enum InstallUIOptions
    {
        NoChange = 0, Default = 1, Silent = 2, Basic = 3, Reduced = 4, Full = 5,
        HideCancel = 0x20, ProgressOnly = 0x40, EndDialog = 0x80, SourceResolutionOnly = 0x100, UacOnly = 0x200
    }

    /// <summary>
    /// Message types of the external user interface (INSTALLMESSAGE).
    /// </summary>
    public enum InstallMessage
    {
        FatalExit = 0x00000000, Error = 0x01000000, Warning = 0x02000000, User = 0x03000000, Info = 0x04000000,
        FilesInUse = 0x05000000, ResolveSource = 0x06000000, OutOfDiskSpace = 0x07000000, ActionStart = 0x08000000,
        ActionData = 0x09000000, Progress = 0x0A000000, CommonData = 0x0B000000, Initialize = 0x0C000000,
        Terminate = 0x0D000000, ShowDialog = 0x0E000000, Performance = 0x0F000000, RMFilesInUse = 0x19000000,
        InstallStart = 0x1A000000, InstallEnd = 0x1B000000
    }

    /// <summary>
    /// Message and log filter (INSTALLLOGMODE): bit n stands for the message type n (InstallMessage &gt;&gt; 24).
    /// </summary>
    [Flags]
    public enum InstallLogModes
    {
        None = 0, FatalExit = 1 << 0, Error = 1 << 1, Warning = 1 << 2, User = 1 << 3, Info = 1 << 4,
        FilesInUse = 1 << 5, ResolveSource = 1 << 6, OutOfDiskSpace = 1 << 7, ActionStart = 1 << 8,
        ActionData = 1 << 9, Progress = 1 << 10, CommonData = 1 << 11, Initialize = 1 << 12, Terminate = 1 << 13,
        ShowDialog = 1 << 14, RMFilesInUse = 1 << 25, InstallStart = 1 << 26, InstallEnd = 1 << 27,
        PropertyDump = Progress, Verbose = Initialize, ExtraDebug = Terminate, LogOnlyOnError = ShowDialog,
        LogPerformance = 1 << 15
    }

    /// <summary>
    /// Answer of a message handler (the Windows IDOK.. values).
    /// </summary>
    public enum MessageResult
    {
        Error = -1, None = 0, OK = 1, Cancel = 2, Abort = 3, Retry = 4, Ignore = 5, Yes = 6, No = 7
    }

    /// <summary>
    /// Buttons of a message, castable to System.Windows.Forms.MessageBoxButtons.
    /// </summary>
    public enum MessageButtons
    {
        OK = 0, OKCancel = 1, AbortRetryIgnore = 2, YesNoCancel = 3, YesNo = 4, RetryCancel = 5
    }

    /// <summary>
    /// Icon of a message, castable to System.Windows.Forms.MessageBoxIcon.
    /// </summary>
    public enum MessageIcon
    {
        None = 0, Error = 0x10, Hand = 0x10, Stop = 0x10, Question = 0x20, Exclamation = 0x30, Warning = 0x30,
        Information = 0x40, Asterisk = 0x40
    }

    /// <summary>
    /// Default button of a message, castable to System.Windows.Forms.MessageBoxDefaultButton.
    /// </summary>
    public enum MessageDefaultButton
    {
        Button1 = 0, Button2 = 0x100, Button3 = 0x200
    }

    /// <summary>
    /// State of a product, feature or component (INSTALLSTATE).
    /// </summary>
    public enum InstallState
    {
        NotUsed = -7, BadConfig = -6, Incomplete = -5, SourceAbsent = -4, MoreData = -3, InvalidArgument = -2,
        Unknown = -1, Broken = 0, Advertised = 1, Removed = 1, Absent = 2, Local = 3, Source = 4, Default = 5
    }

    /// <summary>
    /// How a database is opened (MSIDBOPEN_*).
    /// </summary>
    public enum DatabaseOpenMode
    {
        ReadOnly = 0
    }

    /// <summary>
    /// Receives the messages of an installation; see Installer.SetExternalUI.
    /// </summary>
    public delegate MessageResult ExternalUIHandler(InstallMessage messageType, string message, MessageButtons buttons, MessageIcon icon, MessageDefaultButton defaultButton);

    /// <summary>
    /// A Windows Installer error, with its error number.
    /// </summary>
    [Serializable]
    public class InstallerException : SystemException
    {
        private readonly int errorCode;

        public InstallerException(string msg) : this(0, msg) { }

        public InstallerException(string msg, Exception innerException) : base(msg, innerException) { }

        internal InstallerException(int errorCode, string msg) : base(msg)
        {
            this.errorCode = errorCode;
        }

        /// <summary>
        /// The Windows Installer error number (1603, 1605, 1619...), 0 when none.
        /// </summary>
        public int ErrorCode { get { return errorCode; } }
    }

    /// <summary>
    /// The installation was cancelled by the user (error 1602).
    /// </summary>
    [Serializable]
    public class InstallCanceledException : InstallerException
    {
        public InstallCanceledException() : base(1602, "User cancelled installation.") { }
    }
}
