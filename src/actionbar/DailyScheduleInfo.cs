using System.ComponentModel;

namespace mdaTool.actionbar
{
    /// <summary>
    /// One on-device daily schedule slot of a monitor: power-on/off times, input source, repeat and enable state.
    /// Times are "HH:mm", or "n/a" when the slot does not use them. Frequence is "EveryDay",
    /// "Weekday", "Weekend", a day list such as "Mon/Wed", or "n/a" for an empty slot.
    /// </summary>
    public class DailyScheduleInfo : INotifyPropertyChanged
    {
        private string _powerOn;
        private string _powerOff;
        private string _inputSource;
        private string _frequence;
        private bool _isEnable;
        private bool _isEnableChecked;

        public string PowerOn
        {
            get { return _powerOn; }
            set { _powerOn = value; OnPropertyChanged("PowerOn"); }
        }

        public string PowerOff
        {
            get { return _powerOff; }
            set { _powerOff = value; OnPropertyChanged("PowerOff"); }
        }

        public string InputSource
        {
            get { return _inputSource; }
            set { _inputSource = value; OnPropertyChanged("InputSource"); }
        }

        public string Frequence
        {
            get { return _frequence; }
            set { _frequence = value; OnPropertyChanged("Frequence"); }
        }

        public bool IsPowerOn { get; set; }
        public bool IsPowerOff { get; set; }

        /// <summary>The slot is enabled on the device.</summary>
        public bool IsEnable
        {
            get { return _isEnable; }
            set { _isEnable = value; OnPropertyChanged("IsEnable"); }
        }

        /// <summary>The user or the cloud asks to enable the slot.</summary>
        public bool IsEnableChecked
        {
            get { return _isEnableChecked; }
            set { _isEnableChecked = value; OnPropertyChanged("IsEnableChecked"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
