/*
 * Shows a list of scheduled power-on, standby and color-calibration tasks, saves it in the
 * application's user settings, and runs each task when its time comes. The control owns
 * ScheduleList. ReLoadSetting rebuilds it from Properties.Settings.Default. Every add, edit,
 * delete, check or rename sets the row text through SetScheduleBindingProperty and then calls
 * UpdateScheduleSettings, which writes the whole list back and saves. Each nested Schedule runs
 * its own one-second DispatcherTimer: it compares the current minute with next run times computed
 * by CountScheduleNextTime, sends device commands on a match, then recomputes. IsOnlyLCD switches
 * between calibration and power schedules, and SetBigPage/SetSmallPage switch between a wide and a
 * narrow column layout.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace mdaTool.actionbar
{
    /// <summary>
    /// ActionBarSchedule.xaml 的互動邏輯
    /// </summary>
    public partial class ActionBarSchedule : UserControl, INotifyPropertyChanged
    {
        #region propertychanged

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for a bound member of the control; in this class only the
        /// IsOnlyLCD setter calls it.
        /// </summary>
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        #endregion

        #region Page Size
        /// <summary>
        /// Pixel widths applied by SetBigPage and SetSmallPage; in the narrow layout the title
        /// border is 310 against a grid of 320.
        /// </summary>
        private const int BIGPAGE_WIDTH = 630;
        private const int BIGPAGE_TIME_WIDTH = 180;
        private const int BIGPAGE_TARGET_WIDTH = 130;
        private const int BIGPAGE_ACTION_WIDTH = 150;
        private const int SMALLPAGE_WIDTH = 320;
        private const int SMALLPAGE_TITLE_WIDTH = 310;
        private const int SMALLPAGE_TIME_WIDTH = 95;
        private const int SMALLPAGE_TARGET_WIDTH = 70;
        private const int SMALLPAGE_ACTION_WIDTH = 154;
        private bool _isOnlyLCD;
        #endregion
        /// <summary>
        /// Chooses calibration mode over power mode: it decides which dialog Add and Edit open,
        /// whether the row time comes from CalibrationTime, and whether Action shows the color
        /// mode. The setter does not rebuild rows already in the list; it only notifies bindings on
        /// this property.
        /// </summary>
        public bool IsOnlyLCD
        {
            get { return _isOnlyLCD; }
            set
            {
                _isOnlyLCD = value;
                OnPropertyChanged("IsOnlyLCD");
            }
        }
        /// <summary>
        /// Tracks the layout last applied; it starts true, so a first SetBigPage call does nothing
        /// while a first SetSmallPage call switches.
        /// </summary>
        private bool _isBig = true;

        /// <summary>
        /// Bound list of rows. Each entry carries a running timer, so entries taken out of it have
        /// StopTimer called, as ReLoadSetting and DeleteCommandExecute do.
        /// </summary>
        public ObservableCollection<Schedule> ScheduleList { get; set; } = new ObservableCollection<Schedule>();
        public List<string> HashIdList { get; set; } = new List<string>();
        // *********************
        // Methods
        // *********************
        public ActionBarSchedule()
        {
            InitializeComponent();
            // The control is its own binding source, so bindings without an explicit source
            // resolve against members such as ScheduleList and IsOnlyLCD.
            DataContext = this;
            // init=true makes the header count every checked schedule instead of only those
            // targeting selected devices.
            ReLoadSetting(true);
        }

        /// <summary>
        /// Rebuilds ScheduleList from the saved settings, replacing whatever it held, and refreshes
        /// the header label at the end.
        /// </summary>
        public void ReLoadSetting(bool init = false)
        {
            // Stop the old rows' timers before clearing; otherwise the dropped Schedule objects
            // would keep ticking and could still send commands.
            foreach (Schedule s in this.ScheduleList)
            {
                s.StopTimer();
            }

            ScheduleList.Clear();

            Properties.Settings settings = Properties.Settings.Default;
            if (settings.Schedule != null)
            {
                // Aggregate works here as a loop that appends each rebuilt Schedule to
                // ScheduleList itself; its return value is ignored. When settings.Schedule is null
                // the list stays empty.
                settings.Schedule.SettingList.Aggregate(ScheduleList, (scheduleList, setting) =>
                {
                    Schedule s = new Schedule();
                    // IsEnabled and IsChecked are restored before the times are counted; if
                    // CountScheduleNextTime then finds no future run, the IsExpired setter turns
                    // both to false.
                    s.IsEnabled = setting.isEnabled;
                    s.IsChecked = setting.isChecked;
                    s.ScheduleHashId = setting.ScheduleHashId;
                    s.Info = setting.Info;
                    Util.Log($"ReLoadSetting ScheduleHashId={s.ScheduleHashId} checked={s.IsChecked} enable={s.IsEnabled}");
                    s.CountScheduleNextTime();
                    // Row text is built from Info, so this runs after Info is assigned.
                    SetScheduleBindingProperty(s);
                    scheduleList.Add(s);
                    return scheduleList;
                });
            }

            // Refreshed after the rebuild so the header count matches the new list.
            Label_ScheduleTasks.Content = GetScheduleNum(init);
        }

        /// <summary>
        /// Switches to the wide layout: shows the enable and edit/delete columns, widens the time
        /// column and hides each row's options. Repeated calls do nothing because of the _isBig
        /// guard.
        /// </summary>
        public void SetBigPage()
        {
            if (!_isBig)
            {
                BorderTitle.Width = BIGPAGE_WIDTH;
                GridMiddle.Width = BIGPAGE_WIDTH;
                BorderDatagrid.Width = BIGPAGE_WIDTH;
                ColumnEnable.Visibility = Visibility.Visible;
                ColumnTime.Width = BIGPAGE_TIME_WIDTH;
                ColumnTarget.Width = BIGPAGE_TARGET_WIDTH;
                ColumnAction.Width = BIGPAGE_ACTION_WIDTH;
                ColumnEditDel.Visibility = Visibility.Visible;
                ColumnTime.Header = "Date/Time";
                foreach (Schedule schedule in ScheduleList)
                {
                    schedule.OptionsVisibility = System.Windows.Visibility.Collapsed;
                }
                _isBig = true;
            }
        }

        /// <summary>
        /// Narrow counterpart of SetBigPage: hides the enable and edit/delete columns and shows
        /// each row's options instead.
        /// </summary>
        public void SetSmallPage()
        {
            if (_isBig)
            {
                BorderTitle.Width = SMALLPAGE_TITLE_WIDTH;
                GridMiddle.Width = SMALLPAGE_WIDTH;
                BorderDatagrid.Width = SMALLPAGE_WIDTH;
                ColumnEnable.Visibility = Visibility.Collapsed;
                ColumnTime.Width = SMALLPAGE_TIME_WIDTH;
                ColumnTarget.Width = SMALLPAGE_TARGET_WIDTH;
                ColumnAction.Width = SMALLPAGE_ACTION_WIDTH;
                ColumnEditDel.Visibility = Visibility.Collapsed;
                ColumnTime.Header = "Time";
                foreach (Schedule schedule in ScheduleList)
                {
                    schedule.OptionsVisibility = System.Windows.Visibility.Visible;
                }
                _isBig = false;
            }
        }

        /// <summary>
        /// Hides rows whose schedule targets none of the devices now selected in the main window by
        /// giving them Height 0, and gives the rest Height 30. Matching is by IP, not by name.
        /// </summary>
        public void UpdateScheduleBySelectedDevice()
        {
            foreach (Schedule schedule in ScheduleList)
            {
                // Option visibility follows the current layout: Collapsed when wide, Visible when
                // narrow.
                schedule.OptionsVisibility = _isBig ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                List<string> ipList = new List<string>();
                foreach (MainWindow.DeviceInformation device in schedule.Info.DeviceList)
                {
                    ipList.Add(device.IP);
                }
                // Reset first so a row hidden earlier reappears once one of its devices is
                // selected again.
                schedule.Height = 30;
                var selected = false;
                foreach (MainWindow.DeviceInformation device in Util.MainWindow.SelectedDeviceList)
                {
                    // Example: a schedule on devices A and B stays visible if either IP is among
                    // the selected devices; with no devices selected it is hidden.
                    selected |= ipList.Contains(device.IP);
                }
                
                if (!selected)
                {
                    schedule.Height = 0;
                }
            }
        }

        /// <summary>
        /// Renames a device inside every schedule's DeviceList, matching on Name, then saves all
        /// schedules.
        /// </summary>
        public void RenameScheduleDevice(string oldName, string newName)
        {
            foreach (Schedule schedule in ScheduleList)
            {
                foreach (MainWindow.DeviceInformation device in schedule.Info.DeviceList)
                {
                    if (device.Name == oldName)
                    {
                        device.Name = newName;
                        // Target is copied from Info.Target so the bound row text is notified
                        // again after the device name changed.
                        schedule.Target = schedule.Info.Target;
                        // Only the first device with the old name is renamed in each schedule.
                        break;
                    }
                }
            }
            // Persists the renamed device lists.
            UpdateScheduleSettings();
        }

        /// <summary>
        /// Builds a fresh ScheduleSetting for every row and replaces the saved list as a whole, so
        /// saved order and content follow ScheduleList. Called after any change to a row.
        /// </summary>
        public void UpdateScheduleSettings()
        {
            List<ScheduleSetting> scheduleSettingList = new List<ScheduleSetting>();
            foreach (Schedule schedule in ScheduleList)
            {
                ScheduleSetting scheduleSetting = new ScheduleSetting();
                scheduleSetting.isEnabled = schedule.IsEnabled;
                scheduleSetting.isChecked = schedule.IsChecked;
                scheduleSetting.Info = schedule.Info;
                scheduleSetting.ScheduleHashId = schedule.ScheduleHashId;
                Util.Log($"UpdateScheduleSettings checked={scheduleSetting.isChecked} enable={scheduleSetting.isEnabled}");
                scheduleSettingList.Add(scheduleSetting);
            }
            Properties.Settings setting = Properties.Settings.Default;
            if (setting.Schedule == null)
            {
                // Creates the container on first save, for example after CleanScheduleSettings set
                // it to null.
                setting.Schedule = new ScheduleSettings();
            }

            setting.Schedule.SettingList = scheduleSettingList;
            // Save writes the user settings out at once, so each change is persisted as it
            // happens.
            Properties.Settings.Default.Save();
        }


        /// <summary>
        /// Clears the saved schedules only; ScheduleList and its running timers stay as they are
        /// until ReLoadSetting is called.
        /// </summary>
        public void CleanScheduleSettings()
        {
            Properties.Settings.Default.Schedule = null;
            Properties.Settings.Default.Save();
        }
        // *********************
        // Main
        // *********************

        private void OnCalibrationScheduleReminderClicked(object sender, RoutedEventArgs e)
        {
            pop.Dialog pop = new pop.Dialog(CultureHelper.Translate("ScheduledTasks_"), CultureHelper.Translate("CalibrationScheduleTooltip"));
            pop.ShowDialog();
        }
        private void Button_AddSchedule_Click(object sender, RoutedEventArgs e)
        {
            //add
            pop.ScheduleInfo info = new pop.ScheduleInfo(Util.MainWindow.SelectedDeviceList);
            Schedule schedule;
            // In calibration mode the Schedule, and so its timer, exists before the dialog opens,
            // so a cancelled dialog has to stop that timer. The power branch creates the Schedule
            // only after the dialog is accepted.
            if (IsOnlyLCD)
            {
                schedule = new Schedule() {
                    Info = info, IsEnabled = true, IsChecked = true,
                    OptionsVisibility = (_isBig ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible)
                };
                pop.ColorCalibrationPop colorCalibrationPop = new pop.ColorCalibrationPop(Util.MainWindow.SelectedDeviceList, CultureHelper.Translate("AddCalibrationScheduled_"), 1, info);
                colorCalibrationPop.ShowDialog();
                // Only an explicit false result cancels here, whereas the power branch below
                // cancels on anything but true, null included.
                if (colorCalibrationPop.DialogResult == false)
                {
                    schedule.StopTimer();
                    return;
                }
            }
            else
            {
                // Power mode opens ScheduleDialog on the new Info; the log line records the
                // entered times once it is accepted.
                pop.ScheduleDialog scheduleDialog = new pop.ScheduleDialog(info);
                scheduleDialog.ShowDialog();
                if (scheduleDialog.DialogResult != true)
                {
                    return;
                }
                Util.Log($"add schedule PowerOn is {info?.PowerOnTime} & PowerOff is{info?.PowerOffTime} & StartDate is{info.StartDate}");
                schedule = new Schedule() { Info = info, IsEnabled = true, IsChecked = true, OptionsVisibility = (_isBig ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible) };
            }

            // The id is eight characters drawn at random from digits and upper- and lower-case
            // letters, with the generator seeded from the hash of a new Guid.
            Guid g = System.Guid.NewGuid();
            var random = new Random(g.GetHashCode());
            String result = Enumerable
               .Range(1, 8)
               .Select(_ => "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz"[random.Next(0, "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".Length)])
               .Aggregate(new StringBuilder(), (l, r) => l.Append(r))
               .ToString();
            schedule.ScheduleHashId = result;
            // The next run times must exist before SetScheduleBindingProperty and before the row
            // starts ticking unattended.
            schedule.CountScheduleNextTime();
            SetScheduleBindingProperty(schedule);
            // Added before GetScheduleNum so the new row is counted, and before
            // UpdateScheduleSettings so it is saved.
            ScheduleList.Add(schedule);
            Label_ScheduleTasks.Content = GetScheduleNum();
            UpdateScheduleSettings();
        }

        /// <summary>
        /// Reopens the dialog type used for adding, on the schedule's existing Info. On acceptance
        /// it recomputes the next run times and row text, refreshes the count and saves; nothing is
        /// recomputed or saved when the dialog is not accepted.
        /// </summary>
        private void EditCommandExecute(Schedule schedule)
        {
            if (IsOnlyLCD)
            {
                // edit
                pop.ColorCalibrationPop colorCalibrationPop = new pop.ColorCalibrationPop(schedule.Info.DeviceList, CultureHelper.Translate("EditCalibrationScheduled_"), 2, schedule.Info);
                colorCalibrationPop.ShowDialog();
                if (colorCalibrationPop.DialogResult == true)
                {
                    schedule.CountScheduleNextTime();
                    SetScheduleBindingProperty(schedule);
                    Label_ScheduleTasks.Content = GetScheduleNum();
                    UpdateScheduleSettings();
                }
            }
            else
            {
                pop.ScheduleDialog scheduleDialog = new pop.ScheduleDialog(schedule.Info);
                scheduleDialog.ShowDialog();
                if (scheduleDialog.DialogResult == true)
                {
                    schedule.CountScheduleNextTime();
                    SetScheduleBindingProperty(schedule);
                    Label_ScheduleTasks.Content = GetScheduleNum();
                    UpdateScheduleSettings();
                }
            }
        }

        /// <summary>
        /// Asks for confirmation with a summary of the row, then stops the schedule, removes it,
        /// recounts and saves.
        /// </summary>
        private void DeleteCommandExecute(Schedule schedule)
        {
            // When every target device is an LCD the summary shows the color modes instead of
            // Action. All returns true for an empty device list, so that case takes this branch
            // too.
            string tempAction = schedule.Info.DeviceList.All(device => Util.IsLCD(device.DeviceType))
                ? $"Auto Calibration ({string.Join(", ", schedule.Info.ColorModeList)})"
                : schedule.Action;
            string tempContent = $"{CultureHelper.Translate("Following_scheduled_task_will_be_deleted")}.\r\n" +
                                   $"\r\n" +
                                   $"{schedule.DateSlashTime}, {schedule.Target}, {tempAction}\r\n" +
                                   $"\r\n" +
                                   $"{CultureHelper.Translate("Please_confirm_the_operation")}.";
            pop.Dialog pop = new pop.Dialog(CultureHelper.Translate("Delete_Scheduled_Task"), tempContent, (CultureHelper.Translate("BtnDelete")), (CultureHelper.Translate("BtnCancel")), false);
            pop.ShowDialog();
            if (pop.DialogResult == true)
            {
                // The row is unchecked and its timer stopped before it leaves the list, so the
                // removed Schedule no longer runs. Unchecking also sets State to 2, or 3 if
                // expired.
                schedule.IsChecked = false;
                schedule.StopTimer();
                ScheduleList.Remove(schedule);
                Label_ScheduleTasks.Content = GetScheduleNum();
                UpdateScheduleSettings();
            }
        }

        /// <summary>
        /// Fills a row's display properties (time text, target, button visibility and action) from
        /// its Info. It leaves the timer and next run times alone.
        /// </summary>
        private void SetScheduleBindingProperty(Schedule schedule)
        {
            pop.ScheduleInfo info = schedule.Info;

            if (IsOnlyLCD)
            {
                schedule.DateSlashTime = info.CalibrationTime.ToString("HH:mm");
            }
            else
            {
                // The power-on time is shown unless only standby is checked. Example: on 07:30 and
                // off 22:00 both checked gives 07:30; only off checked gives 22:00.
                schedule.DateSlashTime = info.IsPowerOnChecked || !info.IsPowerOffChecked ? info.PowerOnTime.ToString("HH:mm"): info.PowerOffTime.ToString("HH:mm");
            }

            // Display matches only the frequency names, while the counters also accept the digit
            // codes. An unmatched value leaves just the time. Example: 07:30 Daily gives "07:30,
            // Everyday".
            if (info.Frequency == "Once")
            {
                schedule.DateSlashTime = schedule.DateSlashTime + " " + info.StartDate.ToString("yyyy/MM/dd");
            }
            else if (info.Frequency == "Daily")
            {
                schedule.DateSlashTime += ", Everyday";
            }
            else if (info.Frequency == "Weekly")
            {
                schedule.DateSlashTime += ", Every week";
            }
            else if (info.Frequency == "Monthly")
            {
                schedule.DateSlashTime += ", Every month";
            }
            else if (info.Frequency == "Custom")
            {
                // Builds, for example, "07:30, Every 2 Mon/Fri/" for WeekNum 2 with Monday and
                // Friday checked; the trailing slash is removed below.
                schedule.DateSlashTime = schedule.DateSlashTime + ", Every " + info.WeekNum.ToString() + " ";
                
                if (info.IsSundayChecked)
                {
                    schedule.DateSlashTime += "Sun/";
                }
                if (info.IsMondayChecked)
                {
                    schedule.DateSlashTime += "Mon/";
                }
                if (info.IsTuesdayChecked)
                {
                    schedule.DateSlashTime += "Tue/";
                }
                if (info.IsWednesdayChecked)
                {
                    schedule.DateSlashTime += "Wed/";
                }
                if (info.IsThursdayChecked)
                {
                    schedule.DateSlashTime += "Thu/";
                }
                if (info.IsFridayChecked)
                {
                    schedule.DateSlashTime += "Fri/";
                }
                if (info.IsSaturdayChecked)
                {
                    schedule.DateSlashTime += "Sat/";
                }
                // Drops the last character: the trailing slash, or the space after WeekNum when no
                // day is checked, which gives "07:30, Every 2".
                schedule.DateSlashTime = schedule.DateSlashTime.Remove(schedule.DateSlashTime.Length - 1);
            }


            schedule.Target = info.Target;

            // The device list button is hidden only for exactly one device; it shows for several
            // devices or none.
            schedule.TargetButtonVisibility = info.DeviceList.Count == 1 ? Visibility.Collapsed : Visibility.Visible;
            
            // Shown only in calibration mode and only for more than one color mode. A null
            // ColorModeList makes the lifted comparison false, so the button is then Visible.
            schedule.ColorModeButtonVisibility = IsOnlyLCD ? (info.ColorModeList?.Count <= 1 ? Visibility.Collapsed : Visibility.Visible) : Visibility.Collapsed;

            if (IsOnlyLCD)
            {
                schedule.Action = info.ColorMode;
            }
            else
            {
                // Both checked gives e.g. "Power On ; Standby (22:00)". With neither checked,
                // Action keeps its previous value.
                if (info.IsPowerOnChecked && info.IsPowerOffChecked)
                {
                    schedule.Action = "Power On ; Standby (" + info.PowerOffTime.ToString("HH:mm") + ")";
                }
                else if (info.IsPowerOnChecked)
                {
                    schedule.Action = "Power On";
                }
                else if (info.IsPowerOffChecked)
                {
                    schedule.Action = "Standby";
                }
            }
        }

        /// <summary>
        /// Returns the header text with a count in parentheses. With init true it counts every
        /// checked schedule. Otherwise it adds one for each selected device whose IP is in a
        /// checked schedule's device list, so a checked schedule on two selected devices adds 2.
        /// </summary>
        public string GetScheduleNum(bool init = false)
        {
            int num = 0;
            foreach (Schedule schedule in ScheduleList)
            {
                if (init)
                {
                    if (schedule.IsChecked)
                    {
                        num++;
                    }
                }
                else
                {
                    List<string> ipList = new List<string>();
                    foreach (MainWindow.DeviceInformation device in schedule.Info.DeviceList)
                    {
                        ipList.Add(device.IP);
                    }
                    foreach (MainWindow.DeviceInformation device in Util.MainWindow.SelectedDeviceList)
                    {
                        if (ipList.Contains(device.IP) && schedule.IsChecked)
                        {
                            num++;
                        }
                    }
                }
            }
            return CultureHelper.Translate("ScheduledTasks_") + " (" + num + ")";
        }

        private void CheckBox_Schedule_Click(object sender, RoutedEventArgs e)
        {
            // Recounts and saves after a row checkbox is clicked.
            Label_ScheduleTasks.Content = GetScheduleNum();
            UpdateScheduleSettings();
        }


        private void ButtonScheduleDeviceList_Click(object sender, RoutedEventArgs e)
        {
            // Lists the devices now selected in the main window, not those of a single schedule.
            pop.DeviceListDialog deviceList = new pop.DeviceListDialog(Util.MainWindow.SelectedDeviceList);
            deviceList.ShowDialog();
        }

        private void ButtonScheduleColorModeList_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext is the row's Schedule; any other context makes the
            // cast throw.
            pop.DeviceListDialog deviceList = new pop.DeviceListDialog(((Schedule)((Button)sender).DataContext).Info.ColorModeList);
            deviceList.ShowDialog();
        }

        private void ButtonScheduleTargetDeviceList_Click(object sender, RoutedEventArgs e)
        {
            // Shows the clicked row's own target devices.
            pop.DeviceListDialog deviceList = new pop.DeviceListDialog(((Schedule)((Button)sender).DataContext).Info.DeviceList);
            deviceList.ShowDialog();
        }

        private void ButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            // Edit and delete are reached from both the row buttons and the context menu, each
            // passing the row's Schedule.
            EditCommandExecute((Schedule)button.DataContext);
        }

        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            this.DeleteCommandExecute((Schedule)button.DataContext);
        }


        private void MenuItemEdit_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            EditCommandExecute((Schedule)menuItem.DataContext);
        }

        private void MenuItemDelete_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            this.DeleteCommandExecute((Schedule)menuItem.DataContext);
        }

        private void MenuItemEnable_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            // Sets IsChecked from the menu item's header text, which must be exactly Enable or
            // Disable. Any other header leaves the schedule unchanged but still recounts and
            // saves.
            Schedule schedule = (Schedule)menuItem.DataContext;

            if (menuItem.Header.ToString() == "Enable")
            {
                schedule.IsChecked = true;
            }
            else if (menuItem.Header.ToString() == "Disable")
            {
                schedule.IsChecked = false;
            }
            Label_ScheduleTasks.Content = GetScheduleNum();
            UpdateScheduleSettings();
        }

        // *********************
        // Classes
        // *********************
        public class Schedule : INotifyPropertyChanged
        {
            /// <summary>
            /// Next run times; DateTime.MaxValue means no upcoming run for that action.
            /// </summary>
            private DateTime _colorCalibrationTime;
            private DateTime _powerOnTime;
            private DateTime _powerOffTime;

            public pop.ScheduleInfo Info { get; set; }
            public string ScheduleHashId { get; set; }
            
            /// <summary>
            /// Stops the ticks; nothing here restarts the timer, so a stopped Schedule stays idle.
            /// </summary>
            public void StopTimer()
            {
                _scheduleTimer?.Stop();
            }
            private System.Windows.Threading.DispatcherTimer _scheduleTimer = new System.Windows.Threading.DispatcherTimer();
            /// <summary>
            /// 1 when checked, 2 when unchecked, 3 when unchecked while expired, as set in
            /// IsChecked.
            /// </summary>
            private int _state;
            private bool _isChecked;
            private string _dateSlashTime;
            private string _target;
            private string _action;
            private SolidColorBrush _brush;
            private bool _isExpired;
            private bool _isEnabled;
            private Visibility _colorModeButtonVisibility;
            private Visibility _targetButtonVisibility;
            private Visibility _optionsVisibility = Visibility.Collapsed;
            /// <summary>
            /// Row height; UpdateScheduleBySelectedDevice sets 0 to hide a row and 30 to show it.
            /// </summary>
            private int _height = 30;

            public Schedule()
            {
                // The timer starts as soon as the object is built and ticks every second; ticks
                // return at once while IsChecked is false.
                _scheduleTimer = new System.Windows.Threading.DispatcherTimer();
                _scheduleTimer.Interval = new TimeSpan(0, 0, 1);
                _scheduleTimer.Tick += ScheduleTick;
                _scheduleTimer.Start();
            }

            /// <summary>
            /// Recomputes all three next run times from Info and the current clock, then marks the
            /// schedule expired when none remains. Called at load, after each add or edit, and at
            /// the end of every tick.
            /// </summary>
            public void CountScheduleNextTime()
            {
                CountCalibrationNextTime();
                CountPowerOnNextTime();
                CountPowerOffNextTime();

                // Through the IsExpired setter this unchecks and disables the schedule when it
                // becomes expired. It re-enables and rechecks it if a later edit gives it a future
                // run.
                IsExpired = _powerOnTime == DateTime.MaxValue && _powerOffTime == DateTime.MaxValue && _colorCalibrationTime == DateTime.MaxValue;
            }

            private void CountCalibrationNextTime()
            {
                // Reset first so that an unknown Frequency leaves no next run. Only calibration
                // schedules carry calibration commands.
                _colorCalibrationTime = DateTime.MaxValue;
                if (Info.CalibrationMode == null)
                {
                    return;
                }
                // The first run is StartDate's day at CalibrationTime's hour and minute. Seconds
                // are zeroed so it can equal the minute-truncated clock in ScheduleTick.
                DateTime startTime = new DateTime(Info.StartDate.Year, Info.StartDate.Month, Info.StartDate.Day,
                                                  Info.CalibrationTime.Hour, Info.CalibrationTime.Minute, 0);
                // ts is the time elapsed since the first run, or zero while the first run is still
                // ahead.
                TimeSpan ts = startTime > DateTime.Now ? TimeSpan.Zero : DateTime.Now.Subtract(startTime);

                if (Info.Frequency == "Once" || Info.Frequency == "0")
                {
                    // Once: the first run itself, or no run if it has passed.
                    _colorCalibrationTime = startTime;
                    if (_colorCalibrationTime < DateTime.Now)
                    {
                        _colorCalibrationTime = DateTime.MaxValue;
                    }
                }
                else if (Info.Frequency == "Daily" || Info.Frequency == "1")
                {
                    // Daily: step whole days past the first run, then one more if that time is
                    // already past. Example: first run 08:00 on the 1st, now 10:00 on the 4th:
                    // ts.Days is 3, giving 08:00 on the 4th, which is past, so 08:00 on the 5th.
                    _colorCalibrationTime = startTime.AddDays(ts.Days);
                    if (_colorCalibrationTime < DateTime.Now)
                    {
                        _colorCalibrationTime = _colorCalibrationTime.AddDays(1);
                    }
                }
                else if (Info.Frequency == "Weekly" || Info.Frequency == "2")
                {
                    // Weekly: ts.Days / 7 * 7 rounds down to whole weeks. Example: 17 days elapsed
                    // gives 14, and if that run is past, 7 more gives day 21.
                    _colorCalibrationTime = startTime.AddDays(ts.Days / 7 * 7);
                    if (_colorCalibrationTime < DateTime.Now)
                    {
                        _colorCalibrationTime = _colorCalibrationTime.AddDays(7);
                    }
                }
                else if (Info.Frequency == "Monthly" || Info.Frequency == "3")
                {
                    // Monthly: elapsed days divided by 30 become calendar months. Example: 65 days
                    // gives AddMonths(2), plus one month if that run is already past.
                    _colorCalibrationTime = startTime.AddMonths(ts.Days / 30);
                    if (_colorCalibrationTime < DateTime.Now)
                    {
                        _colorCalibrationTime = _colorCalibrationTime.AddMonths(1);
                    }
                }
                else if (Info.Frequency == "Custom" || Info.Frequency == "4")
                {
                    // Custom: the earliest upcoming checked weekday, found by CountCustomTime.
                    _colorCalibrationTime = CountCustomTime(startTime);
                }
            }

            /// <summary>
            /// Same stepping as the calibration count, from PowerOnTime, and only when power-on is
            /// checked.
            /// </summary>
            private void CountPowerOnNextTime()
            {
                _powerOnTime = DateTime.MaxValue;
                if (!Info.IsPowerOnChecked)
                {
                    return;
                }
                DateTime startTime = new DateTime(Info.StartDate.Year, Info.StartDate.Month, Info.StartDate.Day,
                                                  Info.PowerOnTime.Hour, Info.PowerOnTime.Minute, 0);
                TimeSpan ts = startTime > DateTime.Now ? TimeSpan.Zero : DateTime.Now.Subtract(startTime);

                if (Info.Frequency == "Once" || Info.Frequency == "0")
                {
                    _powerOnTime = startTime;
                    if (_powerOnTime < DateTime.Now)
                    {
                        _powerOnTime = DateTime.MaxValue;
                    }
                }
                else if (Info.Frequency == "Daily" || Info.Frequency == "1")
                {
                    _powerOnTime = startTime.AddDays(ts.Days);
                    if (_powerOnTime < DateTime.Now)
                    {
                        _powerOnTime = _powerOnTime.AddDays(1);
                    }
                }
                else if (Info.Frequency == "Weekly" || Info.Frequency == "2")
                {
                    _powerOnTime = startTime.AddDays(ts.Days / 7 * 7);
                    if (_powerOnTime < DateTime.Now)
                    {
                        _powerOnTime = _powerOnTime.AddDays(7);
                    }
                }
                else if (Info.Frequency == "Monthly" || Info.Frequency == "3")
                {
                    _powerOnTime = startTime.AddMonths(ts.Days / 30);
                    if (_powerOnTime < DateTime.Now)
                    {
                        _powerOnTime = _powerOnTime.AddMonths(1);
                    }
                }
                else if (Info.Frequency == "Custom" || Info.Frequency == "4")
                {
                    _powerOnTime = CountCustomTime(startTime);
                }
            }

            private void CountPowerOffNextTime()
            {
                _powerOffTime = DateTime.MaxValue;
                // Standby is counted only when it is checked, like power-on.
                if (Info.IsPowerOffChecked)
                {
                    // Same stepping again, from PowerOffTime.
                    DateTime startTime = new DateTime(Info.StartDate.Year, Info.StartDate.Month, Info.StartDate.Day,
                                                      Info.PowerOffTime.Hour, Info.PowerOffTime.Minute, 0);
                    TimeSpan ts = startTime > DateTime.Now ? TimeSpan.Zero : DateTime.Now.Subtract(startTime);

                    if (Info.Frequency == "Once" || Info.Frequency == "0")
                    {
                        _powerOffTime = startTime;
                        if (_powerOffTime < DateTime.Now)
                        {
                            _powerOffTime = DateTime.MaxValue;
                        }
                    }
                    else if (Info.Frequency == "Daily" || Info.Frequency == "1")
                    {
                        _powerOffTime = startTime.AddDays(ts.Days);
                        if (_powerOffTime < DateTime.Now)
                        {
                            _powerOffTime = _powerOffTime.AddDays(1);
                        }
                    }
                    else if (Info.Frequency == "Weekly" || Info.Frequency == "2")
                    {
                        _powerOffTime = startTime.AddDays(ts.Days / 7 * 7);
                        if (_powerOffTime < DateTime.Now)
                        {
                            _powerOffTime = _powerOffTime.AddDays(7);
                        }
                    }
                    else if (Info.Frequency == "Monthly" || Info.Frequency == "3")
                    {
                        _powerOffTime = startTime.AddMonths(ts.Days / 30);
                        if (_powerOffTime < DateTime.Now)
                        {
                            _powerOffTime = _powerOffTime.AddMonths(1);
                        }
                    }
                    else if (Info.Frequency == "Custom" || Info.Frequency == "4")
                    {
                        _powerOffTime = CountCustomTime(startTime);
                    }
                }
            }

            /// <summary>
            /// Returns the earliest next run over the checked weekdays, each found by NextWeekDay.
            /// With no day checked it returns DateTime.MaxValue.
            /// </summary>
            private DateTime CountCustomTime(DateTime startTime)
            {
                List<DateTime> dateTimeList = new List<DateTime>();
                if (Info.IsSundayChecked)
                {
                    dateTimeList.Add(NextWeekDay(startTime, DayOfWeek.Sunday, Info.WeekNum));
                }
                if (Info.IsMondayChecked)
                {
                    dateTimeList.Add(NextWeekDay(startTime, DayOfWeek.Monday, Info.WeekNum));
                }
                if (Info.IsTuesdayChecked)
                {
                    dateTimeList.Add(NextWeekDay(startTime, DayOfWeek.Tuesday, Info.WeekNum));
                }
                if (Info.IsWednesdayChecked)
                {
                    dateTimeList.Add(NextWeekDay(startTime, DayOfWeek.Wednesday, Info.WeekNum));
                }
                if (Info.IsThursdayChecked)
                {
                    dateTimeList.Add(NextWeekDay(startTime, DayOfWeek.Thursday, Info.WeekNum));
                }
                if (Info.IsFridayChecked)
                {
                    dateTimeList.Add(NextWeekDay(startTime, DayOfWeek.Friday, Info.WeekNum));
                }
                if (Info.IsSaturdayChecked)
                {
                    dateTimeList.Add(NextWeekDay(startTime, DayOfWeek.Saturday, Info.WeekNum));
                }

                DateTime minDateTime = DateTime.MaxValue;
                foreach (DateTime dateTime in dateTimeList)
                {
                    if (dateTime < minDateTime)
                    {
                        minDateTime = dateTime;
                    }
                }

                return minDateTime;
            }

            /// <summary>
            /// Finds the day at or after from that falls on end, then steps by weekNum weeks until
            /// the result is not before now.
            /// </summary>
            private DateTime NextWeekDay(DateTime from, DayOfWeek end, int weekNum)
            {
                // Raw weekday difference, from -6 to 6.
                int offsetDays = (int)end - (int)from.DayOfWeek;
                // A weekday earlier in the week than from jumps ahead by weekNum weeks rather than
                // one. Example: from a Wednesday to Monday with weekNum 2 gives -2 + 14 = 12 days.
                offsetDays = offsetDays < 0 ? offsetDays + 7 * weekNum : offsetDays;
                // Example: if that Monday has already passed, each loop adds 14 more days until it
                // lies ahead of now.
                while (from.AddDays(offsetDays) < DateTime.Now)
                {
                    offsetDays += 7 * weekNum;
                }

                return from.AddDays(offsetDays);
            }
            
            /// <summary>
            /// Runs each second on the UI thread. When the current minute equals a next run time,
            /// it starts calibration on every device or sends power-on or standby by device type.
            /// It then recomputes the next times.
            /// </summary>
            private async void ScheduleTick(object sender, EventArgs e)
            {
                // Unchecked and expired schedules send nothing.
                if (!IsChecked) {
                    return;
                }
                MainWindow.DeviceInformation device;
                // The clock is truncated to the minute, so a run time matches throughout its
                // minute, not in a single second.
                DateTime nowTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                                                DateTime.Now.Hour, DateTime.Now.Minute, 0);
                if (_colorCalibrationTime == nowTime)
                {
                    foreach (MainWindow.DeviceInformation lcd in Info.DeviceList)
                    {
                        // Each calibration is started on the thread pool without being awaited, so
                        // all devices start together and the tick goes on. lcd is a fresh variable
                        // in each foreach pass, so each task gets its own device.
                        Task.Run(
                            async () =>
                            {
                                await factory.LCDDevice.ColorCalibrationTask(lcd.IP, Info.CalibrationMode, Info.CalibrationExec, 300);
                                Util.Log("[ScheduleTick] ColorCalibrationTask Done.");
                            });
                    }
                }
                // Power-on picks a route by device type: WPS devices by UDP, projectors by brand
                // (Wake-on-LAN, vendor command or PJLink), and any other device is pinged first.
                if (_powerOnTime == nowTime)
                {
                    foreach (MainWindow.DeviceInformation d in Info.DeviceList)
                    {
                        device = d;
                        if (Util.IsWPS(device.DeviceType))
                        {
                            Util.Log($"InstaShow _powerOnTime is {_powerOnTime}");
                            await MdaCommand.Instance.AyncSend(device.Model, "Power", "On", device.IP, IPPort.UDP_WPS);
                        }
                        else if (Util.IsProjector(device.DeviceType))
                        {
                            // ZallaRo projectors use Wake-on-LAN when it is set, otherwise a
                            // command on port 8000. Other projector brands use PJLink.
                            if (device.Brand == "ZallaRo")
                            {
                                if (device.WakeOnLAN == true)
                                {
                                    await Communication.WakeOnLAN(device.MacAddress, device.IP);
                                    Util.Log($"ZallaRo projector _powerOnTime is {_powerOnTime}(WakeOnLAN)");
                                }
                                else
                                {
                                    Util.Log($"ZallaRo projector _powerOnTime is {_powerOnTime}");
                                    await MdaCommand.Instance.AyncSend(device.Model, "Power", "On", device.IP, IPPort.TCP_CR);
                                }
                            }
                            else
                            {
                                Util.Log($"NonZallaRo projector _powerOnTime is {_powerOnTime}");
                                await MdaCommand.Instance.PJLinkSetPowerOn(device.IP);
                            }
                        }
                        else
                        {
                            // Other devices: a reply within 1500 ms gets the ASCII power command.
                            // Without a reply, Wake-on-LAN is sent only when the device has it
                            // enabled. A failing command is logged and the loop goes on.
                            Ping ping = new Ping();
                            PingReply reply = await ping.SendPingAsync(device.IP, 1500);
                            if (reply.Status == IPStatus.Success)
                            {
                                try
                                {
                                    Util.Log($"not projector _powerOnTime is {_powerOnTime}");
                                    await MdaCommand.Instance.SetCommand(device.Model, "power", "ON", device.IP, "", "", IPPort.TCP_ASCII);
                                }
                                catch
                                {
                                    Util.Log(device.DeviceType + " power on fail");
                                }
                            }
                            else if (device.WakeOnLAN == true)
                            {
                                await Communication.WakeOnLAN(device.MacAddress, device.IP);
                                Util.Log(device.IP + " Wake On LAN");
                            }
                            else
                            {
                                Util.Log("Do nothing : Ping fail but not support Wake On LAN");
                            }
                        }
                    }
                }
                if (_powerOffTime == nowTime)
                {
                    foreach (MainWindow.DeviceInformation d in Info.DeviceList)
                    {
                        device = d;
                        // Standby sends no ping and no Wake-on-LAN; the port for the brand command
                        // depends on whether the device is a projector or a WPS device.
                        if (Util.IsProjector(device.DeviceType) || Util.IsWPS(device.DeviceType))
                        {
                            // Projectors use port 8000 and WPS devices use 5888, but only for the
                            // ZallaRo brand. Every other brand goes through PJLink.
                            int port = Util.IsProjector(device.DeviceType) ? IPPort.TCP_CR : IPPort.UDP_WPS;
                            if (device.Brand == "ZallaRo")
                            {
                                Util.Log($"ZallaRo projector _powerOffTime is {_powerOffTime}");
                                await MdaCommand.Instance.AyncSend(device.Model, "Power", "Off", device.IP, port);
                            }
                            else
                            {
                                Util.Log($"NonZallaRo projector _powerOffTime is {_powerOffTime}");
                                await MdaCommand.Instance.PJLinkSetPowerOff(device.IP);
                            }
                        }
                        else
                        {
                            try
                            {
                                Util.Log($"not projector _powerOffTime is {_powerOffTime}");
                                await MdaCommand.Instance.SetCommand(device.Model, "power", "OFF", device.IP, "", "", IPPort.TCP_ASCII);
                            }
                            catch
                            {
                                Util.Log(device.DeviceType + " power off fail");
                            }
                        }
                    }
                }
                // Recomputing after sending moves each matched time forward, because a run time
                // with zero seconds already lies before the current clock. For example, a Daily
                // 08:00 run becomes 08:00 the next day and a Once run becomes MaxValue.
                CountScheduleNextTime();
            }

            public int State
            {
                get { return _state; }
                set
                {
                    _state = value;
                    OnPropertyChanged("State");
                }
            }

            /// <summary>
            /// Checking sets State 1 and a black brush, or light gray when expired. Unchecking sets
            /// State 2, or 3 when expired, with a light gray brush.
            /// </summary>
            public bool IsChecked
            {
                get { return _isChecked; }
                set
                {
                    _isChecked = value;
                    if (value)
                    {
                        State = 1;
                        Brush = IsExpired ? new SolidColorBrush(Colors.LightGray) : new SolidColorBrush(Colors.Black);
                    }
                    else
                    {
                        State = IsExpired ? 3 : 2;
                        Brush = new SolidColorBrush(Colors.LightGray);
                    }
                    Util.Log($" schedule IsChecked  = {_isChecked}");
                    OnPropertyChanged("IsChecked");
                }
            }

            public string DateSlashTime
            {
                get { return _dateSlashTime; }
                set
                {
                    _dateSlashTime = value;
                    OnPropertyChanged("DateSlashTime");
                }
            }

            public string Target
            {
                get { return _target; }
                set
                {
                    _target = value;
                    OnPropertyChanged("Target");
                }
            }

            public string Action
            {
                get { return _action; }
                set
                {
                    _action = value;
                    OnPropertyChanged("Action");
                }
            }

            public SolidColorBrush Brush
            {
                get { return _brush; }
                set
                {
                    _brush = value;
                    OnPropertyChanged("Brush");
                }
            }

            public bool IsExpired
            {
                get { return _isExpired; }
                set
                {
                    // Acts only on a change, so recomputing an unchanged state leaves the user's
                    // check as it is.
                    if (_isExpired != value)
                    {
                        _isExpired = value;
                        if (value)
                        {
                            // Expiring unchecks and disables the schedule.
                            IsChecked = false;
                            IsEnabled = false;
                            Brush = new SolidColorBrush(Colors.LightGray);
                        }
                        else
                        {
                            // Leaving the expired state enables and checks the schedule again;
                            // IsChecked is already true on the next line, so the brush is black.
                            IsEnabled = true;
                            IsChecked = true;
                            Brush = IsChecked ? new SolidColorBrush(Colors.Black) : new SolidColorBrush(Colors.LightGray);
                        }

                        OnPropertyChanged("IsExpired");
                    }
                }
            }

            public bool IsEnabled
            {
                get
                {
                    return _isEnabled;
                }
                set
                {
                    _isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }

            public Visibility ColorModeButtonVisibility
            {
                get { return _colorModeButtonVisibility; }
                set
                {
                    _colorModeButtonVisibility = value;
                    OnPropertyChanged("ColorModeButtonVisibility");
                }
            }

            public Visibility TargetButtonVisibility
            {
                get { return _targetButtonVisibility; }
                set
                {
                    _targetButtonVisibility = value;
                    OnPropertyChanged("TargetButtonVisibility");
                }
            }

            public Visibility OptionsVisibility
            {
                get { return _optionsVisibility; }
                set
                {
                    _optionsVisibility = value;
                    OnPropertyChanged("OptionsVisibility");
                }
            }

            public int Height
            {
                get { return _height; }
                set
                {
                    _height = value;
                    OnPropertyChanged("Height");
                }
            }
            public event PropertyChangedEventHandler PropertyChanged;
            private void OnPropertyChanged(string propName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propName));
                }
            }
        }
    }
}
