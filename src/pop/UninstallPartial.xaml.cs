/*
 * Asks the user to confirm removing an application, and lists the devices where it is installed
 * out of the total. Uninstall sets DialogResult to true and Cancel sets it to false; when the
 * window is shown with ShowDialog, this closes it and returns that value.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using APPInfo = mdaTool.actionbar.APPInfoSetting.APPInfo;

namespace mdaTool.pop
{
    public partial class UninstallPartial : Window, INotifyPropertyChanged
    {
        #region Event <PropertyChanged>
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        #region Binding <PropertyChanged>
        private string _appName = string.Empty;
        public string AppName
        {
            // Strips " *" from the name before adding the translated sentence, so "Player *" shows
            // as "Player" followed by that text.
            get => $"{_appName.Replace(" *", "")}{CultureHelper.Translate("Application_APPName_is_going_to_be_uninstalled_from")}.\n";
            set
            {
                _appName = value;
                OnPropertyChanged("AppName");
            }
        }
        public string InstalledCount
        {
            // For example, 3 installed devices out of 10 read as "Installed devices: 3 (out of
            // 10)", in translated words.
            get => $"{CultureHelper.Translate("Installed_devices")}: {_installedDevices.Count} ({CultureHelper.Translate("out_of")} {_total})";
        }
        public string InstalledDeviceList
        {
            // Each name has '-' replaced by '_' and is followed by " , ", so "A-1" and "B" give
            // "A_1 , B , " with the trailing separator kept.
            get => _installedDevices.Aggregate(string.Empty, (result, device) => result += $"{device.Replace('-', '_')} , ");
        }
        #endregion

        private readonly APPInfo _aPPInfo ;
        private readonly int _total;
        private readonly List<string> _installedDevices;

        public UninstallPartial(APPInfo aPPInfo, List<string> installedDevices, int total)
        {
            InitializeComponent();
            DataContext = this;
            _total = total;
            _installedDevices = installedDevices;
            _aPPInfo = aPPInfo;
            AppName = aPPInfo.AppName;
        }

        public UninstallPartial()
        {
            InitializeComponent();
            DataContext = this;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void UninstallBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
