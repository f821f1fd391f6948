// Stand-in for WixToolset.Dtf used when building off Windows (reads MSIs through libmsi):
// the enums, the external UI delegate and the exception, with the values of Windows Installer.
using System;

namespace WixToolset.Dtf.WindowsInstaller
{
    /// <summary>
    /// Level of the internal user interface (INSTALLUILEVEL).
    /// </summary>
    [Flags]
    public enum InstallUIOptions
    {
        Default = 1, Silent = 2, Reduced = 4, Full = 5
    }

    /// <summary>
    /// Message types of the external user interface (INSTALLMESSAGE).
    /// </summary>
    public enum InstallMessage
    {
        Error = 0x01000000, User = 0x03000000, OutOfDiskSpace = 0x07000000, ActionStart = 0x08000000,
        ActionData = 0x09000000, Progress = 0x0A000000, Terminate = 0x0D000000
    }

    /// <summary>
    /// Message and log filter (INSTALLLOGMODE): bit n stands for the message type n (InstallMessage &gt;&gt; 24).
    /// </summary>
    [Flags]
    public enum InstallLogModes
    {
        None = 0, FatalExit = 1 << 0, Error = 1 << 1, Warning = 1 << 2, User = 1 << 3, Info = 1 << 4,
        ResolveSource = 1 << 6, OutOfDiskSpace = 1 << 7, ActionStart = 1 << 8, ActionData = 1 << 9,
        PropertyDump = 1 << 10, CommonData = 1 << 11, Verbose = 1 << 12, ExtraDebug = 1 << 13, LogOnlyOnError = 1 << 14
    }

    /// <summary>
    /// Answer of a message handler (the Windows IDOK.. values).
    /// </summary>
    public enum MessageResult
    {
        Error = -1, OK = 1, Cancel = 2, Ignore = 5, Yes = 6, No = 7
    }

    /// <summary>
    /// Buttons of a message, castable to System.Windows.Forms.MessageBoxButtons.
    /// </summary>
    public enum MessageButtons
    {
        OK = 0
    }

    /// <summary>
    /// Icon of a message, castable to System.Windows.Forms.MessageBoxIcon.
    /// </summary>
    public enum MessageIcon
    {
        None = 0, Error = 0x10
    }

    /// <summary>
    /// Default button of a message, castable to System.Windows.Forms.MessageBoxDefaultButton.
    /// </summary>
    public enum MessageDefaultButton
    {
        Button1 = 0
    }

    /// <summary>
    /// State of a product, feature or component (INSTALLSTATE).
    /// </summary>
    public enum InstallState
    {
        Absent = 2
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

        internal InstallerException(int errorCode, string msg) : base(msg)
        {
            this.errorCode = errorCode;
        }

        /// <summary>
        /// The Windows Installer error number (1602, 1603, 1605, 1619...).
        /// </summary>
        public int ErrorCode { get { return errorCode; } }
    }
}
