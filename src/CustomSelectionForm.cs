/*
 * Builds, for one ICustomizable package, a clickable selection row plus a group box of radio
 * buttons, a disk-space label and directory editors, and keeps the package's Request in step with
 * whichever button is checked. The constructor runs the init steps in a fixed order, with the
 * group box filled top-down by a shared y cursor. It then calls UpdateContols once to push the
 * initial choice into the package, and hides the box. Every radio change goes through
 * UpdateContols, which sets the request, refreshes the row text, disk label and directory editors,
 * and honours the isSelected flag that GroupBoxShow and GroupBoxHide toggle. When the package has
 * a parent, the form registers itself with that parent and locks its buttons while the parent is
 * being installed or updated.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Resources;


namespace SetupBootstrapper
{
    public class CustomSelectionForm
    {        
        /// <summary>
        /// The package whose Installstate chooses which buttons appear and whose Request this form
        /// writes through SetRequest.
        /// </summary>
        private ICustomizable package;

        /// <summary>
        /// Vertical position of the selection row in the host, fixed at construction.
        /// </summary>
        private int yLocation;

        /// <summary>
        /// Holds exactly two top-level controls for the host to add: [0] the selection row panel
        /// and [1] the group box. It is sized in the constructor before initControls fills it.
        /// </summary>
        public Control[] Controls;

        private ResourceManager rm;

        private GroupBox groupBox;

        private SelectionRect selection;

        /// <summary>
        /// The package title, shown as the row's label.
        /// </summary>
        private string labelText;

        /// <summary>
        /// Unset when the row is first built; UpdateContols fills it from the package's Request.
        /// </summary>
        private string stateText;

        /// <summary>
        /// One editor per customizable directory. It stays null until initCstmDirs runs, and
        /// UpdateContols can run earlier during construction, so it must be null-checked there.
        /// </summary>
        private List<CustomizeDirForm> customDirs;

        public ToolTip SelectionToolTip;

        /// <summary>
        /// Running y cursor inside the group box: each radio button adds 20 and each label adds 30.
        /// For example, an absent non-patch package gets Install at 28, Ignore at 48 and the disk
        /// label at 78.
        /// </summary>
        private int groupBoxControlsY = 8;

        /// <summary>
        /// All five buttons exist from construction. This lets UpdateContols test, check and enable
        /// each one whether or not initRadioButtons placed it in the group box.
        /// </summary>
        private RadioButton radioInstall = new RadioButton();

        private RadioButton radioUpdate = new RadioButton();

        private RadioButton radioReinstall = new RadioButton();

        private RadioButton radioUninstall = new RadioButton();

        private RadioButton radioIgnore = new RadioButton();

        private Label diskSpaceLabel = new Label();

        /// <summary>
        /// Directory path that, together with a group's SharedDir, ends the list of editable
        /// directories in initCstmDirs.
        /// </summary>
        private String globalSharedDir;

        /// <summary>
        /// True between GroupBoxShow and GroupBoxHide; UpdateContols re-hides the box whenever it
        /// is false.
        /// </summary>
        private bool isSelected;

        /// <summary>
        /// Used only to measure the group box caption for the tooltip panel.
        /// </summary>
        private Graphics g;

        /// <summary>
        /// Transparent panel laid over the caption area so hovering the caption shows the package
        /// description.
        /// </summary>
        private Panel ttPanel;

        /// <summary>
        /// Platform passed to MSIGroup.MsiPackages when building the tooltip for a group.
        /// </summary>
        private string selectedPlatform;

        /// <summary>
        /// creates the selection for that packageID
        /// </summary>
        /// <param name="package">packageID</param>
        /// <param name="yLocation">the yLocation where the selectionrect should be placed</param>
        /// <param name="rm">resource manager for language</param>
        /// <param name="toolTip">tool tip</param>
        public CustomSelectionForm(ICustomizable package, int yLocation, ResourceManager rm, String globalSharedDir, ToolTip toolTip, Graphics g, string selectedPlatform)
        {
            this.package = package;

            this.yLocation = yLocation;

            this.rm = rm;

            this.globalSharedDir = globalSharedDir;

            this.SelectionToolTip = toolTip;

            this.g = g;

            this.selectedPlatform = selectedPlatform;

            // Must exist before initControls, which stores the row and the group box into it.
            Controls = new Control[2];

            initControls();
        }

        private void initControls()
        {
            // The row is built first because UpdateContols writes its text, and that can already
            // happen from initRadioButtons. The group box must exist before the tooltip panel,
            // buttons, labels and editors are added into it.
            initSelectionRect();

            initGroupBox();

            initGroupBoxTooltip();

            initRadioButtons();

            initDescLabel();

            initDiskSpaceLabel();

            initCstmDirs();

            // Pushes the initially checked button into package.Request and gives the row its first
            // state text.
            UpdateContols();

            // Starts with the box closed, the row deselected and isSelected false.
            GroupBoxHide();

            // A nested package hands this form to its parent so the parent can reach it.
            if (package.Parent != null)
            {
                package.Parent.AddSelections(this);
            }
        }

        private void initSelectionRect()
        {   
            labelText = package.Title;

            // Row at x 30 and the given y, 340 by 20 pixels.
            this.selection = new SelectionRect(new Point(30, yLocation), new Size(340, 20), labelText, stateText);

            Controls[0] = selection.SelectionPanel;

            // Clicking the row opens this package's group box through GroupBoxShow.
            selection.SelectionPanel.Click += new EventHandler(state_Click);
        }

        private void initGroupBox()
        {
            groupBox = new GroupBox();
            groupBox.BackColor = Color.Transparent;
            // initCstmDirs positions editors from this box's Bottom, 78 + 326 = 404, so location
            // and size must be set before it runs.
            groupBox.Location = new Point(381, 78);
            groupBox.Name = "groupBox";
            groupBox.Size = new Size(365, 326);
            groupBox.TabIndex = 0;
            groupBox.TabStop = true;
            groupBox.Text = rm.GetString("tab_Customize") + " " + package.Title;
            groupBox.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            Controls[1] = groupBox;
        }

        private void initGroupBoxTooltip()
        {
            ttPanel = new Panel();
            ttPanel.BackColor = Color.Transparent;
            ttPanel.Location = new Point(0, 0);
            groupBox.Controls.Add(ttPanel);
            
            // Sized to the caption text measured in the box font, so it must come after Text and
            // Font are assigned.
            ttPanel.Size = g.MeasureString(groupBox.Text, groupBox.Font).ToSize();
            // The tooltip text is computed on each hover rather than once at build time.
            ttPanel.MouseHover += new EventHandler(ttPanel_MouseHover);
        }

        /// <summary>
        /// An MSI package yields one line: name, version label and version. A group yields one line
        /// per member package for the platform, each ending in a newline. Any other kind returns an
        /// empty string.
        /// </summary>
        private string getDescription(String platform)
        {
            String description = "";
            if (package is MSIPackage)
            {
                // This local shadows the field of the same name inside the block.
                MSIPackage package = this.package as MSIPackage;
                description = package.Name+ " " + rm.GetString("versionLabel") + " " + packageVersion(package);
            }
            if (package is MSPPackage)
            {
                MSPPackage package = this.package as MSPPackage;
                // A patch's version is formatted the same way as in packageVersion:
                // Major.Minor.Build.
                description = package.Name+ " " + rm.GetString("versionLabel") + " " + package.Version.Major.ToString() + "." + package.Version.Minor.ToString() + "." + package.Version.Build.ToString();
            }
            else if (package is MSIGroup)
            {
                MSIGroup package = this.package as MSIGroup;
                // Members come from the group for the selected platform, so the tooltip lists only
                // that platform's packages.
                foreach (MSIPackage memberPackage in package.MsiPackages(platform))
                {
                    description = description + memberPackage.Name + " " + rm.GetString("versionLabel") + " " + packageVersion(memberPackage) + "\n";
                }
            }
            return description;
        }

        private string packageVersion(MSIPackage package)
        {
            if (package.Patch == null)
            {
                return package.Version.Major.ToString() + "." + package.Version.Minor.ToString() + "." + package.Version.Build.ToString();
            }
            return package.Patch.Version.Major.ToString() + "." + package.Patch.Version.Minor.ToString() + "." + package.Patch.Version.Build.ToString();
        }

        private void initRadioButtons()
        {
            // Install is offered only for absent packages that are not patches, and it starts
            // checked only when the request is already install. Checked is set before the handler
            // is attached, so this assignment raises no event.
            if (package.Installstate == State.Absent && !(package is MSPPackage))
            {
                //Install
                groupBoxControlsY = groupBoxControlsY + 20;
                this.radioInstall.AutoSize = true;
                this.radioInstall.Location = new Point(17, groupBoxControlsY);
                this.radioInstall.Name = "radioInstall";
                this.radioInstall.Size = new Size(85, 17);
                this.radioInstall.TabIndex = 0;
                this.radioInstall.TabStop = true;
                this.radioInstall.Text = rm.GetString("statInstall");
                this.radioInstall.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
                this.radioInstall.UseVisualStyleBackColor = true;
                if (this.package.Request == Request.install)
                {
                    this.radioInstall.Checked = true;
                }
                else
                {
                    this.radioInstall.Checked = false;
                }
                this.radioInstall.CheckedChanged += new System.EventHandler(this.radioInstall_CheckedChanged);
                this.groupBox.Controls.Add(this.radioInstall);
            }

            // Update is offered for Newer packages, patches included, and starts checked unless
            // the request is ignore.
            if (package.Installstate == State.Newer)
            {
                //Update
                groupBoxControlsY = groupBoxControlsY + 20;
                this.radioUpdate.AutoSize = true;
                this.radioUpdate.Location = new Point(17, groupBoxControlsY);
                this.radioUpdate.Name = "radioUpdate";
                this.radioUpdate.Size = new Size(85, 17);
                this.radioUpdate.TabIndex = 1;
                this.radioUpdate.TabStop = true;
                this.radioUpdate.Text = rm.GetString("statUpdate");
                this.radioUpdate.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
                this.radioUpdate.UseVisualStyleBackColor = true;
                if (package.Request == Request.ignore)
                {
                    this.radioUpdate.Checked = false;
                }
                else
                {
                    this.radioUpdate.Checked = true;
                }
                this.radioUpdate.CheckedChanged += new System.EventHandler(this.radioUpdate_CheckedChanged);
                this.groupBox.Controls.Add(this.radioUpdate);
            }

            // Reinstall is offered for Same or Older non-patch packages and never starts checked.
            if ((package.Installstate == State.Same || package.Installstate == State.Older) && !(package is MSPPackage))
            {
                //Reinstall
                groupBoxControlsY = groupBoxControlsY + 20;
                this.radioReinstall.AutoSize = true;
                this.radioReinstall.Location = new Point(17, groupBoxControlsY);
                this.radioReinstall.Name = "radioReinstall";
                this.radioReinstall.Size = new Size(85, 17);
                this.radioReinstall.TabIndex = 2;
                this.radioReinstall.TabStop = true;
                this.radioReinstall.Text = rm.GetString("statReinstall");
                this.radioReinstall.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
                this.radioReinstall.UseVisualStyleBackColor = true;
                this.radioReinstall.CheckedChanged += new System.EventHandler(this.radioReinstall_CheckedChanged);
                this.groupBox.Controls.Add(this.radioReinstall);
            }

            // Uninstall is offered for any installed state (Same, Older or Newer) of a non-patch
            // package.
            if ((package.Installstate == State.Same || package.Installstate == State.Older || package.Installstate == State.Newer) && !(package is MSPPackage))
            {
                //Uninstall
                groupBoxControlsY = groupBoxControlsY + 20;
                this.radioUninstall.AutoSize = true;
                this.radioUninstall.Location = new Point(17, groupBoxControlsY);
                this.radioUninstall.Name = "radioUninstall";
                this.radioUninstall.Size = new Size(85, 17);
                this.radioUninstall.TabIndex = 3;
                this.radioUninstall.TabStop = true;
                this.radioUninstall.Text = rm.GetString("statUninstall");
                this.radioUninstall.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
                this.radioUninstall.UseVisualStyleBackColor = true;
                this.radioUninstall.CheckedChanged += new System.EventHandler(this.radioUninstall_CheckedChanged);
                this.groupBox.Controls.Add(this.radioUninstall);
            }

            // Ignore is always added, and always as the last button.
            groupBoxControlsY = groupBoxControlsY + 20;
            this.radioIgnore.AutoSize = true;
            this.radioIgnore.Location = new Point(17, groupBoxControlsY);
            this.radioIgnore.Name = "radioIgnore";
            this.radioIgnore.Size = new Size(85, 17);
            this.radioIgnore.TabIndex = 4;            
            this.radioIgnore.TabStop = true;
            this.radioIgnore.Text = rm.GetString("statIgnore");
            this.radioIgnore.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.radioIgnore.UseVisualStyleBackColor = true;
            // The handler is attached before Checked is set below, so that assignment runs
            // UpdateContols during construction, before the description, disk label and directory
            // editors exist.
            this.radioIgnore.CheckedChanged += new System.EventHandler(this.radioIgnore_CheckedChanged);
            this.groupBox.Controls.Add(this.radioIgnore);

            // An ignored request starts as Skip, so nothing is installed unless the user chooses
            // it.
            if (package.Request == Request.ignore)
            {
                this.radioIgnore.Checked = true;
            }
        }

        private void initDescLabel()
        {
            // Only an absent patch gets this label, which names the product it targets through the
            // TargetProductName property.
            if (package is MSPPackage && package.Installstate == State.Absent)
            {
                MSPPackage package = this.package as MSPPackage;
                groupBoxControlsY = groupBoxControlsY + 30;
                Label descLabel = new Label();
                descLabel.AutoSize = true;
                descLabel.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
                descLabel.Location = new Point(17, groupBoxControlsY);
                descLabel.Name = "descLabel";
                descLabel.Size = new Size(46, 17);
                descLabel.Text = string.Format(rm.GetString("descLabel"), package.Properties[MSIProperty.TargetProductName]);
                groupBox.Controls.Add(descLabel);
            }
        }

        private void initDiskSpaceLabel()
        {
            // Placed 30 below the last button or the description label.
            groupBoxControlsY = groupBoxControlsY + 30;
            diskSpaceLabel.AutoSize = true;
            diskSpaceLabel.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            diskSpaceLabel.Location = new Point(17, groupBoxControlsY);
            diskSpaceLabel.Name = "diskSpaceLabel";
            diskSpaceLabel.Size = new Size(46, 17);
            // Initial text; UpdateContols recomputes it whenever the request changes.
            diskSpaceLabel.Text = diskSpaceString();
            groupBox.Controls.Add(diskSpaceLabel);
        }

        /// <summary>
        /// Collects directories in order up to and including the first one matching the group's
        /// SharedDir or globalSharedDir, and skips every later one. For example, with dirs A,
        /// Shared, B where Shared matches, editors are made for A and Shared only. Non-group
        /// packages keep all their directories.
        /// </summary>
        private void initCstmDirs()
        {
            List<CustomDir> customizableDirs = new List<CustomDir>();
            bool globalDirSet = false;
            if (package.CustomDirs != null)
            {
                foreach (CustomDir customDir in package.CustomDirs)
                {
                    if (!globalDirSet)
                    {
                        customizableDirs.Add(customDir);
                    }
                    if (package is MSIGroup)
                    {
                        MSIGroup msigroup = package as MSIGroup;
                        if (msigroup.SharedDir == customDir.Pathname || customDir.Pathname == globalSharedDir)
                        {
                            globalDirSet = true;
                        }
                    }
                   
                }
            }
                // Editors are stacked 50 apart, ending 80 above the box bottom. With Bottom 404
                // and two directories, the start is 404 - 80 - 100 = 224, giving editors at 224
                // and 274.
                int textboxY = groupBox.Bottom - 80 - (customizableDirs.Count * 50) ; //distance from groupbox bottom
                customDirs = new List<CustomizeDirForm>();
                foreach (CustomDir customDir in customizableDirs)
                {
                    // Each editor receives this form so it can use the shared SelectionToolTip.
                    CustomizeDirForm dir = new CustomizeDirForm(this, customDir, rm, new Point(8, textboxY));
                    customDirs.Add(dir);
                    groupBox.Controls.Add(dir.Panel);
                    textboxY = textboxY + 50;
                }
        }

        /// <summary>
        /// Only an install request counts NecessaryDiskSpace; every other request shows zero.
        /// </summary>
        private string diskSpaceString()
        {
            string space = "";
            if (package.Request == Request.install)
                space = Util.ToFuzzyByteString(package.NecessaryDiskSpace, rm);
            else
                space = Util.ToFuzzyByteString(0, rm);
            return string.Format(rm.GetString("diskSpaceLabel"), space);
        }

        private void radioInstall_CheckedChanged(object sender, EventArgs e)
        {
            UpdateContols();
        }

        /// <summary>
        /// Update, Reinstall and Ignore changes are translated into a request by the if-chain in
        /// UpdateContols. Switching buttons raises CheckedChanged on both the old and the new
        /// button, so UpdateContols runs twice per switch.
        /// </summary>
        private void radioUpdate_CheckedChanged(object sender, EventArgs e)
        {
            UpdateContols();
        }

        private void radioReinstall_CheckedChanged(object sender, EventArgs e)
        {
            UpdateContols();
        }

        /// <summary>
        /// UpdateContols has no uninstall branch, so the request is set here, and the chain then
        /// leaves it untouched.
        /// </summary>
        private void radioUninstall_CheckedChanged(object sender, EventArgs e)
        {
            if (radioUninstall.Checked)
            {
                package.SetRequest(Request.uninstall);
            }
            UpdateContols();
        }

        private void radioIgnore_CheckedChanged(object sender, EventArgs e)
        {
            UpdateContols();
        }

        /// <summary>
        /// Run at construction, on every radio change, and from GroupBoxShow for nested packages.
        /// It first applies the parent lock, then maps the checked button to a request, then
        /// refreshes the row, the disk label and the directory editors.
        /// </summary>
        public void UpdateContols()
        {
            if (package.Parent != null)
            {
                // While the parent is being installed or updated, an absent child is forced to
                // Install and a newer child to Update, and all five buttons are disabled. Children
                // in any other state, or under any other parent request, get all buttons enabled
                // again.
                if (package.Parent.Request == Request.install || package.Parent.Request == Request.update)
                {

                    //package is nested in Install or Update request: we can not change anything!
                    if (package.Installstate == State.Absent || package.Installstate == State.Newer)
                    {
                        if (package.Installstate == State.Absent)
                            radioInstall.Checked = true;
                        else if (package.Installstate == State.Newer)
                            radioUpdate.Checked = true;
                        radioInstall.Enabled = false;
                        radioIgnore.Enabled = false;
                        radioReinstall.Enabled = false;
                        radioUninstall.Enabled = false;
                        radioUpdate.Enabled = false;
                    }
                    else
                        allRadioButtonsEnable();
                }
                else
                    allRadioButtonsEnable();
            }

            // Hidden by default and shown again only for Install, so the space figure appears only
            // when something is being installed.
            diskSpaceLabel.Hide();
            
            if (radioInstall.Checked)
            {
                diskSpaceLabel.Show();
                package.SetRequest(Request.install);
            }
            else if (radioUpdate.Checked)
            {
                package.SetRequest(Request.update);
            }
            else if (radioReinstall.Checked)
            {
                package.SetRequest(Request.reinstall);
            }
            else if (radioIgnore.Checked)
            {
                // Skipping a package that is already installed at the same or an older state
                // records already rather than ignore, which gives the row the statAlready text.
                if (package.Installstate == State.Older || package.Installstate == State.Same)
                {
                    package.SetRequest(Request.already);
                }
                else
                {
                    package.SetRequest(Request.ignore);
                }
            }

            // The row shows the resulting request, not the checked button, so a forced or
            // uninstall request is reflected as well.
            stateText = statString(package.Request);
            selection.UpdateText(labelText, stateText);

            diskSpaceLabel.Text = diskSpaceString();
            if (this.customDirs != null)
            {
                foreach (CustomizeDirForm customDir in customDirs)
                {
                    // Each editor's text box is rewritten from its directory through TextBoxText,
                    // which may shorten the path with folder names.
                    foreach (Control control in customDir.Panel.Controls)
                    {
                        if (control is TextBox)
                        {
                            control.Text = customDir.TextBoxText();
                        }
                    }
                }
                // Directory editors are visible only for an install request; any other request
                // hides them.
                if (package.Request == Request.install)
                {
                    foreach (CustomizeDirForm dir in customDirs)
                    {
                        dir.Panel.Visible = true;
                    }
                }
                else
                {
                    foreach (CustomizeDirForm dir in customDirs)
                    {
                        dir.Panel.Visible = false;
                    }
                }
            }

            // Keeps the box hidden and the row deselected when this form is not the selected one.
            if (!isSelected)
                GroupBoxHide();
        }

        /// <summary>
        /// Maps a request to its resource string. Requests not listed here produce an empty string.
        /// </summary>
        private String statString(Request request)
        {
            switch (request)
            {
                case Request.already:
                    return rm.GetString("statAlready");
                case Request.uninstall:
                    return rm.GetString("todoUninstall");
                case Request.reinstall:
                    return rm.GetString("todoReinstall");
                case Request.update:
                    return rm.GetString("todoUpdate");
                case Request.install:
                    return rm.GetString("todoInstall");
                case Request.ignore:
                    return rm.GetString("statIgnore");
                default:
                    break;
            }

            return "";
        }

        public enum Direction
        {
            left,
            right
        }

        /// <summary>
        /// A click on the row opens the group box.
        /// </summary>
        private void state_Click(object sender, EventArgs e)
        {
            this.GroupBoxShow();
        }

        /// <summary>
        /// Hebt das Label hervor.
        /// </summary>
        private void selectLabel()
        {
            this.selection.Show();
        }

        /// <summary>
        /// Lässt das Label zum normalen Design zurückkehren.
        /// </summary>
        private void deSelectLabel()
        {
            this.selection.Hide();
        }

        /// <summary>
        /// Re-enables every button, including ones that were never added to the group box.
        /// </summary>
        private void allRadioButtonsEnable()
        {
            radioInstall.Enabled = true;
            radioIgnore.Enabled = true;
            radioReinstall.Enabled = true;
            radioUninstall.Enabled = true;
            radioUpdate.Enabled = true;
        }

        private void ttPanel_MouseHover(object sender, EventArgs e)
        {
            // Rebuilt on each hover so the text follows the current platform and package versions.
            SelectionToolTip.SetToolTip(ttPanel, getDescription(selectedPlatform));
        }

        /// <summary>
        /// GroupBoxShow raises this with no null check, so a handler must be attached before the
        /// row can be clicked.
        /// </summary>
        public event selection Show;

        public bool IsSelected
        {
            get { return isSelected; }
        }

        /// <summary>
        /// Closes the box and resets the row's look and the isSelected flag together.
        /// </summary>
        public void GroupBoxHide()
        {
            groupBox.Hide();
            deSelectLabel();
            isSelected = false;
        }

        /// <summary>
        /// Raises Show before opening the box. A nested package then reruns UpdateContols so the
        /// lock follows the parent's current request.
        /// </summary>
        public void GroupBoxShow()
        {
            Show();
            groupBox.Show();
            selectLabel();
            isSelected = true;
            if (package.Parent != null)
            {
                UpdateContols();
            }
            
        }
    }
}
