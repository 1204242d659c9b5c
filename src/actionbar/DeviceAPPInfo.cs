/*
 * Stores one app that was sent to a device automatically, as a bindable model for the UI.
 * Description, ApplicationName, IsNotInstallationing and InstallProgressMessage raise
 * PropertyChanged through OnPropertyChanged when set. Version, VersionCode, DateModifed, Size and
 * PackageName are plain auto-properties, so later changes to them are not pushed to bindings.
 * ApplicationInfomation is derived from the description and name fields.
 */
using System.ComponentModel;

namespace mdaTool.actionbar
{
    /// <summary>Deviceに自動転送されたAPP情報</summary>
    public class DeviceAPPInfo : INotifyPropertyChanged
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
            // The null-conditional call makes raising the event a no-op when nothing has
            // subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>アプリケーション名</summary>
        private string _applicationName = string.Empty;
        /// <summary>バージョン</summary>
        public string Version { get; set; }
        /// <summary>アプリケーション情報</summary>
        public string ApplicationInfomation
        {
            get
            {
                // Falls back to the name only when the description is exactly the empty string.
                // _description is never initialized, so a new instance returns null here, not the
                // name. This property raises no notification of its own, so a binding on it is not
                // refreshed when Description or ApplicationName changes.
                return ((_description == "") ? _applicationName : _description);
            }
        }
        /// <summary>インストールパケージファイルを特定する</summary>
        public string VersionCode { get; set; }
        /// <summary>日時</summary>
        public string DateModifed { get; set; }
        /// <summary>説明</summary>
        private string _description;
        /// <summary>説明</summary>
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                // The event is raised after the field is stored, so a handler reading Description
                // sees the new value; it fires even when the value is unchanged.
                OnPropertyChanged("Description");
            }
        }
        /// <summary>ファイルサイズ</summary>
        public string Size { get; set; }
        /// <summary>インストールパケージファイルのファイル名に使用パッケージ名</summary>
        public string PackageName { get; set; }
        /// <summary>アプリケーション名</summary>
        public string ApplicationName
        {
            get { return _applicationName; }
            set
            {
                _applicationName = value;
                OnPropertyChanged("ApplicationName");
            }
        }
        /// <summary>インストール状態</summary>
        private bool _isNotInstallationing = true;
        /// <summary>インストール状態</summary>
        public bool IsNotInstallationing
        {
            get { return _isNotInstallationing; }
            set 
            {
                // Starts true, meaning no install is running; setting it false notifies bindings
                // that depend on this flag.
                _isNotInstallationing = value;
                OnPropertyChanged("IsNotInstallationing");
            }
        }
        /// <summary>インストール状態メッセージ</summary>
        private string _installProgressMessage;
        /// <summary>インストール状態メッセージ</summary>
        public string InstallProgressMessage
        {
            get { return _installProgressMessage; }
            set
            {
                _installProgressMessage = value;
                OnPropertyChanged("InstallProgressMessage");
            }
        }
    }
}
