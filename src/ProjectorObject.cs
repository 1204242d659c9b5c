using System;
using System.Net;
using System.ComponentModel;

namespace mdaTool
{

  /// <summary>
  /// Bindable state of one projector. Only the properties raise PropertyChanged; the public fields
  /// do not.
  /// </summary>
  public class ProjectorObject : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;
    public void OnPropertyChanged(string propName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propName));
      }
    }

    public int Index;
    public IPAddress ipAddress;
    public bool Online;
    public MainWindow.DeviceInformation Device;

    /// <summary>
    /// Bit 7    Projector Shutdown(true), Power on (false)
    /// Bit 6    Initial status
    /// Bit 5    Processing status by boss projector - normal (false), processing (true)
    /// Bit 4    Control (false) - Boss(true)
    /// Bit 3    BOSS processing status from slave display - normal (false), processing (true)
    /// Bit 2    BOSS status - normal(false), projector shutdown(true)
    /// Bit 1    Firmware update status - normal (false), during firmware update (true)
    /// Bit 0    Communication status - normal(false), error (true)
    /// </summary>
    private int _status;
    /// <summary>
    /// Bitmask laid out as in the summary above. For example, 3 means a firmware update is running
    /// and there is a communication error.
    /// </summary>
    public int Status
    {
      get { return _status; }
      set
      {
        _status = value;
        OnPropertyChanged("Status");
      }
    }
     /// <summary>
     /// Plain fields, so the UI is not told when they change.
     /// </summary>
     public string LanICModel       = string.Empty;
     public string FlashDeviceParameters = string.Empty;
     public bool HasAnyUpdatableFile = true;

    private string _deviceName = string.Empty;
    public string DeviceName
    {
      get { return _deviceName; }
      set
      {
        _deviceName = value;
        OnPropertyChanged("DeviceName");
      }
    }
    private int _progressMinValue;
    public int ProgressMinValue
    {
      get { return _progressMinValue; }
      set
      {
        _progressMinValue = value;
        OnPropertyChanged("ProgressMinValue");
      }
    }

    /// <summary>
    /// Starts at 1 so a percentage can be computed before a real maximum is set.
    /// </summary>
    private int _progressMaxValue = 1;
    public int ProgressMaxValue
    {
      get { return _progressMaxValue; }
      set
      {
        _progressMaxValue = value;
        OnPropertyChanged("ProgressMaxValue");
      }
    }

    private int _progressValue = 0;
    public int ProgressValue
    {
      get { return _progressValue; }
      set
      {
        _progressValue = value;
        // A zero maximum (an empty image has no packets) leaves the percentage as it is.
        if (_progressMaxValue != 0)
        {
          // The value is rounded to the nearest whole percent, ties to even. For example, 1 of 3
          // gives "33%" and 1 of 8 (12.5) gives "12%".
          ProgressPercentValue = String.Format("{0}%", Convert.ToInt32((Convert.ToDouble(_progressValue) * 100) / Convert.ToDouble(_progressMaxValue)));
        }
        OnPropertyChanged("ProgressValue");
      }
    }

    private string _progressPercentValue = "0%";
    public string ProgressPercentValue
    {
      get { return _progressPercentValue; }
      set
      {
        _progressPercentValue = value;
        OnPropertyChanged("ProgressPercentValue");
      }
    }
  }
}
