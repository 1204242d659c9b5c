/*
 * Keeps a WPF action bar in step with one or more device objects. The constructor fills the
 * color-mode and uniformity combo boxes from the Util lists, subscribes to each device's
 * PropertyChanged and copies the devices into an observable collection. DevicePropertyChanged
 * sends each changed property name to an Update method. The power handler recomputes the any/all
 * flags over every device. The other Update methods touch the LCD radio buttons and combo boxes
 * only when exactly one device is held. Several of them read IsEnabled or IsChecked values that
 * earlier updates left on the controls, so the outcome depends on the order of property changes.
 * Dispose removes the handlers the constructor added.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using Amazon.CognitoIdentityProvider;
using Amazon.CognitoIdentityProvider.Model;
using Ionic.Zlib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZXing;

namespace mdaTool.actionbar
{
    /// <summary>
    /// Interaction logic for ActionBarControl.xaml
    /// </summary>
    public partial class ActionBarControl : UserControl, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Holds the list given to the constructor. MultipleDevices and DeviceTitle read it, and
        /// DeviceTitle needs at least one entry because a count of one or less falls through to
        /// index 0.
        /// </summary>
        private List<MainWindow.DeviceInformation> _deviceList;
        private bool _isBig = true;
        private string _commandLog = "";
        /// <summary>
        /// Holds the same devices as the list. Dispose walks it to detach the handler each device
        /// got in the constructor.
        /// </summary>
        ObservableCollection<MainWindow.DeviceInformation> _deviceCollection;
        private bool shutdownIsChecked;
        private bool _isAllDevicePowerOn;
        private bool _isAnyDevicePowerOn;
        private bool _hasLCD;
        private bool _isOnlyLCD;

        /// <summary>
        /// Any other property name is ignored. An exception thrown by an update is logged here and
        /// does not reach the device that raised the event.
        /// </summary>
        private void DevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case "IsPowerOn":
                        UpdateIsAnyDevicePowerOn();
                        break;
                    case "IsStandBy":
                        UpdateIsDevicePowerStandby();
                        break;
                    case "IsOSDActive":
                        UpdateIsDeviceOSDActive();
                        break;
                    case "IsOSDOff":
                        UpdateIsDeviceOSDOff();
                        break;
                    case "ColorMode":
                        UpdateDeviceColorMode();
                        break;
                    case "Uniformity":
                        UpdateDeviceUniformity();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Util.Log(String.Format("[DevicePropertyChanged] Exception: {0}", ex));
            }
        }
        private void UpdateIsAnyDevicePowerOn()
        {
            // Both flags cover every device. With two devices and one on, IsAnyDevicePowerOn
            // becomes true and _isAllDevicePowerOn false. Only the first goes through a setter
            // that raises a change notification.
            IsAnyDevicePowerOn = _deviceCollection.Any(device => device.IsPowerOn == true);
            _isAllDevicePowerOn = _deviceCollection.All(device => device.IsPowerOn == true);
            // The radio and combo controls below reflect a single device, so with zero or several
            // devices they are left as they are.
            if (_deviceCollection.Count != 1)
                return;
            // The standby radio is disabled only when the device is neither on nor in standby.
            LCD_Radio_Power_Standby.IsEnabled = _deviceCollection[0].IsStandBy || _deviceCollection[0].IsPowerOn;
            LCD_Radio_Power_On.IsChecked = _deviceCollection[0].IsPowerOn;
            LCD_Radio_OSD_Active.IsEnabled = _deviceCollection[0].IsPowerOn;
            LCD_Radio_OSD_Off.IsEnabled = _deviceCollection[0].IsPowerOn;
        }
        private void UpdateIsDevicePowerStandby()
        {
            if (_deviceCollection.Count != 1)
                return;
            LCD_Radio_Power_Standby.IsEnabled = _deviceCollection[0].IsStandBy || _deviceCollection[0].IsPowerOn;
            LCD_Radio_Power_Standby.IsChecked = _deviceCollection[0].IsStandBy;
            // The current IsEnabled is ANDed in, so standby can only disable the OSD radios.
            // Turning them back on happens in UpdateIsAnyDevicePowerOn.
            LCD_Radio_OSD_Active.IsEnabled = !_deviceCollection[0].IsStandBy && LCD_Radio_OSD_Active.IsEnabled;
            LCD_Radio_OSD_Off.IsEnabled = !_deviceCollection[0].IsStandBy && LCD_Radio_OSD_Off.IsEnabled;
        }
        private void UpdateIsDeviceOSDActive()
        {
            if (_deviceCollection.Count != 1)
                return;
            LCD_Radio_OSD_Active.IsChecked = _deviceCollection[0].IsOSDActive;
        }
        private void UpdateIsDeviceOSDOff()
        {
            if (_deviceCollection.Count != 1)
                return;
            LCD_Radio_OSD_Off.IsChecked = _deviceCollection[0].IsOSDOff;
        }
        private void UpdateDeviceColorMode()
        {
            if (_deviceCollection.Count != 1)
                return;
            // A color mode missing from the list clears the selection and disables both combo
            // boxes.
            if (Util.LCDColorModeItems.Contains(_deviceCollection[0].ColorMode))
            {
                foreach (ComboBoxItem item in CB_ColorMode.Items)
                {
                    // Items are matched by their displayed text. The constructor builds them from
                    // the same list, so a listed value finds its item.
                    if (item.Content.ToString() == _deviceCollection[0].ColorMode)
                    {
                        CB_ColorMode.SelectedItem = item;
                        // The color mode box becomes editable only while the OSD-off radio is both
                        // enabled and checked, and the uniformity box follows it.
                        CB_ColorMode.IsEnabled = LCD_Radio_OSD_Off.IsEnabled && LCD_Radio_OSD_Off.IsChecked.GetValueOrDefault();
                        CB_Uniformity.IsEnabled = CB_ColorMode.IsEnabled;
                        return;
                    }
                }
            }
            else
            {
                CB_ColorMode.IsEnabled = false;
                CB_ColorMode.SelectedItem = null;
                CB_Uniformity.IsEnabled = false;
            }
        }
        private void UpdateDeviceUniformity()
        {
            if (_deviceCollection.Count != 1)
                return;
            if (Util.LCDUniformityItems.Contains(_deviceCollection[0].Uniformity))
            {
                foreach (ComboBoxItem item in CB_Uniformity.Items)
                {
                    if (item.Content.ToString() == _deviceCollection[0].Uniformity)
                    {
                        CB_Uniformity.SelectedItem = item;
                        // This reads CB_ColorMode's state as left by the last color mode update.
                        // Uniformity stays disabled unless color mode is enabled and has a
                        // selection.
                        CB_Uniformity.IsEnabled = CB_ColorMode.IsEnabled && CB_ColorMode.SelectedIndex != -1;
                        return;
                    }
                }
            }
            else
            {
                CB_Uniformity.IsEnabled = false;
                CB_Uniformity.SelectedItem = null;
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(String propName)
        {
            // With no subscribers nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        public bool ShutdownIsChecked
        {
            get { return shutdownIsChecked; }
            set
            {
                this.shutdownIsChecked = value;
                OnPropertyChanged("ShutdownIsChecked");
            }
        }

        public Boolean IsAnyDevicePowerOn
        {
            get { return _isAnyDevicePowerOn; }
            set
            {
                _isAnyDevicePowerOn = value;
                OnPropertyChanged("IsAnyDevicePowerOn");
            }
        }

        public Boolean HasLCD
        {
            get { return _hasLCD; }
            set
            {
                _hasLCD = value;
                OnPropertyChanged("HasLCD");
            }
        }
        public Boolean IsOnlyLCD
        {
            get { return _isOnlyLCD; }
            set
            {
                _isOnlyLCD = value;
                OnPropertyChanged("IsOnlyLCD");
            }
        }
        public bool MultipleDevices
        {
            get
            {
                // True for two or more devices.
                return _deviceList.Count > 1;

            }

        }
        public string DeviceTitle
        {
            get
            {
                // Three devices give "3 Devices", and a single device gives its own Name.
                if (_deviceList.Count > 1)
                {
                    return $"{_deviceList.Count} Devices";
                }
                return _deviceList[0].Name;
            }
        }


        public ActionBarControl(List<MainWindow.DeviceInformation> deviceList)
        {
            InitializeComponent();
            _deviceList = deviceList;
            // Bindings in the XAML resolve against this control's own properties, such as
            // IsAnyDevicePowerOn and HasLCD.
            this.DataContext = this;

            foreach(string item in Util.LCDColorModeItems)
            {
                ComboBoxItem combItem = new ComboBoxItem() { Content = item };
                CB_ColorMode.Items.Add(combItem);
            }

            foreach (string item in Util.LCDUniformityItems)
            {
                ComboBoxItem combItem = new ComboBoxItem() { Content = item };
                CB_Uniformity.Items.Add(combItem);
            }

            // The preview click handlers are attached to the items that exist at this point, after
            // both lists have been added.
            foreach (ComboBoxItem comboBoxItem in CB_ColorMode.Items)
            {
                comboBoxItem.PreviewMouseLeftButtonDown += CB_ColorModeItem_PreviewMouseLeftButtonDown;
            }
            foreach (ComboBoxItem comboBoxItem in CB_Uniformity.Items)
            {
                comboBoxItem.PreviewMouseLeftButtonDown += CB_UniformityItem_PreviewMouseLeftButtonDown;
            }

            _deviceCollection = new ObservableCollection<MainWindow.DeviceInformation>();
            // Each device is subscribed as it is added. The Update methods run only when a device
            // later raises a change, not here.
            foreach (var device in deviceList)
            {
                device.PropertyChanged += DevicePropertyChanged;
                _deviceCollection.Add(device);
            }
            LoadSavedFuncsSettings();
            UpdateAllSavedFuncButton();
 

        }
        public void Dispose()
        {
            // Detaching stops the devices' events from calling back into a disposed control and
            // from keeping it referenced.
            foreach (var device in _deviceCollection)
            {
                device.PropertyChanged -= DevicePropertyChanged;
            }
        }

    }
}
