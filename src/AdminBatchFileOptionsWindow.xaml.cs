/*
 * Shows a dialog for editing the enabled and all-user flags of an install batch file and an
 * advertise batch file. The constructor sets localized captions, then copies each non-null
 * BatchFile's flags into its checkboxes. OK writes the checkbox states back into those same
 * objects and sets DialogResult true. Cancel closes without writing, so ShowDialog returns false
 * and the objects are unchanged. Checking a script box enables its all-user box, and unchecking
 * disables it.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;
using System.Resources;

namespace SetupBootstrapper
{
    /// <summary>
    /// Interaction logic for AdminBatchFileOptionsWindow.xaml
    /// </summary>
    public partial class AdminBatchFileOptionsWindow : Window
    {
        private ResourceManager rm;
        private BatchFile installBatchFile;
        private BatchFile advertiseBatchFile;

        public AdminBatchFileOptionsWindow(ResourceManager rm, BatchFile installBatchFile,  BatchFile advertiseBatchFile)
        {
            // Must run first because it creates the checkbox and button fields that the later
            // calls use.
            InitializeComponent();
            this.rm = rm;
            this.installBatchFile = installBatchFile;
            this.advertiseBatchFile = advertiseBatchFile;
            getTextStrings();
            // Setting IsChecked here can raise the Checked or Unchecked handlers, which enable or
            // disable the matching all-user box to fit the loaded state.
            getValues();
        }

        private void getValues()
        {
            if (installBatchFile != null)
            {
                cb_installScript.IsChecked = installBatchFile.Enabled;
                cb_installAllUser.IsChecked = installBatchFile.AllUser;
            }
            if (advertiseBatchFile != null)
            {
                cb_advertiseScript.IsChecked = advertiseBatchFile.Enabled;
                cb_advertiseAlluser.IsChecked = advertiseBatchFile.AllUser;
            }
        }

        private void setValues()
        {
            if (installBatchFile != null)
            {
                // GetValueOrDefault turns an indeterminate (null) checkbox into false.
                installBatchFile.Enabled = cb_installScript.IsChecked.GetValueOrDefault();
                installBatchFile.AllUser = cb_installAllUser.IsChecked.GetValueOrDefault();
            }
            if (advertiseBatchFile != null)
            {
                advertiseBatchFile.Enabled = cb_advertiseScript.IsChecked.GetValueOrDefault();
                advertiseBatchFile.AllUser = cb_advertiseAlluser.IsChecked.GetValueOrDefault();
            }
        }

        private void getTextStrings()
        {
            btn_Cancel.Content = rm.GetString("btn_Cancel");
            btn_Ok.Content = rm.GetString("ButtonText_OK");
            Title = rm.GetString("AdminBatchSettingsText");
            cb_advertiseScript.Content = rm.GetString("cb_advertiseScript");
            // Both all-user checkboxes share the same resource key, so they show the same caption.
            cb_advertiseAlluser.Content = rm.GetString("cb_batchAlluser");
            cb_installScript.Content = rm.GetString("cb_installScript");
            cb_installAllUser.Content = rm.GetString("cb_batchAlluser");
        }

        private void btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            setValues();
            DialogResult = true;
            Close();
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void cb_advertiseScript_Checked(object sender, RoutedEventArgs e)
        {
            // The guard skips enabling if this handler runs before the all-user checkbox field has
            // been assigned.
            if (cb_advertiseAlluser != null)
            {
                cb_advertiseAlluser.IsEnabled = true;
            }
        }

        private void cb_advertiseScript_Unchecked(object sender, RoutedEventArgs e)
        {
            cb_advertiseAlluser.IsEnabled = false;
        }

        private void cb_installScript_Checked(object sender, RoutedEventArgs e)
        {
            if (cb_installAllUser != null)
            {
                cb_installAllUser.IsEnabled = true;
            }
        }

        private void cb_installScript_Unchecked(object sender, RoutedEventArgs e)
        {
            cb_installAllUser.IsEnabled = false;
        }
    }
}
