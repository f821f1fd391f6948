/*
 * Shows one package as a row with its title and a localized status text for its current request,
 * and owns a CustomSelectionBox for the same package that starts collapsed and is toggled by Hide
 * and Show. The box's CopyProgessUpdate event and Update both rewrite the status text from
 * package.Request, and Update also refreshes the box. During construction the row registers itself
 * with the package's parent, if there is one, through AddSelections.
 */
using System.Resources;
using System.Windows;
using System.Windows.Controls;

namespace SetupBootstrapper {
    /// <summary>
    /// Interaction-Logic für CustomSelection.xaml
    /// </summary>
    public partial class CustomSelection : UserControl {
        private ICustomizable package;
        private ResourceManager rm;
        private CustomSelectionBox selectionBox;

        public CustomSelectionBox SelectionBox { get { return selectionBox; } }

        public CustomSelection(ICustomizable package, ResourceManager rm, string globalSharedDir, string selectedPlatform) {
            this.package = package;
            this.rm = rm;
            selectionBox = new CustomSelectionBox(package, rm, globalSharedDir, selectedPlatform);
            selectionBox.CopyProgessUpdate += updateState;
            // InitializeComponent must run before initControls, because initControls writes to the
            // labels that InitializeComponent creates.
            InitializeComponent();
            initControls();
        }
        
        private void updateState() {
            lb_packageState.Content = statString(package.Request);
        }

        private void initControls() {
            lb_packageTitle.Content = package.Title;
            lb_packageState.Content = statString(package.Request);

            // hide by default
            selectionBox.Visibility = Visibility.Collapsed;

            // add ref in parent if necessary
            if ( package.Parent != null )
                package.Parent.AddSelections(this);
        }

        /// <summary>
        /// Maps each Request value to its resource key, and any value not listed yields an empty
        /// string.
        /// </summary>
        private string statString(Request request) {
            switch ( request ) {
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
            }

            return "";
        }

        internal void Hide() {
            selectionBox.Visibility = Visibility.Collapsed;
        }

        internal void Show() {
            selectionBox.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Call this after the package's request changes so that both the row and the box show the
        /// new state.
        /// </summary>
        public void Update() {
            updateState();
            selectionBox.UpdateControls();
        }
    }
}
