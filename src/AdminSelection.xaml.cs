using System.IO;
using System.Resources;
using System.Windows;
using System.Windows.Controls;

namespace SetupBootstrapper
{
    /// <summary>
    /// Interaction logic for AdminSelection.xaml: one package or content library of the admin
    /// install, whether it runs, and the folder below the network location that it goes to.
    /// </summary>
    public partial class AdminSelection : UserControl
    {
        private string networkLocation = "";

        public ICustomizable Package { get; private set; }

        /// <summary>
        /// "msi" or "content": the view check box that shows this row.
        /// </summary>
        public string Type { get; private set; }

        public bool Execute { get { return cb_execute.IsChecked == true; } }

        /// <summary>
        /// The network location plus the row's sub-folder, e.g. \\server\share\Product\x64.
        /// </summary>
        public string TargetPath { get { return Path.Combine(networkLocation, tb_folder.Text); } }

        public AdminSelection(ICustomizable package, ResourceManager rm, string type)
        {
            Package = package;
            Type = type;
            InitializeComponent();
            cb_execute.Content = package.Name;
            SetPath("", true);
        }

        public void Show()
        {
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// A hidden row takes no space in the list.
        /// </summary>
        public void Hide()
        {
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Puts the row below the network location path. The sub-folder the user typed stays,
        /// unless reset sets it back to the default: the package's name, and for an MSI package
        /// its platform below that, so that packages and platforms do not share a folder.
        /// </summary>
        public void SetPath(string path, bool reset)
        {
            networkLocation = path;
            tb_location.Text = path == "" ? "" : path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (reset)
            {
                tb_folder.Text = Type == "msi" ? Path.Combine(Package.Name, ((WindowsInstallerPackage)Package).Platform) : Package.Name;
            }
        }
    }
}
