using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace mdaTool.actionbar
{
    /// <summary>
    /// Schedule tab for monitors: the device clock and the on-device daily power schedule slots (RTC).
    /// </summary>
    public partial class ActionBarDailySchedule : UserControl, INotifyPropertyChanged
    {
        private const int BIGPAGE_WIDTH = 630;
        private const int SMALLPAGE_WIDTH = 320;
        // The device keeps 7 timer slots, numbered 1..7 in the RTC frames.
        private const int SCHEDULE_ITEM_COUNT = 7;
        // Day byte of a slot: bit n is DayOfWeek n (bit 0 Sunday .. bit 6 Saturday), bit 7 enables
        // the slot. A slot with no day is empty.
        private const byte ENABLE_BIT = 0x80;
        private const byte EVERYDAY = 0x7F;
        private const byte WEEKDAY = 0x3E;
        private const byte WEEKEND = 0x41;
        // Hour and minute of a time the slot does not use.
        private const byte NO_TIME = 0xFF;

        private string _deviceName;
        private string _deviceTime;

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set { _deviceName = value; OnPropertyChanged("DeviceName"); }
        }
        public string DeviceModel { get; }
        public string DeviceIP { get; }

        /// <summary>
        /// The device clock as "yyyy/MM/dd HH:mm"; null until it has been read.
        /// </summary>
        public string DeviceTime
        {
            get { return _deviceTime; }
            set { _deviceTime = value; OnPropertyChanged("DeviceTime"); }
        }
        public ObservableCollection<DailyScheduleInfo> ScheduleList { get; } = new ObservableCollection<DailyScheduleInfo>();

        public int ScheduleItemCount
        {
            get { return SCHEDULE_ITEM_COUNT; }
        }

        public ActionBarDailySchedule(string name, string model, string ip)
        {
            InitializeComponent();
            DataContext = this;
            DeviceName = name;
            DeviceModel = model;
            DeviceIP = ip;
        }

        public void InitializeDailyObject(DailyScheduleInfo info)
        {
            info.PowerOn = "n/a";
            info.PowerOff = "n/a";
            info.InputSource = "n/a";
            info.Frequence = "n/a";
            info.IsPowerOn = false;
            info.IsPowerOff = false;
            info.IsEnable = false;
            info.IsEnableChecked = false;
        }

        /// <summary>
        /// Fills the slot from the RTC read reply. A reply too short to hold a slot leaves it as it is.
        /// </summary>
        public void UpdateScheduleInfoObj(byte[] reply, DailyScheduleInfo info)
        {
            if (reply.Length < 12)
            {
                return;
            }
            MdaCommand.Instance.ParseRTCSchedule(reply, DeviceModel, out byte timerSetting, out byte daySetting,
                out string onHour, out string onMinute, out string offHour, out string offMinute, out string input);
            InitializeDailyObject(info);
            byte days = (byte)(daySetting & EVERYDAY);
            if (days == 0)
            {
                return;
            }
            info.PowerOn = FormatTime(onHour, onMinute);
            info.PowerOff = FormatTime(offHour, offMinute);
            info.IsPowerOn = info.PowerOn != "n/a";
            info.IsPowerOff = info.PowerOff != "n/a";
            info.InputSource = input;
            info.IsEnable = (daySetting & ENABLE_BIT) != 0;
            info.IsEnableChecked = info.IsEnable;
            // Days are listed Monday first, as EditOnDeviceDailyScheduling writes them.
            info.Frequence = days == EVERYDAY ? "EveryDay" : days == WEEKDAY ? "Weekday" : days == WEEKEND ? "Weekend" :
                string.Join("/", Enumerable.Range(1, 7).Select(d => (DayOfWeek)(d % 7))
                                           .Where(d => (days & (1 << (int)d)) != 0)
                                           .Select(d => d.ToString().Substring(0, 3)));
        }

        private static string FormatTime(string hour, string minute)
        {
            int h = int.Parse(hour);
            int m = int.Parse(minute);
            return h <= 23 && m <= 59 ? $"{h:00}:{m:00}" : "n/a";
        }

        /// <summary>
        /// The five RTC fields as GetCommand returns them (digits; a year below 100 is in this century).
        /// Fields that do not form a date leave DeviceTime as it is.
        /// </summary>
        public void UpdateDateTime(string year, string month, string day, string hour, string minute)
        {
            try
            {
                int y = int.Parse(year);
                DeviceTime = new DateTime(y < 100 ? 2000 + y : y, int.Parse(month), int.Parse(day),
                                          int.Parse(hour), int.Parse(minute), 0).ToString("yyyy/MM/dd HH:mm");
            }
            catch (Exception)
            {
                Util.Log($"[ActionBarDailySchedule] RTC time not readable: {year}/{month}/{day} {hour}:{minute}");
            }
        }

        /// <summary>
        /// Writes the slot to the device. days is a day list such as "mon/wed" for a custom repeat
        /// (empty: the list in Frequence), or "default" to clear the slot.
        /// </summary>
        public async Task<bool> SendScheduleCommand(DailyScheduleInfo info, byte sequence, string days)
        {
            byte daySetting = 0;
            byte onHour = NO_TIME, onMinute = NO_TIME, offHour = NO_TIME, offMinute = NO_TIME;
            string input = "NoChange";
            if (days != "default")
            {
                daySetting = GetDaySetting(info.Frequence, string.IsNullOrEmpty(days) ? info.Frequence : days);
                if (info.IsEnableChecked)
                {
                    daySetting |= ENABLE_BIT;
                }
                if (info.IsPowerOn)
                {
                    DateTime on = DateTime.Parse(info.PowerOn);
                    onHour = (byte)on.Hour;
                    onMinute = (byte)on.Minute;
                }
                if (info.IsPowerOff)
                {
                    DateTime off = DateTime.Parse(info.PowerOff);
                    offHour = (byte)off.Hour;
                    offMinute = (byte)off.Minute;
                }
                input = info.InputSource;
            }
            return await MdaCommand.Instance.SetRTCSchedule(DeviceModel, sequence, daySetting, onHour, onMinute, offHour, offMinute, input, DeviceIP);
        }

        private static byte GetDaySetting(string frequence, string days)
        {
            // The pane writes "EveryDay"/"Weekday"/"Weekend", the cloud "everyday"/"weekday"/"weekend".
            switch (frequence.ToLower())
            {
                case "everyday":
                    return EVERYDAY;
                case "weekday":
                    return WEEKDAY;
                case "weekend":
                    return WEEKEND;
            }
            string[] names = days.Split('/');
            return (byte)Enum.GetValues<DayOfWeek>()
                             .Where(d => names.Any(n => string.Compare(n, d.ToString().Substring(0, 3), true) == 0))
                             .Sum(d => 1 << (int)d);
        }

        /// <summary>
        /// Sends the slot, then reads it back so the row shows what the device holds.
        /// </summary>
        private async Task SendAndReadBack(DailyScheduleInfo info, string days)
        {
            byte sequence = (byte)(ScheduleList.IndexOf(info) + 1);
            await SendScheduleCommand(info, sequence, days);
            byte[] reply = await MdaCommand.Instance.GetRTCSchedule(DeviceModel, sequence, DeviceIP);
            UpdateScheduleInfoObj(reply, info);
        }

        private async void ButtonEditDeviceTime_Click(object sender, RoutedEventArgs e)
        {
            if (DeviceTime == null)
            {
                return;
            }
            pop.EditDeviceTime editDeviceTime = new pop.EditDeviceTime(this) { Owner = Window.GetWindow(this) };
            if (editDeviceTime.ShowDialog() == true)
            {
                // A 9-byte set frame carries at most three digits, so the year goes as two.
                DateTime time = DateTime.Parse(DeviceTime);
                await MdaCommand.Instance.SetRTCCommand(DeviceModel, "RTC Year", (time.Year % 100).ToString(), DeviceIP);
                await MdaCommand.Instance.SetRTCCommand(DeviceModel, "RTC Month", time.Month.ToString(), DeviceIP);
                await MdaCommand.Instance.SetRTCCommand(DeviceModel, "RTC Day", time.Day.ToString(), DeviceIP);
                await MdaCommand.Instance.SetRTCCommand(DeviceModel, "RTC Hour", time.Hour.ToString(), DeviceIP);
                await MdaCommand.Instance.SetRTCCommand(DeviceModel, "RTC Minute", time.Minute.ToString(), DeviceIP);
            }
        }

        private async void ButtonEditSchedule_Click(object sender, RoutedEventArgs e)
        {
            DailyScheduleInfo info = (DailyScheduleInfo)((Button)sender).DataContext;
            // An empty slot starts with no change of input, so the dialog has a source selected.
            if (info.InputSource == "n/a")
            {
                info.InputSource = "NoChange";
            }
            string[] otherPowerOns = ScheduleList.Where(item => item != info).Select(item => item.PowerOn).ToArray();
            pop.EditOnDeviceDailyScheduling edit = new pop.EditOnDeviceDailyScheduling(DeviceName,
                DeviceTime ?? DateTime.Now.ToString("yyyy/MM/dd HH:mm"), DeviceModel, info, otherPowerOns) { Owner = Window.GetWindow(this) };
            if (edit.ShowDialog() == true)
            {
                await SendAndReadBack(info, "");
            }
        }

        private async void CheckBoxEnable_Click(object sender, RoutedEventArgs e)
        {
            await SendAndReadBack((DailyScheduleInfo)((CheckBox)sender).DataContext, "");
        }

        private async void ButtonResetSchedule_Click(object sender, RoutedEventArgs e)
        {
            DailyScheduleInfo info = (DailyScheduleInfo)((Button)sender).DataContext;
            string message = $"{CultureHelper.Translate("Following_scheduled_task_will_be_removed")}.\r\n\r\n" +
                             $"On({info.PowerOn}), {info.InputSource}, Off({info.PowerOff}), {info.Frequence}";
            pop.Dialog dialog = new pop.Dialog(CultureHelper.Translate("Reset_Scheduled_Task"), message,
                CultureHelper.Translate("BtnYes"), CultureHelper.Translate("BtnCancel"), false);
            if (dialog.ShowDialog() == true)
            {
                await SendAndReadBack(info, "default");
            }
        }

        public void SetBigPage()
        {
            GridDaily.Width = BIGPAGE_WIDTH;
            ColumnInput.Visibility = Visibility.Visible;
            ColumnRepeat.Visibility = Visibility.Visible;
        }

        public void SetSmallPage()
        {
            GridDaily.Width = SMALLPAGE_WIDTH;
            ColumnInput.Visibility = Visibility.Collapsed;
            ColumnRepeat.Visibility = Visibility.Collapsed;
        }
    }
}
