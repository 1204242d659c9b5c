// Schedule tab for monitors: the device clock and the on-device daily power schedule slots (RTC).
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace mdaTool.actionbar
{
    public partial class ActionBarDailySchedule : UserControl
    {
        public string DeviceName { get; set; }
        public string DeviceModel { get; }
        public string DeviceIP { get; }
        public string DeviceTime { get; set; }
        public ObservableCollection<DailyScheduleInfo> ScheduleList { get; } = new ObservableCollection<DailyScheduleInfo>();

        public int ScheduleItemCount
        {
            get { throw new NotImplementedException("issue 5"); }
        }

        public ActionBarDailySchedule(string name, string model, string ip)
        {
            InitializeComponent();
            DeviceName = name;
            DeviceModel = model;
            DeviceIP = ip;
        }

        public void InitializeDailyObject(DailyScheduleInfo info)
        {
            throw new NotImplementedException("issue 5");
        }

        public void UpdateScheduleInfoObj(byte[] reply, DailyScheduleInfo info)
        {
            throw new NotImplementedException("issue 5");
        }

        public void UpdateDateTime(string year, string month, string day, string hour, string minute)
        {
            throw new NotImplementedException("issue 5");
        }

        public Task<bool> SendScheduleCommand(DailyScheduleInfo info, byte sequence, string days)
        {
            throw new NotImplementedException("issue 5");
        }

        public void SetBigPage()
        {
            throw new NotImplementedException("issue 5");
        }

        public void SetSmallPage()
        {
            throw new NotImplementedException("issue 5");
        }
    }
}
