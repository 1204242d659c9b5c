/*
 * Pairs one device record with an OTA version string as a bindable model. The device record comes
 * in through the constructor, and both properties raise PropertyChanged when set, so the version
 * can be filled in later and the UI updated.
 */
using System.ComponentModel;

namespace mdaTool.actionbar
{
    /// <summary>埋め込みOTAバーションクラス</summary>
    public class EmbeddedDeviceInfo : INotifyPropertyChanged
    {
        /// <summary>コンストラクタ</summary>
        public EmbeddedDeviceInfo(MainWindow.DeviceInformation deviceInfo)
        {
            // Goes through the setter, so the event fires before any handler can be attached; a
            // null record is stored as given.
            DeviceInfo = deviceInfo;
        }
        /// <summary>変更通知イベント</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 変化のあったプロパティの名称からPropertyChangedイベントを発行する
        /// プロパティの値を代入する処理の後に呼ぶことで変更通知が行われる
        /// </summary>
        /// <param name="propName"></param>
        public void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>新バージョン</summary>
        private string _otaVersion = string.Empty;
        /// <summary>新バージョン</summary>
        public string OtaVersion
        {
            get
            {
                return _otaVersion;
            }
            set
            {
                // Starts as an empty string, not null, so bindings show nothing until a version is
                // set.
                _otaVersion = value;
                OnPropertyChanged("OtaVersion");
            }
        }

        /// <summary>デバイス情報</summary>
        private MainWindow.DeviceInformation _deviceInfo;
        /// <summary>デバイス情報</summary>
        public MainWindow.DeviceInformation DeviceInfo
        {
            get
            {
                return _deviceInfo;
            }
            set
            {
                _deviceInfo = value;
                OnPropertyChanged("DeviceInfo");
            }
        }
    }
}
