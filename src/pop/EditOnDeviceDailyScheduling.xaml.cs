/*
 * A dialog for editing one DailyScheduleInfo: power-on and power-off times, an input source, and a
 * weekday repeat rule. The constructor fills the controls from the info, treating "n/a" as unset,
 * and builds the input list from the model's "Video Source" values. It also decodes Frequence into
 * day checkboxes. Changing the repeat combo resets those checkboxes, and CheckBtnIsEnable keeps
 * Save enabled only while at least one power action and one day are ticked. Save writes every
 * field back into the same info object and then asks whether to enable the task at once.
 */
using mdaTool.actionbar;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace mdaTool.pop
{
    /// <summary>
    /// EditOnDeviceDailyScheduling.xaml 的互動邏輯
    /// </summary>
    public partial class EditOnDeviceDailyScheduling : Window
    {
        /// <summary>
        /// Slots 1 to 6 hold Monday to Saturday by their DayOfWeek number, and slot 7 holds Sunday.
        /// Slot 0 stays null.
        /// </summary>
        private CheckBox[] CheckBoxes { get; } = new CheckBox[8];
        private DailyScheduleInfo ScheduleInfo { get; }

        private string[] PowerOns { get; }

        public EditOnDeviceDailyScheduling(string deviceName, string deviceTime, string deviceModel, DailyScheduleInfo scheduleInfo, string[] otherPowerOns)
        {
            InitializeComponent();
            this.DataContext = this;

            this.LabelDeviceFieldName.Content = deviceName;
            // "n/a" marks an unset time. The picker then starts at deviceTime, and its checkbox
            // below starts unticked.
            this.DateTimeUpDownPowerOn.Value = DateTime.Parse(scheduleInfo.PowerOn.Equals("n/a") ? deviceTime : scheduleInfo.PowerOn);
            this.DateTimeUpDownPowerOff.Value = DateTime.Parse(scheduleInfo.PowerOff.Equals("n/a") ? deviceTime : scheduleInfo.PowerOff);
            this.CheckBoxPowerOn.IsChecked = scheduleInfo.PowerOn.Equals("n/a") ? false : true;
            this.CheckBoxPowerOff.IsChecked = scheduleInfo.PowerOff.Equals("n/a") ? false : true;

            // This reads the first device in the model's response, the first function named "Video
            // Source", and the discrete names of its first value. ElementAt(0) throws if the model
            // has no such function.
            var input_list = MdaCommand.Instance.models[deviceModel].response.devices[0].functions
                                                                  .Where(item => item.function_name == "Video Source")
                                                                  .ElementAt(0).values[0].value_discrete
                                                                  .Select(item => item.value_discrete_name).ToList();
            // "NoChange" takes index 0, which shifts every source name down by one.
            input_list.Insert(0, "NoChange");
            this.ComboBoxInputSource.ItemsSource = input_list;
            // IndexOf gives -1 when the stored source is not listed, which leaves nothing
            // selected. Save then keeps the old InputSource.
            this.ComboBoxInputSource.SelectedIndex = input_list.IndexOf(scheduleInfo.InputSource);

            // GetHashCode on an enum value returns its underlying number, so Monday maps to 1 and
            // Saturday to 6.
            CheckBoxes[DayOfWeek.Monday.GetHashCode()] = this.CheckBoxMonday;
            CheckBoxes[DayOfWeek.Tuesday.GetHashCode()] = this.CheckBoxTuesday;
            CheckBoxes[DayOfWeek.Wednesday.GetHashCode()] = this.CheckBoxWednesday;
            CheckBoxes[DayOfWeek.Thursday.GetHashCode()] = this.CheckBoxThursday;
            CheckBoxes[DayOfWeek.Friday.GetHashCode()] = this.CheckBoxFriday;
            CheckBoxes[DayOfWeek.Saturday.GetHashCode()] = this.CheckBoxSaturday;
            // DayOfWeek.Sunday is 0, so it is placed at 7 by hand. This keeps the weekend
            // contiguous at 6 to 7.
            CheckBoxes[7] = this.CheckBoxSunday;

            string[] days = { "EveryDay", "Weekday", "Weekend", "Custom day" };
            // The combo items are assumed to follow this order. Any Frequence outside the first
            // three names, including "n/a", selects index 3. Setting the index can run
            // ComboBoxRepeat_SelectionChanged, which clears every day box. The custom days must
            // therefore be ticked after this line.
            this.ComboBoxRepeat.SelectedIndex = !days.Contains(scheduleInfo.Frequence) ? 3 : Array.IndexOf(days, scheduleInfo.Frequence);
            if (!days.Contains(scheduleInfo.Frequence) && !scheduleInfo.Frequence.Equals("n/a"))
            {
                // Index 0 is empty so that indices 1 to 7 ("Mon" to "Sun") line up with
                // CheckBoxes.
                string[] dayOfWeek = { "", DayOfWeek.Monday.ToString().Substring(0, 3), DayOfWeek.Tuesday.ToString().Substring(0, 3),
                                       DayOfWeek.Wednesday.ToString().Substring(0, 3), DayOfWeek.Thursday.ToString().Substring(0, 3),
                                       DayOfWeek.Friday.ToString().Substring(0, 3), DayOfWeek.Saturday.ToString().Substring(0, 3),
                                       DayOfWeek.Sunday.ToString().Substring(0, 3)};
                string[] day = scheduleInfo.Frequence.Split('/');
                // For example, "Mon/Wed/Sun" splits into three tokens that match indices 1, 3 and
                // 7, so those boxes are ticked.
                foreach (int i in dayOfWeek.Select((item, index) => day.Contains(item) ? index : -1).Where(i => i != -1).ToArray())
                    CheckBoxes[i].IsChecked = true;
            }

            this.ScheduleInfo = scheduleInfo;
            this.PowerOns = otherPowerOns;
            // Run once so that the Save button matches the loaded state before any user input.
            CheckBtnIsEnable();
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is saved while a ticked time is empty, because its Value is nullable.
            if ((this.CheckBoxPowerOn.IsChecked == true && !this.DateTimeUpDownPowerOn.Value.HasValue) || (this.CheckBoxPowerOff.IsChecked == true && !this.DateTimeUpDownPowerOff.Value.HasValue))
                return;
            this.ScheduleInfo.IsPowerOn = (bool)this.CheckBoxPowerOn.IsChecked;
            // The picker value is formatted, re-parsed and cut to 24-hour HH:mm, so 7:30 PM is
            // stored as "19:30". An unticked action is stored as "n/a".
            this.ScheduleInfo.PowerOn = this.ScheduleInfo.IsPowerOn ? DateTime.Parse(this.DateTimeUpDownPowerOn.Value.ToString()).ToString("HH:mm") : "n/a";
            this.ScheduleInfo.IsPowerOff = (bool)this.CheckBoxPowerOff.IsChecked;
            this.ScheduleInfo.PowerOff = this.ScheduleInfo.IsPowerOff ? DateTime.Parse(this.DateTimeUpDownPowerOff.Value.ToString()).ToString("HH:mm") : "n/a";
            this.ScheduleInfo.InputSource = this.ComboBoxInputSource.SelectedValue?.ToString() ?? this.ScheduleInfo.InputSource;
            // The combo item's Name is stored, such as "EveryDay" or "Weekend". "Custom_day" is
            // replaced just below by the actual day list.
            this.ScheduleInfo.Frequence = (this.ComboBoxRepeat.SelectedItem as ComboBoxItem).Name;

            string[] dayOfWeek = { "", DayOfWeek.Monday.ToString().Substring(0, 3), DayOfWeek.Tuesday.ToString().Substring(0, 3),
                                   DayOfWeek.Wednesday.ToString().Substring(0, 3), DayOfWeek.Thursday.ToString().Substring(0, 3),
                                   DayOfWeek.Friday.ToString().Substring(0, 3), DayOfWeek.Saturday.ToString().Substring(0, 3),
                                   DayOfWeek.Sunday.ToString().Substring(0, 3)};
            if ((this.ComboBoxRepeat.SelectedItem as ComboBoxItem).Name.Equals("Custom_day"))
            {
                this.ScheduleInfo.Frequence = "";
                // Ticked indices come out in ascending order, and the null slot 0 is skipped.
                // Ticking Monday, Friday and Sunday gives 1, 5 and 7, which becomes "Mon/Fri/Sun".
                int[] days = CheckBoxes.Select((item, index) => item != null && (bool)item.IsChecked ? index : -1).Where(i => i != -1).ToArray();
                // The counter puts "/" only between names, never before the first.
                int day_count = 0;
                foreach (int i in days)
                    this.ScheduleInfo.Frequence += (day_count++ == 0 ? "" : "/") + dayOfWeek[i];
            }

            string title;
            string message;
            title = CultureHelper.Translate("Enable_Task_Now");
            message = $"{CultureHelper.Translate("Do_you_want_to_enable_the_scheduled_task_right_away")}?\n" +
                      $"On({this.ScheduleInfo.PowerOn}), {this.ScheduleInfo.InputSource}, Off({this.ScheduleInfo.PowerOff}), {this.ScheduleInfo.Frequence}\n\n" +
                      $"{CultureHelper.Translate("the_task_is_already_saved")}";


            Dialog dialog = new Dialog(title, message, CultureHelper.Translate("BtnYes"), CultureHelper.Translate("BtnNo"), false);
            dialog.ShowDialog();
            // For a window opened with ShowDialog, setting DialogResult to true closes it. The
            // edit therefore counts as saved whether the answer is Yes or No, and only Yes also
            // sets IsEnableChecked.
            this.DialogResult = true;
            if (dialog.DialogResult == true)
            {
                this.ScheduleInfo.IsEnableChecked = true;
                this.Close();
            }
        }


        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void ComboBoxRepeat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 組件還沒 Load 完，直接離開
            if (CheckBoxes.All(item => item == null)) return;

            string now_time = (this.ComboBoxRepeat.SelectedItem as ComboBoxItem).Name;
            // All seven boxes are first cleared and locked. Each preset then ticks its own range,
            // for example Weekday ticks 1 to 5. Only Custom_day unlocks the boxes, and they start
            // empty.
            for (int i = 1; i <= 7; i++)
            {
                CheckBoxes[i].IsEnabled = false;
                CheckBoxes[i].IsChecked = false;
            }

            switch (now_time)
            {
                case "EveryDay":
                    for (int i = 1; i <= 7; i++)
                        CheckBoxes[i].IsChecked = true;
                    break;
                case "Weekday":
                    for (int i = 1; i <= 5; i++)
                        CheckBoxes[i].IsChecked = true;
                    break;
                case "Weekend":
                    for (int i = 6; i <= 7; i++)
                        CheckBoxes[i].IsChecked = true;
                    break;
                case "Custom_day":
                    for (int i = 1; i <= 7; i++)
                    {
                        CheckBoxes[i].IsChecked = false;
                        CheckBoxes[i].IsEnabled = true;
                    }
                    break;
            }
            // The ticked days have just changed, so the Save button's state is worked out again.
            CheckBtnIsEnable();
        }

        private void CheckBtnIsEnable_Click(object sender, RoutedEventArgs e)
        {
            CheckBtnIsEnable();
        }

        private void CheckBtnIsEnable()
        {
            // Save needs at least one power action and at least one ticked day. The input source
            // is not checked.
            bool power_inputsource_frequence = (bool)this.CheckBoxPowerOn.IsChecked || (bool)CheckBoxPowerOff.IsChecked;
            // The ?. operator skips the null slot 0.
            bool day_of_week = CheckBoxes.Any(item => item?.IsChecked == true);

            this.ButtonSave.IsEnabled = power_inputsource_frequence && day_of_week;
        }
    }
}
