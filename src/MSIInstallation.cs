/*
 * Wraps a Windows Installer engine call so that the engine's messages reach the bootstrapper as
 * events and dialogs. A subclass passes an action to runEngine. For that call, runEngine installs
 * actionStartHandler as the external UI handler, and afterwards it restores the previous handler.
 * The handler shows message boxes for disk-space, user and error messages. It forwards action
 * starts and terminations as text, forwards progress as split fields, and answers Cancel whenever
 * the shared cancel flag is set. In silent package runs an error's text is kept in
 * localizedErrorMessage, and reportError later prefers it over the caller's message.
 */
using System;
using System.Linq;
using System.Windows;

using System.Windows.Forms;

using System.Xml.Serialization;
using System.Runtime.ConstrainedExecution;
using System.Windows.Controls;

using System.Management.Automation;
using WixToolset.Dtf.WindowsInstaller;
using WixToolset.Dtf.WindowsInstaller.Package;
using WixToolset.Dtf.Compression;
using WixToolset.Dtf.Compression.Zip;

namespace SetupBootstrapper
{
    public abstract class MSIInstallation
    {
        /// <summary>
        /// statusUpdate checks PackageStatusUpdate for null, but progressUpdate, msiMessage and
        /// reportError invoke their events directly, so those three need a subscriber before
        /// runEngine or reportError is used.
        /// </summary>
        public event msiStatus PackageStatusUpdate;
        public event msiMessage NewMsiMessage;
        public event msiProgress MsiProgessUpdate;
        public event msiError ReportError;

        /// <summary>
        /// Static, so all instances share it; runEngine passes this same set as the filter of
        /// messages the external handler receives and as the log mode when verbose logging is on.
        /// </summary>
        static protected InstallLogModes ilm = InstallLogModes.FatalExit | InstallLogModes.Error | InstallLogModes.Warning | InstallLogModes.User | InstallLogModes.Info | InstallLogModes.ResolveSource | InstallLogModes.OutOfDiskSpace | InstallLogModes.ActionStart | InstallLogModes.ActionData | InstallLogModes.CommonData | InstallLogModes.PropertyDump | InstallLogModes.Verbose | InstallLogModes.ExtraDebug | InstallLogModes.LogOnlyOnError;

        /// <summary>
        /// Read on each handled message: once true, progress is no longer forwarded and the handler
        /// answers Cancel, which the engine takes as a request to stop.
        /// </summary>
        protected bool cancel;
        public bool Cancel { get { return cancel; } set { cancel = value; } }

        public string localizedErrorMessage;

        public MSIInstallation()
        {
            cancel = false;
            localizedErrorMessage = "";
        }

        /// <summary>
        /// Used as the caption of every message box and as the verbose log file name; the base
        /// value is empty, which gives a file named just .log.
        /// </summary>
        public virtual string Name { get { return ""; } }

