using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

namespace SetupBootstrapper
{
    partial class Admin_Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Admin_Form));
            this.lb_AdminWelcome = new System.Windows.Forms.Label();
            this.lb_AdminWelcome_Title = new System.Windows.Forms.Label();
            this.pn_AdminWelcome = new System.Windows.Forms.Panel();
            this.lb_AdminWait = new System.Windows.Forms.Label();
            this.pb_AdminInitialize = new System.Windows.Forms.ProgressBar();
            this.btn_AdminCancel = new System.Windows.Forms.Button();
            this.btn_AdminBack = new System.Windows.Forms.Button();
            this.btn_AdminNext = new System.Windows.Forms.Button();
            this.pn_AdminCustomize = new System.Windows.Forms.Panel();
            this.pn_adminSettings = new System.Windows.Forms.Panel();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.resetPaths = new System.Windows.Forms.ToolStripMenuItem();
            this.batchfileSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.btn_batchOptions = new System.Windows.Forms.Button();
            this.btn_resetFolder = new System.Windows.Forms.Button();
            this.lb_adminCustomizeDesc = new System.Windows.Forms.Label();
            this.cb_batchFiles = new System.Windows.Forms.CheckBox();
            this.lb_NetworkLocation = new System.Windows.Forms.Label();
            this.tb_NetworkLocation = new System.Windows.Forms.TextBox();
            this.lb_AdminCustomize_Title = new System.Windows.Forms.Label();
            this.lb_admin_view = new System.Windows.Forms.Label();
            this.cb_32bit = new System.Windows.Forms.CheckBox();
            this.cb_content = new System.Windows.Forms.CheckBox();
            this.cb_64bit = new System.Windows.Forms.CheckBox();
            this.btn_NetworkLocationBrowse = new System.Windows.Forms.Button();
            this.pn_AdminSelections = new System.Windows.Forms.Panel();
            this.pn_AdminInstall = new System.Windows.Forms.Panel();
            this.pb_Complete = new System.Windows.Forms.ProgressBar();
            this.lb_AdminInstall_Title = new System.Windows.Forms.Label();
            this.pn_installationList = new System.Windows.Forms.Panel();
            this.pn_AdminWelcome.SuspendLayout();
            this.pn_AdminCustomize.SuspendLayout();
            this.pn_adminSettings.SuspendLayout();
            this.contextMenuStrip.SuspendLayout();
            this.pn_AdminInstall.SuspendLayout();
            this.SuspendLayout();
            // 
            // lb_AdminWelcome
            // 
            this.lb_AdminWelcome.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lb_AdminWelcome.Location = new System.Drawing.Point(20, 47);
            this.lb_AdminWelcome.Name = "lb_AdminWelcome";
            this.lb_AdminWelcome.Size = new System.Drawing.Size(716, 283);
            this.lb_AdminWelcome.TabIndex = 0;
            this.lb_AdminWelcome.Text = resources.GetString("lb_AdminWelcome.Text");
            // 
            // lb_AdminWelcome_Title
            // 
            this.lb_AdminWelcome_Title.AutoSize = true;
            this.lb_AdminWelcome_Title.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb_AdminWelcome_Title.Location = new System.Drawing.Point(20, 20);
            this.lb_AdminWelcome_Title.Name = "lb_AdminWelcome_Title";
            this.lb_AdminWelcome_Title.Size = new System.Drawing.Size(276, 15);
            this.lb_AdminWelcome_Title.TabIndex = 3;
            this.lb_AdminWelcome_Title.Text = "Welcome to the Administrative Installation Tool.";
            // 
            // pn_AdminWelcome
            // 
            this.pn_AdminWelcome.Controls.Add(this.lb_AdminWait);
            this.pn_AdminWelcome.Controls.Add(this.pb_AdminInitialize);
            this.pn_AdminWelcome.Controls.Add(this.lb_AdminWelcome);
            this.pn_AdminWelcome.Controls.Add(this.lb_AdminWelcome_Title);
            this.pn_AdminWelcome.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.pn_AdminWelcome.Location = new System.Drawing.Point(15, 12);
            this.pn_AdminWelcome.Name = "pn_AdminWelcome";
            this.pn_AdminWelcome.Size = new System.Drawing.Size(763, 606);
            this.pn_AdminWelcome.TabIndex = 4;
            this.pn_AdminWelcome.VisibleChanged += new System.EventHandler(this.pn_AdminWelcome_VisibleChanged);
            // 
            // lb_AdminWait
            // 
            this.lb_AdminWait.BackColor = System.Drawing.Color.Transparent;
            this.lb_AdminWait.Location = new System.Drawing.Point(191, 264);
            this.lb_AdminWait.Name = "lb_AdminWait";
            this.lb_AdminWait.Size = new System.Drawing.Size(479, 15);
            this.lb_AdminWait.TabIndex = 6;
            this.lb_AdminWait.Text = "Please wait while Setup is initializing...";
            this.lb_AdminWait.UseMnemonic = false;
            this.lb_AdminWait.UseWaitCursor = true;
            this.lb_AdminWait.Visible = false;
            // 
            // pb_AdminInitialize
            // 
            this.pb_AdminInitialize.Location = new System.Drawing.Point(191, 287);
            this.pb_AdminInitialize.Name = "pb_AdminInitialize";
            this.pb_AdminInitialize.Size = new System.Drawing.Size(380, 15);
            this.pb_AdminInitialize.TabIndex = 5;
            // 
            // btn_AdminCancel
            // 
            this.btn_AdminCancel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_AdminCancel.Location = new System.Drawing.Point(699, 633);
            this.btn_AdminCancel.Name = "btn_AdminCancel";
            this.btn_AdminCancel.Size = new System.Drawing.Size(80, 23);
            this.btn_AdminCancel.TabIndex = 15;
            this.btn_AdminCancel.Text = "Cancel";
            this.btn_AdminCancel.UseVisualStyleBackColor = true;
            this.btn_AdminCancel.Click += new System.EventHandler(this.btn_AdminCancel_Click);
            // 
            // btn_AdminBack
            // 
            this.btn_AdminBack.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_AdminBack.Location = new System.Drawing.Point(522, 633);
            this.btn_AdminBack.Name = "btn_AdminBack";
            this.btn_AdminBack.Size = new System.Drawing.Size(80, 23);
            this.btn_AdminBack.TabIndex = 14;
            this.btn_AdminBack.Text = "Back";
            this.btn_AdminBack.UseVisualStyleBackColor = true;
            this.btn_AdminBack.Click += new System.EventHandler(this.btn_AdminBack_Click);
            // 
            // btn_AdminNext
            // 
            this.btn_AdminNext.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_AdminNext.Location = new System.Drawing.Point(608, 633);
            this.btn_AdminNext.Name = "btn_AdminNext";
            this.btn_AdminNext.Size = new System.Drawing.Size(80, 23);
            this.btn_AdminNext.TabIndex = 13;
            this.btn_AdminNext.Text = "Next";
            this.btn_AdminNext.UseVisualStyleBackColor = true;
            this.btn_AdminNext.Click += new System.EventHandler(this.btn_AdminNext_Click);
            // 
            // pn_AdminCustomize
            // 
            this.pn_AdminCustomize.BackColor = System.Drawing.Color.Transparent;
            this.pn_AdminCustomize.Controls.Add(this.pn_adminSettings);
            this.pn_AdminCustomize.Controls.Add(this.pn_AdminSelections);
            this.pn_AdminCustomize.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.pn_AdminCustomize.Location = new System.Drawing.Point(15, 12);
            this.pn_AdminCustomize.Name = "pn_AdminCustomize";
            this.pn_AdminCustomize.Size = new System.Drawing.Size(763, 607);
            this.pn_AdminCustomize.TabIndex = 7;
            this.pn_AdminCustomize.VisibleChanged += new System.EventHandler(this.pn_AdminCustomize_VisibleChanged);
            // 
            // pn_adminSettings
            // 
            this.pn_adminSettings.ContextMenuStrip = this.contextMenuStrip;
            this.pn_adminSettings.Controls.Add(this.btn_batchOptions);
            this.pn_adminSettings.Controls.Add(this.btn_resetFolder);
            this.pn_adminSettings.Controls.Add(this.lb_adminCustomizeDesc);
            this.pn_adminSettings.Controls.Add(this.cb_batchFiles);
            this.pn_adminSettings.Controls.Add(this.lb_NetworkLocation);
            this.pn_adminSettings.Controls.Add(this.tb_NetworkLocation);
            this.pn_adminSettings.Controls.Add(this.lb_AdminCustomize_Title);
            this.pn_adminSettings.Controls.Add(this.lb_admin_view);
            this.pn_adminSettings.Controls.Add(this.cb_32bit);
            this.pn_adminSettings.Controls.Add(this.cb_content);
            this.pn_adminSettings.Controls.Add(this.cb_64bit);
            this.pn_adminSettings.Controls.Add(this.btn_NetworkLocationBrowse);
            this.pn_adminSettings.Location = new System.Drawing.Point(0, 0);
            this.pn_adminSettings.Name = "pn_adminSettings";
            this.pn_adminSettings.Size = new System.Drawing.Size(763, 239);
            this.pn_adminSettings.TabIndex = 17;
            this.pn_adminSettings.Paint += new System.Windows.Forms.PaintEventHandler(this.pn_adminSettings_Paint);
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.resetPaths,
            this.batchfileSettingsToolStripMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(232, 48);
            // 
            // resetPaths
            // 
            this.resetPaths.Name = "resetPaths";
            this.resetPaths.Size = new System.Drawing.Size(231, 22);
            this.resetPaths.Text = "Reset Network Location Paths";
            this.resetPaths.Click += new System.EventHandler(this.resetPaths_Click);
            // 
            // batchfileSettingsToolStripMenuItem
            // 
            this.batchfileSettingsToolStripMenuItem.Name = "batchfileSettingsToolStripMenuItem";
            this.batchfileSettingsToolStripMenuItem.Size = new System.Drawing.Size(231, 22);
            this.batchfileSettingsToolStripMenuItem.Text = "Batchfile options";
            this.batchfileSettingsToolStripMenuItem.Click += new System.EventHandler(this.batchfileOptions_Click);
            // 
            // btn_batchOptions
            // 
            this.btn_batchOptions.Location = new System.Drawing.Point(241, 131);
            this.btn_batchOptions.Name = "btn_batchOptions";
            this.btn_batchOptions.Size = new System.Drawing.Size(77, 23);
            this.btn_batchOptions.TabIndex = 23;
            this.btn_batchOptions.Text = "Options";
            this.btn_batchOptions.UseVisualStyleBackColor = true;
            this.btn_batchOptions.Click += new System.EventHandler(this.batchfileOptions_Click);
            // 
            // btn_resetFolder
            // 
            this.btn_resetFolder.Location = new System.Drawing.Point(683, 192);
            this.btn_resetFolder.Name = "btn_resetFolder";
            this.btn_resetFolder.Size = new System.Drawing.Size(77, 23);
            this.btn_resetFolder.TabIndex = 22;
            this.btn_resetFolder.Text = "Reset";
            this.btn_resetFolder.UseVisualStyleBackColor = true;
            this.btn_resetFolder.Click += new System.EventHandler(this.resetPaths_Click);
            // 
            // lb_adminCustomizeDesc
            // 
            this.lb_adminCustomizeDesc.Location = new System.Drawing.Point(8, 27);
            this.lb_adminCustomizeDesc.Name = "lb_adminCustomizeDesc";
            this.lb_adminCustomizeDesc.Size = new System.Drawing.Size(521, 38);
            this.lb_adminCustomizeDesc.TabIndex = 21;
            this.lb_adminCustomizeDesc.Text = "Please select Options and Network Location for the administrative Installation.";
            // 
            // cb_batchFiles
            // 
            this.cb_batchFiles.AutoSize = true;
            this.cb_batchFiles.Checked = true;
            this.cb_batchFiles.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_batchFiles.Location = new System.Drawing.Point(21, 134);
            this.cb_batchFiles.Name = "cb_batchFiles";
            this.cb_batchFiles.Size = new System.Drawing.Size(175, 19);
            this.cb_batchFiles.TabIndex = 20;
            this.cb_batchFiles.Text = "Create Installation Batchfiles";
            this.cb_batchFiles.UseVisualStyleBackColor = true;
            // 
            // lb_NetworkLocation
            // 
            this.lb_NetworkLocation.AutoSize = true;
            this.lb_NetworkLocation.Location = new System.Drawing.Point(18, 174);
            this.lb_NetworkLocation.Name = "lb_NetworkLocation";
            this.lb_NetworkLocation.Size = new System.Drawing.Size(104, 15);
            this.lb_NetworkLocation.TabIndex = 19;
            this.lb_NetworkLocation.Text = "Network Location:";
            // 
            // tb_NetworkLocation
            // 
            this.tb_NetworkLocation.Location = new System.Drawing.Point(20, 192);
            this.tb_NetworkLocation.Name = "tb_NetworkLocation";
            this.tb_NetworkLocation.Size = new System.Drawing.Size(609, 23);
            this.tb_NetworkLocation.TabIndex = 18;
            this.tb_NetworkLocation.TextChanged += new System.EventHandler(this.tb_NetworkLocation_TextChanged);
            this.tb_NetworkLocation.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tb_NetworkLocation_KeyDown);
            this.tb_NetworkLocation.Leave += new System.EventHandler(this.tb_NetworkLocation_Leave);
            // 
            // lb_AdminCustomize_Title
            // 
            this.lb_AdminCustomize_Title.AutoSize = true;
            this.lb_AdminCustomize_Title.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb_AdminCustomize_Title.Location = new System.Drawing.Point(8, 5);
            this.lb_AdminCustomize_Title.Name = "lb_AdminCustomize_Title";
            this.lb_AdminCustomize_Title.Size = new System.Drawing.Size(65, 15);
            this.lb_AdminCustomize_Title.TabIndex = 17;
            this.lb_AdminCustomize_Title.Text = "Customize";
            // 
            // lb_admin_view
            // 
            this.lb_admin_view.AutoSize = true;
            this.lb_admin_view.Location = new System.Drawing.Point(595, 27);
            this.lb_admin_view.Name = "lb_admin_view";
            this.lb_admin_view.Size = new System.Drawing.Size(34, 15);
            this.lb_admin_view.TabIndex = 16;
            this.lb_admin_view.Text = "view:";
            // 
            // cb_32bit
            // 
            this.cb_32bit.AutoSize = true;
            this.cb_32bit.Checked = true;
            this.cb_32bit.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_32bit.Location = new System.Drawing.Point(598, 45);
            this.cb_32bit.Name = "cb_32bit";
            this.cb_32bit.Size = new System.Drawing.Size(109, 19);
            this.cb_32bit.TabIndex = 12;
            this.cb_32bit.Text = "32-bit Packages";
            this.cb_32bit.UseVisualStyleBackColor = true;
            this.cb_32bit.CheckedChanged += new System.EventHandler(this.cb_32bit_CheckedChanged);
            // 
            // cb_content
            // 
            this.cb_content.AutoSize = true;
            this.cb_content.Checked = true;
            this.cb_content.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_content.Location = new System.Drawing.Point(598, 91);
            this.cb_content.Name = "cb_content";
            this.cb_content.Size = new System.Drawing.Size(127, 19);
            this.cb_content.TabIndex = 14;
            this.cb_content.Text = "Additional Content";
            this.cb_content.UseVisualStyleBackColor = true;
            this.cb_content.CheckedChanged += new System.EventHandler(this.cb_content_CheckedChanged);
            // 
            // cb_64bit
            // 
            this.cb_64bit.AutoSize = true;
            this.cb_64bit.Checked = true;
            this.cb_64bit.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_64bit.Location = new System.Drawing.Point(598, 68);
            this.cb_64bit.Name = "cb_64bit";
            this.cb_64bit.Size = new System.Drawing.Size(109, 19);
            this.cb_64bit.TabIndex = 13;
            this.cb_64bit.Text = "64-bit Packages";
            this.cb_64bit.UseVisualStyleBackColor = true;
            this.cb_64bit.CheckedChanged += new System.EventHandler(this.cb_64bit_CheckedChanged);
            // 
            // btn_NetworkLocationBrowse
            // 
            this.btn_NetworkLocationBrowse.Image = global::SetupBootstrapper.Properties.Resources.folder;
            this.btn_NetworkLocationBrowse.Location = new System.Drawing.Point(635, 192);
            this.btn_NetworkLocationBrowse.Name = "btn_NetworkLocationBrowse";
            this.btn_NetworkLocationBrowse.Size = new System.Drawing.Size(28, 23);
            this.btn_NetworkLocationBrowse.TabIndex = 11;
            this.btn_NetworkLocationBrowse.UseVisualStyleBackColor = true;
            this.btn_NetworkLocationBrowse.Click += new System.EventHandler(this.btn_NetworkLocationBrowse_Click);
            // 
            // pn_AdminSelections
            // 
            this.pn_AdminSelections.AutoScroll = true;
            this.pn_AdminSelections.BackColor = System.Drawing.Color.Transparent;
            this.pn_AdminSelections.Location = new System.Drawing.Point(0, 241);
            this.pn_AdminSelections.Name = "pn_AdminSelections";
            this.pn_AdminSelections.Size = new System.Drawing.Size(764, 365);
            this.pn_AdminSelections.TabIndex = 8;
            this.pn_AdminSelections.MouseEnter += new System.EventHandler(this.pn_AdminSelections_MouseEnter);
            // 
            // pn_AdminInstall
            // 
            this.pn_AdminInstall.Controls.Add(this.pb_Complete);
            this.pn_AdminInstall.Controls.Add(this.lb_AdminInstall_Title);
            this.pn_AdminInstall.Controls.Add(this.pn_installationList);
            this.pn_AdminInstall.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.pn_AdminInstall.Location = new System.Drawing.Point(15, 12);
            this.pn_AdminInstall.Name = "pn_AdminInstall";
            this.pn_AdminInstall.Size = new System.Drawing.Size(763, 607);
            this.pn_AdminInstall.TabIndex = 8;
            this.pn_AdminInstall.VisibleChanged += new System.EventHandler(this.pn_AdminInstall_VisibleChanged);
            // 
            // pb_Complete
            // 
            this.pb_Complete.Location = new System.Drawing.Point(23, 581);
            this.pb_Complete.Maximum = 1000;
            this.pb_Complete.Name = "pb_Complete";
            this.pb_Complete.Size = new System.Drawing.Size(713, 15);
            this.pb_Complete.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.pb_Complete.TabIndex = 10;
            this.pb_Complete.Visible = false;
            // 
            // lb_AdminInstall_Title
            // 
            this.lb_AdminInstall_Title.AutoSize = true;
            this.lb_AdminInstall_Title.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb_AdminInstall_Title.Location = new System.Drawing.Point(20, 20);
            this.lb_AdminInstall_Title.Name = "lb_AdminInstall_Title";
            this.lb_AdminInstall_Title.Size = new System.Drawing.Size(40, 15);
            this.lb_AdminInstall_Title.TabIndex = 8;
            this.lb_AdminInstall_Title.Text = "Install";
            // 
            // pn_installationList
            // 
            this.pn_installationList.AutoScroll = true;
            this.pn_installationList.Location = new System.Drawing.Point(0, 50);
            this.pn_installationList.Name = "pn_installationList";
            this.pn_installationList.Size = new System.Drawing.Size(763, 516);
            this.pn_installationList.TabIndex = 9;
            this.pn_installationList.MouseEnter += new System.EventHandler(this.pn_installationList_MouseEnter);
            // 
            // Admin_Form
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(790, 668);
            this.Controls.Add(this.btn_AdminCancel);
            this.Controls.Add(this.btn_AdminBack);
            this.Controls.Add(this.btn_AdminNext);
            this.Controls.Add(this.pn_AdminCustomize);
            this.Controls.Add(this.pn_AdminWelcome);
            this.Controls.Add(this.pn_AdminInstall);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Admin_Form";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Administrative Setup";
            this.Load += new System.EventHandler(this.Admin_Form_Load);
            this.Shown += new System.EventHandler(this.Admin_Form_Shown);
            this.pn_AdminWelcome.ResumeLayout(false);
            this.pn_AdminWelcome.PerformLayout();
            this.pn_AdminCustomize.ResumeLayout(false);
            this.pn_adminSettings.ResumeLayout(false);
            this.pn_adminSettings.PerformLayout();
            this.contextMenuStrip.ResumeLayout(false);
            this.pn_AdminInstall.ResumeLayout(false);
            this.pn_AdminInstall.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lb_AdminWelcome;
        private System.Windows.Forms.Label lb_AdminWelcome_Title;
        private System.Windows.Forms.Panel pn_AdminWelcome;
        private System.Windows.Forms.Button btn_AdminCancel;
        private System.Windows.Forms.Button btn_AdminBack;
        private System.Windows.Forms.Button btn_AdminNext;
        private System.Windows.Forms.Label lb_AdminWait;
        private System.Windows.Forms.ProgressBar pb_AdminInitialize;
        private System.Windows.Forms.Panel pn_AdminCustomize;
        private System.Windows.Forms.Panel pn_AdminInstall;
        private System.Windows.Forms.Label lb_AdminInstall_Title;
        private System.Windows.Forms.Panel pn_AdminSelections;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem resetPaths;
        private System.Windows.Forms.Panel pn_adminSettings;
        private System.Windows.Forms.Label lb_NetworkLocation;
        private System.Windows.Forms.TextBox tb_NetworkLocation;
        private System.Windows.Forms.Label lb_AdminCustomize_Title;
        private System.Windows.Forms.Label lb_admin_view;
        private System.Windows.Forms.CheckBox cb_32bit;
        private System.Windows.Forms.CheckBox cb_content;
        private System.Windows.Forms.CheckBox cb_64bit;
        private System.Windows.Forms.Button btn_NetworkLocationBrowse;
        private System.Windows.Forms.Panel pn_installationList;
        private System.Windows.Forms.ProgressBar pb_Complete;
        private System.Windows.Forms.CheckBox cb_batchFiles;
        private System.Windows.Forms.ToolStripMenuItem batchfileSettingsToolStripMenuItem;
        private System.Windows.Forms.Label lb_adminCustomizeDesc;
        private System.Windows.Forms.Button btn_resetFolder;
        private System.Windows.Forms.Button btn_batchOptions;
    }
}
