/*
 * Runs a multi-page setup wizard. Every page is a panel stacked at the same spot, and only
 * visibility decides which one shows. The list `panels` holds the pages in order (Welcome,
 * License, an optional architecture page, Customize, Install, Finish), and `panelIndex` picks the
 * current one. The update panel sits outside that list. After the form is shown, a background
 * worker scans the packages. Its completion rebuilds the page list, the localized texts and the
 * package selection rows. Next, Back and the VisibleChanged handlers set the button states. On the
 * Install page, `startInstallSequence` hands control to `setup`, whose events drive the progress
 * bars and labels. When the call returns, the form moves to the Finish page. The Customize page
 * can first run a download and then rescan the packages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
namespace SetupBootstrapper
{
    public class Setup_Form : Form
    {
        /// <summary>
        /// Holds the packages, configuration, platform choice and install sequence. Nearly every
        /// handler reads it or drives it.
        /// </summary>
        private Setup setup;
        /// <summary>
        /// Resource set chosen by `setup.LangSuffix`, and the source of every visible string.
        /// `btn_Cancel_Click` also compares the Cancel button text with its "btn_Finish" string to
        /// tell Finish from Cancel.
        /// </summary>
        private ResourceManager rm;
        /// <summary>
        /// Wizard pages in display order, indexed by `panelIndex`. It is rebuilt after the package
        /// scan, because whether the License and architecture pages stay depends on what the scan
        /// found.
        /// </summary>
        private List<Panel> panels;
        /// <summary>
        /// Top Y of the first row, for both the Customize selection rows and the Finish page
        /// package list.
        /// </summary>
        private const int executeListY = 84;
        /// <summary>
        /// Character offset in the license text where the next printed page starts. `BeginPrint`
        /// resets it to zero.
        /// </summary>
        private int checkPrint;
        /// <summary>
        /// One row per main group, visible ungrouped package, visible patch and other group, in
        /// that order. It is rebuilt whenever the platform or the package set changes.
        /// </summary>
        private List<CustomSelectionForm> customSelections;
        /// <summary>
        /// Holds the process last started from a link in the license text.
        /// </summary>
        private Process p = new Process();
        /// <summary>
        /// Labels shown in the install list. `createExecuteList` refills it, and
        /// `updateExecuteList` matches its texts against the setup's execute list to place check
        /// marks.
        /// </summary>
        List<Label> executeList = new List<Label>();
        /// <summary>
        /// Share of `pb_Complete` (maximum 1000) given to each package. For example, 4 packages
        /// give 1000 / 4 = 250, and no packages gives 0.
        /// </summary>
        private int progressIncStep = 100;
        /// <summary>
        /// Number of packages started so far. `setup_NextPackage` raises it before their progress
        /// events arrive.
        /// </summary>
        private int progressCount;
        /// <summary>
        /// Position of the visible page in `panels`. Next and Back keep it between 0 and the last
        /// index.
        /// </summary>
        private int panelIndex;
        private List<PictureBox> oks;
        private ToolTip toolTip;
        /// <summary>
        /// Index of the next billboard image. `timerBillboard_Tick` wraps it back to 0.
        /// </summary>
        private int billboardInd;
        /// <summary>
        /// Window message ID registered in the constructor. `WndProc` answers this message with 1.
        /// </summary>
        private uint m_QueryCancelAutoPlayID;
        private PictureBox loadingCircle;
        /// <summary>
        /// Separator in installer messages. Only the text after its last occurrence is shown: ". "
        /// by default, or the Japanese full stop plus a space.
        /// </summary>
        private string messageSplit;
        /// <summary>
        /// Set by right-clicking Next on the Install page, then passed to
        /// `RunInstallationSequence`.
        /// </summary>
        private bool log;
        /// <summary>
        /// Divisor that turns per-package progress ticks into `pb_Complete` units. It is kept at
        /// least 1 so the division never fails.
        /// </summary>
        private int completeProgressFactor;
        /// <summary>
        /// Progress ticks collected until they reach `minProgress`, so the bars move in batches.
        /// </summary>
        private int progressInc;
        /// <summary>
        /// Smallest batch of ticks applied to the bars at once. It is derived from the current
        /// package bar's maximum.
        /// </summary>
        private int minProgress;
        private Downloader downloader;
        private BootstrapDownloader bootstrapDownloader;
        /// <summary>
        /// True when no download was taken or it did not succeed, false after a successful
        /// download.
        /// </summary>
        private bool showDownloadReadme;
        private string downloadFolder;
        /// <summary>
        /// Last download outcome. The cancel button sets Aborted, and
        /// `bootstrapDownloader_DownloadReady` then reports Aborted whatever state the downloader
        /// gives.
        /// </summary>
        private DownloadState downloadResult;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btn_Next;
        private System.Windows.Forms.Button btn_Back;
        private System.Windows.Forms.Button btn_Cancel;
        private System.Windows.Forms.PrintDialog printDialog1;
        private System.Drawing.Printing.PrintDocument printDocument1;
        private System.Windows.Forms.Label lb_OS64bit;
        private System.Windows.Forms.Panel pn_Architecture;
        private System.Windows.Forms.RadioButton rb_64bit;
        private System.Windows.Forms.RadioButton rb_32bit;
        private System.Windows.Forms.Button btn_Print;
        private System.Windows.Forms.Panel pn_Agree;
        private System.Windows.Forms.RadioButton rb_Disagree;
        private System.Windows.Forms.RadioButton rb_Agree;
        private System.Windows.Forms.Label lb_License_Desc;
        private RichTextBoxPrintCtrl rt_License;
        private System.Windows.Forms.Label lb_Install;
        private System.Windows.Forms.Label lb_Message;
        private System.Windows.Forms.ProgressBar pB_MsiProgress;
        private System.Windows.Forms.Label lb_State;
        private System.Windows.Forms.Label lb_Finish;
        private System.Windows.Forms.ProgressBar pb_Complete;
        private System.Windows.Forms.Label lb_Customize;
        private System.Windows.Forms.CheckBox cb_Allusers;
        private System.Windows.Forms.Panel pn_Welcome;
        private System.Windows.Forms.Panel pn_License_Agreement;
        private System.Windows.Forms.Panel pn_64bit;
        private System.Windows.Forms.Panel pn_Install;
        private System.Windows.Forms.Panel pn_Customize;
        private System.Windows.Forms.Label lb_Welcome;
        private System.Windows.Forms.Panel pn_Finish;
        private System.Windows.Forms.Label lb_Welcome_Title;
        private System.Windows.Forms.Label lb_License_Title;
        private System.Windows.Forms.Label lb_64bit_Title;
        private System.Windows.Forms.Label lb_Customize_Title;
        private System.Windows.Forms.Label lb_Install_Title;
        private System.Windows.Forms.Label lb_Finish_Title;
        private System.Windows.Forms.CheckBox cb_guidedActivation;
        private System.Windows.Forms.Label lb_Wait;
        private System.Windows.Forms.ProgressBar pb_Initialize;
        private System.Windows.Forms.PictureBox pb_Welcome;
        private System.Windows.Forms.PictureBox pb_Install;
        private System.Windows.Forms.Timer timerBillboard;
        private System.Windows.Forms.LinkLabel ll_openDoc;
        private System.Windows.Forms.CheckBox cb_openDoc;
        private System.Windows.Forms.Button btn_CheckUpdate;
        private System.Windows.Forms.Panel pn_update;
        private System.Windows.Forms.Label lb_Update_Title;
        private System.Windows.Forms.Label lb_update;
        private System.Windows.Forms.Button btn_browse_updt;
        private System.Windows.Forms.Label lb_searchUpdates;
        private System.Windows.Forms.Panel pn_waitForUpdates;
        private System.Windows.Forms.PictureBox pb_updateLoadingCircle;
        private System.Windows.Forms.Panel pn_update_list;
        private System.Windows.Forms.Label lb_Download;
        private System.Windows.Forms.ProgressBar pb_Download;
        private System.Windows.Forms.Button btn_cancelDownload;
        private System.Windows.Forms.Label lb_progress;
        private System.Windows.Forms.Panel pn_installationList;

        /// <summary>
        /// `InitializeComponent` must run first, because the following lines set control text and
        /// attach print handlers. `setup` must exist before `rm`, since the resource name uses its
        /// language suffix; for example, "_jpn" gives "SetupBootstrapper.Resources.Resources_jpn".
        /// </summary>
        public Setup_Form(string baseDir, ConfigLoader config)
        {
            InitializeComponent();
            setup = new Setup(baseDir, config);
            rm = new ResourceManager("SetupBootstrapper.Resources.Resources" + setup.LangSuffix, Assembly.GetExecutingAssembly());
            LocalizedMessages.Initialize(rm);
            lb_Wait.Text = rm.GetString("Progress_Descr");

            // Registers the message so `WndProc` can recognise it while the wizard runs.
            m_QueryCancelAutoPlayID = Win32.RegisterWindowMessage("QueryCancelAutoPlay");
            // Each package the install sequence starts reaches `setup_NextPackage`, which rebuilds
            // the per-package bar and labels.
            setup.NextPackage += new currentPackage(setup_NextPackage);
            printDocument1.BeginPrint += new System.Drawing.Printing.PrintEventHandler(printDocument1_BeginPrint);
            printDocument1.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(printDocument1_PrintPage);
            panelIndex = 0;
            downloadResult = DownloadState.Unknown;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Designer layout. All page panels share location 12,12 and are told apart only by
        /// visibility. The English default texts set here are replaced by `getTextStrings` once the
        /// package scan ends.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Setup_Form));
            this.btn_Next = new System.Windows.Forms.Button();
            this.btn_Back = new System.Windows.Forms.Button();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.printDialog1 = new System.Windows.Forms.PrintDialog();
            this.printDocument1 = new System.Drawing.Printing.PrintDocument();
            this.lb_Finish = new System.Windows.Forms.Label();
            this.pb_Complete = new System.Windows.Forms.ProgressBar();
            this.lb_Install = new System.Windows.Forms.Label();
            this.cb_Allusers = new System.Windows.Forms.CheckBox();
            this.lb_Customize = new System.Windows.Forms.Label();
            this.lb_OS64bit = new System.Windows.Forms.Label();
            this.pn_Architecture = new System.Windows.Forms.Panel();
            this.rb_64bit = new System.Windows.Forms.RadioButton();
            this.rb_32bit = new System.Windows.Forms.RadioButton();
            this.btn_Print = new System.Windows.Forms.Button();
            this.pn_Agree = new System.Windows.Forms.Panel();
            this.rb_Disagree = new System.Windows.Forms.RadioButton();
            this.rb_Agree = new System.Windows.Forms.RadioButton();
            this.lb_License_Desc = new System.Windows.Forms.Label();
            this.pn_Welcome = new System.Windows.Forms.Panel();
            this.ll_openDoc = new System.Windows.Forms.LinkLabel();
            this.lb_Wait = new System.Windows.Forms.Label();
            this.pb_Initialize = new System.Windows.Forms.ProgressBar();
            this.lb_Welcome_Title = new System.Windows.Forms.Label();
            this.lb_Welcome = new System.Windows.Forms.Label();
            this.pb_Welcome = new System.Windows.Forms.PictureBox();
            this.pn_License_Agreement = new System.Windows.Forms.Panel();
            this.lb_License_Title = new System.Windows.Forms.Label();
            this.rt_License = new RichTextBoxPrintCtrl();
            this.pn_64bit = new System.Windows.Forms.Panel();
            this.lb_64bit_Title = new System.Windows.Forms.Label();
            this.pn_Customize = new System.Windows.Forms.Panel();
            this.lb_progress = new System.Windows.Forms.Label();
            this.btn_cancelDownload = new System.Windows.Forms.Button();
            this.lb_Download = new System.Windows.Forms.Label();
            this.pb_Download = new System.Windows.Forms.ProgressBar();
            this.lb_Customize_Title = new System.Windows.Forms.Label();
            this.pn_Install = new System.Windows.Forms.Panel();
            this.pn_installationList = new System.Windows.Forms.Panel();
            this.pb_Install = new System.Windows.Forms.PictureBox();
            this.lb_Install_Title = new System.Windows.Forms.Label();
            this.pn_Finish = new System.Windows.Forms.Panel();
            this.cb_openDoc = new System.Windows.Forms.CheckBox();
            this.cb_guidedActivation = new System.Windows.Forms.CheckBox();
            this.lb_Finish_Title = new System.Windows.Forms.Label();
            this.timerBillboard = new System.Windows.Forms.Timer(this.components);
            this.btn_CheckUpdate = new System.Windows.Forms.Button();
            this.pn_update = new System.Windows.Forms.Panel();
            this.pn_waitForUpdates = new System.Windows.Forms.Panel();
            this.lb_searchUpdates = new System.Windows.Forms.Label();
            this.pb_updateLoadingCircle = new System.Windows.Forms.PictureBox();
            this.btn_browse_updt = new System.Windows.Forms.Button();
            this.lb_Update_Title = new System.Windows.Forms.Label();
            this.lb_update = new System.Windows.Forms.Label();
            this.pn_update_list = new System.Windows.Forms.Panel();
            this.pn_Architecture.SuspendLayout();
            this.pn_Agree.SuspendLayout();
            this.pn_Welcome.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pb_Welcome)).BeginInit();
            this.pn_License_Agreement.SuspendLayout();
            this.pn_64bit.SuspendLayout();
            this.pn_Customize.SuspendLayout();
            this.pn_Install.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pb_Install)).BeginInit();
            this.pn_Finish.SuspendLayout();
            this.pn_update.SuspendLayout();
            this.pn_waitForUpdates.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pb_updateLoadingCircle)).BeginInit();
            this.SuspendLayout();
            // 
            // btn_Next
            // 
            this.btn_Next.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_Next.Location = new System.Drawing.Point(601, 427);
            this.btn_Next.Name = "btn_Next";
            this.btn_Next.Size = new System.Drawing.Size(80, 23);
            this.btn_Next.TabIndex = 10;
            this.btn_Next.Text = "Next";
            this.btn_Next.UseVisualStyleBackColor = true;
            this.btn_Next.Click += new System.EventHandler(this.btn_Next_Click);
            this.btn_Next.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btn_Next_MouseDown);
            // 
            // btn_Back
            // 
            this.btn_Back.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_Back.Location = new System.Drawing.Point(515, 427);
            this.btn_Back.Name = "btn_Back";
            this.btn_Back.Size = new System.Drawing.Size(80, 23);
            this.btn_Back.TabIndex = 11;
            this.btn_Back.Text = "Back";
            this.btn_Back.UseVisualStyleBackColor = true;
            this.btn_Back.Click += new System.EventHandler(this.btn_Back_Click);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_Cancel.Location = new System.Drawing.Point(692, 427);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(80, 23);
            this.btn_Cancel.TabIndex = 12;
            this.btn_Cancel.Text = "Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            this.btn_Cancel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btn_Cancel_MouseDown);
            // 
            // printDialog1
            // 
            this.printDialog1.Document = this.printDocument1;
            this.printDialog1.UseEXDialog = true;
            // 
            // printDocument1
            // 
            this.printDocument1.DocumentName = "License Agreement";
            // 
            // lb_Finish
            // 
            this.lb_Finish.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb_Finish.Location = new System.Drawing.Point(30, 40);
            this.lb_Finish.Name = "lb_Finish";
            this.lb_Finish.Size = new System.Drawing.Size(696, 40);
            this.lb_Finish.TabIndex = 0;
            this.lb_Finish.Text = "All Products successfully installed.";
            // 
            // pb_Complete
            // 
            this.pb_Complete.Location = new System.Drawing.Point(30, 387);
            this.pb_Complete.Maximum = 1000;
            this.pb_Complete.Name = "pb_Complete";
            this.pb_Complete.Size = new System.Drawing.Size(696, 16);
            this.pb_Complete.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.pb_Complete.TabIndex = 5;
            // 
            // lb_Install
            // 
            this.lb_Install.AutoSize = true;
            this.lb_Install.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb_Install.Location = new System.Drawing.Point(30, 40);
            this.lb_Install.Name = "lb_Install";
            this.lb_Install.Size = new System.Drawing.Size(234, 15);
            this.lb_Install.TabIndex = 0;
            this.lb_Install.Text = "Click Install Button to begin the Installation";
            // 
            // cb_Allusers
            // 
            this.cb_Allusers.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cb_Allusers.Location = new System.Drawing.Point(33, 363);
            this.cb_Allusers.MaximumSize = new System.Drawing.Size(330, 50);
            this.cb_Allusers.Name = "cb_Allusers";
            this.cb_Allusers.Size = new System.Drawing.Size(330, 42);
            this.cb_Allusers.TabIndex = 14;
            this.cb_Allusers.Text = "Install for anyone who uses this computer (all users)";
            this.cb_Allusers.UseVisualStyleBackColor = true;
            this.cb_Allusers.CheckedChanged += new System.EventHandler(this.cb_Allusers_CheckedChanged);
            // 
            // lb_Customize
            // 
            this.lb_Customize.Location = new System.Drawing.Point(30, 40);
            this.lb_Customize.Name = "lb_Customize";
            this.lb_Customize.Size = new System.Drawing.Size(696, 40);
            this.lb_Customize.TabIndex = 1;
            this.lb_Customize.Text = "Please select the packages to be installed on your system.";
            // 
            // lb_OS64bit
            // 
            this.lb_OS64bit.AutoSize = true;
            this.lb_OS64bit.Location = new System.Drawing.Point(30, 40);
            this.lb_OS64bit.Name = "lb_OS64bit";
            this.lb_OS64bit.Size = new System.Drawing.Size(306, 60);
            this.lb_OS64bit.TabIndex = 0;
            this.lb_OS64bit.Text = "Windows 64-bit has been detected on your Computer.\r\nYou can now choose between 32-bit and 64-bit versions.\r\n\r\nWhich version of %APPTITLE% would you like to install ?";
            // 
            // pn_Architecture
            // 
            this.pn_Architecture.Controls.Add(this.rb_64bit);
            this.pn_Architecture.Controls.Add(this.rb_32bit);
            this.pn_Architecture.Location = new System.Drawing.Point(218, 152);
            this.pn_Architecture.Name = "pn_Architecture";
            this.pn_Architecture.Size = new System.Drawing.Size(324, 97);
            this.pn_Architecture.TabIndex = 3;
            // 
            // rb_64bit
            // 
            this.rb_64bit.Appearance = System.Windows.Forms.Appearance.Button;
            this.rb_64bit.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rb_64bit.Location = new System.Drawing.Point(194, 30);
            this.rb_64bit.Name = "rb_64bit";
            this.rb_64bit.Size = new System.Drawing.Size(130, 40);
            this.rb_64bit.TabIndex = 2;
            this.rb_64bit.TabStop = true;
            this.rb_64bit.Text = "64-bit Version";
            this.rb_64bit.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rb_64bit.UseVisualStyleBackColor = true;
            // 
            // rb_32bit
            // 
            this.rb_32bit.Appearance = System.Windows.Forms.Appearance.Button;
            this.rb_32bit.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rb_32bit.Location = new System.Drawing.Point(0, 30);
            this.rb_32bit.Name = "rb_32bit";
            this.rb_32bit.Size = new System.Drawing.Size(130, 40);
            this.rb_32bit.TabIndex = 1;
            this.rb_32bit.TabStop = true;
            this.rb_32bit.Text = "32-bit Version";
            this.rb_32bit.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rb_32bit.UseVisualStyleBackColor = true;
            this.rb_32bit.CheckedChanged += new System.EventHandler(this.rb_32bit_CheckedChanged);
            // 
            // btn_Print
            // 
            this.btn_Print.Image = SetupBootstrapper.Properties.Resources.PrintHS;
            this.btn_Print.Location = new System.Drawing.Point(33, 364);
            this.btn_Print.Name = "btn_Print";
            this.btn_Print.Size = new System.Drawing.Size(28, 23);
            this.btn_Print.TabIndex = 3;
            this.btn_Print.UseVisualStyleBackColor = true;
            this.btn_Print.Click += new System.EventHandler(this.btn_Print_Click);
            // 
            // pn_Agree
            // 
            this.pn_Agree.Controls.Add(this.rb_Disagree);
            this.pn_Agree.Controls.Add(this.rb_Agree);
            this.pn_Agree.Location = new System.Drawing.Point(314, 358);
            this.pn_Agree.Name = "pn_Agree";
            this.pn_Agree.Size = new System.Drawing.Size(387, 52);
            this.pn_Agree.TabIndex = 2;
            // 
            // rb_Disagree
            // 
            this.rb_Disagree.AutoSize = true;
            this.rb_Disagree.Checked = true;
            this.rb_Disagree.Location = new System.Drawing.Point(10, 29);
            this.rb_Disagree.Name = "rb_Disagree";
            this.rb_Disagree.Size = new System.Drawing.Size(294, 19);
            this.rb_Disagree.TabIndex = 3;
            this.rb_Disagree.TabStop = true;
            this.rb_Disagree.Text = "I do not accept the terms in the License Agreement";
            this.rb_Disagree.UseVisualStyleBackColor = true;
            this.rb_Disagree.CheckedChanged += new System.EventHandler(this.rb_Disagree_CheckedChanged);
            // 
            // rb_Agree
            // 
            this.rb_Agree.AutoSize = true;
            this.rb_Agree.Location = new System.Drawing.Point(10, 6);
            this.rb_Agree.Name = "rb_Agree";
            this.rb_Agree.Size = new System.Drawing.Size(256, 19);
            this.rb_Agree.TabIndex = 2;
            this.rb_Agree.Text = "I accept the terms in the License Agreement";
            this.rb_Agree.UseVisualStyleBackColor = true;
            this.rb_Agree.CheckedChanged += new System.EventHandler(this.rb_Agree_CheckedChanged);
            // 
            // lb_License_Desc
            // 
            this.lb_License_Desc.AutoSize = true;
            this.lb_License_Desc.Location = new System.Drawing.Point(30, 39);
            this.lb_License_Desc.Name = "lb_License_Desc";
            this.lb_License_Desc.Size = new System.Drawing.Size(286, 15);
            this.lb_License_Desc.TabIndex = 1;
            this.lb_License_Desc.Text = "Please read the following license agreement carefully";
            // 
            // pn_Welcome
            // 
            this.pn_Welcome.BackColor = System.Drawing.Color.Transparent;
            this.pn_Welcome.Controls.Add(this.ll_openDoc);
            this.pn_Welcome.Controls.Add(this.lb_Wait);
            this.pn_Welcome.Controls.Add(this.pb_Initialize);
            this.pn_Welcome.Controls.Add(this.lb_Welcome_Title);
            this.pn_Welcome.Controls.Add(this.lb_Welcome);
            this.pn_Welcome.Controls.Add(this.pb_Welcome);
            this.pn_Welcome.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pn_Welcome.Location = new System.Drawing.Point(12, 12);
            this.pn_Welcome.Name = "pn_Welcome";
            this.pn_Welcome.Size = new System.Drawing.Size(760, 400);
            this.pn_Welcome.TabIndex = 4;
            this.pn_Welcome.VisibleChanged += new System.EventHandler(this.pn_Welcome_VisibleChanged);
            // 
            // ll_openDoc
            // 
            this.ll_openDoc.AutoSize = true;
            this.ll_openDoc.Location = new System.Drawing.Point(30, 65);
            this.ll_openDoc.Name = "ll_openDoc";
            this.ll_openDoc.Size = new System.Drawing.Size(144, 15);
            this.ll_openDoc.TabIndex = 9;
            this.ll_openDoc.TabStop = true;
            this.ll_openDoc.Text = "Open Read Me Document";
            this.ll_openDoc.Visible = false;
            this.ll_openDoc.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ll_openDoc_LinkClicked);
            // 
            // lb_Wait
            // 
            this.lb_Wait.BackColor = System.Drawing.Color.Transparent;
            this.lb_Wait.Location = new System.Drawing.Point(190, 192);
            this.lb_Wait.Name = "lb_Wait";
            this.lb_Wait.Size = new System.Drawing.Size(479, 15);
            this.lb_Wait.TabIndex = 4;
            this.lb_Wait.Text = "Please wait while Setup is initializing...";
            this.lb_Wait.UseMnemonic = false;
            this.lb_Wait.UseWaitCursor = true;
            this.lb_Wait.Visible = false;
            // 
            // pb_Initialize
            // 
            this.pb_Initialize.Location = new System.Drawing.Point(190, 215);
            this.pb_Initialize.Name = "pb_Initialize";
            this.pb_Initialize.Size = new System.Drawing.Size(380, 15);
            this.pb_Initialize.TabIndex = 3;
            // 
            // lb_Welcome_Title
            // 
            this.lb_Welcome_Title.AutoSize = true;
            this.lb_Welcome_Title.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb_Welcome_Title.Location = new System.Drawing.Point(30, 15);
            this.lb_Welcome_Title.Name = "lb_Welcome_Title";
            this.lb_Welcome_Title.Size = new System.Drawing.Size(60, 15);
            this.lb_Welcome_Title.TabIndex = 2;
            this.lb_Welcome_Title.Text = "Welcome";
            // 
            // lb_Welcome
            // 
            this.lb_Welcome.AutoSize = true;
            this.lb_Welcome.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb_Welcome.Location = new System.Drawing.Point(30, 40);
            this.lb_Welcome.Name = "lb_Welcome";
            this.lb_Welcome.Size = new System.Drawing.Size(176, 15);
            this.lb_Welcome.TabIndex = 1;
            this.lb_Welcome.Text = "Welcome to the Setup program.";
            // 
            // pb_Welcome
            // 
            this.pb_Welcome.BackColor = System.Drawing.Color.Transparent;
            this.pb_Welcome.Image = SetupBootstrapper.Properties.Resources.welcome;
            this.pb_Welcome.Location = new System.Drawing.Point(33, 97);
            this.pb_Welcome.Name = "pb_Welcome";
            this.pb_Welcome.Size = new System.Drawing.Size(692, 302);
            this.pb_Welcome.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pb_Welcome.TabIndex = 5;
            this.pb_Welcome.TabStop = false;
            // 
            // pn_License_Agreement
            // 
            this.pn_License_Agreement.BackColor = System.Drawing.Color.Transparent;
            this.pn_License_Agreement.Controls.Add(this.lb_License_Title);
            this.pn_License_Agreement.Controls.Add(this.btn_Print);
            this.pn_License_Agreement.Controls.Add(this.lb_License_Desc);
            this.pn_License_Agreement.Controls.Add(this.pn_Agree);
            this.pn_License_Agreement.Controls.Add(this.rt_License);
            this.pn_License_Agreement.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pn_License_Agreement.Location = new System.Drawing.Point(12, 12);
            this.pn_License_Agreement.Name = "pn_License_Agreement";
            this.pn_License_Agreement.Size = new System.Drawing.Size(760, 409);
            this.pn_License_Agreement.TabIndex = 5;
            this.pn_License_Agreement.VisibleChanged += new System.EventHandler(this.pn_License_Agreement_VisibleChanged);
            // 
            // lb_License_Title
            // 
            this.lb_License_Title.AutoSize = true;
            this.lb_License_Title.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb_License_Title.Location = new System.Drawing.Point(30, 15);
            this.lb_License_Title.Name = "lb_License_Title";
            this.lb_License_Title.Size = new System.Drawing.Size(48, 15);
            this.lb_License_Title.TabIndex = 4;
            this.lb_License_Title.Text = "License";
            // 
            // rt_License
            // 
            this.rt_License.BackColor = System.Drawing.SystemColors.Window;
            this.rt_License.Location = new System.Drawing.Point(33, 55);
            this.rt_License.Name = "rt_License";
            this.rt_License.ReadOnly = true;
            this.rt_License.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.rt_License.Size = new System.Drawing.Size(693, 303);
            this.rt_License.TabIndex = 0;
            this.rt_License.Text = "";
            // 
            // pn_64bit
            // 
            this.pn_64bit.BackColor = System.Drawing.Color.Transparent;
            this.pn_64bit.Controls.Add(this.lb_64bit_Title);
            this.pn_64bit.Controls.Add(this.lb_OS64bit);
            this.pn_64bit.Controls.Add(this.pn_Architecture);
            this.pn_64bit.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pn_64bit.Location = new System.Drawing.Point(12, 12);
            this.pn_64bit.Name = "pn_64bit";
            this.pn_64bit.Size = new System.Drawing.Size(760, 400);
            this.pn_64bit.TabIndex = 5;
            // 
            // lb_64bit_Title
            // 
            this.lb_64bit_Title.AutoSize = true;
            this.lb_64bit_Title.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb_64bit_Title.Location = new System.Drawing.Point(30, 15);
            this.lb_64bit_Title.Name = "lb_64bit_Title";
            this.lb_64bit_Title.Size = new System.Drawing.Size(137, 15);
            this.lb_64bit_Title.TabIndex = 5;
            this.lb_64bit_Title.Text = "Computer Architecture";
            // 
            // pn_Customize
            // 
            this.pn_Customize.BackColor = System.Drawing.Color.Transparent;
            this.pn_Customize.Controls.Add(this.lb_progress);
            this.pn_Customize.Controls.Add(this.btn_cancelDownload);
            this.pn_Customize.Controls.Add(this.lb_Download);
            this.pn_Customize.Controls.Add(this.pb_Download);
            this.pn_Customize.Controls.Add(this.lb_Customize_Title);
            this.pn_Customize.Controls.Add(this.cb_Allusers);
            this.pn_Customize.Controls.Add(this.lb_Customize);
            this.pn_Customize.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pn_Customize.Location = new System.Drawing.Point(12, 12);
            this.pn_Customize.Name = "pn_Customize";
            this.pn_Customize.Size = new System.Drawing.Size(760, 410);
            this.pn_Customize.TabIndex = 3;
            this.pn_Customize.TabStop = true;
            this.pn_Customize.VisibleChanged += new System.EventHandler(this.pn_Customize_VisibleChanged);
            // 
            // lb_progress
            // 
            this.lb_progress.BackColor = System.Drawing.Color.Transparent;
            this.lb_progress.Location = new System.Drawing.Point(180, 234);
            this.lb_progress.Name = "lb_progress";
            this.lb_progress.Size = new System.Drawing.Size(380, 15);
            this.lb_progress.TabIndex = 18;
            this.lb_progress.Text = "progress";
            this.lb_progress.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lb_progress.UseMnemonic = false;
            this.lb_progress.UseWaitCursor = true;
            this.lb_progress.Visible = false;
            // 
            // btn_cancelDownload
            // 
            this.btn_cancelDownload.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_cancelDownload.Location = new System.Drawing.Point(297, 271);
            this.btn_cancelDownload.Name = "btn_cancelDownload";
            this.btn_cancelDownload.Size = new System.Drawing.Size(170, 23);
            this.btn_cancelDownload.TabIndex = 17;
            this.btn_cancelDownload.Text = "Cancel Download";
            this.btn_cancelDownload.UseVisualStyleBackColor = true;
            this.btn_cancelDownload.Click += new System.EventHandler(this.btn_cancelDownload_Click);
            // 
            // lb_Download
            // 
            this.lb_Download.BackColor = System.Drawing.Color.Transparent;
            this.lb_Download.Location = new System.Drawing.Point(180, 186);
            this.lb_Download.Name = "lb_Download";
            this.lb_Download.Size = new System.Drawing.Size(400, 15);
            this.lb_Download.TabIndex = 16;
            this.lb_Download.Text = "download in progress. please wait...";
            this.lb_Download.UseMnemonic = false;
            this.lb_Download.UseWaitCursor = true;
            this.lb_Download.Visible = false;
            // 
            // pb_Download
            // 
            this.pb_Download.Location = new System.Drawing.Point(180, 209);
            this.pb_Download.Name = "pb_Download";
            this.pb_Download.Size = new System.Drawing.Size(380, 15);
            this.pb_Download.TabIndex = 15;
            // 
            // lb_Customize_Title
            // 
            this.lb_Customize_Title.AutoSize = true;
            this.lb_Customize_Title.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb_Customize_Title.Location = new System.Drawing.Point(30, 15);
            this.lb_Customize_Title.Name = "lb_Customize_Title";
            this.lb_Customize_Title.Size = new System.Drawing.Size(65, 15);
            this.lb_Customize_Title.TabIndex = 6;
            this.lb_Customize_Title.Text = "Customize";
            // 
            // pn_Install
            // 
            this.pn_Install.BackColor = System.Drawing.Color.Transparent;
            this.pn_Install.Controls.Add(this.pn_installationList);
            this.pn_Install.Controls.Add(this.pb_Install);
            this.pn_Install.Controls.Add(this.lb_Install_Title);
            this.pn_Install.Controls.Add(this.pb_Complete);
            this.pn_Install.Controls.Add(this.lb_Install);
            this.pn_Install.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pn_Install.Location = new System.Drawing.Point(12, 12);
            this.pn_Install.Name = "pn_Install";
            this.pn_Install.Size = new System.Drawing.Size(760, 409);
            this.pn_Install.TabIndex = 5;
            this.pn_Install.VisibleChanged += new System.EventHandler(this.pn_Install_VisibleChanged);
            // 
            // pn_installationList
            // 
            this.pn_installationList.AutoScroll = true;
            this.pn_installationList.Location = new System.Drawing.Point(30, 65);
            this.pn_installationList.Name = "pn_installationList";
            this.pn_installationList.Size = new System.Drawing.Size(354, 261);
            this.pn_installationList.TabIndex = 9;
            this.pn_installationList.TabStop = true;
            this.pn_installationList.Scroll += new System.Windows.Forms.ScrollEventHandler(this.pn_installationList_Scroll);
            // 
            // pb_Install
            // 
            this.pb_Install.BackColor = System.Drawing.Color.Transparent;
            this.pb_Install.Image = SetupBootstrapper.Properties.Resources.install;
            this.pb_Install.Location = new System.Drawing.Point(390, 84);
            this.pb_Install.Name = "pb_Install";
            this.pb_Install.Size = new System.Drawing.Size(335, 230);
            this.pb_Install.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pb_Install.TabIndex = 8;
            this.pb_Install.TabStop = false;
            // 
            // lb_Install_Title
            // 
            this.lb_Install_Title.AutoSize = true;
            this.lb_Install_Title.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb_Install_Title.Location = new System.Drawing.Point(30, 15);
            this.lb_Install_Title.Name = "lb_Install_Title";
            this.lb_Install_Title.Size = new System.Drawing.Size(40, 15);
            this.lb_Install_Title.TabIndex = 7;
            this.lb_Install_Title.Text = "Install";
            // 
            // pn_Finish
            // 
            this.pn_Finish.BackColor = System.Drawing.Color.Transparent;
            this.pn_Finish.Controls.Add(this.cb_openDoc);
            this.pn_Finish.Controls.Add(this.cb_guidedActivation);
            this.pn_Finish.Controls.Add(this.lb_Finish_Title);
            this.pn_Finish.Controls.Add(this.lb_Finish);
            this.pn_Finish.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pn_Finish.Location = new System.Drawing.Point(12, 12);
            this.pn_Finish.Name = "pn_Finish";
            this.pn_Finish.Size = new System.Drawing.Size(760, 400);
            this.pn_Finish.TabIndex = 5;
            this.pn_Finish.Visible = false;
            this.pn_Finish.VisibleChanged += new System.EventHandler(this.pn_Finish_VisibleChanged);
            // 
            // cb_openDoc
            // 
            this.cb_openDoc.AutoSize = true;
            this.cb_openDoc.Location = new System.Drawing.Point(33, 378);
            this.cb_openDoc.Name = "cb_openDoc";
            this.cb_openDoc.Size = new System.Drawing.Size(291, 19);
            this.cb_openDoc.TabIndex = 10;
            this.cb_openDoc.Text = "Open the Read Me Document after the installation";
            this.cb_openDoc.UseVisualStyleBackColor = true;
            // 
            // cb_guidedActivation
            // 
            this.cb_guidedActivation.AutoSize = true;
            this.cb_guidedActivation.Location = new System.Drawing.Point(33, 356);
            this.cb_guidedActivation.Name = "cb_guidedActivation";
            this.cb_guidedActivation.Size = new System.Drawing.Size(330, 19);
            this.cb_guidedActivation.TabIndex = 9;
            this.cb_guidedActivation.Text = "Launch License Download Wizard to activate your License";
            this.cb_guidedActivation.UseVisualStyleBackColor = true;
            // 
            // lb_Finish_Title
            // 
            this.lb_Finish_Title.AutoSize = true;
            this.lb_Finish_Title.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb_Finish_Title.Location = new System.Drawing.Point(30, 15);
            this.lb_Finish_Title.Name = "lb_Finish_Title";
            this.lb_Finish_Title.Size = new System.Drawing.Size(38, 15);
            this.lb_Finish_Title.TabIndex = 8;
            this.lb_Finish_Title.Text = "Finish";
            // 
            // timerBillboard
            // 
            this.timerBillboard.Tick += new System.EventHandler(this.timerBillboard_Tick);
            // 
            // btn_CheckUpdate
            // 
            this.btn_CheckUpdate.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_CheckUpdate.Location = new System.Drawing.Point(42, 427);
            this.btn_CheckUpdate.Name = "btn_CheckUpdate";
            this.btn_CheckUpdate.Size = new System.Drawing.Size(111, 23);
            this.btn_CheckUpdate.TabIndex = 13;
            this.btn_CheckUpdate.Text = "Check Updates";
            this.btn_CheckUpdate.UseVisualStyleBackColor = true;
            this.btn_CheckUpdate.Visible = false;
            this.btn_CheckUpdate.Click += new System.EventHandler(this.btn_CheckUpdate_Click);
            // 
            // pn_update
            // 
            this.pn_update.BackColor = System.Drawing.Color.Transparent;
            this.pn_update.Controls.Add(this.pn_waitForUpdates);
            this.pn_update.Controls.Add(this.btn_browse_updt);
            this.pn_update.Controls.Add(this.lb_Update_Title);
            this.pn_update.Controls.Add(this.lb_update);
            this.pn_update.Controls.Add(this.pn_update_list);
            this.pn_update.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pn_update.Location = new System.Drawing.Point(12, 12);
            this.pn_update.Name = "pn_update";
            this.pn_update.Size = new System.Drawing.Size(760, 410);
            this.pn_update.TabIndex = 15;
            this.pn_update.TabStop = true;
            this.pn_update.Visible = false;
            this.pn_update.VisibleChanged += new System.EventHandler(this.pn_update_VisibleChanged);
            // 
            // pn_waitForUpdates
            // 
            this.pn_waitForUpdates.Controls.Add(this.lb_searchUpdates);
            this.pn_waitForUpdates.Controls.Add(this.pb_updateLoadingCircle);
            this.pn_waitForUpdates.Location = new System.Drawing.Point(265, 181);
            this.pn_waitForUpdates.Name = "pn_waitForUpdates";
            this.pn_waitForUpdates.Size = new System.Drawing.Size(230, 49);
            this.pn_waitForUpdates.TabIndex = 17;
            this.pn_waitForUpdates.Visible = false;
            // 
            // lb_searchUpdates
            // 
            this.lb_searchUpdates.AutoSize = true;
            this.lb_searchUpdates.Location = new System.Drawing.Point(73, 18);
            this.lb_searchUpdates.Name = "lb_searchUpdates";
            this.lb_searchUpdates.Size = new System.Drawing.Size(112, 15);
            this.lb_searchUpdates.TabIndex = 15;
            this.lb_searchUpdates.Text = "searching updates...";
            // 
            // pb_updateLoadingCircle
            // 
            this.pb_updateLoadingCircle.Image = SetupBootstrapper.Properties.Resources.load_circle;
            this.pb_updateLoadingCircle.Location = new System.Drawing.Point(47, 16);
            this.pb_updateLoadingCircle.Name = "pb_updateLoadingCircle";
            this.pb_updateLoadingCircle.Size = new System.Drawing.Size(20, 20);
            this.pb_updateLoadingCircle.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_updateLoadingCircle.TabIndex = 16;
            this.pb_updateLoadingCircle.TabStop = false;
            // 
            // btn_browse_updt
            // 
            this.btn_browse_updt.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_browse_updt.Location = new System.Drawing.Point(30, 372);
            this.btn_browse_updt.Name = "btn_browse_updt";
            this.btn_browse_updt.Size = new System.Drawing.Size(111, 23);
            this.btn_browse_updt.TabIndex = 14;
            this.btn_browse_updt.Text = "Browse Updates";
            this.btn_browse_updt.UseVisualStyleBackColor = true;
            this.btn_browse_updt.Click += new System.EventHandler(this.btn_browse_updt_Click);
            // 
            // lb_Update_Title
            // 
            this.lb_Update_Title.AutoSize = true;
            this.lb_Update_Title.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb_Update_Title.Location = new System.Drawing.Point(30, 15);
            this.lb_Update_Title.Name = "lb_Update_Title";
            this.lb_Update_Title.Size = new System.Drawing.Size(48, 15);
            this.lb_Update_Title.TabIndex = 6;
            this.lb_Update_Title.Text = "Update";
            // 
            // lb_update
            // 
            this.lb_update.Location = new System.Drawing.Point(30, 40);
            this.lb_update.Name = "lb_update";
            this.lb_update.Size = new System.Drawing.Size(696, 40);
            this.lb_update.TabIndex = 1;
            this.lb_update.Text = "update installations";
            // 
            // pn_update_list
            // 
            this.pn_update_list.AutoScroll = true;
            this.pn_update_list.Location = new System.Drawing.Point(33, 83);
            this.pn_update_list.Name = "pn_update_list";
            this.pn_update_list.Size = new System.Drawing.Size(693, 283);
            this.pn_update_list.TabIndex = 18;
            this.pn_update_list.Scroll += new System.Windows.Forms.ScrollEventHandler(this.pn_update_list_Scroll);
            // 
            // Setup_Form
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.BackgroundImage = SetupBootstrapper.Properties.Resources.background;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ClientSize = new System.Drawing.Size(784, 462);
            this.Controls.Add(this.btn_CheckUpdate);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btn_Back);
            this.Controls.Add(this.btn_Next);
            this.Controls.Add(this.pn_Customize);
            this.Controls.Add(this.pn_Finish);
            this.Controls.Add(this.pn_Install);
            this.Controls.Add(this.pn_License_Agreement);
            this.Controls.Add(this.pn_Welcome);
            this.Controls.Add(this.pn_64bit);
            this.Controls.Add(this.pn_update);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ForeColor = System.Drawing.Color.Black;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Setup_Form";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Cytador Setup";
            this.Load += new System.EventHandler(this.Setup_Form_Load);
            this.Shown += new System.EventHandler(this.Setup_Form_Shown);
            this.pn_Architecture.ResumeLayout(false);
            this.pn_Agree.ResumeLayout(false);
            this.pn_Agree.PerformLayout();
            this.pn_Welcome.ResumeLayout(false);
            this.pn_Welcome.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pb_Welcome)).EndInit();
            this.pn_License_Agreement.ResumeLayout(false);
            this.pn_License_Agreement.PerformLayout();
            this.pn_64bit.ResumeLayout(false);
            this.pn_64bit.PerformLayout();
            this.pn_Customize.ResumeLayout(false);
            this.pn_Customize.PerformLayout();
            this.pn_Install.ResumeLayout(false);
            this.pn_Install.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pb_Install)).EndInit();
            this.pn_Finish.ResumeLayout(false);
            this.pn_Finish.PerformLayout();
            this.pn_update.ResumeLayout(false);
            this.pn_update.PerformLayout();
            this.pn_waitForUpdates.ResumeLayout(false);
            this.pn_waitForUpdates.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pb_updateLoadingCircle)).EndInit();
            this.ResumeLayout(false);
        }
        /// <summary>
        /// Before the scan ends, only the wait label and initialization bar show. The buttons stay
        /// hidden until the completion handler in `Setup_Form_Shown` shows them.
        /// </summary>
        private void Setup_Form_Load(object sender, EventArgs e)
        {
            lb_Wait.Show();
            pb_Welcome.Hide();
            lb_Welcome_Title.Hide();
            lb_Welcome.Hide();
            btn_Back.Hide();
            btn_Next.Hide();
            btn_Cancel.Hide();
            cb_openDoc.Hide();
            lb_Download.Hide();
            pb_Download.Hide();
            lb_progress.Hide();
            initTooltip();
            if (setup.Config.SetupTitle != null)
            {
                this.Text = setup.Config.SetupTitle + " " + rm.GetString("SetupString");
            }
            else
            {
                this.Text = "Cytador " + rm.GetString("SetupString");
            }
            // On a 32-bit Windows the architecture page is disposed before the first page list is
            // built, so it never takes part in navigation.
            if (!setup.Win64)
            {
                pn_64bit.Dispose();
            }
            loadExternalBitmaps();
            // First page list, built before any packages are known. `panelIndex` is 0, so the
            // Welcome page is the one shown.
            panels = getPanels();
            updatePanels();
            pb_Complete.Hide();
            cb_Allusers.Hide();
            messageSplit = ". ";
            // Japanese text gets its own sentence separator and a wider Next button.
            if (setup.LangSuffix == "_jpn")
            {
                messageSplit = "。 ";
                btn_Next.Width += 12;
            }
            cb_guidedActivation.Visible = false;
            btn_Back.Enabled = false;
            // The license comes from an embedded RTF resource named by the language suffix. For
            // example, "_jpn" reads "SetupBootstrapper.Resources.License_jpn.rtf".
            Stream licenseStream = this.GetType().Module.Assembly.GetManifestResourceStream("SetupBootstrapper.Resources.License" + setup.LangSuffix + ".rtf");
            // The using block disposes the stream once `LoadFile` has read it.
            using (licenseStream) { rt_License.LoadFile(licenseStream, RichTextBoxStreamType.RichText); }
            rt_License.LinkClicked += new LinkClickedEventHandler(rt_License_LinkClicked);
        }
        /// <summary>
        /// The package scan runs on a worker. `GetMsiPackages` receives the worker as its argument
        /// so it can report progress, and `ProgressChanged` puts that percentage on
        /// `pb_Initialize`.
        /// </summary>
        private void Setup_Form_Shown(Object sender, EventArgs e)
        {
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.DoWork += (object o, DoWorkEventArgs args) => { setup.GetMsiPackages(o); };
            backgroundWorker.ProgressChanged += (object o, ProgressChangedEventArgs args) => { pb_Initialize.Value = args.ProgressPercentage; };
            backgroundWorker.RunWorkerAsync();
            backgroundWorker.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs args) =>
            {
                // Rebuilds the page list now that the scan has filled `UngroupedMsiPackages`,
                // which decides whether the License and architecture pages stay.
                panels = getPanels();
                setup.SetPlatform(setup.SelectedPlatform);
                updatePanels();
                getTextStrings();
                btn_Back.Show();
                btn_Next.Show();
                btn_Cancel.Show();
                lb_Welcome_Title.Show();
                lb_Welcome.Show();
                pb_Welcome.Show();
                lb_Wait.Hide();
                pb_Initialize.Hide();
                // Builds the Customize rows for the platform applied just above.
                createCustomSelections();
                btn_Next.Focus();
                // Checks the radio button for the chosen platform and bolds it. Checking
                // `rb_32bit` raises its CheckedChanged handler, which sets the platform again and
                // rebuilds the rows.
                if (setup.SelectedPlatform == "x64")
                {
                    rb_64bit.Checked = true;
                    rb_64bit.Font = new Font("Segoe UI", 10, FontStyle.Bold);
                }
                else
                {
                    rb_32bit.Checked = true;
                    rb_32bit.Font = new Font("Segoe UI", 10, FontStyle.Bold);
                }
                // The read-me link on the Welcome page appears only when the configured install
                // document is valid.
                if (setup.Config.InstallDocument.Valid)
                {
                    ll_openDoc.Text = setup.Config.InstallDocument.Description(rm, DocumentType.button);
                    ll_openDoc.Show();
                }
                // Runs last, so that disabling Next on a failed condition is not undone by the
                // lines above.
                checkLaunchConditions();
            };
        }
        /// <summary>
        /// Images from the configuration replace the designer images only when they are present.
        /// </summary>
        private void loadExternalBitmaps()
        {
            if (setup.Config.WelcomePng != null)
            {
                pb_Welcome.Image = toBitmap(setup.Config.WelcomePng);
            }
            if (setup.Config.InstallPng != null)
            {
                pb_Install.Image = toBitmap(setup.Config.InstallPng);
            }
            if (setup.Config.BackgroundPng != null)
            {
                this.BackgroundImage = toBitmap(setup.Config.BackgroundPng);
            }
        }
        /// <summary>
        /// The configuration holds WPF images; the form shows them as System.Drawing bitmaps.
        /// </summary>
        private static Bitmap toBitmap(BitmapImage image)
        {
            // Returning null lets callers pass images that may be missing from the configuration.
            if (image == null)
            {
                return null;
            }
            // Encoding to PNG in memory is what carries the WPF image over to a GDI+ Bitmap.
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            // The stream stays open, as a Bitmap needs its stream for its whole lifetime.
            MemoryStream stream = new MemoryStream();
            encoder.Save(stream);
            return new Bitmap(stream);
        }
        /// <summary>
        /// The welcome, architecture and finish texts contain a {0} placeholder, which is filled
        /// with `setup.Title`.
        /// </summary>
        private void getTextStrings()
        {
            btn_Cancel.Text = rm.GetString("btn_Cancel");
            btn_Next.Text = rm.GetString("btn_Next");
            btn_Back.Text = rm.GetString("btn_Back");
            lb_Welcome_Title.Text = rm.GetString("pn_Welcome_Title");
            lb_License_Title.Text = rm.GetString("pn_License_Agreement_Title");
            lb_64bit_Title.Text = rm.GetString("pn_64bit_Title");
            lb_Customize_Title.Text = rm.GetString("pn_Customize_Title");
            lb_Install_Title.Text = rm.GetString("pn_Install_Title");
            lb_Finish_Title.Text = rm.GetString("pn_Finish_Title");
            lb_License_Desc.Text = rm.GetString("License_Desc");
            rb_Agree.Text = rm.GetString("rb_Agree");
            rb_Disagree.Text = rm.GetString("rb_Disagree");
            lb_Welcome.Text = string.Format(rm.GetString("lb_Welcome"), setup.Title);
            lb_OS64bit.Text = string.Format(rm.GetString("lb_OS64bit"), setup.Title);
            rb_32bit.Text = rm.GetString("rb_32bit");
            rb_64bit.Text = rm.GetString("rb_64bit");
            lb_Install.Text = rm.GetString("pn_Install_Text");
            lb_Finish.Text = string.Format(rm.GetString("lb_Finish"), setup.Title);
            lb_Customize.Text = rm.GetString("lb_Customize");
            cb_Allusers.Text = rm.GetString("cb_Allusers");
            cb_guidedActivation.Text = rm.GetString("cb_LaunchElc");
            btn_CheckUpdate.Text = rm.GetString("btn_CheckUpdate");
            lb_Update_Title.Text = rm.GetString("lb_Update_Title");
            lb_progress.Text = "";
            btn_cancelDownload.Text = rm.GetString("btn_cancelDownload");
        }
        /// <summary>
        /// Builds the page order. Before the scan `UngroupedMsiPackages` is null, so the License
        /// page is always added and the architecture page is not disposed here. After the scan, the
        /// License page stays only if ungrouped packages or groups exist, otherwise it is disposed.
        /// The architecture page is added only on 64-bit Windows with platform pairs. For example,
        /// a 64-bit system with pairs gets 6 pages, and a 32-bit system with packages gets 5.
        /// </summary>
        private List<Panel> getPanels()
        {
            List<Panel> panels = new List<Panel>();
            panels.Add(pn_Welcome);
            if(setup.UngroupedMsiPackages != null)
            {
                if (!setup.UngroupedMsiPackages.Empty || setup.Groups.Count > 0)
                {
                    panels.Add(pn_License_Agreement);
                }
                else
                {
                    pn_License_Agreement.Dispose();
                }
            }
            else
            {
                panels.Add(pn_License_Agreement);
            }
            if (setup.Win64 && setup.PlatformPairsAvailable)
            {
                panels.Add(pn_64bit);
            }
            else if (setup.UngroupedMsiPackages != null)
            {
                pn_64bit.Dispose();
            }
            panels.Add(pn_Customize);
            panels.Add(pn_Install);
            panels.Add(pn_Finish);
            return panels;
        }
        /// <summary>
        /// Hides every page and the update panel, then shows the page at `panelIndex`. Showing it
        /// raises that panel's VisibleChanged handler, which sets the buttons.
        /// </summary>
        private void updatePanels()
        {
            foreach (Panel panel in panels)
            {
                panel.Hide();
            }
            pn_update.Hide();
            panels[panelIndex].Show();
        }
        /// <summary>
        /// Removes and disposes the controls of any earlier rows, then builds new rows 20 px apart
        /// starting at `executeListY`. For example, the main group sits at 84 and the first
        /// ungrouped package at 104. Packages and patches whose file name is listed in
        /// `Config.Hidden` get no row.
        /// </summary>
        private void createCustomSelections()
        {
            if (customSelections != null)
            {
                foreach (CustomSelectionForm form in customSelections)
                {
                    foreach (Control control in  form.Controls)
                    {
                        pn_Customize.Controls.Remove(control);
                        control.Dispose();
                    }
                }
            }
            customSelections = new List<CustomSelectionForm>();
            {
                int y = executeListY;
                if (setup.MainGroup != null)
                {
                    customSelections.Add(new CustomSelectionForm(setup.MainGroup, y, rm, setup.SharedDir, toolTip, this.CreateGraphics(), setup.SelectedPlatform));
                    y += 20;
                }
                // `UngroupedMsiPackages` must be set here, so this runs only after the scan. The
                // cast reaches `PackageFile`, the name checked against the hidden list.
                foreach (ICustomizable msi in setup.UngroupedMsiPackages.Packages(setup.SelectedPlatform))
                {
                    if (!setup.Config.Hidden.Contains(Path.GetFileName(((WindowsInstallerPackage)msi).PackageFile)))
                    {
                        customSelections.Add(new CustomSelectionForm(msi, y, rm, setup.SharedDir, toolTip, this.CreateGraphics(), setup.SelectedPlatform));
                        y += 20;
                    }
                }
                foreach (MSPPackage patch in setup.MspPackages)
                {
                    if (!setup.Config.Hidden.Contains(Path.GetFileName(patch.PackageFile)))
                    {
                        customSelections.Add(new CustomSelectionForm(patch, y, rm, setup.SharedDir, toolTip, this.CreateGraphics(), setup.SelectedPlatform));
                        y += 20;
                    }
                }
                foreach (MSIGroup group in setup.Groups)
                {
                    // The main group already has the first row, so it is skipped here.
                    if (group != setup.MainGroup)
                    {
                        customSelections.Add(new CustomSelectionForm(group, y, rm, setup.SharedDir, toolTip, this.CreateGraphics(), setup.SelectedPlatform));
                        y += 20;
                    }
                }
                foreach (CustomSelectionForm form in customSelections)
                {
                    pn_Customize.Controls.AddRange(form.Controls);
                    // Each row's Show event leads to `selection_Show`, which collapses the rows
                    // marked selected.
                    form.Show += new selection(selection_Show);
                }
            }
        }
        /// <summary>
        /// The tooltip is shared with every selection row, which receives it in
        /// `createCustomSelections`.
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
            toolTip.SetToolTip(this.btn_Print, rm.GetString("print_tooltip"));
            toolTip.SetToolTip(this.btn_CheckUpdate, rm.GetString("btn_CheckUpdate_tooltip"));
        }
        /// <summary>
        /// Collapses the group box of every row that reports itself selected.
        /// </summary>
        private void selection_Show()
        {
            foreach (CustomSelectionForm customSelectionForm in customSelections)
            {
                if (customSelectionForm.IsSelected)
                {
                    customSelectionForm.GroupBoxHide();
                }
            }
        }
        /// <summary>
        /// Hooks the disk change prompt for each medium and starts the billboard rotation. It then
        /// gives each package an equal share of `pb_Complete`; for example, 1000 / 3 = 333, so
        /// integer division leaves at most 999. After `RunInstallationSequence` returns, the timer
        /// stops and the form moves to the Finish page.
        /// </summary>
        private void startInstallSequence()
        {
            foreach(Media media in setup.Config.Media)
            {
                media.DiskChange += new diskChange(media_DiskChange);
            }
            billboardInd = 0;
            timerBillboard.Enabled = true;
            timerBillboard.Start();
            {
                int packageCount = setup.PackageCount;
                if (packageCount > 0)
                {
                    progressIncStep = pb_Complete.Maximum / packageCount;
                }
                else
                {
                    progressIncStep = 0;
                }
                lb_Install.Hide();
                // Placeholder state label 16 px above the overall bar. `setup_NextPackage`
                // replaces it when the first package starts.
                lb_State = new Label();
                lb_State.AutoSize = true;
                lb_State.Location = new Point(pb_Complete.Left, pb_Complete.Top - 16);
                lb_State.Name = "lb_State";
                lb_State.Size = new System.Drawing.Size(65, 13);
                lb_State.Text = "eLicenser Control Center";

                // Status messages at the setup level use the same handler as status messages from
                // each package.
                setup.MsiStatusUpdate += new msiStatus(package_MsiStatusUpdate);

                pn_Install.Controls.Add(lb_State);
                oks = new List<PictureBox>();
                createLoadingCircle();
                btn_Next.Hide();
                btn_Back.Hide();
                pb_Complete.Show();
                setup.RunInstallationSequence(log);
                timerBillboard.Stop();
                timerBillboard.Enabled = false;
                // Moves from Install to Finish. `updatePanels` then raises the Finish handler,
                // which turns Cancel into Finish.
                ++panelIndex;
                pb_Complete.Hide();
                updatePanels();
                // Passing true indents the names and adds a state column for each entry on the
                // Finish page.
                pn_Finish.Controls.AddRange(listLabel(setup.ExecuteList(), executeListY, true).ToArray());
            }
        }
        /// <summary>
        /// The circle stays hidden until `updateExecuteList` finds the running row. Its X stays 0
        /// and only its Y follows that row.
        /// </summary>
        private void createLoadingCircle()
        {
            loadingCircle = new PictureBox();
            loadingCircle.Image = SetupBootstrapper.Properties.Resources.load_circle;
            loadingCircle.Location = new Point(0, 79);
            loadingCircle.Name = "circle";
            loadingCircle.Size = new Size(20, 20);
            loadingCircle.Hide();
            this.TabStop = false;
            pn_installationList.Controls.Add(loadingCircle);
        }
        /// <summary>
        /// Sets the overall bar to the finished packages times the step before counting the new
        /// package. For example, with step 250 and a third package, it shows 2 × 250 = 500, and
        /// then `progressCount` becomes 3. It then rebuilds the state label, a per-package bar 42
        /// px above the overall bar, and a message label 16 px above that bar. Finally it hooks
        /// this package's events and refreshes the install list marks.
        /// </summary>
        private void setup_NextPackage(MSIInstallation package, ICustomizable runningGroup)
        {
            pb_Complete.Value = progressCount * progressIncStep;
            ++progressCount;
            if (lb_State != null)
            {
                lb_State.Dispose();
            }
            lb_State = new Label();
            lb_State.AutoSize = true;
            lb_State.Location = new Point(pb_Complete.Left, pb_Complete.Top - 16);
            lb_State.Name = "lb_State";
            lb_State.Size = new Size(65, 13);
            lb_State.Text = package.Name;
            pn_Install.Controls.Add(lb_State);
            if (pB_MsiProgress != null)
            {
                pB_MsiProgress.Dispose();
            }
            pB_MsiProgress = new ProgressBar();
            pB_MsiProgress.Location = new Point(pb_Complete.Left, pb_Complete.Top - 42);
            pB_MsiProgress.Name = "pB_MsiProgress";
            pB_MsiProgress.Size = new System.Drawing.Size(696, 16);
            pB_MsiProgress.Step = 1;
            pB_MsiProgress.Value = 0;
            pB_MsiProgress.Maximum = 100;
            pn_Install.Controls.Add(pB_MsiProgress);
            if (lb_Message != null)
            {
                lb_Message.Dispose();
            }
            lb_Message = new Label();
            lb_Message.AutoSize = true;
            lb_Message.Location = new Point(pb_Complete.Left, pB_MsiProgress.Top - 16);
            lb_Message.Name = "lb_Message";
            pn_Install.Controls.Add(lb_Message);
            package.PackageStatusUpdate += new msiStatus(package_MsiStatusUpdate);
            package.NewMsiMessage += new msiMessage(package_NewMsiMessage);
            package.MsiProgessUpdate += new msiProgress(package_MsiProgessUpdate);
            package.ReportError +=new msiError(package_ReportError);
            // Moves the loading circle to the running package, or to its group, and ticks off
            // finished entries.
            updateExecuteList(executeList, package as WindowsInstallerPackage, runningGroup);
        }
        /// <summary>
        /// Copies the documents to the temp folder before showing the prompt. It returns true only
        /// on OK. On Cancel it clicks Cancel, which asks for confirmation, and then returns false;
        /// any other dialog result also returns false.
        /// </summary>
        private bool media_DiskChange(string volumeLabel, string packageName, string driveLetter, BitmapImage diskPicture)
        {
            setup.CopyDocumentsToTemp();
            DiskChange_Form media_DiskChange_Form = new DiskChange_Form(rm, packageName, volumeLabel, driveLetter, toBitmap(diskPicture));
            media_DiskChange_Form.ShowDialog(this);
            media_DiskChange_Form.Dispose();
            switch (media_DiskChange_Form.Result)
            {
                case DialogResult.OK:
                    return true;
                case DialogResult.Cancel:
                    btn_Cancel.PerformClick();
                    return false;
            }
            return false;
        }
        /// <summary>
        /// The `error` value is a resource key whose text takes the package name as {0}. Any code
        /// other than the one handled first is shown in the state label and in a message box with
        /// the details and the code.
        /// </summary>
        private void package_ReportError(string name, string error, string message, int errorCode)
        {
            if (errorCode == 1602)
            {
                // canceled by user
                this.Close();
                return;
            }
            String errorStr = string.Format(rm.GetString(error), name);
            lb_State.Text = errorStr;
            MessageBox.Show(errorStr + "\r\n" + message + "\r\n" + rm.GetString("errorCode") + " " + errorCode.ToString(), errorStr, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        /// <summary>
        /// `messages[1]` picks the kind of update, and `messages[3]` holds its number. For kind
        /// "0", when `messages[7]` is "1" the package bar resets and the overall bar returns to the
        /// start of the current package. For example, a maximum of 5000 with step 250 gives a
        /// factor of 20 and a `minProgress` of 50. Kind "1" with `messages[5]` "1" extends the
        /// maximum. Kind "2" adds ticks.
        /// </summary>
        private void package_MsiProgessUpdate(string[] messages)
        {
            int increment;
            switch (messages[1])
            {
                case "0": // Set progress bar range
                    pB_MsiProgress.Maximum = Convert.ToInt32(messages[3]);
                    if (messages[7] == "1")
                    {
                        pB_MsiProgress.Value = 0;
                        progressInc = 0;
                        // `progressCount` was already raised for this package, so `progressCount -
                        // 1` is where this package's share starts.
                        pb_Complete.Value = (progressCount - 1) * progressIncStep;
                        completeProgressFactor = pB_MsiProgress.Maximum / progressIncStep;
                        minProgress = pB_MsiProgress.Maximum / 100;
                        if (completeProgressFactor < 1) completeProgressFactor = 1;
                    }
                    break;

                case "1":
                    if (messages[5] == "1")
                    {
                        pB_MsiProgress.Maximum += Convert.ToInt32(messages[3]);
                        completeProgressFactor = pB_MsiProgress.Maximum / progressIncStep;
                        minProgress = pB_MsiProgress.Maximum / 200;
                        if (completeProgressFactor < 1) completeProgressFactor = 1;
                    }
                    break;

                case "2": //Increment program position
                    // An empty count field or too few fields means the update is ignored.
                    if (messages[3] != "" && messages.Length > 5)
                    {
                        increment = Convert.ToInt32(messages[3]);
						progressInc+=increment;
						// Leaves the switch but keeps the running sum, so small ticks still count
						// toward the next batch.
						if (progressInc < minProgress) break;
						increment = progressInc;
						progressInc = 0;
                        // The batch is added to the package bar only if it still fits below the
                        // maximum.
                        if (pB_MsiProgress.Maximum >= (pB_MsiProgress.Value + increment))
                        {
                            pB_MsiProgress.Value += (increment);
                        }

                        // Example: with a factor of 20, a batch of 60 moves the overall bar by 3.
                        // Batches that would reach 1000 are dropped, so the bar stays below its
                        // maximum.
                        if (!(pb_Complete.Value + (increment / completeProgressFactor) >= pb_Complete.Maximum))
                        {
                            pb_Complete.Value += (increment / completeProgressFactor);
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Keeps only the text after the last separator; both separators are two characters, hence
        /// the +2. For example, "Copying files. File: a.dll" becomes "File: a.dll". The '&gt;'
        /// characters become spaces, and an empty result keeps the previous text.
        /// </summary>
        private void package_NewMsiMessage(string message)
        {
            if (message != null)
            {
                if (message.Contains(messageSplit))
                    message = message.Substring(message.LastIndexOf(messageSplit) + 2);
                message = message.Replace('>', ' ');
                if(message != "")
                {
                    lb_Message.Text = message;
                }
            }
        }
        private void package_MsiStatusUpdate(string status, string name)
        {
            // The status code is mapped to localized text by `LocalizedMessages`, and the package
            // name follows it.
            lb_State.Text = LocalizedMessages.Resolve(status) +" " + name;
        }
        /// <summary>
        /// Rebuilds the install list. It disposes the old labels, then sorts the execute list into
        /// install, update, reinstall and uninstall; other requests are not listed. Each non-empty
        /// group gets an underlined heading and rows 20 px apart, starting at Y 4. For example, 2
        /// installs and 1 uninstall give a heading at 4, rows at 24 and 44, a heading at 64 and a
        /// row at 84.
        /// </summary>
        private void createExecuteList(List<Label> executeList)
        {
            int y = 4;
            foreach (Label label in executeList)
            {
                pn_installationList.Controls.Remove(label);
                label.Dispose();
            }
            executeList.Clear();
            Dictionary<string, Request> install = new Dictionary<string, Request>();
            Dictionary<string, Request> update = new Dictionary<string, Request>();
            Dictionary<string, Request> reinstall = new Dictionary<string, Request>();
            Dictionary<string, Request> uninstall = new Dictionary<string, Request>();
            // The source is a dictionary, so keys are unique and the `Add` calls below cannot
            // collide.
            foreach (KeyValuePair<string, Request> pair in setup.ExecuteList())
            {
                switch (pair.Value)
                {
                    case Request.install:
                        install.Add(pair.Key, pair.Value);
                        break;
                    case Request.update:
                        update.Add(pair.Key, pair.Value);
                        break;
                    case Request.reinstall:
                        reinstall.Add(pair.Key, pair.Value);
                        break;
                    case Request.uninstall:
                        uninstall.Add(pair.Key, pair.Value);
                        break;
                    default:
                        break;
                }
            }
            bool todo = false;
            if (install.Count > 0)
            {
                todo = true;
                Label label = new Label();
                label.Text = rm.GetString("lb_Install_PackagesToInstall");
                label.Location = new Point(0, y);
                label.Font = new Font("Segoe UI", 9, FontStyle.Underline);
                label.Size = new System.Drawing.Size(250, 20);
                label.BackColor = Color.Transparent;
                executeList.Add(label);
                y += 20;
                executeList.AddRange(listLabel(install, y, false).ToArray());
                y += install.Count * 20;
            }
            if (update.Count > 0)
            {
                todo = true;
                Label label = new Label();
                label.Text = rm.GetString("lb_Install_PackagesToUpdate");
                label.Location = new Point(0, y);
                label.Font = new Font("Segoe UI", 9, FontStyle.Underline);
                label.Size = new System.Drawing.Size(250, 20);
                label.BackColor = Color.Transparent;
                executeList.Add(label);
                y += 20;
                executeList.AddRange(listLabel(update, y, false).ToArray());
                y += update.Count * 20;
            }
            if (reinstall.Count > 0)
            {
                todo = true;
                Label label = new Label();
                label.Text = rm.GetString("lb_Install_PackagesToReinstall");
                label.Location = new Point(0, y);
                label.Font = new Font("Segoe UI", 9, FontStyle.Underline);
                label.Size = new System.Drawing.Size(250, 20);
                label.AutoSize = true;
                label.BackColor = Color.Transparent;
                executeList.Add(label);
                y += 20;
                executeList.AddRange(listLabel(reinstall, y, false).ToArray());
                y += reinstall.Count * 20;
            }
            if (uninstall.Count > 0)
            {
                todo = true;
                Label label = new Label();
                label.Text = rm.GetString("lb_Install_PackagesToUninstall");
                label.Location = new Point(0, y);
                label.Font = new Font("Segoe UI", 9, FontStyle.Underline);
                label.Size = new System.Drawing.Size(250, 20);
                label.BackColor = Color.Transparent;
                executeList.Add(label);
                y += 20;
                executeList.AddRange(listLabel(uninstall, y, false).ToArray());
                y += uninstall.Count * 20;
            }
            pn_installationList.Controls.AddRange(executeList.ToArray());
            // With nothing to do, Next is disabled. Cancel takes the Finish text, which makes
            // `btn_Cancel_Click` close the wizard instead of asking.
            if (todo)
            {
                lb_Install.Text = rm.GetString("pn_Install_Text");
                btn_Back.Enabled = true;
            }
            else
            {
                lb_Install.Text = rm.GetString("pn_Install_Nothing_Todo");
                btn_Cancel.Text = rm.GetString("btn_Finish");
                btn_Next.Enabled = false;
            }
        }
        /// <summary>
        /// Removes the old check marks, then compares each execute-list entry with each label. A
        /// label matching an entry in state done gets a check mark at X 0, 1 px above it. A label
        /// matching the running package's title, or the active group's title, gets the loading
        /// circle, and the list scrolls to it.
        /// </summary>
        private void updateExecuteList(List<Label> executeList, WindowsInstallerPackage runningPackage, ICustomizable activeICustomizable)
        {
            loadingCircle.Hide();
            foreach (PictureBox ok in oks)
            {
                pn_installationList.Controls.Remove(ok);
            }
            oks.Clear();
            foreach (KeyValuePair<string, Request> pair in setup.ExecuteList())
            {
                foreach (Label label in executeList)
                {
                    if (label.Text.Equals(pair.Key) && pair.Value == Request.done)
                    {
                        PictureBox ok = new PictureBox();
                        ok.BackColor = Color.Transparent;
                        ok.Image = SetupBootstrapper.Properties.Resources.ok;
                        ok.Location = new Point(0, label.Location.Y - 1);
                        ok.Size = new System.Drawing.Size(14, 14);
                        ok.SizeMode = PictureBoxSizeMode.Zoom;
                        ok.TabStop = false;
                        ok.BringToFront();
                        pn_installationList.Controls.Add(ok);
                        oks.Add(ok);
                    }
                    if (label.Text.Equals(runningPackage.Title) || label.Text.Equals(activeICustomizable.Title))
                    {
                        loadingCircle.Show();
                        loadingCircle.Location = new Point(loadingCircle.Location.X, label.Location.Y);
                        pn_installationList.ScrollControlIntoView(loadingCircle);
                        pn_installationList.Refresh();
                    }
                }
            }
        }
        /// <summary>
        /// Rows are 20 px apart with the name at X 20. With the state column, names move to X 30
        /// and a state label is added at X 330, named after the key, so each entry yields two
        /// labels.
        /// </summary>
        private List<Label> listLabel(Dictionary<string, Request> list, int y, bool includeState)
        {
            List<Label> labels = new List<Label>();
            foreach (KeyValuePair<string, Request> pair in list)
            {
                Label label = new Label();

                label.Text = pair.Key;
                label.Location = new Point(20, y);

                if (includeState)
                {
                    label.Location = new Point(30, y);
                }
                label.Font = new Font("Segoe UI", 9, FontStyle.Regular);
                label.Size = new System.Drawing.Size(300, 20);
                labels.Add(label);

                if (includeState)
                {
                    Label stateLabel = new Label();
                    updateStatLabel(stateLabel, pair.Value);
                    stateLabel.Name = pair.Key;
                    stateLabel.Location = new Point(330, y);
                    stateLabel.AutoSize = false;
                    stateLabel.Font = new Font("Segoe UI", 9, FontStyle.Regular);
                    stateLabel.Size = new System.Drawing.Size(200, 20);
                    stateLabel.BackColor = Color.Transparent;
                    labels.Add(stateLabel);
                }
                y += 20;
            }
            return labels;
        }
        /// <summary>
        /// Maps each request to its localized state text. Any value not listed shows the
        /// "statIgnore" text.
        /// </summary>
        private void updateStatLabel(Label label, Request request)
        {
            switch (request)
            {
                case Request.already:
                    label.Text = rm.GetString("statAlready");
                    break;
                case Request.uninstall:
                    label.Text = rm.GetString("statUninstall");
                    break;
                case Request.reinstall:
                    label.Text = rm.GetString("statReinstall");
                    break;
                case Request.update:
                    label.Text = rm.GetString("statUpdate");
                    break;
                case Request.install:
                    label.Text = rm.GetString("statInstall");
                    break;
                case Request.done:
                    label.Text = rm.GetString("statDone");
                    break;
                case Request.failure:
                    label.Text = rm.GetString("statFailure");
                    break;
                default:
                    label.Text = rm.GetString("statIgnore");
                    break;
            }
        }
        /// <summary>
        /// On the Customize page, Up and Down move between rows and are consumed, so the focused
        /// control does not also act on them.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Up && pn_Customize.Visible)
            {
                selectNextCustomSelection(true);
                return true;
            }
            if (keyData == Keys.Down && pn_Customize.Visible)
            {
                selectNextCustomSelection(false);
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
        /// <summary>
        /// Takes the last row marked selected, or 0 if none is, moves one step and wraps around.
        /// For example, with 3 rows and the third selected, Down gives 3, which wraps to 0. With
        /// none selected, Up gives -1, which wraps to the last row.
        /// </summary>
        private void selectNextCustomSelection(bool back)
        {
            // With no package rows there is nothing to move to.
            if (customSelections.Count == 0) return;
            int selectedCustomSelection = 0;
            foreach (CustomSelectionForm form in customSelections)
            {
                if (form.IsSelected)
                {
                    selectedCustomSelection = customSelections.IndexOf(form);
                }
            }
            if (back)
            {
                selectedCustomSelection--;
            }
            else
            {
                selectedCustomSelection++;
            }
            if (selectedCustomSelection > (customSelections.Count - 1))
            {
                selectedCustomSelection = 0;
            }
            else if (selectedCustomSelection < 0)
            {
                selectedCustomSelection = customSelections.Count - 1;
            }
            customSelections[selectedCustomSelection].GroupBoxShow();
        }
        /// <summary>
        /// The button acts as Finish once its text equals the btn_Finish resource. Finish opens the
        /// finish document when it is checked. The log is then disposed
        /// before OpenFile, and the form is disposed.
        /// </summary>
        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            if (btn_Cancel.Text == rm.GetString("btn_Finish"))
            {
                if(cb_openDoc.Checked)
                {
                    setup.Config.FinishDocument.Open(null);
                }
                setup.InstallLog.Dispose();
                setup.OpenFile();
                this.Dispose();
                return;
            }
            // While the update panel is open, Cancel only closes it and returns to the current
            // page.
            if (pn_update.Visible)
            {
                pn_update.Hide();
                updatePanels();
                return;
            }
            // The default button is No, so pressing Enter does not cancel.
            DialogResult dialogResult = MessageBox.Show(rm.GetString("Cancel_Text"), "",MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (dialogResult == DialogResult.Yes)
            {
                // `pb_Complete` is visible only while the install sequence runs, so cancelling
                // there is passed to `setup` instead of closing the form.
                if (pb_Complete.Visible)
                {
                    setup.Cancel();
                    MessageBox.Show(string.Format(rm.GetString("msg_Canceled_Text"), setup.Title), rm.GetString("msg_Canceled_Title"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    setup.InstallLog.Dispose();
                    this.Dispose();
                }
            }
        }
        /// <summary>
        /// A right-click on Finish offers to save the install log as a ZIP. If `PackTo` returns
        /// false, an error box follows.
        /// </summary>
        private void btn_Cancel_MouseDown(object sender, MouseEventArgs e)
        {
            if (btn_Cancel.Text == rm.GetString("btn_Finish"))
            {
                if (e.Button == MouseButtons.Right)
                {
                    SaveFileDialog dlg = new SaveFileDialog();
                    dlg.Filter = "ZIP Files|*.zip";
                    dlg.CheckPathExists = true;
                    dlg.Title = rm.GetString("saveLogDialogTitle");
                    dlg.FileName = setup.Title + " setupLog.zip";
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        if (!setup.InstallLog.PackTo(dlg.FileName))
                        {
                            MessageBox.Show(rm.GetString("saveLogMBoxMessage"), rm.GetString("saveLogMBoxMessageTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// A right-click on Install starts the sequence with logging. A Button raises Click only
        /// for the left button, so the install does not start twice.
        /// </summary>
        private void btn_Next_MouseDown(object sender, MouseEventArgs e)
        {
            if (pn_Install.Visible)
            {
                if (e.Button == MouseButtons.Right)
                {
                    log = true;
                    startInstallSequence();
                }
            }
        }
        /// <summary>
        /// On the Install page, Next starts the installation. On the update panel, it rebuilds the
        /// rows to include any patches found and returns to the current page. Otherwise it advances
        /// one page, held at the last page.
        /// </summary>
        private void btn_Next_Click(object sender, EventArgs e)
        {
            if (pn_Install.Visible)
            {
                startInstallSequence();
                return;
            }
            if (pn_update.Visible)
            {
                createCustomSelections();
                pn_update.Hide();
                updatePanels();
                return;
            }
            ++panelIndex;
            if (panelIndex > panels.Count - 1)
            {
                panelIndex = panels.Count - 1;
            }
            updatePanels();
        }
        /// <summary>
        /// Stops at the Welcome page. The Welcome handler then disables Back.
        /// </summary>
        private void btn_Back_Click(object sender, EventArgs e)
        {
            --panelIndex;
            if (panelIndex <= 0)
            {
                panelIndex = 0;
            }
            updatePanels();
        }
        private void rt_License_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            // Opens the clicked link with its default shell handler.
            p = Process.Start(e.LinkText);
        }
        /// <summary>
        /// Both radio handlers read only `rb_Agree`, so a change of either button gives the same
        /// Next state.
        /// </summary>
        private void rb_Agree_CheckedChanged(object sender, EventArgs e)
        {
            if (rb_Agree.Checked)
            {
                btn_Next.Enabled = true;
            }
            else
            {
                btn_Next.Enabled = false;
            }
        }
        private void rb_Disagree_CheckedChanged(object sender, EventArgs e)
        {
            if (rb_Agree.Checked)
            {
                btn_Next.Enabled = true;
            }
            else
            {
                btn_Next.Enabled = false;
            }
        }
        private void btn_Print_Click(object sender, EventArgs e)
        {
            // Printing starts only after the user confirms the print dialog.
            if (printDialog1.ShowDialog() == DialogResult.OK)
            {
                this.printDocument1.Print();
            }
        }
        private void printDocument1_BeginPrint(object sender, System.Drawing.Printing.PrintEventArgs e)
        {
            checkPrint = 0;
        }
        private void printDocument1_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            // `Print` returns the offset of the first character not yet printed. Pages continue
            // until that offset reaches the text length.
            checkPrint = rt_License.Print(checkPrint, rt_License.TextLength, e);
            if (checkPrint < rt_License.TextLength)
            { e.HasMorePages = true; }
            else
            { e.HasMorePages = false; }
        }
        /// <summary>
        /// Only `rb_32bit` has this handler, but a radio button raises CheckedChanged both when it
        /// is checked and when it is unchecked, so switching to 64-bit also lands here. It does
        /// nothing until the scan has set `UngroupedMsiPackages`.
        /// </summary>
        private void rb_32bit_CheckedChanged(object sender, EventArgs e)
        {
            if (setup.UngroupedMsiPackages != null)
            {
                if (rb_32bit.Checked)
                {
                    rb_32bit.Font = new Font("Segoe UI", 10, FontStyle.Bold);
                    rb_64bit.Font = new Font("Segoe UI", 10, FontStyle.Regular);
                    setup.SetPlatform("x86");
                    createCustomSelections();
                }
                else if(rb_64bit.Checked)
                {
                    rb_64bit.Font = new Font("Segoe UI", 10, FontStyle.Bold);
                    rb_32bit.Font = new Font("Segoe UI", 10, FontStyle.Regular);
                    setup.SetPlatform("x64");
                    createCustomSelections();
				}

            }
        }
        private void cb_Allusers_CheckedChanged(object sender, EventArgs e)
        {
            // Switches the install scope, then lets every row refresh its state for that scope.
            setup.SwitchUser(cb_Allusers.Checked);
            foreach (CustomSelectionForm form in customSelections)
            {
                form.UpdateContols();
            }
        }
        /// <summary>
        /// On Finish, Cancel becomes Finish and both Next and Back are disabled. The document
        /// checkbox appears only if the finish document is valid and a PDF reader is installed. It
        /// is checked by the configured default only when something was installed. The guard skips
        /// all of this while `rm` is not yet set.
        /// </summary>
        private void pn_Finish_VisibleChanged(object sender, EventArgs e)
        {
            if (pn_Finish.Visible)
            {
                if ((btn_Next != null) && (rm != null))
                {
                    btn_Cancel.Text = rm.GetString("btn_Finish");
                    btn_Next.Enabled = false;
                    btn_Back.Enabled = false;
                    if (setup.Config.FinishDocument.Valid && setup.Config.FinishDocument.PdfReaderInstalled)
                    {
                        if (setup.SomethingInstalled)
                        {
                            cb_openDoc.Checked = setup.Config.FinishDocumentChecked;
                        }
                        else
                        {
                            cb_openDoc.Checked = false;
                        }
                        cb_openDoc.Text = setup.Config.FinishDocument.Description(rm, DocumentType.checkbox);
                        cb_openDoc.Show();
                    }
                }
            }
            else
            {
                if ((btn_Next != null) && (rm != null))
                {
                    btn_Next.Text = rm.GetString("btn_Next");
                }
            }
        }
        /// <summary>
        /// Back is disabled only on the first page.
        /// </summary>
        private void pn_Welcome_VisibleChanged(object sender, EventArgs e)
        {
            if (pn_Welcome.Visible)
            {
                if (btn_Back != null)
                {
                    btn_Back.Enabled = false;
                }
            }
            else
            {
                if (btn_Back != null)
                {
                    btn_Back.Enabled = true;
                }
            }
        }
        /// <summary>
        /// `CheckOSConditions` returns an empty string when every condition holds. "!" stands for
        /// the generic localized text, and any other text is shown as it is. Next is disabled, so
        /// the wizard cannot go past the Welcome page.
        /// </summary>
        private void checkLaunchConditions()
        {
            string condition = setup.CheckOSConditions;
            if (condition != "")
            {
                pb_Welcome.Hide();
                Label label = new Label();
                label.Text = string.Format(rm.GetString("ConditionFailedText"), setup.Title);
                label.Location = new Point(30, 100);
                label.Font = new Font("Segoe UI", 9, FontStyle.Regular);
                label.BackColor = Color.Transparent;
                label.AutoSize = true;
                pn_Welcome.Controls.Add(label);

                Label conditionLabel = new Label();
                if (condition == "!")
                {
                    condition = rm.GetString("osConditionFailed");
                }
                conditionLabel.Text = condition;
                conditionLabel.Location = new Point(30, 160);
                conditionLabel.Font = new Font("Segoe UI", 9, FontStyle.Regular);
                conditionLabel.BackColor = Color.Transparent;
                conditionLabel.AutoSize = true;
                pn_Welcome.Controls.Add(conditionLabel);
                btn_Next.Enabled = false;
            }
        }
        /// <summary>
        /// Entering the License page disables Next until "agree" is checked. Leaving the page
        /// enables Next again for the following pages.
        /// </summary>
        private void pn_License_Agreement_VisibleChanged(object sender, EventArgs e)
        {
            if (pn_License_Agreement.Visible)
            {
                if ((rb_Agree != null) && (!rb_Agree.Checked))
                {
                    btn_Next.Enabled = false;
                }
            }
            else
            {
                if (btn_Next != null)
                {
                    btn_Next.Enabled = true;
                }
            }
        }
        private void pn_Install_VisibleChanged(object sender, EventArgs e)
        {
            if (pn_Install.Visible)
            {
                // Rebuilt each time the page is shown, so it reflects the latest selection
                // choices.
                createExecuteList(executeList);
                if ((btn_Next != null) && (rm != null))
                {
                    btn_Next.Text = rm.GetString("btn_Install");
                }
            }
            else
            {
                if ((btn_Next != null) && (rm != null))
                {
                    btn_Next.Text = rm.GetString("btn_Next");
                }
            }
        }
        private void pn_Customize_VisibleChanged(object sender, EventArgs e)
        {
            if (pn_Customize.Visible && btn_Next != null)
            {
                // Downloads are offered when packages can be downloaded. All panel controls are
                // hidden while the prompt and download run, and showCustomize shows them again.
                if (setup.DownloadPackagesAvailable)
                {
                    foreach (Control control in pn_Customize.Controls)
                    {
                        control.Hide();
                    }
                    checkDownloads();
                }
                else
                {
                    showCustomize();
                }
            }
            else
            {
                // Leaving Customize hides its all-users box and the update button.
                cb_Allusers.Hide();
                btn_CheckUpdate.Hide();
            }
        }
        private void showCustomize()
        {
            btn_Back.Enabled = true;
            btn_Cancel.Enabled = true;
            btn_Next.Enabled = true;

            foreach (Control control in pn_Customize.Controls)
            {
                control.Show();
            }

            // The loop above also showed the download widgets, so they are hidden again here.
            lb_Download.Hide();
            lb_progress.Hide();
            pb_Download.Hide();
            btn_cancelDownload.Hide();
            btn_Next.Enabled = true;
            btn_Cancel.Text = rm.GetString("btn_Cancel");


            // The all-users box is hidden when nothing can be installed or when the configuration
            // asks for it to be hidden.
            if ((setup.UngroupedMsiPackages.Empty && setup.Groups.Count == 0) || setup.Config.HideAllusersCB)
            {
                cb_Allusers.Hide();
            }
            else
            {
                cb_Allusers.Show();
            }
            if (customSelections != null)
            {
                foreach (CustomSelectionForm form in customSelections)
                {
                    form.UpdateContols();
                }
                // Opens the first row so the Up and Down keys have a starting point.
                if (customSelections.Count > 0 && customSelections[0] != null)
                {
                    customSelections[0].GroupBoxShow();
                }
            }
        }
        /// <summary>
        /// The download runs only if the user accepts. Declining marks the read-me flag and shows
        /// the page without downloading.
        /// </summary>
        private void checkDownloads()
        {
            DialogResult result = MessageBox.Show(rm.GetString("mbox_DownloadAvailableText"), rm.GetString("mbox_DownloadAvailableCaption"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (result == DialogResult.OK)
            {
                startDownload();
            }
            else
            {
                showDownloadReadme = true;
                showCustomize();
            }
        }
        /// <summary>
        /// Disables the navigation buttons while the download runs; `showCustomize` re-enables them
        /// after the rescan. Without a connection, Retry calls this method again and Cancel shows
        /// the page without a download.
        /// </summary>
        private void startDownload()
        {
            if (setup.InternetConnectionExists())
            {
                lb_Download.Text = rm.GetString("lb_Download");
                lb_Download.Show();
                pb_Download.Show();
                lb_progress.Show();
                btn_cancelDownload.Show();
                btn_Back.Enabled = false;
                btn_Cancel.Enabled = false;
                btn_Next.Enabled = false;
                if (setup.DownloadPackagesAvailable)
                {
                    downloader = setup.Download();
                    downloader.CompletedownloadProgessUpdate += new completeDownloadProgress(setup_CompletedownloadProgessUpdate);
                    downloader.DownloadReady += new downloadReady(setup_DownloadReady);
                    downloader.StartDownload();
                }
            }
            else
            {
                DialogResult result = MessageBox.Show(rm.GetString("mbox_NoConnectionText"), rm.GetString("mbox_NoConnectionCaption"), MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                if (result == DialogResult.Retry)
                {
                    startDownload();
                }
                else
                {
                    showCustomize();
                }
            }
        }
        /// <summary>
        /// A cancel from the user recorded in `downloadResult` overrides the state the downloader
        /// reports.
        /// </summary>
        private bool bootstrapDownloader_DownloadReady(DownloadState state)
        {
            if (downloadResult == DownloadState.Aborted)
            {
                return downloadReady(DownloadState.Aborted);
            }
            return downloadReady(state);
        }
        /// <summary>
        /// Converts both byte counts to readable text and sends progress to the controls through
        /// the marshalling helpers below.
        /// </summary>
        private void bootstrapDownloader_CompletedownloadProgessUpdate(int percent, long bytesReceived, long totalBytesToReceive)
        {
            updateBootstrapProgress(percent);
            updateBootstrapProgressBytes(Util.ToFuzzyByteString(bytesReceived, rm) + " / " + Util.ToFuzzyByteString(totalBytesToReceive, rm) + " " + rm.GetString("lb_progress"));
        }
        delegate void progressDelegate(int percent);
        /// <summary>
        /// Called from a non-UI thread, `Invoke` re-runs this method on the UI thread and waits for
        /// it.
        /// </summary>
        private void updateBootstrapProgress(int percent)
        {
            if(pb_Download.InvokeRequired)
            {
                progressDelegate d = new progressDelegate(updateBootstrapProgress);
                this.Invoke(d, new object[] {percent});
            }
            else
            {
                pb_Download.Value = percent;
            }
        }
        delegate void progressDelegateBytes(string bytes);
        private void updateBootstrapProgressBytes(string bytes)
        {
            if (lb_progress.InvokeRequired)
            {
                progressDelegateBytes d = new progressDelegateBytes(updateBootstrapProgressBytes);
                this.Invoke(d, new object[] { bytes });
            }
            else
            {
                lb_progress.Text = bytes;
            }
        }
        private bool setup_DownloadReady(DownloadState state)
        {
            return downloadReady(state);
        }
        /// <summary>
        /// Records the outcome, sets the read-me flag and shows a message for a failure or an
        /// abort. It then hides the cancel button and rescans the packages. It returns true in
        /// every case.
        /// </summary>
        private bool downloadReady(DownloadState state)
        {
            downloadResult = state;
            switch (state)
            {
                case DownloadState.Success:
                    showDownloadReadme = false;
                    lb_Download.Text = state.ToString();
                    break;
                case DownloadState.Failed:
                    showDownloadReadme = true;
                    MessageBox.Show(rm.GetString("mbox_DownloadFailedText"), rm.GetString("mbox_DownloadFailedCaption"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case DownloadState.Supressed:
                    showDownloadReadme = true;
                    break;
                case DownloadState.Aborted:
                    showDownloadReadme = true;
                    MessageBox.Show(rm.GetString("mbox_DownloadAbortedText"), rm.GetString("mbox_DownloadAbortedCaption"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    break;
                default:
                    break;
            }
            btn_cancelDownload.Hide();
            lb_progress.Text = "";
            reloadMsiFiles();
            return true;
        }
        private void reloadMsiFiles()
        {
            lb_Download.Text = rm.GetString("progrUpdate");
            // Passes the bootstrap downloader's package list, or an empty list when there is none.
            if (bootstrapDownloader != null)
            {
                setup.UpdateMsiFiles(bootstrapDownloader.DownloadPackages);
            }
            else
            {
                setup.UpdateMsiFiles(new List<DownloadPackage>());
            }
            // The rescan reports into `pb_Download`. Its completion rebuilds the rows and restores
            // the Customize page.
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.DoWork += (object o, DoWorkEventArgs args) => { setup.GetMsiPackages(o); };
            backgroundWorker.ProgressChanged += (object o, ProgressChangedEventArgs args) => { pb_Download.Value = args.ProgressPercentage; };
            backgroundWorker.RunWorkerAsync();
            backgroundWorker.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs args) =>
            {
                createCustomSelections();
                showCustomize();
            };
        }
        private void setup_CompletedownloadProgessUpdate(int percent, long bytesReceived, long totalBytesToReceive)
        {
            pb_Download.Value = percent;
            lb_progress.Text = Util.ToFuzzyByteString(bytesReceived, rm) + " / " + Util.ToFuzzyByteString(totalBytesToReceive, rm) + " " + rm.GetString("lb_progress");
        }
        /// <summary>
        /// `Billboards` maps each image to its display time in seconds, in the order `ToList`
        /// yields them. For example, 5 gives an interval of 5000 ms for that image.
        /// </summary>
        private void timerBillboard_Tick(object sender, EventArgs e)
        {
            if(setup.Config.Billboards.Count > 0)
            {
                if (billboardInd >= setup.Config.Billboards.Count)
                {
                    billboardInd = 0;
                }
                pb_Install.Image = toBitmap(setup.Config.Billboards.Keys.ToList()[billboardInd]);
                timerBillboard.Interval = (setup.Config.Billboards.Values.ToList()[billboardInd]) * 1000;
                billboardInd++;
            }
        }
        /// <summary>
        /// A nonzero answer to the registered query asks the shell to suppress AutoPlay while setup
        /// runs.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == m_QueryCancelAutoPlayID)
            {
                m.Result = (IntPtr)1;
            }
        }
        private void ll_openDoc_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Without a PDF reader, Explorer opens with the document file selected instead.
            if (setup.Config.InstallDocument.Valid)
            {
                if (setup.Config.InstallDocument.PdfReaderInstalled)
                {
                    setup.Config.InstallDocument.Open(null);
                }
                else
                {
                    string argument = "/select, " + System.IO.Path.GetFullPath(setup.Config.InstallDocument.DocFile);
                    System.Diagnostics.Process.Start("explorer.exe", argument);
                }
            }
        }
        private void btn_CheckUpdate_Click(object sender, EventArgs e)
        {
            pn_update.Show();
        }
        /// <summary>
        /// While the update panel shows, every page and Back are hidden, and a scan runs with an
        /// empty folder argument. Hiding the panel restores the current page and Back.
        /// </summary>
        private void pn_update_VisibleChanged(object sender, EventArgs e)
        {
            if (pn_update.Visible)
            {
                pn_update_list.Hide();
                foreach (Panel panel in panels)
                {
                    panel.Hide();
                }
                btn_Back.Hide();
                scanUpdates("");
            }
            else
            {
                updatePanels();
                btn_Back.Show();
            }
        }
        private void btn_browse_updt_Click(object sender, EventArgs e)
        {
            var folderDlg = new FolderBrowserDialog();
            folderDlg.Description = rm.GetString("fbd_getUpdatesDescription");
            // Scans again, this time in the chosen folder.
            if (folderDlg.ShowDialog() == DialogResult.OK)
            {
                scanUpdates(folderDlg.SelectedPath);
            }
        }
        /// <summary>
        /// Hides the controls while `CheckUpdates` runs on a worker. The captured `updatesFound` is
        /// written in DoWork and read in the completion handler, which runs only after DoWork ends.
        /// </summary>
        private void scanUpdates(string dir)
        {
            Boolean updatesFound = false;
            pn_waitForUpdates.Show();
            btn_Next.Hide();
            btn_Cancel.Hide();
            btn_browse_updt.Hide();
            lb_update.Hide();

            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.DoWork += (object o, DoWorkEventArgs args) =>
            {
                updatesFound = setup.CheckUpdates(dir);
            };
            backgroundWorker.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs args) =>
            {
                pn_waitForUpdates.Hide();
                btn_Next.Show();
                btn_Cancel.Show();
                btn_browse_updt.Show();
                if (updatesFound)
                {
                    lb_update.Text = rm.GetString("lb_update_found");
                    listUpdates();
                }
                else
                {
                    lb_update.Text = rm.GetString("lb_update_not_found");
                }
                lb_update.Show();
            };
            backgroundWorker.RunWorkerAsync();
        }
        /// <summary>
        /// Adds one label per patch, 20 px apart from the top of the list.
        /// </summary>
        private void listUpdates()
        {
            pn_update_list.Show();
            int y = 0;
            Label label;
            foreach (MSIPatch patch in setup.PatchPackages)
            {
                label = new Label();
                label.Text = patch.Name;
                label.Location = new Point(0, y);
                label.Font = new Font("Segoe UI", 9, FontStyle.Regular);
                label.Size = new System.Drawing.Size(250, 20);
                label.BackColor = Color.Transparent;
                pn_update_list.Controls.Add(label);
                y += 20;
            }
        }

        private void pn_update_list_Scroll(object sender, ScrollEventArgs e)
        {
            // Redraws the list while it scrolls, so its transparent labels repaint.
            pn_update_list.Invalidate();
        }

        private void btn_cancelDownload_Click(object sender, EventArgs e)
        {
            // Setting Aborted first means a later report from the bootstrap downloader is treated
            // as aborted.
            downloadResult = DownloadState.Aborted;
            if (downloader != null)
            {
                downloader.CancelDownloads();
            }
            if (bootstrapDownloader != null)
            {
                bootstrapDownloader.CancelDownload();
            }
        }

        private void pn_installationList_Scroll(object sender, ScrollEventArgs e)
        {
            // Redraws the list while it scrolls, so the check marks and circle repaint over the
            // labels.
            pn_installationList.Refresh();
        }
    }
}