        protected MessageResult actionStartHandler(InstallMessage messageType, string message, MessageButtons buttons, MessageIcon icon, MessageDefaultButton defaultButton)
        {
            switch (messageType)
            {
                case InstallMessage.OutOfDiskSpace:
                    // The engine's button, icon and default-button values are cast to the WinForms
                    // enums by their numbers; a Retry or any other unlisted answer falls through
                    // to the common return at the end.
                    DialogResult diskSpaceResult = System.Windows.Forms.MessageBox.Show(message,
                    Name, (System.Windows.Forms.MessageBoxButtons)buttons, (System.Windows.Forms.MessageBoxIcon)icon, (System.Windows.Forms.MessageBoxDefaultButton)defaultButton);
                    if (diskSpaceResult == DialogResult.Cancel)
                        return MessageResult.Cancel;
                    if (diskSpaceResult == DialogResult.OK)
                        return MessageResult.OK;
                    if (diskSpaceResult == DialogResult.Ignore)
                        return MessageResult.Ignore;

                    break;
                case InstallMessage.User:
                    DialogResult userResult = System.Windows.Forms.MessageBox.Show(message,
                    Name, (System.Windows.Forms.MessageBoxButtons)buttons, (System.Windows.Forms.MessageBoxIcon)icon, (System.Windows.Forms.MessageBoxDefaultButton)defaultButton);
                    if (userResult == DialogResult.Cancel)
                        return MessageResult.Cancel;
                    if (userResult == DialogResult.OK)
                        return MessageResult.OK;
                    if (userResult == DialogResult.Ignore)
                        return MessageResult.Ignore;
                    if (userResult == DialogResult.Yes)
                        return MessageResult.Yes;
                    if (userResult == DialogResult.No)
                        return MessageResult.No;

                    break;
                case InstallMessage.Error:
                    bool silent = false;
                    // A package whose options contain PATCH= sets RetryPatch and answers Error at
                    // once, with no dialog and no stored message.
                    if (this is MSIPackage)
                    {
                        var package = this as MSIPackage;
                        if (package.InstallOptions.Contains("PATCH="))
                        {
                            package.RetryPatch = true;
                            return MessageResult.Error;
                        }

                        silent = package.SilentRun;
                    }

                    // Silent runs keep the text for reportError instead of showing it; on the
                    // dialog path an OK click answers Error, and any other answer falls through.
                    if (silent)
                    {
                        this.localizedErrorMessage = message;
                    }
                    else
                    {
                        var errorResult = System.Windows.Forms.MessageBox.Show(message,
                        Name, (System.Windows.Forms.MessageBoxButtons)buttons, (System.Windows.Forms.MessageBoxIcon)icon, (System.Windows.Forms.MessageBoxDefaultButton)defaultButton);
                        if (errorResult == DialogResult.OK)
                            return MessageResult.Error;
                    }

                    break;
                case InstallMessage.ActionStart:
                    msiMessage(message);
                    break;
                case InstallMessage.Terminate:
                    msiMessage(message);
                    break;
                case InstallMessage.Progress:
                    // Progress text is split on spaces and forwarded only with two or more fields,
                    // so "0 1200 0 0" becomes four strings while a lone "1" or an empty message is
                    // dropped; nothing is forwarded once cancelled.
                    if (message != "" && !cancel)
                    {
                        var info = message.Split(' ');
                        if (info.Length > 1) progressUpdate(info);
                    }
                    break;
                case InstallMessage.ActionData:
                    break;
                default:
                    break;
            }

            // Every case that breaks reaches here, so a set cancel flag turns even an ActionStart
            // or Progress answer into Cancel.
            if (cancel)
            {
                return MessageResult.Cancel;
            }

            return MessageResult.OK;
        }

        /// <summary>
        /// Runs one engine call with actionStartHandler as the external UI, so that the engine's
        /// messages reach the events. With verbose, the MSI log goes beside the setup log. Returns
        /// the engine's error, or null on success.
        /// </summary>
        protected InstallerException runEngine(Action engineCall, InstallUIOptions uiOptions, Log log, bool verbose)
        {
            Installer.SetInternalUI(uiOptions);
            // The previous handler is kept so the finally block can put it back; the internal UI
            // level set above is left as it is.
            ExternalUIHandler previous = Installer.SetExternalUI(actionStartHandler, ilm);
            if (verbose)
            {
                // For example, a Name of "App" writes App.log in log.Directory.
                Installer.EnableLog(ilm, System.IO.Path.Combine(log.Directory, Name + ".log"));
            }
            try
            {
                engineCall();
                return null;
            }
            catch (InstallerException ex)
            {
                // Only InstallerException becomes a return value; any other exception propagates
                // once the finally block has run.
                return ex;
            }
            finally
            {
                // Logging is switched off and the earlier handler restored even when the call
                // fails, so later engine calls don't report through this instance.
                Installer.EnableLog(InstallLogModes.None, null);
                Installer.SetExternalUI(previous, InstallLogModes.None);
            }
        }

        protected void statusUpdate(string state, string actuator)
        {
            if (PackageStatusUpdate != null)
                PackageStatusUpdate(state, actuator);
        }

        protected void reportError(string productName, string error, string message, int errorCode)
        {
            // A stored silent-run error text, i.e. the engine's own wording kept by the Error
            // case, replaces the caller's message.
            if (!String.IsNullOrEmpty(localizedErrorMessage))
                message = localizedErrorMessage;

            ReportError(productName, error, message, errorCode);
        }

        protected void progressUpdate(string[] messages)
        {
            MsiProgessUpdate(messages);
        }

        protected void msiMessage(string message)
        {
            NewMsiMessage(message);
        }

    }
}
