using System;
using System.Globalization;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;
using System.IO;

using Forms = System.Windows.Forms;

namespace SetupBootstrapper {
    /// <summary>
    /// Interaction-Logic für CustomizeDir.xaml
    /// </summary>
    public partial class CustomizeDir : UserControl {
        private ResourceManager rm;
        private CustomDir customDir;

        public string Title { get { return customDir.Title; } }

        public CustomizeDir(CustomDir customDir, ResourceManager rm) {
            this.customDir = customDir;
            this.rm = rm;
            this.InitializeComponent();
            this.btn_browse.ToolTip = rm.GetString("browse_tooltip");
            this.description.Content = customDir.Title + " " + rm.GetString("pathdescription");
        }

        /// <summary>
        /// returns the target package directory compatible with the textBox
        /// </summary>
        private string dirPathString {
            // Builds the text shown in dirBox from the real target directory; the stored value is
            // never changed here.
            get {
                //convert
                string result = customDir.TargetDirectory;
                Typeface typeface = new Typeface(this.dirBox.FontFamily, this.dirBox.FontStyle, this.dirBox.FontWeight, this.dirBox.FontStretch);
                FormattedText formattedText = new FormattedText(result, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, this.dirBox.FontSize, Brushes.Black);

                // Only when the full path is wider than the visible box are known folder prefixes
                // swapped for short names. The Start Menu replacements run before
                // CommonApplicationData, because the common start menu lies under that folder and
                // would otherwise lose its longer match.
                if ( formattedText.Width > this.dirBox.ActualWidth ) {
                    result = result.Replace(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Startmenu");
                    result = result.Replace(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Microsoft\Windows\Start Menu", "CommonStartMenu");
                    result = result.Replace(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CommonAppDataFolder");
                    result = result.Replace(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AppDataFolder");
                }
                return result;
            }
        }

        /// <summary>
        /// Shows the target directory in the textBox
        /// </summary>
        public void Update() {
            dirBox.Text = dirPathString;
        }

        /// <summary>
        /// Checks if enough space is available on the path
        /// true --> need to be selected
        /// </summary>
        private bool checkDiskSpace(string path) {

            try {
                // Throws for a path that gives no valid drive (an empty, relative or network
                // path), and for a drive that is missing or not ready; the path is then refused
                // with the reason.
                DriveInfo driveInfo = new DriveInfo(path);
                // Free space must be strictly greater than the cost; an exact fit is refused.
                if ( driveInfo.TotalFreeSpace > customDir.GetCost(path) ) {
                    return true;
                } else
                    MessageBox.Show(String.Format(rm.GetString("outOfDiskspaceText"), Util.ToFuzzyByteString((driveInfo.TotalFreeSpace - customDir.GetCost(path)) * -1, rm)));
            } catch ( Exception ex ) when ( ex is ArgumentException || ex is IOException ) {
                MessageBox.Show(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Show the current target directory
        /// </summary>
        private void dirBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            this.Update();
        }

        /// <summary>
        /// Check entered value
        /// </summary>
        private void dirBox_LostFocus(object sender, RoutedEventArgs e) {

            // The typed path is only stored when its drive has room; otherwise the box keeps the
            // rejected text until the next Update.
            if ( checkDiskSpace(dirBox.Text) ) {

                customDir.SetTargetDir(dirBox.Text);
                // Refreshes the box so the stored path is shown, in shortened form if it is too
                // wide.
                this.Update();
            }
        }

        private void dirBox_GotFocus(object sender, RoutedEventArgs e) {

            // Editing always starts from the full, unshortened path, with the caret at its end.
            dirBox.Text = customDir.TargetDirectory;
            dirBox.Select(dirBox.Text.Length, 0);
        }

        private void dirBox_GotMouseCapture(object sender, MouseEventArgs e) {

            // A click into a box that holds typed text keeps the text and the caret where it lands.
            if ( dirBox.Text != customDir.TargetDirectory ) return;
            dirBox.Text = customDir.TargetDirectory;
            dirBox.Select(dirBox.Text.Length, 0);
        }

        /// <summary>
        /// Removes a leading blank and invalid path characters while typing
        /// </summary>
        private void dirBox_TextChanged(object sender, TextChangedEventArgs e) {

            if ( dirBox.Text.Length > 0 ) {

                // Only the last character is checked, on the assumption that text grows one
                // keystroke at a time; a pasted invalid character in the middle is not removed.
                int lastIndex = dirBox.Text.Length - 1;

                // A leading blank clears the whole box, not just the blank.
                if ( dirBox.Text[0] == ' ' ) {
                    dirBox.Text = "";
                    return;
                }

                if ( Path.GetInvalidPathChars().Contains(dirBox.Text[lastIndex]) ) {
                    dirBox.Text = dirBox.Text.Remove(lastIndex);
                    dirBox.SelectionStart = lastIndex;
                }
            }
        }

        private void dirBox_KeyDown(object sender, KeyEventArgs e) {

            if ( e.Key == Key.Return ) {
                // Moving focus away triggers dirBox_LostFocus, which validates and stores the
                // path; Escape does the same rather than discarding the edit.
                description.Focus();
                return;
            }

            if ( e.Key == Key.Escape ) {
                description.Focus();
                return;
            }
        }

        private void btn_browse_Click(object sender, RoutedEventArgs e) {

            Forms.FolderBrowserDialog folderDialog = new Forms.FolderBrowserDialog();
            folderDialog.Description = string.Format(rm.GetString("browser_text"), Util.ToFuzzyByteString(customDir.GetCost(""), rm));

            // The dialog is rooted at the Start Menu only when the current target lies inside it.
            if ( customDir.TargetDirectory.Contains(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu)) ) {
                folderDialog.RootFolder = Environment.SpecialFolder.StartMenu;
            }

            folderDialog.SelectedPath = customDir.TargetDirectory;

            if ( folderDialog.ShowDialog() == Forms.DialogResult.OK ) {

                if ( checkDiskSpace(folderDialog.SelectedPath) ) {

                    customDir.SetTargetDir(folderDialog.SelectedPath);
                    dirBox.Text = customDir.TargetDirectory;
                }
            }
            // Not reached if ShowDialog throws.
            folderDialog.Dispose();
        }
    }
}
