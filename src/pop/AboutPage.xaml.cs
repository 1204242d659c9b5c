/*
 * Shows an about window that binds to its own properties for the version text and the update
 * panel. Unless the app runs as MSIX, opening the window starts a version check with the window
 * passed in, and the OK button stops that check before closing. The update button opens a progress
 * dialog with the stored newer version and link when a connection is available. Otherwise it shows
 * a translated no-connection message.
 */
using Amazon.CognitoIdentityProvider.Model;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Interop;

namespace mdaTool.pop
{
    /// <summary>
    /// Interaction logic for AboutPage.xaml
    /// </summary>
    public partial class AboutPage : Window, INotifyPropertyChanged
    {
        private bool _canUpdate;
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        public bool CanUpdate {
            get { return _canUpdate; }
            set
            {
                _canUpdate = value;
                // Raises the change for UpdatePanelVisibility rather than CanUpdate, because the
                // visibility is derived from this flag and has no setter to notify on its own.
                OnPropertyChanged("UpdatePanelVisibility");
            }
        }

        public Visibility UpdatePanelVisibility
        {
            get
            {
                if (!CanUpdate)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        private string _lastedVersion;
        public string LastedVersion { 
            // Wraps the raw value with a prefix and a trailing space, so "3.4.0" reads as
            // "Newer_version 3.4.0 ". The raw field is what SoftwareUpdate_Click passes on.
            get { return "Newer_version " + _lastedVersion + " "; }
            set
            {
                _lastedVersion = value;
                OnPropertyChanged("LastedVersion");
            } 
        }
        public string UpdatedLink { get; set; }

        public AboutPage()
        {
            InitializeComponent();
            // Setting the data context to the window itself lets bindings resolve against its own
            // properties.
            this.DataContext = this;

            if (!Util.IsMSIX)
            {
                WebServerService.StartCheckVersion(this);
            }

        }

        public string Version {
            get
            {
                return CultureHelper.Translate("Version_") + " 3.3.4.0";
            }
        }

        public string JsonVersion {
            get { 
                return "(" + Util.currentJsonVersion + ")"; 
            } 
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            if (!Util.IsMSIX)
            {
                // Uses the same MSIX condition as the constructor, so a check is stopped only when
                // one was started.
                WebServerService.StopCheckVersion();
            }
                
            Close();
        }

        private void SoftwareUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (WebServerService.HasInternetConnected())
            {
                // Passes the raw field, not LastedVersion, so the dialog gets the version without
                // the display prefix.
                var progressBar = new SoftwareUpdateProgressBar(_lastedVersion, UpdatedLink);
                progressBar.ShowDialog();
            }
            else
            {
                Dialog dialog = new Dialog(CultureHelper.Translate("No_Internet_Connection"),
                    CultureHelper.Translate("This_operation_requires_internet_connection") + ".\n\n" +
                    CultureHelper.Translate("Please_check_your_network_condition_and_try_again") + ".");
                dialog.Show();
            }
        }
    }
}
