using System.Drawing;
using System.IO;
using System.Resources;
using System.Windows.Forms;

namespace SetupBootstrapper
{
    partial class Admin_Form
    {
        /// <summary>
        /// One MSI package row of the admin install: whether it runs, and the folder below the
        /// network location that it goes to. Nested here, as the WPF AdminSelection of
        /// AdminWindow holds the name in the namespace.
        /// </summary>
        private class AdminSelection
        {
            private CheckBox cb_execute = new CheckBox();
            private Label lb_location = new Label();
            private TextBox tb_folder = new TextBox();
            private string networkLocation = "";

            /// <summary>
            /// The row's controls, added to pn_AdminSelections.
            /// </summary>
            public Panel SelectionPanel { get; private set; }
            public MSIPackage Package { get; private set; }

            /// <summary>
            /// "x86", "x64" or "uni": the view check box that shows this row.
            /// </summary>
            public string Platform { get; private set; }
            public bool Execute { get { return cb_execute.Checked; } }

            /// <summary>
            /// The network location plus the row's sub-folder, e.g. \\server\share\Product\x64.
            /// </summary>
            public string TargetPath { get { return Path.Combine(networkLocation, tb_folder.Text); } }

            public AdminSelection(MSIPackage package, ResourceManager rm, string platform)
            {
                Package = package;
                Platform = platform;
                cb_execute.Text = package.Name;
                cb_execute.Checked = true;
                cb_execute.AutoSize = true;
                cb_execute.Location = new Point(10, 3);
                lb_location.AutoEllipsis = true;
                lb_location.Location = new Point(28, 30);
                lb_location.Size = new Size(300, 20);
                tb_folder.Location = new Point(330, 27);
                tb_folder.Width = 400;
                SelectionPanel = new Panel();
                SelectionPanel.Size = new Size(740, 55);
                SelectionPanel.Controls.AddRange(new Control[] { cb_execute, lb_location, tb_folder });
                SetPath("", true);
            }

            public void SetLocation(int y)
            {
                SelectionPanel.Location = new Point(0, y);
            }

            public void Show()
            {
                SelectionPanel.Show();
            }

            public void Hide()
            {
                SelectionPanel.Hide();
            }

            /// <summary>
            /// Puts the row below the network location path. The sub-folder the user typed stays,
            /// unless reset sets it back to the default: the package's name with its platform
            /// below that.
            /// </summary>
            public void SetPath(string path, bool reset)
            {
                networkLocation = path;
                lb_location.Text = path == "" ? "" : path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                if (reset)
                {
                    tb_folder.Text = Path.Combine(Package.Name, Package.Platform);
                }
            }
        }
    }
}
