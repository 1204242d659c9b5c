/*
 * Lets the user pick the interface language from ConfigSetting's supported list, applying each
 * choice at once through CultureHelper so the open UI previews it. The choice is saved to settings
 * only on OK, and Cancel restores the culture that was active when the window opened. An
 * auto-setting checkbox selects the language matching the Windows user default locale, or English
 * when there is no match.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

namespace mdaTool.pop
{
    /// <summary>
    /// LanguageSetting.xaml 的互動邏輯
    /// </summary>
    public partial class LanguageSetting : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Win32 call returning the user default locale identifier, which SetSystemLanguage
        /// converts to a culture name.
        /// </summary>
        [DllImport("kernel32.dll")]
        extern static int GetUserDefaultLCID();
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        public string LanguageTitle
        {
            get { return CultureHelper.Translate("Auto_Setting") + " (" + _systemLanguage.DisplayName + ")"; }
        }

        private Languages _originalLanguage;
        private Languages _currentSelectItem;
        public Languages CurrentSelectItem
        {
            get { return _currentSelectItem; }
            set
            {
                // A null value is ignored, so when the current culture is not in the list the
                // selection stays unset.
                if (value != null)
                {
                    this._currentSelectItem = value;
                    CultureHelper.SetCulture(this._currentSelectItem.LangCultureName);
                    // LanguageTitle is raised as well because its translated prefix changes with
                    // the culture.
                    CultureHelper.RefreshAllProp();
                    OnPropertyChanged("CurrentSelectItem");
                    OnPropertyChanged("LanguageTitle");
                }
            }
        }

        public ObservableCollection<Languages> Languages { get; set; } = new ObservableCollection<Languages>();
        private Languages _systemLanguage;

        public LanguageSetting()
        {
            {
                this.InitializeComponent();
                this.DataContext = this;

                foreach (var item in ConfigSetting.Default.SupportLanages)
                {
                    this.Languages.Add(item);
                }

                var currentCulture = CultureHelper.GetCultureName();
                var currentLanguages = Languages.FirstOrDefault(item => item.LangCultureName == currentCulture);
                // Kept so Cancel can restore the culture that was in effect before any preview.
                _originalLanguage = currentLanguages;
                this.CurrentSelectItem = currentLanguages;
            }
            this.SetSystemLanguage();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            CultureHelper.SetCulture(this._originalLanguage.LangCultureName);
            CultureHelper.RefreshAllProp();
            Close();
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            ConfigSetting.Default.CurrentLangue = CurrentSelectItem.LangCultureName;
            ConfigSetting.Default.Save();
            Close();
        }

        /// <summary>
        /// Recomputes the system language each time the box is checked, then selects it, which
        /// applies the culture right away.
        /// </summary>
        private void AutoSettingCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this.SetSystemLanguage();
            CurrentSelectItem = this._systemLanguage;
        }

        private void SetSystemLanguage()
        {
            // The match against LangCultureName is exact, so a locale of "ja-JP" does not match a
            // list entry "ja" and falls back to "en".
            CultureInfo ci = CultureInfo.GetCultureInfo(GetUserDefaultLCID());
            var sysCultureName = ci.Name;
            var sysLanguage = Languages.FirstOrDefault(item => item.LangCultureName == sysCultureName);
            var defaultLanguage = Languages.FirstOrDefault(item => item.LangCultureName == "en");
            _systemLanguage = sysLanguage ?? defaultLanguage;
        }
    }

    /// <summary>
    /// Pairs a name shown in the list with the culture name passed to CultureHelper.SetCulture and
    /// saved as CurrentLangue.
    /// </summary>
    public class Languages
    {
        public string DisplayName { get; set; }
        public string LangCultureName { get; set; }

    }
}
