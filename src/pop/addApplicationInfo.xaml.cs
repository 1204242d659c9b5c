/*
 * Shows a dialog over an APPInfo and exposes its file name, name, description and version as
 * read-only properties bound to the window itself. Confirming copies the description box's text
 * into that same object and sets DialogResult to true. Cancel closes without writing anything.
 */
using static mdaTool.actionbar.APPInfoSetting;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace mdaTool.pop
{
    /// <summary>
    /// Interaction logic for addApplicationInfo.xaml
    /// </summary>
    public partial class AddApplicationInfo : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Only Description is ever written back to this object, in UploadInstallBtn_Click.
        /// </summary>
        readonly APPInfo _aPPInfo;

        public string FileName {
            get { return _aPPInfo.FileName; }
        }

        public string DisplayAppName
        {
            get { return _aPPInfo.AppName; }
        }

        public string DisplayDescription
        {
            get { return _aPPInfo.Description; }
        }

        public string Version
        {
            get { return _aPPInfo.Version; }
        }
        
        private bool isEdit;
        public bool IsEdit
        {
            get { return isEdit; }
            set
            {
                isEdit = value;
                OnPropertyChanged("IsEdit");
            }
        }

        public AddApplicationInfo(APPInfo aPPInfo)
        {
            _aPPInfo = aPPInfo;
            InitializeComponent();
            this.DataContext = this;
            // Set after DataContext so the change raised here reaches bindings that are already
            // attached.
            IsEdit = true;
        }

        private void UploadInstallBtn_Click(object sender, RoutedEventArgs e)
        {
            _aPPInfo.Description = DescriptionField.Text;
            // Setting DialogResult closes a window shown with ShowDialog and returns true to the
            // caller.
            this.DialogResult = true;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false, and the
            // description is left unchanged.
            Close();
        }
    }
}
