/*
 * Runs a three-step wizard (welcome, customize, install) for an administrative installation, with
 * panelIndex choosing which panel is shown. Shown starts a background worker that loads the
 * packages; when it completes, the form localizes its text and builds one AdminSelection row per
 * package, and the 32-bit, 64-bit and content checkboxes filter those rows through viewPlatforms.
 * A network location, typed or browsed, is checked in setTargetPaths and pushed to every
 * selection. Showing the install panel rebuilds packagesToExecute from the selections that are
 * ticked. Next then runs the sequence, with setup and package events feeding a per-row bar and an
 * overall bar from 0 to 1000, and can write batch files at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Text;
using System.Resources;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Media.Imaging;

namespace SetupBootstrapper
{
	public partial class Admin_Form : Form
	{
        #region global variables

        /// <summary>
        /// Owns package discovery, platform filtering and the install run; built in the constructor
        /// from baseDir and config.
        /// </summary>
        private Setup setup;

        /// <summary>
        /// Resource set chosen by setup.LangSuffix; every visible string and error title is looked
        /// up here.
        /// </summary>
        private ResourceManager rm;
        /// <summary>
        /// Index into panels of the one panel shown; the Back and Next handlers clamp it to
        /// 0..panels.Count-1.
        /// </summary>
        private int panelIndex;

        private ToolTip toolTip;
        private List<Panel> panels;

        /// <summary>
        /// Separator used to keep only the last sentence of an installer message: ". " by default,
        /// or the Japanese full stop plus a space when LangSuffix is "_jpn".
        /// </summary>
        private string messageSplit;

        /// <summary>
        /// Set only by setTargetPaths once Util.IsValidFilePath accepts the path; it is the
        /// browser's start folder and the batch files' target.
        /// </summary>
        private string networkLocation = "";
        /// <summary>
        /// Platform keys whose rows are shown; it starts with all three because the three filter
        /// checkboxes start checked.
        /// </summary>
        private List<string> viewPlatforms;
        private List<AdminSelection> selections;
        /// <summary>
        /// Rebuilt by createExecuteList each time the install panel is shown, and consumed by
        /// startInstallSequence.
        /// </summary>
        private MSIGroup packagesToExecute;

        /// <summary>
        /// Number of packages started so far; setup_NextPackage reads it before incrementing, so
        /// the first package starts the overall bar at 0.
        /// </summary>
        private int progressCount = 0;
        /// <summary>
        /// Share of pb_Complete (Maximum 1000) given to each package; startInstallSequence sets it
        /// to 1000 / package count, e.g. 250 for four packages.
        /// </summary>
        private int progressIncStep = 100;

        /// <summary>
        /// Status label and progress bar of the package now running, found by control name in
        /// setup_NextPackage; both stay null until the first package starts.
        /// </summary>
        private Label lb_currentStatus;
        private ProgressBar pb_currentProgress;
        /// <summary>
        /// Progress ticks gathered but not yet drawn; they are flushed to the bars once they reach
        /// minProgress.
        /// </summary>
        private int progressInc = 0;
        /// <summary>
        /// Row-bar ticks per overall-bar unit: the row's Maximum divided by progressIncStep, never
        /// below 1.
        /// </summary>
        private int completeProgressFactor;
        /// <summary>
        /// Smallest batch of ticks worth redrawing, 1/100 of the row Maximum after a reset and
        /// 1/200 after it grows.
        /// </summary>
        private int minProgress;

        /// <summary>
        /// Created in Load and edited by the options dialog before the install; written only when
        /// cb_batchFiles is checked.
        /// </summary>
        private BatchFile installBatchFile;
        private BatchFile advertiseBatchFile;

        #endregion

        /// <summary>
        /// The resource base name gets the language suffix from setup, so setup has to be built
        /// before rm. LocalizedMessages is initialized here because package_MsiStatusUpdate later
        /// resolves status keys through it.
        /// </summary>
        public Admin_Form(string baseDir, ConfigLoader config)
        {
            InitializeComponent();

            setup = new Setup(baseDir, config);
            rm = new ResourceManager("SetupBootstrapper.Resources.Resources" + setup.LangSuffix, Assembly.GetExecutingAssembly());
            LocalizedMessages.Initialize(rm);
            lb_AdminWait.Text = rm.GetString("Progress_Descr");

            viewPlatforms = new List<string>() { "x86", "x64", "uni" };
            
            // Each package the sequence starts raises NextPackage, and its handler binds the
            // per-package event handlers.
            setup.NextPackage += new currentPackage(setup_NextPackage);

            panelIndex = 0;
            networkLocation = "";
        }

        /// <summary>
        /// Until the package list has loaded, only the wait label is shown; the welcome text and
        /// all three buttons stay hidden so the wizard cannot be moved.
        /// </summary>
        private void Admin_Form_Load(object sender, EventArgs e)
        {
            lb_AdminWait.Show();
            lb_AdminWelcome_Title.Hide();
            lb_AdminWelcome.Hide();
            btn_AdminBack.Hide();
            btn_AdminCancel.Hide();
            btn_AdminNext.Hide();

            initTooltip();

            // With no configured title, a fixed product name is put in front of the localized
            // admin setup suffix.
            if (setup.Config.SetupTitle != null)
            {
                this.Text = setup.Config.SetupTitle + " " + rm.GetString("AdminSetupstring");
            }
            else
            {
                this.Text = "Cytador " + rm.GetString("AdminSetupstring");
            }

            panels = getPanels();
            updatePanels();

            messageSplit = ". ";
            // Japanese needs its own sentence separator, and the Next button is widened by 12
            // pixels for the longer label.
            if (setup.LangSuffix == "_jpn")
            {
                messageSplit = "。 ";
                btn_AdminNext.Width += 12;
            }

            // Back stays disabled on the first panel; pn_AdminWelcome_VisibleChanged keeps this in
            // step later on.
            btn_AdminBack.Enabled = false;

            installBatchFile = new BatchFile(setup.Config.SetupTitle, BatchFileType.Install);
            advertiseBatchFile = new BatchFile(setup.Config.SetupTitle, BatchFileType.Advertise);

        }

        /// <summary>
        /// Package discovery runs on a worker thread. setup.GetMsiPackages gets the worker as o so
        /// it can report progress, which the ProgressChanged handler copies into pb_AdminInitialize
        /// on the UI thread.
        /// </summary>
        private void Admin_Form_Shown(object sender, EventArgs e)
        {
            BackgroundWorker bgw = new BackgroundWorker();
            bgw.WorkerReportsProgress = true;

            bgw.DoWork += delegate(object o, DoWorkEventArgs args)
            {
                setup.GetMsiPackages(o);
            };
            bgw.ProgressChanged += delegate(object o, ProgressChangedEventArgs args)
            {
                pb_AdminInitialize.Value = args.ProgressPercentage;
            };
            bgw.RunWorkerAsync();
            // The completion handler runs on the UI thread. It shows the welcome panel again,
            // applies localized text, reveals the buttons and builds the selection rows.
            // selections is null until this point, so the customize handlers that walk it depend
            // on it.
            bgw.RunWorkerCompleted += delegate(object o, RunWorkerCompletedEventArgs args)
            {
                panels = getPanels();
                setup.SetPlatform("all");

                updatePanels();

                getTextStrings();

                btn_AdminBack.Show();
                btn_AdminNext.Show();
                btn_AdminCancel.Show();
                lb_AdminWelcome_Title.Show();
                lb_AdminWelcome.Show();
                lb_AdminWait.Hide();
                pb_AdminInitialize.Hide();

                createAdminSelections();
                btn_AdminNext.Focus();
            };
        }

        #region ui general

        /// <summary>
        /// Tooltips stay up for 3 seconds after a 0.5 second delay, and ShowAlways lets them appear
        /// even when the form is not active.
        /// </summary>
        private void initTooltip()
        {
            toolTip = new ToolTip();
            toolTip.AutoPopDelay = 3000;
            toolTip.InitialDelay = 500;
            toolTip.ReshowDelay = 500;
            toolTip.ShowAlways = true;
            toolTip.UseFading = true;
            toolTip.UseAnimation = true;

            toolTip.SetToolTip(btn_resetFolder, rm.GetString("cm_resetPaths_tooltip"));
            toolTip.SetToolTip(btn_batchOptions, rm.GetString("btn_batchOptions_tooltip"));
        }

        /// <summary>
        /// The order here sets the wizard order that panelIndex walks: 0 welcome, 1 customize, 2
        /// install.
        /// </summary>
        private List<Panel> getPanels()
        {
            return new List<Panel>()
            {
                pn_AdminWelcome,
                pn_AdminCustomize,
                pn_AdminInstall
            };
        }

        /// <summary>
        /// Hiding every panel and then showing one raises the VisibleChanged handlers, which switch
        /// the buttons and rebuild the install list.
        /// </summary>
        private void updatePanels()
        {
            foreach (Panel pn in panels)
            {
                pn.Hide();
            }
            panels[panelIndex].Show();
        }

        private void getTextStrings()
        {
            btn_AdminCancel.Text = rm.GetString("btn_Cancel");
            btn_AdminNext.Text = rm.GetString("btn_Next");
            btn_AdminBack.Text = rm.GetString("btn_Back");

            lb_AdminWelcome_Title.Text = string.Format(rm.GetString("pn_AdminWelcome_Title"), setup.Title);
            lb_AdminCustomize_Title.Text = rm.GetString("pn_Customize_Title");
            lb_AdminInstall_Title.Text = rm.GetString("pn_Install_Title");

            lb_AdminWelcome.Text = string.Format(rm.GetString("lb_AdminWelcome"), setup.Title);

            lb_AdminCustomize_Title.Text = rm.GetString("pn_Customize_Title");
            lb_adminCustomizeDesc.Text = rm.GetString("lb_adminCustomizeDesc");
            lb_NetworkLocation.Text = rm.GetString("lb_NetworkLocation");
            lb_admin_view.Text = rm.GetString("lb_admin_view");
            cb_content.Text = rm.GetString("cb_content");
            cb_32bit.Text = rm.GetString("cb_32bit");
            cb_64bit.Text = rm.GetString("cb_64bit");
            // Menu items are found by their designer Name key, so renaming those items in the
            // designer would break this lookup.
            contextMenuStrip.Items[contextMenuStrip.Items.IndexOfKey("resetPaths")].Text = rm.GetString("cm_resetPaths");
            contextMenuStrip.Items[contextMenuStrip.Items.IndexOfKey("batchfileSettingsToolStripMenuItem")].Text = rm.GetString("batchfileSettings");
            cb_batchFiles.Text = rm.GetString("cb_batchFiles");
            btn_resetFolder.Text = rm.GetString("btn_resetFolder");
            btn_batchOptions.Text = rm.GetString("btn_batchOptions");
        }

        #endregion

        #region ui admin selections

        /// <summary>
        /// Rows are added in groups, x86-only then x64-only then universal packages, each tagged
        /// with the platform key that viewPlatforms filters on. All rows are added to the panel
        /// once and are later only shown, hidden and moved.
        /// </summary>
        private void createAdminSelections()
        {
            selections = new List<AdminSelection>();
            foreach (MSIPackage package in setup.GetPackagesForPlatform("x86exclusive"))
            {
                selections.Add(new AdminSelection(package, rm, "x86"));
            }
            foreach (MSIPackage package in setup.GetPackagesForPlatform("x64exclusive"))
            {
                selections.Add(new AdminSelection(package, rm, "x64"));
            }
            foreach (MSIPackage package in setup.GetPackagesForPlatform("uni"))
            {
                selections.Add(new AdminSelection(package, rm, "uni"));
            }

            foreach (AdminSelection selection in selections)
            {
                pn_AdminSelections.Controls.Add(selection.SelectionPanel);
            }

            updateSelectionList();
        }

        /// <summary>
        /// Rows for the platforms in viewPlatforms are stacked 60 pixels apart starting at y = 3,
        /// and the rest are hidden; with x86 off and three other rows visible they sit at 3, 63 and
        /// 123. Scrolling back to the top first is needed because locations in an AutoScroll panel
        /// count from the scrolled origin.
        /// </summary>
        private void updateSelectionList()
        {
            pn_AdminSelections.AutoScrollPosition = new Point(0, 0);
            int y = 3;
            foreach (AdminSelection sel in selections)
            {
                if (viewPlatforms.Contains(sel.Platform))
                {
                    sel.SetLocation(y);
                    sel.Show();
                    y += 60;
                }
                else
                {
                    sel.Hide();
                }
            }
        }

        #endregion

        #region ui general eventhandling

        private void btn_AdminBack_Click(object sender, EventArgs e)
        {
            panelIndex--;
            if (panelIndex <= 0)
            {
                panelIndex = 0;
            }

            updatePanels();
        }

        /// <summary>
        /// On the install panel, Next starts the install instead of moving on; otherwise the index
        /// goes forward but stops at the last panel.
        /// </summary>
        private void btn_AdminNext_Click(object sender, EventArgs e)
        {
            if (pn_AdminInstall.Visible)
            {
                startInstallSequence();
            }
            else
            {
                panelIndex++;
                if (panelIndex > panels.Count - 1)
                {
                    panelIndex = panels.Count - 1;
                }

                updatePanels();
            }
        }

        /// <summary>
        /// The button's text tells the states apart. After the install it reads Finish and closes
        /// the log, opens a file and disposes the form. Before that it asks for confirmation: while
        /// pb_Complete is visible (an install is running) it cancels setup and reports it,
        /// otherwise it disposes the form.
        /// </summary>
        private void btn_AdminCancel_Click(object sender, EventArgs e)
        {
            if (btn_AdminCancel.Text == rm.GetString("btn_Finish"))
            {
                setup.InstallLog.Dispose();
                setup.OpenFile();
                this.Dispose();
            }
            else
            {
                DialogResult result = MessageBox.Show(rm.GetString("Cancel_Text"), "", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

                if (result == DialogResult.Yes)
                {
                    if (pb_Complete.Visible)
                    {
                        setup.Cancel();
                        MessageBox.Show(String.Format(rm.GetString("msg_Canceled_Text"), setup.Title), rm.GetString("msg_Canceled_Title"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                    {
                        this.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// The null checks let the handler run without effect if it fires before the buttons exist;
        /// leaving the welcome panel turns Back on.
        /// </summary>
        private void pn_AdminWelcome_VisibleChanged(object sender, EventArgs e)
        {
            if (pn_AdminWelcome.Visible)
            {
                if (btn_AdminBack != null)
                {
                    btn_AdminBack.Enabled = false;
                    btn_AdminNext.Enabled = true;
                }
            }
            else 
            {
                if (btn_AdminBack != null)
                    btn_AdminBack.Enabled = true;
            }
        }

        private void pn_AdminCustomize_VisibleChanged(object sender, EventArgs e)
        {
            if (pn_AdminCustomize.Visible && btn_AdminNext != null)
            {
                showCustomize();
            }
        }

        /// <summary>
        /// Next stays disabled on the customize panel until a location is set, and setTargetPaths
        /// turns it back on once a path passes Util.IsValidFilePath.
        /// </summary>
        private void showCustomize()
        {
            if (string.IsNullOrEmpty(tb_NetworkLocation.Text))
                btn_AdminNext.Enabled = false;

            foreach (Control c in pn_AdminCustomize.Controls)
            {
                c.Show();
            }
            btn_AdminCancel.Text = rm.GetString("btn_Cancel");
        }

        /// <summary>
        /// Hooks disk-change prompts for every medium, marks each queued package for admin install
        /// and splits the 1000-unit overall bar evenly. For example, 3 packages give a step of 333,
        /// so the bar tops out at 999. With no packages the step is 0.
        /// </summary>
        private void startInstallSequence()
        {
            foreach (Media media in setup.Config.Media)
            {
                media.DiskChange += new diskChange(media_DiskChange);
            }

            foreach (MSIPackage package in packagesToExecute.Packages("all"))
            {
                package.SetRequest(Request.adminInstall);
            }
            
            int packageCount = packagesToExecute.Packages("all").Count;
            if (packageCount > 0)
            {
                progressIncStep = pb_Complete.Maximum / packageCount;
            }
            else
            {
                progressIncStep = 0;
            }

            // Next and Back are hidden for the whole run, and the row bars and overall bar are
            // shown only for its duration.
            btn_AdminNext.Hide();
            btn_AdminBack.Hide();
            pb_Complete.Show();
            foreach (Control c in pn_installationList.Controls)
            {
                if (c is ProgressBar)
                {
                    c.Show();
                }
            }

            setup.MsiStatusUpdate += new msiStatus(package_MsiStatusUpdate);
            // The steps after this call (hiding the bars, writing batch files, switching to
            // Finish) run once it has returned.
            setup.RunAdminInstallationSequence(packagesToExecute);

            pb_Complete.Hide();
            foreach (Control c in pn_installationList.Controls)
            {
                if (c is ProgressBar)
                {
                    c.Hide();
                }
            }

            installBatchFile.TargetPath = networkLocation;
            advertiseBatchFile.TargetPath = networkLocation;

            // Only packages whose Request reached done are listed, each as its admin target folder
            // joined with the package file name; both batch files get the same list and library
            // managers.
            if (cb_batchFiles.Checked)
            {
                List<string> paths = new List<string>();
                foreach (MSIPackage package in packagesToExecute.Packages("all"))
                {
                    if (package.Request == Request.done)
                    {
                        paths.Add(Path.Combine(package.AdminTargetPath, Path.GetFileName(package.PackageFile)));
                    }
                }

                installBatchFile.Create(paths, packagesToExecute.LibraryManagers);
                advertiseBatchFile.Create(paths, packagesToExecute.LibraryManagers);
            }

            btn_AdminCancel.Text = rm.GetString("btn_Finish");
            btn_AdminNext.Enabled = false;
            btn_AdminBack.Enabled = false;

        }

        /// <summary>
        /// The overall bar is set to the start of this package's share before the count goes up,
        /// e.g. with a step of 250 the third package starts at 500. The name label and the bar
        /// share the package Name, so matching by control type picks the bar, and the label is
        /// matched only by its "-status" suffix.
        /// </summary>
        private void setup_NextPackage(WindowsInstallerPackage package, ICustomizable runningGroup)
        {
            pb_Complete.Value = progressCount * progressIncStep;
            progressCount++;

            foreach (Control c in pn_installationList.Controls)
            {
                if (c is ProgressBar)
                {
                    if (c.Name == package.Name)
                    {
                        pb_currentProgress = c as ProgressBar;
                    }
                }
                else if (c is Label)
                {
                    if (c.Name == package.Name + "-status")
                    {
                        lb_currentStatus = c as Label;
                    }
                }
            }

            // Brings the running row into view in the scrolling list and redraws it before the
            // handlers attach.
            pn_installationList.ScrollControlIntoView(pb_currentProgress);
            pn_installationList.Refresh();

            package.NewMsiMessage += new msiMessage(package_NewMsiMessage);
            package.PackageStatusUpdate += new msiStatus(package_MsiStatusUpdate);
            package.MsiProgessUpdate += new msiProgress(package_MsiProgessUpdate);
            package.ReportError += new msiError(package_ReportError);
        }

        /// <summary>
        /// The dialog opens at the current location. Accepting sets the text box and applies the
        /// path at once, without waiting for the box's Leave event.
        /// </summary>
        private void btn_NetworkLocationBrowse_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog browser = new FolderBrowserDialog();
            browser.Description = rm.GetString("NetworkLocationBrowser_text");
            browser.SelectedPath = networkLocation;
            if (browser.ShowDialog() == DialogResult.OK)
            {
                tb_NetworkLocation.Text = browser.SelectedPath;
                setTargetPaths(browser.SelectedPath);
            }
            browser.Dispose();
        }

        /// <summary>
        /// Each platform checkbox adds or removes its key in viewPlatforms, guarded so the list
        /// never holds duplicates, and then re-lays out the rows.
        /// </summary>
        private void cb_content_CheckedChanged(object sender, EventArgs e)
        {
            if (cb_content.Checked)
            {
                if (!viewPlatforms.Contains("uni"))
                    viewPlatforms.Add("uni");
            }
            else
            {
                if (viewPlatforms.Contains("uni"))
                    viewPlatforms.Remove("uni");
            }
            updateSelectionList();
        }

        private void cb_64bit_CheckedChanged(object sender, EventArgs e)
        {
            if (cb_64bit.Checked)
            {
                if (!viewPlatforms.Contains("x64"))
                    viewPlatforms.Add("x64");
            }
            else
            {
                if (viewPlatforms.Contains("x64"))
                    viewPlatforms.Remove("x64");
            }
            updateSelectionList();
        }

        private void cb_32bit_CheckedChanged(object sender, EventArgs e)
        {
            if (cb_32bit.Checked)
            {
                if (!viewPlatforms.Contains("x86"))
                    viewPlatforms.Add("x86");
            }
            else
            {
                if (viewPlatforms.Contains("x86"))
                    viewPlatforms.Remove("x86");
            }
            updateSelectionList();
        }

        /// <summary>
        /// Taking focus when the mouse enters lets the mouse wheel scroll this panel.
        /// </summary>
        private void pn_AdminSelections_MouseEnter(object sender, EventArgs e)
        {
            pn_AdminSelections.Focus();
        }

        /// <summary>
        /// Only the first and last characters are checked. A leading space empties the box, and an
        /// invalid path character typed at the end is removed with the caret put back at the end.
        /// Setting Text raises this handler again, but the new text passes both checks, so it
        /// stops.
        /// </summary>
        private void tb_NetworkLocation_TextChanged(object sender, EventArgs e)
        {
            if (tb_NetworkLocation.Text.Length > 0)
            {
                int index = tb_NetworkLocation.Text.Length - 1;

                if (tb_NetworkLocation.Text[0] == ' ')
                {
                    tb_NetworkLocation.Text = "";
                }
                else if (Path.GetInvalidPathChars().Contains(tb_NetworkLocation.Text[index]))
                {
                    tb_NetworkLocation.Text = tb_NetworkLocation.Text.Remove(index);
                    tb_NetworkLocation.SelectionStart = index;
                }
            }
        }

        /// <summary>
        /// Leaving the box is what applies a typed path; KeyDown moves focus away on Return or
        /// Escape so that this runs.
        /// </summary>
        private void tb_NetworkLocation_Leave(object sender, EventArgs e)
        {
            setTargetPaths(tb_NetworkLocation.Text);
        }

        /// <summary>
        /// An invalid path changes nothing, so Next stays disabled and the last good location
        /// remains in use. A valid one becomes the location and is passed to every selection with
        /// false, where resetPaths_Click passes true.
        /// </summary>
        private void setTargetPaths(string path)
        {
            if (Util.IsValidFilePath(path))
            {
                btn_AdminNext.Enabled = true;
                networkLocation = path;
                foreach (AdminSelection selection in selections)
                {
                    selection.SetPath(networkLocation, false);
                }
            }
        }

        /// <summary>
        /// Moving focus to the label makes the text box raise Leave, which applies the path.
        /// </summary>
        private void tb_NetworkLocation_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Return)
            {
                lb_NetworkLocation.Focus();
                Cursor.Show();
            }
            else if (e.KeyData == Keys.Escape)
            {
                lb_NetworkLocation.Focus();
                Cursor.Show();
            }
        }

        /// <summary>
        /// Passes the current location to every selection with the flag set to true.
        /// </summary>
        private void resetPaths_Click(object sender, EventArgs e)
        {
            foreach (AdminSelection selection in selections)
            {
                selection.SetPath(networkLocation, true);
            }
        }

        /// <summary>
        /// Entering the install panel rebuilds the list from the current selections and relabels
        /// Next as Install; leaving restores the Next label.
        /// </summary>
        private void pn_AdminInstall_VisibleChanged(object sender, EventArgs e)
        {
            if (pn_AdminInstall.Visible)
            {
                createExecuteList();
                if (btn_AdminNext != null && rm != null)
                    btn_AdminNext.Text = rm.GetString("btn_Install");
            }
            else if (btn_AdminNext != null && rm != null)
            {
                btn_AdminNext.Text = rm.GetString("btn_Next");
            }
        }

        private void createExecuteList()
        {
            packagesToExecute = new MSIGroup("adminInstallations", "all");

            // The install list is rebuilt each time the install panel is shown, so it reflects the
            // current selections.
            // A copy is walked: each Dispose removes the control from the panel.
            foreach (Control c in pn_installationList.Controls.Cast<Control>().ToList())
            {
                c.Dispose();
            }

            pn_installationList.Controls.Clear();

            // Rows are 25 pixels apart starting at y = 10: name at x = 20, a hidden bar 3 pixels
            // lower at x = 300 and a status label at x = 520. The status label's name is the
            // package Name plus "-status", which setup_NextPackage looks up.
            int y = 10;

            foreach (AdminSelection sel in selectionsToExecute)
            {
                Label lb_name = new Label();
                lb_name.AutoSize = true;
                lb_name.Location = new Point(20, y);
                lb_name.Name = sel.Package.Name;
                lb_name.Text = sel.Package.Name;
                lb_name.MaximumSize = new Size(280, 30);
                pn_installationList.Controls.Add(lb_name);

                ProgressBar pb = new ProgressBar();
                pb.Location = new Point(300, y + 3);
                pb.Name = sel.Package.Name;
                pb.Size = new Size(212, 10);
                pb.Visible = false;
                pn_installationList.Controls.Add(pb);

                Label lb_status = new Label();
                lb_status.AutoSize = true;
                lb_status.Location = new Point(520, y);
                lb_status.Name = sel.Package.Name + "-status";
                lb_status.Text = rm.GetString("todoInstall");
                pn_installationList.Controls.Add(lb_status);

                packagesToExecute.AddPackage(sel.Package);
                // The target path is copied from the selection now, so later path edits take
                // effect only when the panel is shown again.
                sel.Package.AdminTargetPath = sel.TargetPath;

                y += 25;
                

            }
        }

        /// <summary>
        /// A new list is built on each read, holding the selections with Execute set in their
        /// original order.
        /// </summary>
        private List<AdminSelection> selectionsToExecute
        {
            get
            {
                List<AdminSelection> execute = new List<AdminSelection>();
                foreach (AdminSelection selection in selections)
                {
                    if (selection.Execute)
                    {
                        execute.Add(selection);
                    }
                }
                return execute;
            }
        }

        private void pn_installationList_MouseEnter(object sender, EventArgs e)
        {
            pn_installationList.Focus();
        }

        #endregion

        #region msi installer


        /// <summary>
        /// Returns true only when the user confirms the disk change. Cancel goes through the Cancel
        /// button, so the user still gets the confirmation prompt; any other result also returns
        /// false.
        /// </summary>
        private bool media_DiskChange(string volumeLabel, string packageName, string driveLetter, BitmapImage diskPicture)
        {
            // ConfigLoader loads the disk pictures from files, so the form's Bitmap is read from the
            // same file.
            DiskChange_Form form = new DiskChange_Form(rm, packageName, volumeLabel, driveLetter, diskPicture == null ? null : new Bitmap(diskPicture.UriSource.LocalPath));
            form.ShowDialog(this);
            DialogResult result = form.Result;
            form.Dispose();
            if (result == DialogResult.OK)
            {
                return true;
            }
            else if (result == DialogResult.Cancel)
            {
                btn_AdminCancel.PerformClick();
            }
            return false;
        }

        /// <summary>
        /// With several sentences, only the text after the last separator is kept; the fixed +2
        /// skips the separator, which is two characters long in both its forms. '&gt;' characters
        /// become spaces, and an empty result leaves the label unchanged.
        /// </summary>
        private void package_NewMsiMessage(string message)
        {
            if (message != null)
            {
                if (message.Contains(messageSplit))
                    message = message.Substring(message.LastIndexOf(messageSplit) + 2);
                message = message.Replace('>', ' ');
                if (message != "")
                {
                    lb_currentStatus.Text = message;
                }
            }
        }

        /// <summary>
        /// messages[1] picks the kind of update and messages[3] carries the number. With "0" and
        /// messages[7] "1", the row bar resets: Maximum 50000 and step 250 give factor 200 and
        /// minProgress 500. "1" grows Maximum and recomputes both. "2" adds ticks; five ticks of
        /// 100 reach 500, which adds 500 to the row bar and 500 / 200 = 2 to the overall bar. Both
        /// bars are bounded by their Maximum.
        /// </summary>
        private void package_MsiProgessUpdate(string[] messages)
        {
            switch (messages[1])
            {
                case "0":
                    pb_currentProgress.Maximum = Convert.ToInt32(messages[3]);
                    if (messages[7] == "1")
                    {
                        pb_currentProgress.Value = 0;
                        progressInc = 0;
                        // A reset moves the overall bar back to the start of the current package's
                        // share, discarding what earlier passes of this package added.
                        pb_Complete.Value = ((progressCount - 1) * progressIncStep);
                        completeProgressFactor = pb_currentProgress.Maximum / progressIncStep;
                        minProgress = pb_currentProgress.Maximum / 100;
                        if (completeProgressFactor < 1)
                        {
                            completeProgressFactor = 1;
                        }                        
                    }
                    break;
                case "1":
                    pb_currentProgress.Maximum += Convert.ToInt32(messages[3]);
                    completeProgressFactor = pb_currentProgress.Maximum / progressIncStep;
                    minProgress = pb_currentProgress.Maximum / 200;
                    if (completeProgressFactor < 1)
                    {
                        completeProgressFactor = 1;
                    }
                    break;
                case "2":
                    if (messages[3] != "")
                    {
                        if (messages.Length > 5)
                        {
                            int inc = Convert.ToInt32(messages[3]);
                            progressInc += inc;
                            if (progressInc >= minProgress)
                            {
                                inc = progressInc;
                                progressInc = 0;
                                if ((pb_currentProgress.Maximum) >= (pb_currentProgress.Value + inc))
                                {
                                    pb_currentProgress.Value += inc;
                                }
                                if ((pb_Complete.Value + (inc / completeProgressFactor)) <= pb_Complete.Maximum)
                                {
                                    pb_Complete.Value += (inc / completeProgressFactor);
                                }
                            }
                        }
                    }
                    break;
            }
        } 
        
        /// <summary>
        /// Code 1602 closes the form without a message. Any other code uses error as a resource key
        /// for a format string filled with the package name, shows it in the row's status and pops
        /// up the message together with the error code.
        /// </summary>
        private void package_ReportError(string name, string error, string message, int errorCode)
        {
            if (errorCode == 1602) //packageError.canceled
            {
                Close();
            }
            else
            {
                string title = string.Format(rm.GetString(error), name);
                lb_currentStatus.Text = title;
                MessageBox.Show(title + "\r\n" + message + "\r\n" + rm.GetString("errorCode") + " " + errorCode.ToString(), title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Only "%statDone%" is shown, resolved by LocalizedMessages. Setting Maximum to 1 and
        /// Value to 1 fills the bar whatever range the package reported. Nothing is done before
        /// the first package has set lb_currentStatus.
        /// </summary>
        private void package_MsiStatusUpdate(string status, string actuator)
        {
            if (status == "%statDone%")
            {
                if (lb_currentStatus != null)
                {
                    pb_currentProgress.Maximum = 1;
                    pb_currentProgress.Value = pb_currentProgress.Maximum;
                    lb_currentStatus.Text = LocalizedMessages.Resolve(status);
                }
            }
        }


        #endregion

        /// <summary>
        /// The options dialog receives the two batch file objects themselves, so its edits apply to
        /// the files written after the install.
        /// </summary>
        private void batchfileOptions_Click(object sender, EventArgs e)
        {
            AdminBatchFileOptions_Form form = new AdminBatchFileOptions_Form(rm, installBatchFile, advertiseBatchFile);
            form.ShowDialog(this);
            form.Dispose();
        }

        /// <summary>
        /// Draws three light grey separators around the batch-file row and below the location box:
        /// with the designer layout they fall at y = 119, 164 and 227, running to 10 pixels short
        /// of the form width. The pen is disposed after each paint.
        /// </summary>
        private void pn_adminSettings_Paint(object sender, PaintEventArgs e)
        {
            Pen pen = new Pen(Color.LightGray, 2);
            Graphics graphics = e.Graphics;
            graphics.DrawLine(pen, new Point(0, cb_batchFiles.Location.Y - 15), new Point(this.Width - 10, cb_batchFiles.Location.Y - 15));
            graphics.DrawLine(pen, new Point(0, cb_batchFiles.Location.Y + 30), new Point(this.Width - 10, cb_batchFiles.Location.Y + 30));
            graphics.DrawLine(pen, new Point(0, tb_NetworkLocation.Location.Y + 35), new Point(this.Width - 10, tb_NetworkLocation.Location.Y + 35));
            pen.Dispose();

        }
	}
}
