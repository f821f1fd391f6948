/*
 * Dialog asking for a disk to be inserted, showing a localized instruction, the volume name and,
 * when one is given, a disk picture.
 */
using System.Resources;
using System.Windows;
using System.Windows.Media.Imaging;

namespace SetupBootstrapper {

    /// <summary>
    /// Interaktionslogik für DiskChangeWindow.xaml
    /// </summary>
    public partial class DiskChangeWindow : Window {
        private string driveLetter;

        public DiskChangeWindow(ResourceManager rm, string packageName, string volumeName, string driveLetter, BitmapImage diskPicture) {
            this.InitializeComponent();
            lb_Disk_Insert.Content = rm.GetString("lb_Disk_Insert");
            lb_Disk_Name.Content = volumeName;
            // Kept from the constructor but never read.
            this.driveLetter = driveLetter;

            if (diskPicture != null) {
                pb_disk.Source = diskPicture;
            }
        }

        /// <summary>
        /// Setting DialogResult to true reports confirmation to the ShowDialog caller, while Cancel
        /// only closes the window, so ShowDialog returns false.
        /// </summary>
        private void btn_Ok_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = true;
            this.Close();
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e) {
            Close();
        }
    }
}
