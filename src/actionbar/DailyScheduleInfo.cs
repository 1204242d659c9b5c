// One on-device daily schedule slot of a monitor: power-on/off times, input source, repeat and enable state.
namespace mdaTool.actionbar
{
    public class DailyScheduleInfo
    {
        public string PowerOn { get; set; }
        public string PowerOff { get; set; }
        public string InputSource { get; set; }
        public string Frequence { get; set; }
        public bool IsPowerOn { get; set; }
        public bool IsPowerOff { get; set; }
        public bool IsEnable { get; set; }
        public bool IsEnableChecked { get; set; }
    }
}
