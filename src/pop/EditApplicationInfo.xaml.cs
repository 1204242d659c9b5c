/*
 * Shows an application's name, description and version and lets the user edit the first two.
 * Display properties read straight from the passed record, while EditAppName and EditDescription
 * hold working copies for the edit fields; IsEdit switches between viewing and editing. Opening
 * with from "menu" starts in edit mode and makes cancel close the window. Saving rejects a changed
 * name already in nameList, then writes both copies into the record object and sets DialogResult
 * true, so the caller sees the changes through its own reference.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace mdaTool.pop
{
    /// <summary>
    /// EditApplicationInfo.xaml
    /// </summary>
    public partial class EditApplicationInfo : Window, System.ComponentModel.INotifyPropertyChanged
    {
        private bool isEdit = false;
        private readonly actionbar.APPInfoSetting.APPInfo _aPPInfo;
        private List<string> nameList = new List<string>();
        private string _editAppName;
        private string _editDescription;
        /// <summary>
        /// Only compared with "menu"; any other value, including this default, makes cancel return
        /// to view mode.
        /// </summary>
        private string from = "button";
        public bool IsEdit
        {
            get { return isEdit; }
            set
            {
                isEdit = value;
                OnPropertyChanged("IsEdit");
            }
        }

        public string DisplayAppName
        {
            get { return _aPPInfo.AppName; }
        }

        public string EditAppName
        {
            get { return _editAppName; }
            set
            {
                _editAppName = value;
                OnPropertyChanged("EditAppName");
            }
        }

        public string DisplayDescription
        {
            get { return _aPPInfo.Description; }
        }

        public string EditDescription
        {
            get { return _editDescription; }
            set
            {
                _editDescription = value;
                OnPropertyChanged("EditDescription");
            }
        }

        public string Version
        {
            get { return _aPPInfo.Version; }
            set
            {
                _aPPInfo.Version = value;
                OnPropertyChanged("Version");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Leaves from as "button" and the working copies unset; EditBtn_Click fills them before
        /// editing starts.
        /// </summary>
        public EditApplicationInfo(actionbar.APPInfoSetting.APPInfo aPPInfo, List<string> appNameList)
        {
            _aPPInfo = aPPInfo;
            InitializeComponent();
            DataContext = this;
            nameList = appNameList;
        }

        /// <summary>
        /// Without a name list, nameList stays empty and SaveBtn_Click cannot report duplicates.
        /// </summary>
        public EditApplicationInfo(actionbar.APPInfoSetting.APPInfo aPPInfo, string from)
        {
            _aPPInfo = aPPInfo;
            InitializeComponent();
            DataContext = this;
            this.from = from;
            EditAppName = DisplayAppName;
            EditDescription = DisplayDescription;
            IsEdit = from == "menu" ? true : false;
        }

        public EditApplicationInfo(actionbar.APPInfoSetting.APPInfo aPPInfo, string from, List<string> appNameList)
        {
            _aPPInfo = aPPInfo;
            InitializeComponent();
            DataContext = this;
            this.from = from;
            EditAppName = DisplayAppName;
            EditDescription = DisplayDescription;
            IsEdit = from == "menu" ? true : false;
            nameList = appNameList;
        }

        /// <summary>
        /// Recopies from the record, dropping any unsaved edits left from an earlier edit session.
        /// </summary>
        private void EditBtn_Click(object sender, RoutedEventArgs e)
        {
            EditAppName = DisplayAppName;
            EditDescription = DisplayDescription;
            IsEdit = true;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            if (from == "menu")
            {
                from = "button";
                Close();
            }
            else
                IsEdit = false;
        }

        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            // Keeping the current name passes even if it is in the list: with record "Foo" and
            // list ["Foo","Bar"], "Foo" saves, but "Bar" shows the warning and keeps the window
            // open.
            if (_aPPInfo.AppName != EditAppName && nameList.Contains(EditAppName))
            {
                Dialog dialog = new Dialog(CultureHelper.Translate("Title_Duplicated_Name"), CultureHelper.Translate("Duplicated_Name_Message"));
                dialog.ShowDialog();
                return;
            }
            _aPPInfo.AppName = EditAppName;
            _aPPInfo.Description = EditDescription;
            DialogResult = true;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void EditAppNameBox_KeyUp(object sender, RoutedEventArgs e)
        {
            // Only KeyUp updates this, so the save button follows what the user types in the name
            // box.
            SaveBtn.IsEnabled = EditAppNameBox.Text == "" ? false : true;
        }
    }
}
