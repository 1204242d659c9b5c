/*
 * Holds the per-device model that the main window binds to, a set of value converters that each
 * return one fixed icon path, and a drag helper for tree items. DeviceInformation raises
 * PropertyChanged from every setter that has a backing field, and some setters update other
 * properties: IsChecked also sets IsSelected, Power sets IsPowerOn and IsStandBy, and OSDLock sets
 * IsOSDActive and IsOSDOff. The converters ignore their input, so the icon shown depends only on
 * which converter a binding names. DragManager keeps the dragged items in a static field shared by
 * all its instances, so the instance constructed last decides which items SetIsMultiSelect
 * affects.
 */
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.CognitoIdentityProvider;
using Amazon.Extensions.CognitoAuthentication;
using Amazon.Runtime;
using MQTTnet;
using MQTTnet.Protocol;
using Newtonsoft.Json;
using mdaTool.pop;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Threading;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using Thread = System.Threading.Thread;

namespace mdaTool
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so one lock object is shared by every MainWindow instance rather than one per
        /// window.
        /// </summary>
        private static object _DataGridLock = new object();

        #region //DynamicObj

        /// <summary>
        /// Bindable state for one device. The string properties hold status text, and the bool
        /// flags are derived from some of them so that bindings can test a flag instead of
        /// comparing strings.
        /// </summary>
        public class DeviceInformation : INotifyPropertyChanged
        {
            private bool _isChecked; //true = 체크박스 체크 상태, false = 체크박스 체크 미상태
            private bool _isSelected;//true = 체크박스 체크 상태, treeview 선택 상태
            private bool _isPowerOn;
            private bool _isStandBy;
            private bool _isOSDActive;
            private bool _isOSDOff;

            /// <summary>
            /// Setting this also sets IsSelected to the same value, so unchecking a box also
            /// deselects the item. Setting IsSelected directly leaves IsChecked unchanged.
            /// </summary>
            public bool IsChecked
            {
                get => _isChecked;
                set
                {
                    _isChecked = value;
                    // Runs before the IsChecked notification, so listeners get the IsSelected
                    // change first.
                    IsSelected = value;
                    OnPropertyChanged(nameof(IsChecked));
                }
            }

            public bool IsSelected
            {
                get => _isSelected;
                set
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }

            /// <summary>
            /// Normally written by the Power setter. Writing it directly does not change Power, so
            /// Power and this flag can then disagree.
            /// </summary>
            public bool IsPowerOn
            {
                get
                {
                    return _isPowerOn;
                }
                set
                {
                    _isPowerOn = value;
                    OnPropertyChanged(nameof(IsPowerOn));
                }
            }
            public bool IsStandBy
            {
                get
                {
                    return _isStandBy;
                }
                set
                {
                    _isStandBy = value;
                    OnPropertyChanged(nameof(IsStandBy));
                }
            }
            /// <summary>
            /// Normally written by the OSDLock setter, which always leaves IsOSDActive and IsOSDOff
            /// opposite to each other.
            /// </summary>
            public bool IsOSDActive
            {
                get
                {
                    return _isOSDActive;
                }
                set
                {
                    _isOSDActive = value;
                    OnPropertyChanged(nameof(IsOSDActive));
                }
            }
            public bool IsOSDOff
            {
                get
                {
                    return _isOSDOff;
                }
                set
                {
                    _isOSDOff = value;
                    OnPropertyChanged(nameof(IsOSDOff));
                }
            }

            #region DataGrid

            private string _name;
            public string Name
            {
                get => _name;
                set
                {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }

            private string _group;
            public string Group
            {
                get => _group;
                set
                {
                    _group = value;
                    OnPropertyChanged(nameof(Group));
                }
            }

            private string _brand;
            public string Brand
            {
                get => _brand;
                set
                {
                    _brand = value;
                    OnPropertyChanged(nameof(Brand));
                }
            }

            private string _presentModel;
            public string PresentModel
            {
                get => _presentModel;
                set
                {
                    _presentModel = value;
                    OnPropertyChanged(nameof(PresentModel));
                }
            }

            /// <summary>
            /// Stores the raw power text and maps it onto the two power flags, which gives three
            /// states: on, standby, or neither.
            /// </summary>
            private string _power;
            public string Power
            {
                get => _power;
                set
                {
                    _power = value;
                    OnPropertyChanged(nameof(Power));
                    // The comparisons are exact and case-sensitive. "on", "ON", null or an empty
                    // string all fall to the last branch. For example, Power = "Standby" gives
                    // IsPowerOn false and IsStandBy true, and each flag setter raises its own
                    // notification, so one assignment raises three PropertyChanged events.
                    if (value == "On")
                    {
                        IsPowerOn = true;
                        IsStandBy = false;
                    }
                    else if (value == "Standby")
                    {
                        IsPowerOn = false;
                        IsStandBy = true;
                    }
                    else //On, Standby 제외 모두 전원OFF로 판단함
                    {
                        IsPowerOn = false;
                        IsStandBy = false;
                    }
                    // There is no check for an unchanged value, so every assignment is logged and
                    // notified, even when it repeats the current text.
                    Util.Log("Power's value is: " + value);
                }
            }

            private string _input;
            public string Input
            {
                get => _input;
                set
                {
                    _input = value;
                    OnPropertyChanged(nameof(Input));
                }
            }

            private string _status;
            public string Status
            {
                get => _status;
                set
                {
                    _status = value;
                    OnPropertyChanged(nameof(Status));
                }
            }

            private string _mute;
            public string Mute
            {
                get => _mute;
                set
                {
                    _mute = value;
                    OnPropertyChanged(nameof(Mute));
                }
            }

            /// <summary>
            /// Auto-properties raise no PropertyChanged, so a bound view does not refresh if these
            /// change after binding.
            /// </summary>
            public string DLPVersion { get; set; }
            public string MCUVersion { get; set; }
            public string LANVersion { get; set; }

            private string _ip;
            public string IP
            {
                get => _ip;
                set
                {
                    _ip = value;
                    OnPropertyChanged(nameof(IP));
                }
            }

            private string _error;
            public string Error
            {
                get => _error;
                set
                {
                    _error = value;
                    OnPropertyChanged(nameof(Error));
                }
            }

            private string _light;
            public string Light
            {
                get => _light;
                set
                {
                    _light = value;
                    OnPropertyChanged(nameof(Light));
                }
            }

            private string _light2;
            public string Light2
            {
                get => _light2;
                set
                {
                    _light2 = value;
                    OnPropertyChanged(nameof(Light2));
                }
            }

            private string _lastCalibration;
            public string LastCalibration
            {
                get => _lastCalibration;
                set
                {
                    _lastCalibration = value;
                    OnPropertyChanged(nameof(LastCalibration));
                }
            }

            private string _deviceType;
            public string DeviceType
            {
                get => _deviceType;
                set
                {
                    _deviceType = value;
                    OnPropertyChanged(nameof(DeviceType));
                }
            }

            private string _description;
            public string Description
            {
                get => _description;
                set
                {
                    _description = value;
                    OnPropertyChanged(nameof(Description));
                }
            }

            private string _deviceID;
            public string DeviceID
            {
                get => _deviceID;
                set
                {
                    _deviceID = value;
                    OnPropertyChanged(nameof(DeviceID));
                }
            }

            private string _PDP_SN;
            public string PDP_SN
            {
                get => _PDP_SN;
                set
                {
                    _PDP_SN = value;
                    OnPropertyChanged(nameof(PDP_SN));
                }
            }

            /// <summary>
            /// Like the version properties, these auto-properties notify nobody when set, so they
            /// suit values fixed before the object is bound.
            /// </summary>
            public string MacAddress { get; set; }
            public string SerialNumber { get; set; }
            public string SubnetMask { get; set; }
            public string DefaultGateway { get; set; }
            public string Model { get; set; }
            public string DeviceSubType { get; set; }
            /// <summary>
            /// A plain flag that is not tied to Power or to the other derived flags.
            /// </summary>
            public bool WakeOnLAN { get; set; }

            private string _deviceRuntime;
            public string DeviceRuntime
            {
                get => _deviceRuntime;
                set
                {
                    _deviceRuntime = value;
                    OnPropertyChanged(nameof(DeviceRuntime));
                }
            }

            private string _deviceVersion;
            public string DeviceVersion
            {
                get => _deviceVersion;
                set
                {
                    _deviceVersion = value;
                    OnPropertyChanged(nameof(DeviceVersion));
                }
            }

            private string _colorMode;
            public string ColorMode
            {
                get => _colorMode;
                set
                {
                    _colorMode = value;
                    OnPropertyChanged(nameof(ColorMode));
                }
            }

            private string _uniformity;
            public string Uniformity
            {
                get => _uniformity;
                set
                {
                    _uniformity = value;
                    OnPropertyChanged(nameof(Uniformity));
                }
            }

            private string _osdLock;
            /// <summary>
            /// Unlike Power, this maps onto two flags that are always opposite, so there is no
            /// third state.
            /// </summary>
            public string OSDLock
            {
                get => _osdLock;
                set
                {
                    _osdLock = value;
                    OnPropertyChanged(nameof(OSDLock));
                    // Case-sensitive: only the exact text "On" makes this true. "Off", "on", null
                    // or anything else makes it false, which in turn sets IsOSDOff to true.
                    IsOSDActive = value == "On";
                    IsOSDOff = !IsOSDActive;
                    // Reads back through the getter, so it logs the value just stored in _osdLock.
                    Util.Log("OSDLock's value is: " + OSDLock);
                }
            }

            private string _keyLock;
            public string KeyLock
            {
                get => _keyLock;
                set
                {
                    _keyLock = value;
                    OnPropertyChanged(nameof(KeyLock));
                }
            }


            private string _remoteLock;
            public string RemoteLock
            {
                get => _remoteLock;
                set
                {
                    _remoteLock = value;
                    OnPropertyChanged(nameof(RemoteLock));
                }
            }


            private string _airIonizer;
            public string AirIonizer
            {
                get => _airIonizer;
                set
                {
                    _airIonizer = value;
                    OnPropertyChanged(nameof(AirIonizer));
                }
            }

            private string _fwUpdateTimeStamp;
            public string FwUpdateTimeStamp
            {
                get => _fwUpdateTimeStamp;
                set
                {
                    _fwUpdateTimeStamp = value;
                    OnPropertyChanged(nameof(FwUpdateTimeStamp));
                }
            }

            #endregion DataGrid

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// The null-conditional call skips raising the event when nothing has subscribed, such
            /// as before the object is bound, so no NullReferenceException occurs.
            /// </summary>
            private void OnPropertyChanged(string propName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

        /// <summary>
        /// Every converter below follows this pattern: Convert ignores the value, target type,
        /// parameter and culture and returns one constant path string, and ConvertBack always
        /// returns an empty string.
        /// </summary>
        public class CustomImageRootOfflineConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The same string comes back on every call, so changing the bound value never
                // changes the result. To show a different icon, the binding must use a different
                // converter.
                return "\\icons\\icon\\all_offline_ic.png";
            }
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // An empty string is returned instead of throwing, so a two-way binding writes
                // back "" rather than failing.
                return "";
            }
        }

        /// <summary>
        /// Same pattern as the offline converter, with its own constant icon path.
        /// </summary>
        public class CustomImageRootOnlineConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return "\\icons\\icon\\all_online_ic.png";
            }
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return "";
            }
        }

        /// <summary>
        /// Returns one constant path for every input, like the other converters in this group.
        /// </summary>
        public class CustomImageUnGroupConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return "\\icons\\icon\\ungroup_online_ic.png";
            }
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return "";
            }
        }

        public class CustomImageGroupOfflineConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return "\\icons\\icon\\group_offline_ic.png";
            }
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return "";
            }
        }

        public class CustomImageGroupOnlineConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return "\\icons\\icon\\group_online_ic.png";
            }
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return "";
            }
        }

        /// <summary>
        /// The projector icons are split into online, offline and standby converters, so a view
        /// shows a node's state by choosing among these three converters, not by passing state to
        /// one of them.
        /// </summary>
        public class CustomImageNodeConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return "\\icons\\icon\\projector_online_ic.png";
            }
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return "";
            }
        }

        public class CustomImageNodeOfflineConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return "\\icons\\icon\\projector_offline_ic.png";
            }
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return "";
            }
        }

        /// <summary>
        /// The standby counterpart to the node online and offline converters, matching the three
        /// states that the Power setter derives.
        /// </summary>
        public class CustomImageNodeStandbyConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return "\\icons\\icon\\projector_standby_ic.png";
            }
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return "";
            }
        }

        /// <summary>
        /// Returns one constant warning icon path whatever the bound value is, including null.
        /// </summary>
        public class CustomImageWarningConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return "\\icons\\icon\\error_normal_ic.png";
            }
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return "";
            }

        }
    }

    /// <summary>
    /// Tracks the tree items in the current drag and shows an image cursor for them through
    /// ImageCursorHelper.
    /// </summary>
    public class DragManager
    {
        /// <summary>
        /// Owned per instance and created in the constructor, so UpdateCursor and closeCursor act
        /// only on the cursor this instance showed.
        /// </summary>
        private pop.ImageCursorHelper _imageCursorHelper;

        /// <summary>
        /// Static and null until the first DragManager is constructed, so SetIsMultiSelect needs at
        /// least one instance to exist first. Each new instance replaces the list held here.
        /// </summary>
        private static List<TreeViewItem> CurrentDragItems = null;

        /// <summary>
        /// Registered without metadata, so any element it has not been set on reads the bool
        /// default, false.
        /// </summary>
        public static readonly DependencyProperty IsMultiSelectProperty = DependencyProperty.RegisterAttached(
        "IsMultiSelect",
        typeof(bool),
        typeof(DragManager));

        /// <summary>
        /// The IsDraging attached property.
        /// </summary>
        public static readonly DependencyProperty IsDragingProperty = DependencyProperty.RegisterAttached(
            "IsDraging",
            typeof(bool),
            typeof(DragManager));

        /// <summary>
        /// Set the IsDraging attached property.
        /// </summary>
        public static void SetIsDraging(DependencyObject item, bool value)
        {
            // Stores the flag on the element passed in, with no link to CurrentDragItems.
            item.SetValue(IsDragingProperty, value);
        }

        /// <summary>
        /// Read the IsDraging attached property.
        /// </summary>
        public static void GetIsDraging(DependencyObject item)
        {
            item.GetValue(IsDragingProperty);
        }

        /// <summary>
        /// Set the IsMultiSelect attached property.
        /// </summary>
        public static void SetIsMultiSelect(TreeViewItem item, bool value)
        {
            // Acts only when the given item is part of the current drag, and then applies the
            // value to every item in that drag, not just to the one passed in. For example, while
            // A, B and C are dragged, SetIsMultiSelect(B, true) sets all three to true, and
            // calling it for an item D outside the drag changes nothing.
            if (CurrentDragItems.Contains(item))
                CurrentDragItems.ForEach(x => x.SetValue(IsMultiSelectProperty, value));
        }

        public DragManager(List<TreeViewItem> dragElements)
        {
            // Keeps the caller's list reference, not a copy, so later changes the caller makes to
            // that list are seen by SetIsMultiSelect.
            CurrentDragItems = dragElements;
            // ToArray passes the helper a snapshot, so the cursor shows the items present at
            // construction even if the list changes afterwards.
            _imageCursorHelper = new pop.ImageCursorHelper(dragElements.ToArray());
            // The cursor appears as soon as the manager is constructed, with no separate start
            // call.
            _imageCursorHelper.ShowImageCursor();
        }

        public void UpdateCursor()
        {
            // Passes straight to the helper built in the constructor. It takes no position
            // argument, so the helper decides where the cursor goes.
            _imageCursorHelper.SetImageCursorPosition();
        }

        public void closeCursor()
        {
            // Clears only the image cursor. CurrentDragItems is not reset, so SetIsMultiSelect
            // still affects the last dragged items until a new DragManager replaces the list.
            _imageCursorHelper.clearImageCursor();
        }


    }
}
