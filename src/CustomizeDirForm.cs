/*
 * Builds a panel with a caption, a text box and a browse button that lets the user change one
 * CustomDir's TargetDirectory. A new path is committed through SetTargetDir only after
 * checkDiskSpace compares the drive's free space with GetCost for that path; this happens from the
 * folder dialog or when the text box loses focus. When the box is not being edited, TextBoxText
 * shows the directory with some known folders replaced by short names, and entering the box
 * restores the full path for editing. The owning selection supplies the shared tooltip and
 * refreshes the text box from UpdateContols.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;
using SetupBootstrapper.Properties;

namespace SetupBootstrapper
{
    public class CustomizeDirForm
    {
        private TextBox textbox;

        private Button button;

        private Label description;

        private Panel panel;

        private string pathdescription;

        /// <summary>
        /// Position of the panel inside the owner's group box.
        /// </summary>
        private Point location;

        /// <summary>
        /// Used only for its SelectionToolTip.
        /// </summary>
        private CustomSelectionForm customSelection;

        private ResourceManager rm;

        public Panel Panel { get { return panel; } }

        private CustomDir customDir;

        /// <summary>
        /// Creates the form for the Customizable Installationdirectory
        /// </summary>
        /// <param name="customSelection">owning selection</param>
        /// <param name="location">location of the panel</param>
        public CustomizeDirForm(CustomSelectionForm customSelection, CustomDir customDir, ResourceManager rm, Point location)
        {
            this.customDir = customDir;
            // Caption above the box: the directory title followed by the localized path
            // description.
            this.pathdescription = customDir.Title + " " + rm.GetString("pathdescription");

            this.location = location;

            this.customSelection = customSelection;

            this.rm = rm;

            // The text box is built first because initDescription copies its X position. The panel
            // comes last because it adds the other three controls.
            initTextbox();
            initButton();
            initDescription();
            initPanel();

            button.Click +=new EventHandler(button_Click);

        }

        

        private void initTextbox()
        {
            textbox = new TextBox();
            textbox.Location = new Point(6, 19);
            // Control names embed the directory Pathname, so each editor's controls have distinct
            // names.
            textbox.Name = "cstmDirTb_"+customDir.Pathname;
            textbox.Size = new Size(310, 12);
            textbox.TabIndex = 2;
            textbox.Visible = true;
            textbox.Leave += new EventHandler(textbox_Leave);
            textbox.Enter += new EventHandler(textbox_Enter);
            // A click into a box that holds typed text keeps the text and the caret where it lands.
            textbox.Click += (sender, e) => { if (textbox.Text == customDir.TargetDirectory) textbox_Enter(sender, e); };
            // Re-abbreviates the path whenever the panel is shown or hidden by UpdateContols.
            textbox.VisibleChanged+= new EventHandler(textbox_VisibleChanged);
            textbox.Enabled = true;
            // Set before the TextChanged handler is attached at 649, so the initial text is not
            // filtered.
            textbox.Text = TextBoxText();

            textbox.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            textbox.TextChanged += new EventHandler(textbox_TextChanged);

            textbox.KeyDown += new KeyEventHandler(textbox_KeyDown);
        }

        private void initButton()
        {
            button = new Button();
            button.Image =  Properties.Resources.folder;
            button.Location = new Point(322, 19);
            button.Name = "cstmDirBtn_" + customDir.Pathname;
            button.Size = new Size(28, 23);
            button.TabIndex = 3;
            button.UseVisualStyleBackColor = true;
            button.Visible = true;
            // The owner's shared ToolTip gives the button its browse hint.
            customSelection.SelectionToolTip.SetToolTip(button, rm.GetString("browse_tooltip"));
        }

        private void initDescription()
        {
            description = new Label();
            description.Name = "cstmDirDc_"+customDir.Pathname;
            description.Text = pathdescription;
            // Caption sits at the top of the panel, aligned with the text box's left edge.
            description.Location = new Point(textbox.Location.X, 0);
            description.Size = new Size(360, 16);
            description.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            description.BackColor = Color.Transparent;
        }

        private void initPanel()
        {
            panel = new Panel();
            panel.Controls.Add(description);
            panel.Controls.Add(button);
            panel.Controls.Add(textbox);
            panel.Location = location;
            panel.Name = "cstmDirGb_"+customDir.Pathname;
            // 46 pixels high holds the 16-pixel caption at y 0 and the box and button at y 19.
            panel.Size = new Size(350, 46);
            panel.TabStop = false;
            panel.Visible = true;
            panel.BackColor = Color.Transparent;
        }

        /// <summary>
        /// gets the textboxtext and convert it with special folders if its possible
        /// </summary>
        /// <returns></returns>
        public string TextBoxText()
        {
            // Folder names are substituted only while the box is at most 340 wide; the box is
            // created 310 wide. The common start menu is replaced before common app data;
            // otherwise its path would first become CommonAppDataFolder followed by the rest of
            // the path.
            String text = customDir.TargetDirectory;
            if (textbox.Width <= 340){
                text = text.Replace(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Startmenu");
                text = text.Replace(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)+"\\Microsoft\\Windows\\Start Menu", "CommonStartMenu");
                text = text.Replace(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CommonAppDataFolder");
                text = text.Replace(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AppDataFolder");
            }
            return text;
        }

        private void button_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            // The prompt shows the directory's cost computed for an empty path.
            dialog.Description = string.Format(rm.GetString("browser_text"), Util.ToFuzzyByteString(customDir.GetCost(""), rm));
            // A target under the user's start menu roots the dialog there.
            if(customDir.TargetDirectory.Contains(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu)))
            {
                dialog.RootFolder = Environment.SpecialFolder.StartMenu;
            }
            dialog.SelectedPath = customDir.TargetDirectory;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // A path without enough space leaves both the directory and the text box
                // unchanged.
                if (checkDiskSpace(dialog.SelectedPath))
                {
                    customDir.SetTargetDir(dialog.SelectedPath);
                    textbox.Text = customDir.TargetDirectory;
                }
            }
            dialog.Dispose();
        }

        private bool checkDiskSpace(string path)
        {
            try
            {
                DriveInfo info = new DriveInfo(path);
                // Free space must strictly exceed the cost for the given path; an equal amount is
                // refused.
                if ((info.TotalFreeSpace) > (customDir.GetCost(path)))
                {
                    return true;
                }
                else
                {
                    // Reports the shortfall as cost minus free space. For example, 5 GB needed
                    // with 3 GB free shows 2 GB.
                    MessageBox.Show(string.Format(rm.GetString("outOfDiskspaceText"), Util.ToFuzzyByteString((info.TotalFreeSpace - customDir.GetCost(path)) * (-1), rm)));
                }
            }
            // An empty, relative or network path names no drive, and a missing or unready drive
            // has no free space to read: the path is refused with the reason.
            catch (Exception ex) when (ex is ArgumentException || ex is IOException)
            {
                MessageBox.Show(ex.Message);
            }
            return false;
        }


        /// <summary>
        /// normalize the textbox for editing, if user selects it
        /// </summary>
        private void textbox_Enter(object sender, EventArgs e)
        {
            // Replaces the abbreviated text with the full path and puts the caret at its end.
            textbox.Text = customDir.TargetDirectory;
            textbox.Select(textbox.Text.Length, 0);
        }

        /// <summary>
        /// takes over the entered path, if textbox loses focus and there is enough disk space
        /// </summary>
        private void textbox_Leave(object sender, EventArgs e)
        {
            // A refused path stays in the box but is not committed; the next refresh through
            // TextBoxText shows the stored directory again.
            if (checkDiskSpace(textbox.Text))
                customDir.SetTargetDir(textbox.Text);
        }

        /// <summary>
        /// if enter or escape is pressed, the focus is on another control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textbox_KeyDown(object sender, KeyEventArgs e)
        {
            // Return and Escape both move focus to the caption, which raises Leave and so runs the
            // same disk-space check and commit. Escape does not restore the earlier text.
            if (e.KeyData == Keys.Return)
            {
                description.Focus();
                Cursor.Show();
                return;
            }
            else if (e.KeyData == Keys.Escape)
            {
                description.Focus();
                Cursor.Show();
                return;
            }
           
        }

        private void textbox_TextChanged(object sender, EventArgs e)
        {
            // A leading space empties the whole box. Otherwise, if the last character is an
            // invalid path character, it is removed and the caret is placed at the new end. Only
            // the last character is tested.
            if (textbox.Text.Length > 0)
            {
                int stelle = textbox.Text.Length - 1;
                if (textbox.Text[0] == ' ')
                {
                    textbox.Text = "";
                    return;
                }
                else if (Path.GetInvalidPathChars().Contains(textbox.Text[stelle]))
                {
                    // Assigning Text raises TextChanged again, so the shortened text is checked
                    // once more.
                    textbox.Text = textbox.Text.Remove(stelle);
                    textbox.SelectionStart = stelle;
                    return;
                }
            }
        }

        private void textbox_VisibleChanged(Object sender, EventArgs e)
        {
            // Refreshes the box from the stored directory through the same abbreviation as
            // TextBoxText.
            textbox.Text = TextBoxText();
        }
    }
}
