/*
 * Gathers device errors in a window that is reused instead of recreated. Add appends an ErrorInfo
 * unless an entry with the same Name, IP and Error already exists, and the ObservableCollection
 * pushes new rows to the bound view. Closing is cancelled and turned into Hide, so the collected
 * list survives between showings. Export writes the list as CSV. Cancel empties the list and
 * clears the main window's new-error flag. ErrorInfo raises PropertyChanged in every setter, so
 * bound cells refresh when a field changes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace mdaTool.pop
{
    /// <summary>
    /// ErrorReport.xaml 的互動邏輯
    /// </summary>
    public partial class ErrorReport : Window
    {
        public ObservableCollection<ErrorInfo> ErrorList { get; set; }

        public ErrorReport()
        {
            InitializeComponent();
            this.DataContext = this;

            this.ErrorList = new ObservableCollection<ErrorInfo>();
            // The title-bar X hides the window too, so the next ShowDialog can open it again.
            this.Closing += (sender, e) =>
            {
                e.Cancel = true;
                this.Hide();
            };
        }

        /// <summary>
        /// Returns false and adds nothing when an entry with the same Name, IP and Error exists.
        /// Model, Input and Time are ignored, so the same error reported at a later time is
        /// dropped.
        /// </summary>
        public bool Add(ErrorInfo info)
        {
            foreach (ErrorInfo item in ErrorList)
            {
                if (item.Name == info.Name && item.IP == info.IP && item.Error == info.Error)
                    return false;
            }
            ErrorList.Add(info);
            return true;
        }

        private void ButtonExport_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                FileName = "ErrorReport.csv",
                DefaultExt = ".csv",
                Filter = "csv file|*.csv"
            };

            // Nothing is written and the window stays open if the file picker is cancelled.
            if ((bool)saveFileDialog.ShowDialog())
            {
                try
                {
                    using (StreamWriter sw = new StreamWriter(saveFileDialog.FileName))
                    {
                        sw.WriteLine("Name,Model,IP,Input,Error,Time");
                        foreach (ErrorInfo info in ErrorList)
                        {
                            // Only Name is wrapped in quotes, so a comma inside a name stays in
                            // one column. The other fields are written as they are.
                            sw.WriteLine($"{"\"" + info.Name + "\""},{info.Model},{info.IP},{info.Input},{info.Error},{info.Time}");
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure to open or write the file, such as the file being held open
                    // elsewhere, shows this message instead of throwing.
                    Dialog dialog = new Dialog(CultureHelper.Translate("Export_Fail"), CultureHelper.Translate("Export_fail_please_close_the_export_file"));
                    dialog.ShowDialog();
                }
                // The window hides after the attempt whether or not it succeeded. The list is
                // kept.
                this.Hide();
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel discards every collected error, unlike the title-bar close, which only hides
            // the window.
            this.ErrorList.Clear();
            Util.MainWindow.HasNewError = false;
            this.Hide();
        }
    }

    /// <summary>
    /// One row of the error report. Each setter stores its value and raises PropertyChanged with
    /// the property's name, so WPF bindings refresh that cell.
    /// </summary>
    public class ErrorInfo : INotifyPropertyChanged
    {
        private string _name;
        private string _model;
        private string _ip;
        private string _input;
        private string _error;
        private string _time;

        public string Name
        {
            set { this._name = value; OnPropertyChanged("Name"); }
            get { return this._name; }
        }
        public string Model
        {
            set { this._model = value; OnPropertyChanged("Model"); }
            get { return this._model; }
        }
        public string IP
        {
            set { this._ip = value; OnPropertyChanged("IP"); }
            get { return this._ip; }
        }
        public string Input
        {
            set { this._input = value; OnPropertyChanged("Input"); }
            get { return this._input; }
        }
        public string Error
        {
            set { this._error = value; OnPropertyChanged("Error"); }
            get { return this._error; }
        }
        public string Time
        {
            set { this._time = value; OnPropertyChanged("Time"); }
            get { return this._time; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propName)
        {
            // The event is null when nothing has subscribed, so it is raised only when a handler
            // exists.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
