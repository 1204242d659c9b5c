/*
 * Declares a contract for loading update files asynchronously, building three observable device
 * lists and running Execute, with property-change notification.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;

namespace mdaTool
{
    internal interface IFirmwareUpdater : INotifyPropertyChanged
    {
        Task GetUpdateFiles(ProjectorsDictionary projectorsDictionary);
        /// <summary>
        /// ObservableCollection results let a bound view follow later additions or removals.
        /// </summary>
        ObservableCollection<MainWindow.DeviceInformation> BuildAvailableDeviceList();
        ObservableCollection<MainWindow.DeviceInformation> BuildLatestDeviceList();
        ObservableCollection<MainWindow.DeviceInformation> BuildUnavailableDeviceList();
        void Execute();

    }
}
