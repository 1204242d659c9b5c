/*
 * Edits one power schedule, a ScheduleInfo, in a modal dialog, and defines that ScheduleInfo type.
 * The constructor copies the info into the controls. The click, text and selection handlers then
 * keep the enabled state of the controls and of the Accept button in step with the user's choices.
 * Accept writes the controls back into the same ScheduleInfo object the caller passed in, so the
 * caller reads the result from its own reference after DialogResult is true. A Frequency of "New"
 * marks a schedule that has not been saved yet, and it switches the dialog into its "add" wording.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using static mdaTool.MainWindow;

namespace mdaTool.pop
{
    /// <summary>
    /// ScheduleDialog.xaml 的互動邏輯
    /// </summary>
    public partial class ScheduleDialog : Window
    {
        /// <summary>
        /// The caller's object, shared by reference; Accept mutates it in place rather than
        /// returning a copy.
        /// </summary>
        private ScheduleInfo _info;
        /// <summary>
        /// Last start date that parsed successfully; TextBoxDate falls back to this value when its
        /// text cannot be parsed.
        /// </summary>
        private DateTime _startDate;

        public ScheduleDialog(ScheduleInfo info)
        {
            InitializeComponent();

            DataContext = this;

            _info = info;

            // The selection is cleared before the items are supplied, so the first real selection
            // comes from SelectedValue below.
            ComboBoxFrequency.SelectedIndex = -1;

            ComboBoxFrequency.ItemsSource = new List<string>() { "Once", "Daily", "Weekly", "Monthly", "Custom" };

            // The "New" sentinel is replaced on the caller's object itself, so it already holds
            // "Once" even if the dialog is then cancelled.
            if (_info.Frequency == "New")
            {
                _info.Frequency = "Once";
                Title = CultureHelper.Translate("Title_Add_schedule_task");
                ButtonAccept.Content = CultureHelper.Translate("BtnAdd");
            }
            else
            {
                Title = CultureHelper.Translate("Edit_schedule_task");
                ButtonAccept.Content = CultureHelper.Translate("BtnSave");
            }

            // With one device this shows just its name; with, say, 3 devices Target is "Multiple"
            // and the label reads "Multiple (3 Devices)".
            LabelTargetContent.Content = (_info.DeviceList.Count == 1) ? _info.Target : _info.Target + string.Format(" ({0} Devices)", _info.DeviceList.Count);
            // The device list button only appears when there is more than one device to list.
            ButtonTargetDeviceList.Visibility = (_info.DeviceList.Count == 1) ? Visibility.Collapsed : Visibility.Visible;

            CheckBoxPowerOn.IsChecked = _info.IsPowerOnChecked;
            LabelPowerOn.IsEnabled = _info.IsPowerOnChecked;
            DateTimeUpDownPowerOn.IsEnabled = _info.IsPowerOnChecked;
            DateTimeUpDownPowerOn.Value = _info.PowerOnTime;

            CheckBoxPowerOff.IsChecked = _info.IsPowerOffChecked;
            LabelPowerOff.IsEnabled = _info.IsPowerOffChecked;
            DateTimeUpDownPowerOff.IsEnabled = _info.IsPowerOffChecked;
            DateTimeUpDownPowerOff.Value = _info.PowerOffTime;

            // Setting SelectedValue can raise SelectionChanged, but the Custom controls are also
            // set explicitly just below so the state is right either way.
            ComboBoxFrequency.SelectedValue = _info.Frequency;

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

            // The week number and weekday boxes are always filled in, even when they stay disabled
            // because the frequency is not Custom.
            TextBoxWeekNum.Text = _info.WeekNum.ToString();
            CheckBoxSunday.IsChecked = _info.IsSundayChecked;
            CheckBoxMonday.IsChecked = _info.IsMondayChecked;
            CheckBoxTuesday.IsChecked = _info.IsTuesdayChecked;
            CheckBoxWednesday.IsChecked = _info.IsWednesdayChecked;
            CheckBoxThursday.IsChecked = _info.IsThursdayChecked;
            CheckBoxFriday.IsChecked = _info.IsFridayChecked;
            CheckBoxSaturday.IsChecked = _info.IsSaturdayChecked;

            TextBoxDate.Text = _info.StartDate.ToString("yyyy/MM/dd");
            _startDate = _info.StartDate;

            // The extra tooltips are added only when at least one target device passes Util.IsWPS.
            if (_info.DeviceList.FindAll(x => Util.IsWPS(x.DeviceType)).Count > 0)
            {
                ToolTip TooltipOn = new ToolTip();
                TooltipOn.Content = CultureHelper.Translate("InstaShow_Power_On_Tooltip");
                this.CheckBoxPowerOn.ToolTip = TooltipOn;
                ToolTip TooltipOff = new ToolTip();
                TooltipOff.Content = CultureHelper.Translate("InstaShow_Standby_Tooltip");
                this.CheckBoxPowerOff.ToolTip = TooltipOff;
            }
        }

        /// <summary>
        /// Accept is disabled when both Power On and Standby are unchecked; checking either
        /// one re-enables it while the week number is valid.
        /// </summary>
        private void CheckBoxPowerOn_Click(object sender, RoutedEventArgs e)
        {
            LabelPowerOn.IsEnabled = CheckBoxPowerOn.IsChecked.Value;
            DateTimeUpDownPowerOn.IsEnabled = CheckBoxPowerOn.IsChecked.Value;
            if (CheckBoxPowerOn.IsChecked == false && CheckBoxPowerOff.IsChecked == false)
            {
                ButtonAccept.IsEnabled = false;
            }
            else
            {
                TextBoxWeekNum_TextChanged(TextBoxWeekNum, null);
            }
        }

        /// <summary>
        /// Mirrors CheckBoxPowerOn_Click for the Standby side under the same Accept rule.
        /// </summary>
        private void CheckBoxPowerOff_Click(object sender, RoutedEventArgs e)
        {
            LabelPowerOff.IsEnabled = CheckBoxPowerOff.IsChecked.Value;
            DateTimeUpDownPowerOff.IsEnabled = CheckBoxPowerOff.IsChecked.Value;
            if (CheckBoxPowerOn.IsChecked == false && CheckBoxPowerOff.IsChecked == false)
            {
                ButtonAccept.IsEnabled = false;
            }
            else
            {
                // Reusing the week-number handler re-checks the 1..99 range instead of simply
                // enabling Accept.
                TextBoxWeekNum_TextChanged(TextBoxWeekNum, null);
            }
        }

        /// <summary>
        /// Also called directly with a null event argument, so it reads the text only through
        /// sender. For example "5" enables Accept, while "0", "100", "" or "abc" disable it.
        /// </summary>
        private void TextBoxWeekNum_TextChanged(object sender, TextChangedEventArgs e)
        {
            string text = (sender as TextBox)?.Text;

            int intValue;
            bool success = int.TryParse(text, out intValue) && intValue >= 1 && intValue <= 99;

            ButtonAccept.IsEnabled = success;
        }

        /// <summary>
        /// Only the Custom frequency enables the week number and weekday controls; any other choice
        /// disables them without clearing their values.
        /// </summary>
        private void ComboBoxFrequency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedValue is null while nothing is selected, for instance during setup, and then
            // nothing changes.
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
            }
        }

        /// <summary>
        /// Closes the popup and keeps the text box and _startDate in agreement with the picked
        /// date.
        /// </summary>
        private void CalendarStartDate_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            PopupCalendar.IsOpen = false;
            TextBoxDate.Text = CalendarStartDate.SelectedDate.Value.ToString("yyyy/MM/dd");
            _startDate = DateTime.Parse(TextBoxDate.Text);
        }

        /// <summary>
        /// Parsing is deferred until focus leaves the box; text that is not a date is replaced by
        /// the last good date.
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

        private void ButtonTargetDeviceList_Click(object sender, RoutedEventArgs e)
        {
            // Shows the same DeviceList the schedule targets; the result of that dialog is not
            // read.
            DeviceListDialog pop = new DeviceListDialog(_info.DeviceList);
            pop.ShowDialog();
        }

        /// <summary>
        /// int.Parse depends on Accept being enabled only while the week number is 1..99.
        /// Nothing is accepted while a time picker is empty, because its Value is nullable.
        /// </summary>
        private void ButtonAccept_Click(object sender, RoutedEventArgs e)
        {
            if (!DateTimeUpDownPowerOn.Value.HasValue || !DateTimeUpDownPowerOff.Value.HasValue)
                return;
            // CheckBox values are read with .Value, which relies on these boxes only ever being
            // true or false.
            _info.IsPowerOnChecked = CheckBoxPowerOn.IsChecked.Value;
            _info.PowerOnTime = DateTimeUpDownPowerOn.Value.Value;
            _info.IsPowerOffChecked = CheckBoxPowerOff.IsChecked.Value;
            _info.PowerOffTime = DateTimeUpDownPowerOff.Value.Value;
            _info.Frequency = ComboBoxFrequency.SelectedValue.ToString();
            _info.WeekNum = int.Parse(TextBoxWeekNum.Text);
            _info.IsSundayChecked = CheckBoxSunday.IsChecked.Value;
            _info.IsMondayChecked = CheckBoxMonday.IsChecked.Value;
            _info.IsTuesdayChecked = CheckBoxTuesday.IsChecked.Value;
            _info.IsWednesdayChecked = CheckBoxWednesday.IsChecked.Value;
            _info.IsThursdayChecked = CheckBoxThursday.IsChecked.Value;
            _info.IsFridayChecked = CheckBoxFriday.IsChecked.Value;
            _info.IsSaturdayChecked = CheckBoxSaturday.IsChecked.Value;
            // _startDate is used rather than the box text, so it is the last date accepted by the
            // calendar or by LostFocus.
            _info.StartDate = _startDate;
            DialogResult = true;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }

    /// <summary>
    /// The schedule data passed to and returned from ScheduleDialog. Beyond the dialog's fields, it
    /// also carries colour-mode and calibration values that the dialog neither reads nor writes.
    /// </summary>
    public class ScheduleInfo
    {
        /// <summary>
        /// Only DeviceList is created here; every other property keeps its type default.
        /// </summary>
        public ScheduleInfo()
        {
            DeviceList = new List<DeviceInformation>();
        }

        /// <summary>
        /// Defaults for a new schedule: power on checked at the current time, week number 1, and
        /// Frequency "New", so ScheduleDialog opens in add mode.
        /// </summary>
        public ScheduleInfo(List<DeviceInformation> deviceList)
        {
            DeviceList = deviceList;
            ColorModeList = new List<string>();
            IsPowerOnChecked = true;
            IsPowerOffChecked = false;
            PowerOnTime = DateTime.Now;
            PowerOffTime = DateTime.Now;
            Frequency = "New";
            WeekNum = 1;
            IsSundayChecked = false;
            IsMondayChecked = false;
            IsTuesdayChecked = false;
            IsWednesdayChecked = false;
            IsThursdayChecked = false;
            IsFridayChecked = false;
            IsSaturdayChecked = false;
            StartDate = DateTime.Now;

            // Pre-ticks the current weekday; if the schedule is created on a Wednesday, only
            // IsWednesdayChecked is true.
            switch (DateTime.Now.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    IsSundayChecked = true;
                    break;
                case DayOfWeek.Monday:
                    IsMondayChecked = true;
                    break;
                case DayOfWeek.Tuesday:
                    IsTuesdayChecked = true;
                    break;
                case DayOfWeek.Wednesday:
                    IsWednesdayChecked = true;
                    break;
                case DayOfWeek.Thursday:
                    IsThursdayChecked = true;
                    break;
                case DayOfWeek.Friday:
                    IsFridayChecked = true;
                    break;
                case DayOfWeek.Saturday:
                    IsSaturdayChecked = true;
                    break;
            }
        }

        public List<string> ColorModeList { get; set; }

        public List<DeviceInformation> DeviceList { get; set; }

        /// <summary>
        /// Any count other than one, including an empty list, yields "Multiple".
        /// </summary>
        public string Target
        {
            get
            {
                if (DeviceList.Count == 1)
                {
                    return DeviceList[0].Name;
                }
                return "Multiple";
            }
        }

        public bool IsPowerOnChecked { get; set; }

        public bool IsPowerOffChecked { get; set; }

        public DateTime CalibrationTime { get; set; }

        public DateTime PowerOnTime { get; set; }

        public DateTime PowerOffTime { get; set; }

        public string ColorMode { get; set; }

        public string Frequency { get; set; }

        public Byte[] CalibrationMode { get; set; }

        public Byte[] CalibrationExec { get; set; }

        public int WeekNum { get; set; }

        public bool IsSundayChecked { get; set; }

        public bool IsMondayChecked { get; set; }

        public bool IsTuesdayChecked { get; set; }

        public bool IsWednesdayChecked { get; set; }

        public bool IsThursdayChecked { get; set; }

        public bool IsFridayChecked { get; set; }

        public bool IsSaturdayChecked { get; set; }

        public DateTime StartDate { get; set; }
    }
}
