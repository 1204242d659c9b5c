/*
 * Groups a set of ProjectorObject entries under one key string, together with a folder path, three
 * file paths, a model name, per-file version strings and visibility flags. Each property setter
 * stores the new value and then raises PropertyChanged with that property's name, so anything
 * bound through INotifyPropertyChanged picks up the change. Add and remove notifications for the
 * collection come from ObservableCollection itself, while this object's event fires for it only
 * when the whole collection is replaced.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace mdaTool
{
    public class ProjectorsDictionary : INotifyPropertyChanged
    {
        /// <summary>
        /// Text properties start as empty strings rather than null, so readers get text before any
        /// assignment; the three version properties further down are the exception and start null.
        /// </summary>
        private string _folderPath = string.Empty;
        public string FolderPath
        {
            get { return _folderPath; } 
            set {
                // There is no equality check, so assigning the same value again still raises the
                // event.
                _folderPath = value;
                // The literal must match the property name exactly; a mistyped string names no
                // real property, so listeners watching FolderPath would see no change.
                OnPropertyChanged("FolderPath");
            } 
        }

        private string _filePathLAN = string.Empty;
        public string FilePathLAN
        {
            get { return _filePathLAN; }
            set
            {
                _filePathLAN = value;
                OnPropertyChanged("FilePathLAN");
            }
        }

        private string _filePathMCU = string.Empty;
        public string FilePathMCU
        {
            get { return _filePathMCU; }
            set
            {
                _filePathMCU = value;
                OnPropertyChanged("FilePathMCU");
            }
        }
        private string _filePathDLP = string.Empty;
        public string FilePathDLP
        {
            get { return _filePathDLP; }
            set
            {
                _filePathDLP = value;
                OnPropertyChanged("FilePathDLP");
            }
        }

        private string _key = string.Empty;
        public string Key
        {
            get { return _key; }
            set { _key = value;
                OnPropertyChanged("Key");
            }
        }

        private string _model = string.Empty;
        public string Model
        {
            get { return _model; }
            set
            {
                _model = value;
                OnPropertyChanged("Model");
            }
        }

        private bool _notShowVersions = false;
        public bool NotShowVersions
        {
            get { return _notShowVersions; }
            set
            {
                _notShowVersions = value;
                OnPropertyChanged("NotShowVersions");
            }
        }


        private bool _showDLP = false;
        public bool ShowDLP
        {
            get { return _showDLP; }
            set
            {
                _showDLP = value;
                OnPropertyChanged("ShowDLP");
            }
        }

        private bool _showMCU = false;
        public bool ShowMCU
        {
            get { return _showMCU; }
            set
            {
                _showMCU = value;
                OnPropertyChanged("ShowMCU");
            }
        }

        private bool _showLAN = false;
        public bool ShowLAN
        {
            get { return _showLAN; }
            set
            {
                _showLAN = value;
                OnPropertyChanged("ShowLAN");
            }
        }


        private string _versionDLP;
        public string VersionDLP
        {
            get { return _versionDLP; }
            set
            {
                _versionDLP = value;
                OnPropertyChanged("VersionDLP");
            }
        }

        private string _versionMCU;
        public string VersionMCU
        {
            get { return _versionMCU; }
            set
            {
                _versionMCU = value;
                OnPropertyChanged("VersionMCU");
            }
        }

        private string _versionLAN;
        public string VersionLAN
        {
            get { return _versionLAN; }
            set
            {
                _versionLAN = value;
                OnPropertyChanged("VersionLAN");
            }
        }

        /// <summary>
        /// Created up front so Projectors is not null unless a caller assigns null; adding to it
        /// raises CollectionChanged on the collection, not PropertyChanged here.
        /// </summary>
        private ObservableCollection<ProjectorObject> _projectors = new ObservableCollection<ProjectorObject>();
        public ObservableCollection<ProjectorObject> Projectors
        {
            get { return _projectors; }
            set
            {
                _projectors = value;
                OnPropertyChanged("Projectors");
            }
        }

        public ProjectorsDictionary(string key)
        {
            // Goes through the Key setter, but no handler can be attached yet during construction,
            // so the event raised here has no listeners.
            Key = key;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public, so other code can raise a change notification for any name, including for values
        /// changed without going through a setter.
        /// </summary>
        public void OnPropertyChanged(string propName)
        {
            // With no subscribers, the event field is null and the call does nothing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
