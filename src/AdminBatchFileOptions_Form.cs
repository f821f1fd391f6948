/*
 * Dialog where the user chooses whether install and advertise batch scripts are created and
 * whether each is for all users. The constructor builds the controls, loads translated captions
 * from the ResourceManager, then copies each BatchFile's Enabled and AllUser flags into the
 * checkboxes. OK writes the checkbox states back into the same objects and closes. Cancel closes
 * without writing, so the objects change only on OK. A null BatchFile is skipped in both
 * directions.
 */
using System;
using System.ComponentModel;

using System.Windows.Forms;

using System.Resources;

namespace SetupBootstrapper
{
  /// <summary>
  /// Dialog class for showing the advertise/install batchfile extra options.
  /// </summary>
  public class AdminBatchFileOptions_Form : System.Windows.Forms.Form
  {
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Button btn_Ok;
    private System.Windows.Forms.Button btn_Cancel;
    private System.Windows.Forms.CheckBox cb_advertiseScript;
    private System.Windows.Forms.CheckBox cb_installScript;
    private System.Windows.Forms.CheckBox cb_advertiseAlluser;
    private System.Windows.Forms.CheckBox cb_installAllUser;
    private ResourceManager rm;
    private BatchFile installBatchFile;
    private BatchFile advertiseBatchFile;

