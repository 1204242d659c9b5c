/*
 * A dialog for changing a schedule's device clock. The constructor splits the schedule's
 * DeviceTime string into a selected calendar day and a time-picker value. Save writes the date box
 * text plus the picker time back into the same schedule object and closes with DialogResult true.
 * Cancel closes with false and leaves the schedule unchanged.
 */
using mdaTool.actionbar;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;

namespace mdaTool.pop
{
    /// <summary>
    /// EditDeviceTime.xaml 的互動邏輯
    /// </summary>
    public partial class EditDeviceTime : Window
    {
        private ActionBarDailySchedule Schedule { get; }

        public EditDeviceTime()
        {
            InitializeComponent();
            this.DataContext = this;
        }
        public EditDeviceTime(ActionBarDailySchedule schedule)
        {
            InitializeComponent();
            this.DataContext = this;

            Schedule = schedule;
            LabelDeviceName.Content = schedule.DeviceName;
            // DateTime.Parse throws if DeviceTime is not a parseable date-time, so the dialog
            // cannot be built from such a schedule.
            System.DateTime time = System.DateTime.Parse(schedule.DeviceTime);

            this.CalendarOnDevice.DisplayDate = time;
            // A new DateTime made only from year, month and day drops the time, so the calendar
            // marks the whole day.
            this.CalendarOnDevice.SelectedDates.Add(new System.DateTime(time.Year, time.Month, time.Day));
            this.TextBoxTimeOnDevice.Value = time;
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            string date = this.TextBoxDate.Text;
            // Only the time is normalised to 24-hour HH:mm, so a picker showing 3:05 PM gives
            // "15:05". The date text is used exactly as typed.
            string time = System.DateTime.Parse(this.TextBoxTimeOnDevice.Text).ToString("HH:mm");
            Schedule.DeviceTime = $"{date} {time}";
            this.DialogResult = true;
            this.Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void CalendarOnDevice_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            // While the calendar keeps mouse capture after a click, the next click on another
            // control goes to the calendar instead. Releasing capture here lets that click reach
            // its target.
            if (Mouse.Captured is Calendar || Mouse.Captured is System.Windows.Controls.Primitives.CalendarItem)
            {
                Mouse.Capture(null);
            }
        }
    }
}
