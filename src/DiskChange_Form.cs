/*
 * Asks the user to insert a named disk and records whether they confirmed or cancelled. The
 * constructor fills the prompt from the resource manager and the caller's arguments, and OK or
 * Cancel stores the choice in Result and closes the form. While the form is open, WndProc answers
 * the shell's registered QueryCancelAutoPlay message with 1, which stops Windows AutoPlay from
 * launching for the newly inserted disk.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;

namespace SetupBootstrapper
{
	public class DiskChange_Form : Form
	{
        /// <summary>
        /// Stays at DialogResult.None until one of the two button handlers sets it.
        /// </summary>
        private DialogResult result;
        /// <summary>
        /// The ID comes from RegisterWindowMessage, so every process that registers the same name
        /// gets the same value for WndProc to compare against.
        /// </summary>
        private uint m_QueryCancelAutoPlayID;
        private string driveLetter;
        private System.ComponentModel.IContainer components = null;
        private Button btn_Cancel;
        private Button btn_Ok;
        private Label lb_Disk_Insert;
        private Label lb_Disk_Name;
        private Button btn_eject;
        private PictureBox pb_disk;
	
        public DialogResult Result
        {
            get { return result; }
        }

		public DiskChange_Form(ResourceManager rm, string packageName, string volumeName, string driveLetter, Bitmap diskPicture)
		{
			InitializeComponent();
            m_QueryCancelAutoPlayID = Win32.RegisterWindowMessage("QueryCancelAutoPlay");
            lb_Disk_Insert.Text = rm.GetString("lb_Disk_Insert");
            lb_Disk_Name.Text = volumeName;
            this.Text = packageName;
            this.driveLetter = driveLetter;
            btn_eject.Hide();
            if (diskPicture != null)
            {
                pb_disk.Image = diskPicture;
            }
		}

        private void btn_Ok_Click(object sender, EventArgs e)
        {
            result = DialogResult.OK;
            Close();
        }

        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            result = DialogResult.Cancel;
            Close();
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // The base handler runs first, so setting Result afterwards overrides whatever it
            // returned for this message.
            if (m.Msg == (int)m_QueryCancelAutoPlayID)
            {
                m.Result = (IntPtr)1;
            }
        }

        private void btn_eject_Click(object sender, EventArgs e)
        {
            // Only the first character is passed, so "E:\" becomes 'E'; an empty string would
            // throw here.
            char drive = driveLetter[0];
            EjectMedia.Eject(drive);
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btn_Cancel = new Button();
            this.btn_Ok = new Button();
            this.lb_Disk_Insert = new Label();
            this.lb_Disk_Name = new Label();
            this.btn_eject = new Button();
            this.pb_disk = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pb_disk)).BeginInit();
            this.SuspendLayout();
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.DialogResult = DialogResult.Cancel;
            this.btn_Cancel.Font = new Font("Segoe UI", 9F);
            this.btn_Cancel.Location = new Point(297, 97);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new Size(80, 23);
            this.btn_Cancel.TabIndex = 0;
            this.btn_Cancel.Text = "Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new EventHandler(this.btn_Cancel_Click);
            // 
            // btn_Ok
            // 
            this.btn_Ok.Font = new Font("Segoe UI", 9F);
            this.btn_Ok.Location = new Point(211, 97);
            this.btn_Ok.Name = "btn_Ok";
            this.btn_Ok.Size = new Size(80, 23);
            this.btn_Ok.TabIndex = 1;
            this.btn_Ok.Text = "OK";
            this.btn_Ok.UseVisualStyleBackColor = true;
            this.btn_Ok.Click += new EventHandler(this.btn_Ok_Click);
            // 
            // lb_Disk_Insert
            // 
            this.lb_Disk_Insert.BackColor = Color.Transparent;
            this.lb_Disk_Insert.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lb_Disk_Insert.Location = new Point(133, 10);
            this.lb_Disk_Insert.Name = "lb_Disk_Insert";
            this.lb_Disk_Insert.Size = new Size(313, 27);
            this.lb_Disk_Insert.TabIndex = 2;
            this.lb_Disk_Insert.Text = "Please Insert the Disk:";
            // 
            // lb_Disk_Name
            // 
            this.lb_Disk_Name.BackColor = Color.Transparent;
            this.lb_Disk_Name.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lb_Disk_Name.Location = new Point(133, 51);
            this.lb_Disk_Name.Name = "lb_Disk_Name";
            this.lb_Disk_Name.Size = new Size(314, 27);
            this.lb_Disk_Name.TabIndex = 3;
            this.lb_Disk_Name.Text = "Diskname";
            // 
            // btn_eject
            // 
            this.btn_eject.Location = new Point(9, 97);
            this.btn_eject.Name = "btn_eject";
            this.btn_eject.Size = new Size(100, 23);
            this.btn_eject.TabIndex = 4;
            this.btn_eject.Text = "eject Disk";
            this.btn_eject.UseVisualStyleBackColor = true;
            this.btn_eject.Click += new EventHandler(this.btn_eject_Click);
            // 
            // pb_disk
            // 
            this.pb_disk.BackColor = Color.Transparent;
            this.pb_disk.Location = new Point(9, 5);
            this.pb_disk.Name = "pb_disk";
            this.pb_disk.Size = new Size(117, 115);
            this.pb_disk.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pb_disk.TabIndex = 5;
            this.pb_disk.TabStop = false;
            // 
            // DiskChange_Form
            // 
            this.AcceptButton = this.btn_Ok;
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.BackgroundImage = SetupBootstrapper.Properties.Resources.DiskChange;
            this.BackgroundImageLayout = ImageLayout.Center;
            this.CancelButton = this.btn_Cancel;
            this.ClientSize = new Size(384, 128);
            this.ControlBox = false;
            this.Controls.Add(this.btn_eject);
            this.Controls.Add(this.lb_Disk_Name);
            this.Controls.Add(this.lb_Disk_Insert);
            this.Controls.Add(this.btn_Ok);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.pb_disk);
            this.Font = new Font("Segoe UI", 9F);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DiskChange_Form";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "DiskChange_Form";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.pb_disk)).EndInit();
            this.ResumeLayout(false);
        }
	}
}