    protected override void Dispose(bool disposing)
    {
      // InitializeComponent never creates components, so it stays null and this check is what
      // keeps Dispose from throwing.
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }
    private void InitializeComponent()
    {
      this.btn_Ok = new System.Windows.Forms.Button();
      this.btn_Cancel = new System.Windows.Forms.Button();
      this.cb_advertiseScript = new System.Windows.Forms.CheckBox();
      this.cb_installScript = new System.Windows.Forms.CheckBox();
      this.cb_advertiseAlluser = new System.Windows.Forms.CheckBox();
      this.cb_installAllUser = new System.Windows.Forms.CheckBox();
      this.SuspendLayout();
      // 
      // btn_Ok
      // 
      this.btn_Ok.Font = new System.Drawing.Font("Segoe UI", 9F);
      this.btn_Ok.Location = new System.Drawing.Point(123, 149);
      this.btn_Ok.Name = "btn_Ok";
      this.btn_Ok.Size = new System.Drawing.Size(80, 23);
      this.btn_Ok.TabIndex = 3;
      this.btn_Ok.Text = "OK";
      this.btn_Ok.UseVisualStyleBackColor = true;
      this.btn_Ok.Click += new System.EventHandler(this.btn_Ok_Click);
      // 
      // btn_Cancel
      // 
      this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btn_Cancel.Font = new System.Drawing.Font("Segoe UI", 9F);
      this.btn_Cancel.Location = new System.Drawing.Point(209, 149);
      this.btn_Cancel.Name = "btn_Cancel";
      this.btn_Cancel.Size = new System.Drawing.Size(80, 23);
      this.btn_Cancel.TabIndex = 2;
      this.btn_Cancel.Text = "Cancel";
      this.btn_Cancel.UseVisualStyleBackColor = true;
      this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
      // 
      // cb_advertiseScript
      // 
      this.cb_advertiseScript.AutoSize = true;
      this.cb_advertiseScript.Checked = true;
      this.cb_advertiseScript.CheckState = System.Windows.Forms.CheckState.Checked;
      this.cb_advertiseScript.Location = new System.Drawing.Point(12, 23);
      this.cb_advertiseScript.Name = "cb_advertiseScript";
      this.cb_advertiseScript.Size = new System.Drawing.Size(145, 19);
      this.cb_advertiseScript.TabIndex = 4;
      this.cb_advertiseScript.Text = "Create Advertise Script";
      this.cb_advertiseScript.UseVisualStyleBackColor = true;
      this.cb_advertiseScript.CheckedChanged += new System.EventHandler(this.cb_advertiseScript_CheckedChanged);
      // 
      // cb_installScript
      // 
      this.cb_installScript.AutoSize = true;
      this.cb_installScript.Checked = true;
      this.cb_installScript.CheckState = System.Windows.Forms.CheckState.Checked;
      this.cb_installScript.Location = new System.Drawing.Point(12, 90);
      this.cb_installScript.Name = "cb_installScript";
      this.cb_installScript.Size = new System.Drawing.Size(127, 19);
      this.cb_installScript.TabIndex = 5;
      this.cb_installScript.Text = "Create Install Script";
      this.cb_installScript.UseVisualStyleBackColor = true;
      this.cb_installScript.CheckedChanged += new System.EventHandler(this.cb_installScript_CheckedChanged);
      // 
      // cb_advertiseAlluser
      // 
      this.cb_advertiseAlluser.AutoSize = true;
      this.cb_advertiseAlluser.Location = new System.Drawing.Point(30, 48);
      this.cb_advertiseAlluser.Name = "cb_advertiseAlluser";
      this.cb_advertiseAlluser.Size = new System.Drawing.Size(86, 19);
      this.cb_advertiseAlluser.TabIndex = 6;
      this.cb_advertiseAlluser.Text = "for all users";
      this.cb_advertiseAlluser.UseVisualStyleBackColor = true;
      // 
      // cb_installAllUser
      // 
      this.cb_installAllUser.AutoSize = true;
      this.cb_installAllUser.Location = new System.Drawing.Point(30, 115);
      this.cb_installAllUser.Name = "cb_installAllUser";
      this.cb_installAllUser.Size = new System.Drawing.Size(86, 19);
      this.cb_installAllUser.TabIndex = 7;
      this.cb_installAllUser.Text = "for all users";
      this.cb_installAllUser.UseVisualStyleBackColor = true;
      // 
      // AdminBatchFileOptions_Form
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.White;
      this.ClientSize = new System.Drawing.Size(297, 184);
      this.ControlBox = false;
      this.Controls.Add(this.cb_installAllUser);
      this.Controls.Add(this.cb_advertiseAlluser);
      this.Controls.Add(this.cb_installScript);
      this.Controls.Add(this.cb_advertiseScript);
      this.Controls.Add(this.btn_Ok);
      this.Controls.Add(this.btn_Cancel);
      this.Font = new System.Drawing.Font("Segoe UI", 9F);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
      this.Name = "AdminBatchFileOptions_Form";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Batchfile Options";
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    /// <summary>
    /// Constructor creates a new AdminBatchFile_Options dialog instance containing the respective options according to the <c>installBatchFile</c> and <c>advertiseBatchFile</c> member.
    /// </summary>
    /// <param name="rm"><c>ResourceManager</c> containing the required translated strings.</param>
    /// <param name="installBatchFile"><c>BatchFile</c> object containing the install script options.</param>
    /// <param name="advertiseBatchFile"><c>BatchFile</c> object containing the advertise script option.</param>
    public AdminBatchFileOptions_Form(ResourceManager rm, BatchFile installBatchFile, BatchFile advertiseBatchFile)
    {
      // Must run first, because getTextStrings and getValues assign to controls created here.
      InitializeComponent();

      this.rm = rm;
      this.installBatchFile = installBatchFile;
      this.advertiseBatchFile = advertiseBatchFile;

      getTextStrings();
      // Loading a false Enabled flag unchecks a script box that starts checked, which fires its
      // CheckedChanged handler and disables the matching all-users box.
      getValues();
    }
    private void getValues()
    {
      if (installBatchFile != null)
      {
        cb_installScript.Checked = installBatchFile.Enabled;
        cb_installAllUser.Checked = installBatchFile.AllUser;
      }
      if(advertiseBatchFile != null)
      {
        cb_advertiseScript.Checked = advertiseBatchFile.Enabled;
        cb_advertiseAlluser.Checked = advertiseBatchFile.AllUser;
      }
    }
    /// <summary>
    /// Writes into the caller's own BatchFile objects, so the caller reads the results from them
    /// after the dialog closes.
    /// </summary>
    private void setValues()
    {
      if (installBatchFile != null)
      {
        installBatchFile.Enabled = cb_installScript.Checked;
        installBatchFile.AllUser = cb_installAllUser.Checked;
      }
      if (advertiseBatchFile != null)
      {
        advertiseBatchFile.Enabled = cb_advertiseScript.Checked;
        advertiseBatchFile.AllUser = cb_advertiseAlluser.Checked;
      }
    }
    /// <summary>
    /// Sets the text strings of the corresponding controls to the translated ones.
    /// </summary>
    private void getTextStrings()
    {
      this.btn_Cancel.Text = rm.GetString("btn_Cancel");
      this.btn_Ok.Text = rm.GetString("ButtonText_OK");
      this.Text = rm.GetString("AdminBatchSettingsText");
      this.cb_advertiseScript.Text = rm.GetString("cb_advertiseScript");
      this.cb_advertiseAlluser.Text = rm.GetString("cb_batchAlluser");
      this.cb_installScript.Text = rm.GetString("cb_installScript");
      // Both all-users boxes share the cb_batchAlluser resource key.
      this.cb_installAllUser.Text = rm.GetString("cb_batchAlluser");

    }
    #region Event Handling
    private void btn_Ok_Click(object sender, EventArgs e)
    {

      // AllUser is taken from its checkbox even while that box is disabled, so it keeps its last
      // checked state.
      setValues();
      Close();
    }
    private void btn_Cancel_Click(object sender, EventArgs e)
    {
      Close();
    }
    private void cb_advertiseScript_CheckedChanged(object sender, EventArgs e)
    {
      // Disabling the all-users box leaves its Checked value unchanged.
      if (cb_advertiseScript.Checked)
      {
        cb_advertiseAlluser.Enabled = true;
      }
      else
      {
        cb_advertiseAlluser.Enabled = false;
      }
    }
    private void cb_installScript_CheckedChanged(object sender, EventArgs e)
    {

      if (cb_installScript.Checked)
      {
        cb_installAllUser.Enabled = true;
      }
      else
      {
        cb_installAllUser.Enabled = false;
      }
    }
    #endregion
  }
}
