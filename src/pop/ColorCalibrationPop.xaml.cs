/*
 * Lets the user pick color modes and a light-sensor setting for one or more devices, then either
 * starts calibration at once or writes the choice into a ScheduleInfo. The constructor builds one
 * checkbox view model per color-mode label and, in edit mode, decodes the stored command bytes
 * back into those boxes. NextButton dispatches on _dialogType: immediate mode confirms and runs
 * AutoCalibrationTask, while the add and edit modes first switch to the schedule panel and, on a
 * second click once the button reads Save, copy the form into _info. GetCalibrationMode and
 * GetCalibrationExec encode the checkbox and sensor state into 10-byte arrays whose bytes 7 and 8
 * InitCheckBoxes reads back. IsAnyCheckBoxChecked follows every IsChecked change through a
 * subscription made as boxes are added.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using mdaTool.viewmodel;

namespace mdaTool.pop
{
    public partial class ColorCalibrationPop : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Chooses what NextButton does: 0 runs calibration now, 1 adds a schedule, 2 edits one,
        /// and any other value behaves like 0.
        /// </summary>
        private int _dialogType;
        /// <summary>
        /// Schedule record filled on save; in edit mode it also supplies the initial form and
        /// checkbox values. It is null when the constructor gets no info.
        /// </summary>
        private ScheduleInfo _info;
        /// <summary>
        /// Start date copied into the schedule on save; begins as construction time and is replaced
        /// from the date box or the calendar.
        /// </summary>
        private DateTime _startDate;
        private List<MainWindow.DeviceInformation> _deviceList;
        /// <summary>
        /// Bit values repeat across two groups: labels listed in _highByte go into byte 7 of the
        /// mode command, all others into byte 8, so sRGB and Animation share 0x02 but in different
        /// bytes.
        /// </summary>
        private Dictionary<string, byte> _colorModeInfo;
        /// <summary>
        /// Membership here decides which command byte a label is read from or written to.
        /// </summary>
        private List<string> _highByte = new List<string>() { "CAD/CAM", "Animation", "Darkroom", "User" };
        /// <summary>
        /// Label to position in CheckBoxCollection, filled in step with the boxes so
        /// SetDefaultCheckBoxes can reach a box by its label.
        /// </summary>
        private Dictionary<string, int> _modeIndex = new Dictionary<string, int>();
        private ObservableCollection<CheckBoxViewModel> _checkBoxCollection = new ObservableCollection<CheckBoxViewModel>();

        private bool _isAnyCheckBoxChecked;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        public bool IsAnyCheckBoxChecked
        {
            get { return _isAnyCheckBoxChecked; }
            set
            {
                _isAnyCheckBoxChecked = value;
                OnPropertyChanged(nameof(IsAnyCheckBoxChecked));
            }
        }

        public ObservableCollection<CheckBoxViewModel> CheckBoxCollection
        {
            get { return _checkBoxCollection; }
            set
            {
                _checkBoxCollection = value;
                OnPropertyChanged(nameof(CheckBoxCollection));
            }
        }

        /// <summary>
        /// Hooks the IsChecked change of each newly added view model so any toggle recomputes
        /// IsAnyCheckBoxChecked. Only added items are handled, and the lambdas are never detached.
        /// </summary>
        private void OnCheckBoxCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                foreach (object newItem in e.NewItems)
                {
                    (newItem as CheckBoxViewModel).PropertyChanged += (s, eventArgs) =>
                    {
                        if (eventArgs.PropertyName == "IsChecked")
                            UpdateIsAnyCheckBoxChecked();
                    };
                }
            }
            catch (Exception ex)
            {
                Util.Log($"[OnDeviceListChanged] Exception: {ex}");
            }
        }

        private void UpdateIsAnyCheckBoxChecked()
        {
            // GetValueOrDefault counts an indeterminate (null) box as unchecked.
            IsAnyCheckBoxChecked = CheckBoxCollection.Any(box => box.IsChecked.GetValueOrDefault());
        }

        /// <summary>
        /// Only binds DataContext; none of the device, color-mode or checkbox data built by the
        /// other constructor is set up here.
        /// </summary>
        public ColorCalibrationPop()
        {
            InitializeComponent();
            DataContext = this;
        }

        /// <summary>
        /// The device list needs at least one entry, because a single device's name is read from
        /// index 0; info is decoded into the boxes only when dialogType is 2.
        /// </summary>
        public ColorCalibrationPop(List<MainWindow.DeviceInformation> deviceList, string title, int dialogType = 0, ScheduleInfo info = null)
        {
            InitializeComponent();

            DataContext = this;
            Title = title;
            _deviceList = deviceList;
            // One device shows its name; several show a count and reveal the button that opens the
            // full list.
            Device_Number.Text = _deviceList.Count > 1 ? string.Format("Mutiple ({0} Devices)", _deviceList.Count) : _deviceList[0].Name;
            ButtonControlDeviceList.Visibility = _deviceList.Count > 1 ? Visibility.Visible : Visibility.Collapsed;

            ComboBoxFrequency.ItemsSource = new List<string>() { "Once", "Daily", "Weekly", "Monthly", "Custom" };

            _colorModeInfo = new Dictionary<string, byte>
            {
                {"Adobe RGB" , 0x01},
                {"sRGB" , 0x02},
                {"Rec.709" , 0x04},
                {"DCI-P3" , 0x08},
                {"Display P3" , 0x10},
                {"HDR" , 0x20},
                {"M-book" , 0x40},
                {"DICOM" , 0x80},
                {"CAD/CAM" , 0x01},
                {"Animation" , 0x02},
                {"Darkroom" , 0x04},
                {"User" , 0x08}
            };

            CheckBoxCollection = new ObservableCollection<CheckBoxViewModel>();
            // The handler is attached before the boxes are added so every box gets its IsChecked
            // subscription.
            CheckBoxCollection.CollectionChanged += OnCheckBoxCollectionChanged;

            foreach (var key in _colorModeInfo.Keys)
            {
                // Count taken before Add is the index the new box will receive, so the first label
                // gets 0, the next 1, and so on.
                _modeIndex.Add(key, CheckBoxCollection.Count);
                CheckBoxCollection.Add(new CheckBoxViewModel(key ?? "", false));
            }

            _dialogType = dialogType;
            _info = info;
            _startDate = DateTime.Now;

            // UI Update
            NextButton.Content = CultureHelper.Translate("BtnNext");
            // A null info in edit mode makes the byte indexing in InitCheckBoxes throw, which is
            // caught there and falls back to the defaults.
            InitCheckBoxes(dialogType == 2, info?.CalibrationMode, info?.CalibrationExec);
        }

        /// <summary>
        /// Only sets boxes to checked and never clears others, so it adds to whatever state the
        /// boxes already have.
        /// </summary>
        private void SetDefaultCheckBoxes()
        {
            List<string> defaultColorGamut = new List<string> {
                "Adobe RGB",
                "sRGB",
                "Rec.709",
                "DCI-P3",
                "Display P3"
            };

            foreach (string item in defaultColorGamut) 
                CheckBoxCollection[_modeIndex[item]].IsChecked = true;

            Light_Sensor_Off.IsChecked = true;
        }

        /// <summary>
        /// Reverse of GetCalibrationMode and GetCalibrationExec. Example: byte7 0x05 and byte8 0x03
        /// check CAD/CAM and Darkroom (0x01, 0x04) plus Adobe RGB and sRGB (0x01, 0x02).
        /// </summary>
        private void InitCheckBoxes(bool imported, byte[] calibrationMode, byte[] calibrationExec)
        {
            if (!imported)
            {
                SetDefaultCheckBoxes();
                return;
            }

            // A null array, or one too short for index 8 (mode) or 7 (exec), throws here and lands
            // in the catch.
            try
            {
                byte byte7 = calibrationMode[7];
                byte byte8 = calibrationMode[8];

                foreach (CheckBoxViewModel item in CheckBoxCollection)
                {
                    string boxContent = item.BoxLabel;

                    if (_highByte.Contains(boxContent))
                    {
                        item.IsChecked = (byte7 & _colorModeInfo[boxContent]) != 0;
                    }
                    else
                    {
                        item.IsChecked = (byte8 & _colorModeInfo[boxContent]) != 0;
                    }
                }

                // Only the 0x04 bit is read back; it is the bit GetCalibrationExec sets for the On
                // option.
                byte byte11 = calibrationExec[7];

                Light_Sensor_On.IsChecked = (byte11 & 0x04) != 0;
                Light_Sensor_Off.IsChecked = (byte11 & 0x04) == 0;
            }
            catch (Exception e)
            {
                // Boxes decoded before the exception keep their values, because the defaults only
                // add checks.
                SetDefaultCheckBoxes(); // default checked, let the user select new one        
                Util.Log($"[InitCheckBoxes] Exception: {e}");
            }
        }

        /// <summary>
        /// Besides returning a summary, stores every checked label in _info.ColorModeList, so _info
        /// must be non-null. Returns an empty string for none, "Multiple" for more than one,
        /// otherwise the single label.
        /// </summary>
        private string GetScheduleColorMode()
        {
            IEnumerable<string> checkedItems = CheckBoxCollection
                    .Where(box => box.IsChecked.GetValueOrDefault())
                    .Select(box => box.BoxLabel);

            _info.ColorModeList = checkedItems.ToList();

            // checkedItems is a deferred query, so Count and First each re-run the filter over the
            // current boxes.
            if (checkedItems.Count() == 0)
                return string.Empty;

            if (checkedItems.Count() > 1)
                return "Multiple";

            return checkedItems.First();
        }

        private string GetColorModesChecked()
        {
            List<string> checkedItems = CheckBoxCollection
                .Where(box => box.IsChecked.GetValueOrDefault())
                .Select(box => box.BoxLabel).ToList();

            // Gives a comma-separated list for the confirmation text, e.g. "sRGB, DCI-P3".
            return string.Join(", ", checkedItems);
        }

        /// <summary>
        /// Shows a confirmation listing the target devices and chosen modes; Start launches
        /// AutoCalibrationTask, anything else closes both the dialog and this window.
        /// </summary>
        private void SetCalibration()
        {
            string deviceStr = _deviceList.Count > 1 ? $"{_deviceList.Count} {CultureHelper.Translate("DeviceText")}" : $"{_deviceList[0]?.Name ?? ""}";
            string mainMsg = CultureHelper.Translate("CCFirstNormalMsg_") + "\r\n" + deviceStr + ", " + CultureHelper.Translate("ColorMode_") + $" ({GetColorModesChecked()}).";
            string normalMsg = "\r\n\r\n" + CultureHelper.Translate("CCSecondNormalMsg_");
            string title = CultureHelper.Translate("CCTitle");
            string boldMsg = CultureHelper.Translate("CCBoldMsg_") + "\r\n";
            string content = mainMsg + normalMsg;
            // The message argument is empty because the body is added below as inlines, letting
            // the first part be bold.
            var dialog = new Dialog(title, "", CultureHelper.Translate("Start"), CultureHelper.Translate("BtnCancel"), false);

            dialog.TextBlock.Inlines.Add(new Run(boldMsg) { FontWeight = FontWeights.Bold });
            dialog.TextBlock.Inlines.Add(new Run(content));
            dialog.ShowDialog();

            if (dialog.DialogResult == true)
            {
                Util.Log("[SetCalibration]");
                // Returns without awaiting; the task closes this window itself after every device
                // has been handled.
                AutoCalibrationTask();
            }
            else
            {
                dialog.Close();
                this.Close();
            }
        }

        /// <summary>
        /// First click presets the schedule panel to now, today and Once, then relabels the button
        /// Save. A later click, while the button reads Save, copies the form into _info and closes
        /// with DialogResult true.
        /// </summary>
        private void AddSchedule()
        {
            // The step is detected by comparing the translated label, so it relies on the text
            // assigned at the end of this method.
            if (NextButton.Content as string == CultureHelper.Translate("BtnSave"))
            {
                // Nothing is saved while the time picker is empty, because Value is nullable.
                if (!DateTimeUpDownAutoCalibration.Value.HasValue)
                    return;
                // Both power flags are cleared, so the saved entry carries neither.
                _info.IsPowerOnChecked = false;
                _info.IsPowerOffChecked = false;
                _info.CalibrationTime = DateTimeUpDownAutoCalibration.Value.Value;
                _info.ColorMode = GetScheduleColorMode();
                _info.CalibrationMode = GetCalibrationMode();
                _info.CalibrationExec = GetCalibrationExec();
                _info.Frequency = ComboBoxFrequency.SelectedValue.ToString();

                // For Custom, Save is enabled only while the week text parses to 1 through 99;
                // empty text keeps the earlier WeekNum.
                if (_info.Frequency == "Custom")
                    _info.WeekNum = string.IsNullOrEmpty(TextBoxWeekNum.Text) ? _info.WeekNum : int.Parse(TextBoxWeekNum.Text);

                // Weekday boxes are saved for every frequency, not only Custom.
                _info.IsSundayChecked = CheckBoxSunday.IsChecked.GetValueOrDefault();
                _info.IsMondayChecked = CheckBoxMonday.IsChecked.GetValueOrDefault();
                _info.IsTuesdayChecked = CheckBoxTuesday.IsChecked.GetValueOrDefault();
                _info.IsWednesdayChecked = CheckBoxWednesday.IsChecked.GetValueOrDefault();
                _info.IsThursdayChecked = CheckBoxThursday.IsChecked.GetValueOrDefault();
                _info.IsFridayChecked = CheckBoxFriday.IsChecked.GetValueOrDefault();
                _info.IsSaturdayChecked = CheckBoxSaturday.IsChecked.GetValueOrDefault();

                _info.StartDate = _startDate;

                // Setting DialogResult requires the window to have been opened with ShowDialog.
                DialogResult = true;
                this.Close();
            }

            DateTimeUpDownAutoCalibration.Value = DateTime.Now;
            TextBoxDate.Text = DateTime.Now.ToString("yyyy/MM/dd");
            ComboBoxFrequency.SelectedItem = "Once";

            Color_Calibration_Dialog.Visibility = Visibility.Collapsed;
            Add_Calibration_Schedule_Dialog.Visibility = Visibility.Visible;

            NextButton.Content = CultureHelper.Translate("BtnSave");
        }

        /// <summary>
        /// Same two-click flow as AddSchedule, but the first click fills the form from the existing
        /// _info instead of defaults.
        /// </summary>
        private void EditSchedule()
        {
            if (NextButton.Content as string == CultureHelper.Translate("BtnSave"))
            {
                // As in AddSchedule, nothing is saved while the time picker is empty.
                if (!DateTimeUpDownAutoCalibration.Value.HasValue)
                    return;
                _info.IsPowerOnChecked = false; 
                _info.IsPowerOffChecked = false;
                _info.CalibrationTime = DateTimeUpDownAutoCalibration.Value.Value;
                _info.ColorMode = GetScheduleColorMode();
                _info.CalibrationMode = GetCalibrationMode();
                _info.CalibrationExec = GetCalibrationExec();
                _info.Frequency = ComboBoxFrequency.SelectedValue.ToString();

                if (_info.Frequency == "Custom")
                    _info.WeekNum = string.IsNullOrEmpty(TextBoxWeekNum.Text) ? _info.WeekNum : int.Parse(TextBoxWeekNum.Text);
                                
                _info.IsSundayChecked = CheckBoxSunday.IsChecked.GetValueOrDefault();
                _info.IsMondayChecked = CheckBoxMonday.IsChecked.GetValueOrDefault();
                _info.IsTuesdayChecked = CheckBoxTuesday.IsChecked.GetValueOrDefault();
                _info.IsWednesdayChecked = CheckBoxWednesday.IsChecked.GetValueOrDefault();
                _info.IsThursdayChecked = CheckBoxThursday.IsChecked.GetValueOrDefault();
                _info.IsFridayChecked = CheckBoxFriday.IsChecked.GetValueOrDefault();
                _info.IsSaturdayChecked = CheckBoxSaturday.IsChecked.GetValueOrDefault();

                _info.StartDate = _startDate;

                DialogResult = true;
                this.Close();
            }

            DateTimeUpDownAutoCalibration.Value = _info.CalibrationTime;
            ComboBoxFrequency.SelectedValue = _info.Frequency;
            // The Custom-only controls are enabled here to match the loaded frequency.
            if (_info.Frequency == "Custom")
            {
                LabelEvery.IsEnabled = true;
                LabelWeek.IsEnabled = true;
                TextBoxWeekNum.IsEnabled = true;
                GridWeekDayCheckBox.IsEnabled = true;
            }
            else
            {
                LabelEvery.IsEnabled = false;
                LabelWeek.IsEnabled = false;
                TextBoxWeekNum.IsEnabled = false;
                GridWeekDayCheckBox.IsEnabled = false;
            }

            // The week count is shown only for Custom; other frequencies leave the box blank.
            TextBoxWeekNum.Text = _info.Frequency == "Custom" ? _info.WeekNum.ToString() : string.Empty;
            CheckBoxSunday.IsChecked = _info.IsSundayChecked;
            CheckBoxMonday.IsChecked = _info.IsMondayChecked;
            CheckBoxTuesday.IsChecked = _info.IsTuesdayChecked;
            CheckBoxWednesday.IsChecked = _info.IsWednesdayChecked;
            CheckBoxThursday.IsChecked = _info.IsThursdayChecked;
            CheckBoxFriday.IsChecked = _info.IsFridayChecked;
            CheckBoxSaturday.IsChecked = _info.IsSaturdayChecked;
            TextBoxDate.Text = _info.StartDate.ToString("yyyy/MM/dd");

            Color_Calibration_Dialog.Visibility = Visibility.Collapsed;
            Add_Calibration_Schedule_Dialog.Visibility = Visibility.Visible;

            NextButton.Content = CultureHelper.Translate("BtnSave");
        }

        private void ButtonControlDeviceList_Click(object sender, RoutedEventArgs e) 
        {
            // Opens the full device list modally; no result is read back.
            var deviceList = new DeviceListDialog(_deviceList);
            deviceList.ShowDialog();
        }

        /// <summary>
        /// Returns at once when the On option already reads as checked. Otherwise it shows the
        /// warning, picks On when OK is pressed, and picks Off for any other result.
        /// </summary>
        private void Light_Sensor_On_Click(object sender, RoutedEventArgs e)
        {
            if (Light_Sensor_On.IsChecked.GetValueOrDefault())
                return;

            var title = CultureHelper.Translate("Light_Sensor");
            var boldMsg = CultureHelper.Translate("Light_Sensor_On_Bold_Msg") + "\r\n";
            var normalMsg = CultureHelper.Translate("Light_Sensor_On_Normal_Msg");
            var dialog = new Dialog(title, "", CultureHelper.Translate("BtnOK"), CultureHelper.Translate("BtnCancel"), false)
            {
                TextBlock =
                {
                    Inlines =
                    {
                        new Run(boldMsg) { FontWeight = FontWeights.Bold },
                        new Run(normalMsg)
                    }
                }
            };

            dialog.ShowDialog();
            // A dialog closed without a button leaves DialogResult null, which counts as cancel.
            if (dialog.DialogResult == true)
                Light_Sensor_On.IsChecked = true;
            else
                Light_Sensor_Off.IsChecked = true;
        }

        private void Light_Sensor_Off_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Parses with the current culture; text that fails is replaced by the last accepted date,
        /// so the box and _startDate stay in step.
        /// </summary>
        private void TextBoxDate_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                _startDate = DateTime.Parse(TextBoxDate.Text);
            }
            catch (FormatException)
            {
                TextBoxDate.Text = _startDate.ToString("yyyy/MM/dd");
            }
        }

        private void CalendarStartDate_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            PopupCalendar.IsOpen = false;

            // The date is written in yyyy/MM/dd and then parsed back from that text, so _startDate
            // always matches what the box shows.
            TextBoxDate.Text = CalendarStartDate.SelectedDate.Value.ToString("yyyy/MM/dd");
            _startDate = DateTime.Parse(TextBoxDate.Text);
        }

        /// <summary>
        /// Enables the Custom-only controls for Custom, then reruns the week validation so
        /// NextButton follows the new frequency.
        /// </summary>
        private void ComboBoxFrequency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComboBoxFrequency.SelectedValue != null)
            {
                if (ComboBoxFrequency.SelectedValue.ToString() == "Custom")
                {
                    LabelEvery.IsEnabled = true;
                    LabelWeek.IsEnabled = true;
                    TextBoxWeekNum.IsEnabled = true;
                    GridWeekDayCheckBox.IsEnabled = true;
                }
                else
                {
                    LabelEvery.IsEnabled = false;
                    LabelWeek.IsEnabled = false;
                    TextBoxWeekNum.IsEnabled = false;
                    GridWeekDayCheckBox.IsEnabled = false;
                }
                // Null event args are fine because the handler reads only the sender.
                TextBoxWeekNum_TextChanged(TextBoxWeekNum, null);
            }
        }

        /// <summary>
        /// With Custom, text such as "0", "100" or "" disables NextButton; any text is accepted for
        /// the other frequencies.
        /// </summary>
        private void TextBoxWeekNum_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Valid range is 1 to 99 weeks. The rule applies only to the Custom frequency.
            var isValid = ComboBoxFrequency.SelectedValue?.ToString() != "Custom"
                || (int.TryParse((sender as TextBox)?.Text, out var weekNum) && 1 <= weekNum && weekNum <= 99);
            NextButton.IsEnabled = isValid;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // Every call comes from NextButton, so the dialog type fixed in the constructor
            // decides the whole flow.
            switch (_dialogType)
            {
                case 0:
                    SetCalibration();
                    break;
                case 1:
                    AddSchedule();
                    break;
                case 2:
                    EditSchedule();
                    break;
                default :
                    SetCalibration();
                    break;
            }
        }

        /// <summary>
        /// ORs the bit of every checked box into byte 7 (high group) or byte 8 (other labels) of a
        /// fixed template. Example: sRGB, DCI-P3 and User give byte 8 = 0x02 | 0x08 = 0x0A and byte
        /// 7 = 0x08.
        /// </summary>
        private byte[] GetCalibrationMode()
        {
            // A new array is built on each call, so a returned array is not altered by later
            // calls.
            byte[] commandBytes = { 0x39, 0x30, 0x31, 0x73, 0x64, 0x30, 0x30, 0x00, 0x00, 0x0d };  
            byte hibyte = 0;
            byte lowbyte = 0;
            
            foreach (var item in CheckBoxCollection)
            {
                string boxContent = item.BoxLabel;

                if (_highByte.Contains(boxContent))
                {
                    hibyte |= item.IsChecked.GetValueOrDefault() ? _colorModeInfo[boxContent] : (byte)0;
                }
                else
                {
                    lowbyte |= item.IsChecked.GetValueOrDefault() ? _colorModeInfo[boxContent] : (byte)0;
                }
            }

            commandBytes[7] = hibyte;
            commandBytes[8] = lowbyte;

            return commandBytes;
        }

        private byte[] GetCalibrationExec()
        {
            byte[] commandBytes = { 0x39, 0x30, 0x31, 0x73, 0x63, 0x30, 0x30, 0x00, 0x01, 0x0d };
            // Byte 7 always carries 0x01, and 0x04 is added when the On option is selected, giving
            // 0x05 or 0x01.
            byte lowbyte = 0x01;

            lowbyte |= (byte)(Light_Sensor_On.IsChecked.GetValueOrDefault() ? 4 : 0);

            commandBytes[7] = lowbyte;

            return commandBytes;
        }

        /// <summary>
        /// Builds both commands once and reuses them for every device. Each device is pinged first,
        /// and only devices that reply get the calibration call; the rest are skipped with no
        /// message. The window closes after the loop, or on the first exception, which also stops
        /// the remaining devices.
        /// </summary>
        private async Task AutoCalibrationTask()
        {
            try
            {
                Util.Log("[AutoCalibrationTask] Start");
                byte[] colorModeSetCommand = GetCalibrationMode();
                byte[] sensorSetCommand = GetCalibrationExec();

                foreach (var device in _deviceList)
                {
                    var ping = new System.Net.NetworkInformation.Ping();
                    // The 1500 is the ping timeout in milliseconds.
                    var pingReply = await ping.SendPingAsync(device.IP, 1500);
                    if (pingReply.Status == IPStatus.Success)
                    {
                        Util.Log($"[AutoCalibrationTask] ColorCalibrationTask Ready to send.");
                        factory.LCDDevice.ColorCalibrationTask(device.IP, colorModeSetCommand, sensorSetCommand, 300);
                    }
                }

                this.Close();
            }
            catch (Exception e)
            {
                Util.Log($"[AutoCalibrationTask] Exception: {e}");
                this.Close();
            }
        }
    }
}
