/*
 * A checkbox control bound to one MSIFeature. The constructor takes the label from the
 * "cb_feature" resource formatted with the feature name, the tooltip from the description and the
 * checked state from feature.Install. Checking or unchecking writes the choice back to the feature
 * and raises FeatureSelectionUpdate with it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Resources;

namespace SetupBootstrapper
{
    /// <summary>
    /// Interaction logic for FeatureSelection.xaml
    /// </summary>
    public partial class FeatureSelection : UserControl
    {
        MSIFeature feature;
        ResourceManager rm;

        public event updateFeatureSelection FeatureSelectionUpdate;

        public bool Install
        {
            get
            {
                return feature.Install;
            }
        }
        public string Title
        {
            get
            {
                return feature.Title;
            }
        }

        public FeatureSelection(MSIFeature feature, ResourceManager rm)
        {
            this.feature = feature;
            this.rm = rm;
            InitializeComponent();
            cb_feature.ToolTip = feature.Description;
            cb_feature.Content = string.Format(rm.GetString("cb_feature"), feature.Name);
            cb_feature.IsChecked = feature.Install;
        }

        private void cb_Feature_Checked(object sender, RoutedEventArgs e)
        {
            // The feature changes only when a subscriber exists and the value really differs.
            // Setting IsChecked in the constructor, before anyone subscribes, therefore raises
            // nothing, and with no subscriber the box can change while feature.Install does not.
            if (FeatureSelectionUpdate != null && feature.Install == false)
            {
                feature.Install = true;
                FeatureSelectionUpdate(true);
            }
        }
        private void cb_Feature_Unchecked(object sender, RoutedEventArgs e)
        {
            if (FeatureSelectionUpdate != null && feature.Install == true)
            {
                feature.Install = false;
                FeatureSelectionUpdate(false);
            }
        }
    }
}
