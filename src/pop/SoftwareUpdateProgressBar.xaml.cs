/*
 * Downloads the installer from the given link into the tool folder and shows its progress. Two
 * guards can cancel the download: a stall watchdog and a network-loss handler. On success it
 * launches the installer through the shell and shuts the application down. On failure or cancel it
 * logs the result and closes the window. The constructor starts the download at once, and that
 * method is async void, so the constructor returns before the download ends.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Timers;

namespace mdaTool.pop
{
    /// <summary>
    /// Interaction logic for SoftwareUpdateProgressBar.xaml
    /// </summary>
    public partial class SoftwareUpdateProgressBar : Window, INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Stores the value and raises PropertyChanged with the calling property's name, supplied
        /// by the compiler. It raises the event even when the value has not changed.
        /// </summary>
        private void OnPropertyChanged<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propName = null)
        {
            field = value;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        private string _version;
        public string Version
        {
            get => _version;
            set
            {
                OnPropertyChanged(ref _version, value);
            }
        }

        private double _progressValue;
        public double ProgressValue
        {
            get => _progressValue;
            set
            {
                OnPropertyChanged(ref _progressValue, value);
            }
        }

        private string _downloadPath = Util.MdaFolderPath + "DMSLocal.exe";
        private const double _timeOutMilliSecond = 3000;
        private string _updatedLink;
        /// <summary>
        /// Stays at the default DateTime until the first progress event. If no progress arrives
        /// before the first timer tick, the gap is far above 3000 ms and the download is cancelled.
        /// </summary>
        private DateTime _lastDownloaded;

        public SoftwareUpdateProgressBar(string version, string updatedLink)
        {
            InitializeComponent();
            DataContext = this;
            Version = $"{CultureHelper.Translate("Sofeware_Newer_version")} : {version} ";
            _updatedLink = updatedLink;
            StartDownLoad();
        }

        private async void StartDownLoad()
        {
            using (var webClient = new WebClient())
            {
                webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadFileCompleted);
                webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgressChanged);

                // The timer ticks every 3000 ms and cancels if no progress has arrived within that
                // span. For example, with the last progress at 4.5 s, the tick at 6 s sees 1500 ms
                // and continues, while the tick at 9 s sees 4500 ms and cancels.
                var _timer = new System.Timers.Timer(_timeOutMilliSecond);
                _timer.Elapsed += new ElapsedEventHandler((s, o) =>
                {
                    if ((DateTime.Now - _lastDownloaded).TotalMilliseconds > _timeOutMilliSecond)
                    {
                        webClient.CancelAsync();
                        _timer.Stop();
                        _timer.Dispose();
                    }
                });
                _timer.Start();

                var networkHandler = new NetworkAvailabilityChangedEventHandler((s, eventArgs) =>
                {
                    if (!eventArgs.IsAvailable)
                    {
                        Util.Log("Internet is not Available when downloading");
                        webClient.CancelAsync();
                        // The network event comes off the UI thread, so the dialog is created
                        // through the dispatcher.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            new Dialog(CultureHelper.Translate("No_Internet_Connection"), $"{CultureHelper.Translate("This_operation_requires_internet_connection")}.\n\n{CultureHelper.Translate("Please_check_your_network_condition_and_try_again")}.").Show();
                        }));
                    }
                });
                NetworkChange.NetworkAvailabilityChanged += networkHandler;

                var decodedLink = HttpUtility.UrlDecode(_updatedLink);
                // Turns the outcome into a string: null on success, the exception text on a fault,
                // and "DownloadIsCanceled" when either guard cancelled.
                var resultString = await webClient.DownloadFileTaskAsync(new Uri(decodedLink), _downloadPath).ContinueWith(task =>
                {
                    if (!task.IsCanceled)
                    {
                        return task.Exception?.ToString();
                    }
                    return "DownloadIsCanceled";
                });
                // Removing the handler stops later network changes from cancelling or opening the
                // dialog after the download has ended.
                NetworkChange.NetworkAvailabilityChanged -= networkHandler;

                // Only a null result counts as success.
                if (resultString == null)
                {
                    // The shell runs the installer, so it can ask for elevation.
                    Process.Start(new ProcessStartInfo(_downloadPath) { UseShellExecute = true });
                    Application.Current.Shutdown();
                }
                else
                {
                    Util.Log($"Download failed : {resultString}");
                    Close();
                }
            }
        }

        /// <summary>
        /// Completion is handled through the awaited task, so this handler does nothing.
        /// </summary>
        private void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
        }

        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Each progress event refreshes the stall timestamp that the timer checks and pushes
            // the percentage, 0 to 100, to the bound value.
            _lastDownloaded = DateTime.Now;
            ProgressValue = e.ProgressPercentage;
        }
    }
}
