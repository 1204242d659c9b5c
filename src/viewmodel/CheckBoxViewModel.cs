/*
 * A bindable label and three-state check value that raises PropertyChanged on every set, even when
 * the new value equals the old one.
 */
using System.ComponentModel;

namespace mdaTool.viewmodel
{
    public class CheckBoxViewModel : INotifyPropertyChanged
    {
        private string _boxLabel;
        /// <summary>
        /// Nullable, so null can carry the indeterminate state of a WPF CheckBox.
        /// </summary>
        private bool? _isChecked;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propName)
        {
            // The null check skips raising the event when no handler has subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public CheckBoxViewModel(string lable = "", bool defaultIsChecked = false)
        {
            // Both values go through the setters, so construction raises PropertyChanged, but no
            // handler can be attached yet.
            BoxLabel = lable;
            IsChecked = defaultIsChecked;
        }
        public string BoxLabel
        {
            get { return _boxLabel; }
            set
            {
                _boxLabel = value;
                OnPropertyChanged("BoxLabel");
            }
        }
        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }
    }
}
