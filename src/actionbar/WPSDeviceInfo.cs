/*
 * Holds one WPS OTA result row as a bindable model: receiver names, target version, a count,
 * result text, an expand flag and the current version. Each settable property stores its value and
 * then raises PropertyChanged under its own name. RxIPs maps receiver names to IPs but is a
 * get-only dictionary with no notifications. IsStatusUnknown is computed from OtaVersion.
 */
using System.ComponentModel;

namespace mdaTool.actionbar
{
    /// <summary>WPS更新後のWPSデバイス情報</summary>
    public class WPSDeviceInfo : INotifyPropertyChanged
    {
        /// <summary>プロパティ変更通知イベント</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 変化のあったプロパティの名称からPropertyChangedイベントを発行する
        /// プロパティの値を代入する処理の後に呼ぶことで変更通知が行われる
        /// </summary>
        /// <param name="propName"></param>
        public void OnPropertyChanged(string propName)
        {
            // When no handler is attached, the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>RXのデバイス名リスト</summary>
        private string _rxNameList = string.Empty;
        /// <summary>RXのデバイス名リスト</summary>
        public string RxNameList
        {
            get
            {
                return _rxNameList;
            }
            set
            {
                _rxNameList = value;
                // RxNameList is one string, and this class does nothing to keep it matched with
                // the keys in RxIPs; callers must keep the two in step.
                OnPropertyChanged("RxNameList");
            }
        }

        /// <summary>
        /// The IP of each receiver in RxNameList, by name: the update command goes to the IP.
        /// </summary>
        public Dictionary<string, string> RxIPs { get; } = new Dictionary<string, string>();

        /// <summary>OTA実行対象バージョン</summary>
        private string _otaVersion = string.Empty;
        /// <summary>OTA実行対象バージョン</summary>
        public string OtaVersion
        {
            get
            {
                return _otaVersion;
            }
            set
            {
                _otaVersion = value;
                // This raises only OtaVersion, not IsStatusUnknown, so a binding on the flag is
                // not refreshed when the version changes.
                OnPropertyChanged("OtaVersion");
            }
        }
        
        /// <summary>OTA結果数量(Failの場合もカウント</summary>
        private int _sameFWRxCount;
        /// <summary>OTA結果数量(Failの場合もカウント</summary>
        public int SameFWRxCount
        {
            get
            {
                return _sameFWRxCount;
            }
            set
            {
                // Stored without a range check, so negative values are kept as given.
                _sameFWRxCount = value;
                OnPropertyChanged("SameFWRxCount");
            }
        }

        /// <summary>OTA結果情報</summary>
        private string _description;
        /// <summary>OTA結果情報</summary>
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }
        /// <summary>OTA結果 OTA_UNKNOWN 判断用フラグ</summary>
        public bool IsStatusUnknown
        {
            // Plain string equality is ordinal and case-sensitive, so "[Status unknown]" gives
            // true and "[status unknown]" gives false.
            get { return (OtaVersion == "[Status unknown]") ? true : false; }
        }

        /// <summary>OTA結果確認項目の表示選択を示すフラグ</summary>
        private bool _isExpand = true;
        /// <summary>OTA結果確認項目の表示選択を示すフラグ</summary>
        public bool IsExpand
        {
            get { return _isExpand; }
            set
            {
                // Starts true, so a new row begins expanded until the flag is cleared.
                _isExpand = value;
                OnPropertyChanged("IsExpand");
            }
        }

        /// <summary>現在の設定バージョン</summary>
        private string _currentVersion;
        /// <summary>現在の設定バージョン</summary>
        public string CurrentVersion
        {
            get { return _currentVersion; }
            set
            {
                // CurrentVersion and _description start as null, unlike the other strings here,
                // which start empty.
                _currentVersion = value;
                OnPropertyChanged("CurrentVersion");
            }
        }
    }
}
