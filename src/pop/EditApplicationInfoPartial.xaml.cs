/*
 * Shows read-only details of an installed application: its name, description and version from the
 * record, how many devices have it out of a caller-given total, and those device names.
 */
using static mdaTool.actionbar.APPInfoSetting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace mdaTool.pop
{
    /// <summary>
    /// EditApplicationInfoPartial.xaml
    /// </summary>
    public partial class EditApplicationInfoPartial : Window, System.ComponentModel.INotifyPropertyChanged
    {
        private readonly APPInfo _aPPInfo;
        private readonly int _total;
        private readonly List<string> _installedDevices;

        public string DisplayAppName
        {
            get { return _aPPInfo.AppName; }
        }

        public string DisplayDescription
        {
            get { return _aPPInfo.Description; }
        }

        public string Version
        {
            get { return _aPPInfo.Version; }
        }

        public string InstalledCount
        {
            // Example: three devices and a total of 10 read "<Installed_devices>: 3 (<out_of>
            // 10)", with both labels translated.
            get { return $"{CultureHelper.Translate("Installed_devices")}: {_installedDevices.Count} ({CultureHelper.Translate("out_of")} {_total})"; }
        }

        public string InstalledDeviceList
        {
            // Each name has hyphens replaced by underscores and is followed by " , ", so
            // ["a-1","b"] gives "a_1 , b , " with a trailing separator; an empty list gives an
            // empty string.
            get { return _installedDevices.Aggregate(string.Empty, (result, device) => result += $"{device.Replace('-', '_')} , "); }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }

        public EditApplicationInfoPartial(APPInfo aPPInfo, List<string> installedDevices, int total)
        {
            InitializeComponent();
            DataContext = this;
            _total = total;
            _installedDevices = installedDevices;
            _aPPInfo = aPPInfo;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
