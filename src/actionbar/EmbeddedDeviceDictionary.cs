/*
 * Groups a key with its collection of device records and a flag for whether the group is the last
 * one, as a bindable model. Each setter stores the value and then raises PropertyChanged under the
 * property's own name. The constructor assigns all three values through those setters.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;


namespace mdaTool.actionbar
{
    /// <summary>付配情報変更</summary>
    public class EmbeddedDeviceDictionary : INotifyPropertyChanged
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="key">key</param>
        /// <param name="devices">デバイス名</param>
        /// <param name="isLast">最後か</param>
        public EmbeddedDeviceDictionary(string key, ObservableCollection<MainWindow.DeviceInformation> devices, bool isLast)
        {
            // Assigning through the setters raises PropertyChanged during construction, but no
            // handler can be attached yet, so nothing is notified.
            Key = key;
            // Replaces the empty collection created by the field initializer; a null argument is
            // stored as given.
            Devices = devices;
            IsLast = isLast;
        }

        /// <summary>変更通知イベント</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 変化のあったプロパティの名称からPropertyChangedイベントを発行する
        /// プロパティの値を代入する処理の後に呼ぶことで変更通知が行われる
        /// </summary>
        /// <param name="propName">プロパティ名</param>
        public void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>キー(デバイス毎)</summary>
        private string _key = string.Empty;
        /// <summary>キー(デバイス毎)</summary>
        public string Key
        {
            get => _key;
            set
            {
                _key = value;
                OnPropertyChanged("Key");
            }
        }

        /// <summary>デバイス情報</summary>
        private ObservableCollection<MainWindow.DeviceInformation> _devices =
            new ObservableCollection<MainWindow.DeviceInformation>();
        /// <summary>デバイス情報</summary>
        public ObservableCollection<MainWindow.DeviceInformation> Devices
        {
            get => _devices;
            set
            {
                // Only swapping the whole collection is reported here; adding or removing items is
                // reported by the ObservableCollection itself.
                _devices = value;
                OnPropertyChanged("Devices");
            }
        }

        /// <summary>最後のデバイス名かどうか</summary>
        private bool _isLast;
        /// <summary>最後のデバイス名かどうか</summary>
        public bool IsLast
        {
            get => _isLast;
            set
            {
                // No other code in this class sets or checks IsLast; the constructor argument
                // decides it.
                _isLast = value;
                OnPropertyChanged("IsLast");
            }
        }
    }
}
