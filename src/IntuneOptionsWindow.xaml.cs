/*
 * Shows a dialog with two option checkboxes and can download a packaging tool when it is not
 * already found. The constructor decides which controls are usable and fills labels from the
 * resource manager. The download button starts a WebClient download into the temp folder. Progress
 * events move the bar forward, and the completion handler detaches, disposes the client and
 * updates the label and controls. Cancel either stops a running download or closes the window.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Resources;
using SetupBootstrapper.Includes;
using Microsoft.Win32;




namespace SetupBootstrapper
{
    /// <summary>
    /// Interaction logic for IntuneOptionsWindow.xaml
    /// </summary>
    public partial class IntuneOptionsWindow : Window
    {
        private ResourceManager rm;
        /// <summary>
        /// Created anew by each download() call and disposed in the completion handler; Cancel
        /// checks it for a running transfer.
        /// </summary>
        private WebClient client;
        /// <summary>
        /// Highest progress shown so far, reset to 0 per download, so the bar never moves
        /// backwards.
        /// </summary>
        int downloadPercentage;
        /// <summary>
        /// Temp-folder path of the file being downloaded; the completion handler checks that it
        /// exists.
        /// </summary>
        string download_target;

        
        
        public IntuneOptionsWindow(ResourceManager rm, bool intune_win, bool intune_json, string target_path , bool intune_json_avail)
        {
            this.InitializeComponent();
            this.rm = rm;
            this.cb_intune_win.IsChecked = intune_win;
            this.cb_intune_json.IsChecked = intune_json;
            this.cb_intune_json.IsEnabled = intune_json_avail;
            // Both lines use the same lookup result: an empty string means the tool is missing. So
            // the download button and the checkbox are never enabled together at start.
            this.cb_intune_win.IsEnabled = IntuneBuilder.GetIntuneWinAppUtil(target_path) != "";
            this.btn_download.IsEnabled = IntuneBuilder.GetIntuneWinAppUtil(target_path) == "";

            // Progressbar Setup
            pb_download.Visibility = System.Windows.Visibility.Hidden;
            pb_download.Maximum = 100.0;

            // Label download state
            lb_download_state.Visibility = System.Windows.Visibility.Hidden;

            getTextStrings();
        }

        private void getTextStrings()
        {
            btn_Cancel.Content = rm.GetString("btn_Cancel");
            btn_Ok.Content = rm.GetString("ButtonText_OK");
            this.Title = rm.GetString("IntuneSettingsText");
            this.cb_intune_win.Content = rm.GetString("cb_intunewin");
            this.cb_intune_json.Content = rm.GetString("cb_intune_json");
            this.btn_download.Content = rm.GetString("download_intune");
        }

       

        /// <summary>
        /// DialogResult true tells the caller the options were accepted.
        /// </summary>
        private void btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // While a transfer runs, the first click only cancels it. The window closes on a later
            // click, once the client is no longer busy.
            if (client != null && client.IsBusy)
            {
                CancelDownload();
            }
            else
            {
                this.Close();
            }
        }

        private void btn_download_Click(object sender, RoutedEventArgs e)
        {
            if (!Util.InternetConnectionExists) { return; }
            pb_download.Visibility = System.Windows.Visibility.Visible;
            // Disabled so a second click cannot replace client while a download is running.
            btn_download.IsEnabled = false;
            download();
        }

        private bool download()
        {
            download_target = "";
            downloadPercentage = 0;
            string download_source = @"https://github.com/microsoft/Microsoft-Win32-Content-Prep-Tool/raw/master/IntuneWinAppUtil.exe";
            client = new WebClient();
            client.DownloadFileCompleted += client_DownloadFileCompleted;
            client.DownloadProgressChanged += client_DownloadProgressChanged;
            try
            {
                client.Proxy = null;
                // The redirect is read by hand, with auto-redirect off, so the final URL is known.
                // Its last path segment then names the file saved in the temp folder. With no
                // Location header the original URL is kept.
                if (new System.Uri(download_source).Scheme == System.Uri.UriSchemeHttps)
                {
                    System.Net.HttpWebRequest webRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(download_source);
                    webRequest.AllowAutoRedirect = false;
                    System.Net.HttpWebResponse webResponse = (System.Net.HttpWebResponse)webRequest.GetResponse();
                    string url = webResponse.Headers["Location"];
                    webResponse.Close();
                    if (url != null) { download_source = url; }
                }

                download_target = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetFileName(download_source));
                client.DownloadFileAsync(new Uri(download_source), download_target);
            }
            catch (Exception ex)
            {
                // Shown and reset as a failed download.
                client_DownloadFileCompleted(client, new AsyncCompletedEventArgs(ex, false, null));
                return false;
            }
            return true;
        }

        private void client_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            // Ignores values above 100 and any value not above the last one. For example, 40 then
            // 35 leaves the bar at 40.
            if (e.ProgressPercentage <= 100 && e.ProgressPercentage > downloadPercentage)
            {
                downloadPercentage = e.ProgressPercentage;
                pb_download.Value = downloadPercentage;
            }
        }

        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Unhooking before Dispose keeps a disposed client from reaching these handlers again.
            client.DownloadFileCompleted -= client_DownloadFileCompleted;
            client.DownloadProgressChanged -= client_DownloadProgressChanged;
            client.Dispose();
            lb_download_state.Visibility = System.Windows.Visibility.Visible;
            // Cancellation is checked before the error, so a cancelled download shows the aborted
            // text.
            if (e.Cancelled)
            {
                pb_download.Visibility = System.Windows.Visibility.Hidden;
                lb_download_state.Content = rm.GetString("mbox_DownloadAbortedCaption");
                btn_download.IsEnabled = true;
                return;
            }

            if (e.Error != null)
            {
                pb_download.Visibility = System.Windows.Visibility.Hidden;
                lb_download_state.Content = rm.GetString("mbox_DownloadFailedCaption");
                btn_download.IsEnabled = true;
                return;
            }

            // Success needs the file to be on disk. The download button then stays disabled and
            // the checkbox becomes usable and checked.
            if (File.Exists(download_target))
            {
                lb_download_state.Content = rm.GetString("download_completed");
                cb_intune_win.IsEnabled = true;
                cb_intune_win.IsChecked = true;
            }
            else
            {
                lb_download_state.Content = rm.GetString("mbox_DownloadFailedCaption");
                btn_download.IsEnabled = true;
            }
        }

        /// <summary>
        /// Relies on client already being assigned by download(). The cancelled completion event
        /// then resets the bar and the button.
        /// </summary>
        public void CancelDownload()
        {
            if (client.IsBusy)
            {
                client.CancelAsync();
            }
        }
    }
}
