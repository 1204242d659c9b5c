/*
 * Lets the user choose which of fifteen main-window columns are visible. The constructor copies
 * each column's current Visibility into a matching check box. ButtonOK_Click writes the boxes back
 * as Visible or Collapsed, stores the same choices in the Columns settings object and saves the
 * settings. ButtonCancel_Click closes without touching either the columns or the settings.
 * ShowHideColumnSettings is the XML-serialized settings type that holds one flag per column.
 */
using System.Windows;
using System.Windows.Controls;

namespace mdaTool.pop
{
	/// <summary>
	/// ShowHideColumn.xaml 的互動邏輯
	/// </summary>
	public partial class ShowHideColumn : Window
	{
		public ShowHideColumn()
		{
			InitializeComponent();
			DataContext = this;

			// Reads the columns through the main window held by Util, so the boxes open in the
			// columns' current state, including changes made earlier in the session.
			MainWindow main = Util.MainWindow;

			// A column counts as shown only when it is Visible; a Hidden or Collapsed column
			// leaves its box cleared.
			CheckBoxDescription.IsChecked = (main.ColumnDescription.Visibility == Visibility.Visible);
			CheckBoxGroup.IsChecked = (main.ColumnGroup.Visibility == Visibility.Visible);
			CheckBoxType.IsChecked = (main.ColumnType.Visibility == Visibility.Visible);
			CheckBoxBrand.IsChecked = (main.ColumnBrand.Visibility == Visibility.Visible);
			CheckBoxModel.IsChecked = (main.ColumnModel.Visibility == Visibility.Visible);
			CheckBoxDeviceID.IsChecked = (main.ColumnDeviceID.Visibility == Visibility.Visible);
			CheckBoxPower.IsChecked = (main.ColumnPower.Visibility == Visibility.Visible);
			CheckBoxSource.IsChecked = (main.ColumnSource.Visibility == Visibility.Visible);
			CheckBoxStatus.IsChecked = (main.ColumnStatus.Visibility == Visibility.Visible);
			CheckBoxError.IsChecked = (main.ColumnError.Visibility == Visibility.Visible);
			CheckBoxIPAddress.IsChecked = (main.ColumnIPAddress.Visibility == Visibility.Visible);
			CheckBoxDeviceRuntime.IsChecked = (main.ColumnDeviceRuntime.Visibility == Visibility.Visible);
			CheckBoxLightUsed.IsChecked = (main.ColumnLightUsed.Visibility == Visibility.Visible);
			CheckBoxLight2Used.IsChecked = (main.ColumnLight2Used.Visibility == Visibility.Visible);
			CheckBoxLastCalibration.IsChecked = (main.ColumnLastCalibration.Visibility == Visibility.Visible);
		}

		private void ButtonOK_Click(object sender, RoutedEventArgs e)
		{
			// 設定
			MainWindow main = Util.MainWindow;

			// A cleared box maps to Collapsed rather than Hidden; for example, clearing
			// CheckBoxError sets ColumnError to Collapsed.
			main.ColumnDescription.Visibility = (bool)CheckBoxDescription.IsChecked ? Visibility.Visible : Visibility.Collapsed;
			main.ColumnGroup.Visibility = (bool)CheckBoxGroup.IsChecked ? Visibility.Visible : Visibility.Collapsed;
			main.ColumnType.Visibility = (bool)CheckBoxType.IsChecked ? Visibility.Visible : Visibility.Collapsed;
			main.ColumnBrand.Visibility = (bool)CheckBoxBrand.IsChecked ? Visibility.Visible : Visibility.Collapsed;
			main.ColumnModel.Visibility = (bool)CheckBoxModel.IsChecked ? Visibility.Visible : Visibility.Collapsed;
			main.ColumnDeviceID.Visibility = (bool)CheckBoxDeviceID.IsChecked ? Visibility.Visible : Visibility.Collapsed;
			main.ColumnPower.Visibility = (bool)CheckBoxPower.IsChecked ? Visibility.Visible : Visibility.Collapsed;
			main.ColumnSource.Visibility = (bool)CheckBoxSource.IsChecked ? Visibility.Visible : Visibility.Collapsed;
			main.ColumnStatus.Visibility = (bool)CheckBoxStatus.IsChecked ? Visibility.Visible : Visibility.Collapsed;
			main.ColumnError.Visibility = (bool)CheckBoxError.IsChecked ? Visibility.Visible : Visibility.Collapsed;
			main.ColumnIPAddress.Visibility = (bool)CheckBoxIPAddress.IsChecked ? Visibility.Visible : Visibility.Collapsed;
			main.ColumnDeviceRuntime.Visibility = (bool)CheckBoxDeviceRuntime.IsChecked ? Visibility.Visible : Visibility.Collapsed;
			main.ColumnLightUsed.Visibility = (bool)CheckBoxLightUsed.IsChecked ? Visibility.Visible : Visibility.Collapsed;
			main.ColumnLight2Used.Visibility = (bool)CheckBoxLight2Used.IsChecked ? Visibility.Visible : Visibility.Collapsed;
			main.ColumnLastCalibration.Visibility = (bool)CheckBoxLastCalibration.IsChecked ? Visibility.Visible : Visibility.Collapsed;

			// 記憶設定
			var showHideColumnSettings = Properties.Settings.Default.Columns;

			// Each flag mirrors the Visibility just applied above, so after OK the stored state
			// and the live columns agree.
			showHideColumnSettings.ShowDescription = CheckBoxDescription.IsChecked.Value;
			showHideColumnSettings.ShowGroup = CheckBoxGroup.IsChecked.Value;
			showHideColumnSettings.ShowType = CheckBoxType.IsChecked.Value;
			showHideColumnSettings.ShowBrand = CheckBoxBrand.IsChecked.Value;
			showHideColumnSettings.ShowModel = CheckBoxModel.IsChecked.Value;
			showHideColumnSettings.ShowDeviceID = CheckBoxDeviceID.IsChecked.Value;
			showHideColumnSettings.ShowPower = CheckBoxPower.IsChecked.Value;
			showHideColumnSettings.ShowSource = CheckBoxSource.IsChecked.Value;
			showHideColumnSettings.ShowStatus = CheckBoxStatus.IsChecked.Value;
			showHideColumnSettings.ShowError = CheckBoxError.IsChecked.Value;
			showHideColumnSettings.ShowIPAddress = CheckBoxIPAddress.IsChecked.Value;
			showHideColumnSettings.ShowDeviceRuntime = CheckBoxDeviceRuntime.IsChecked.Value;
			showHideColumnSettings.ShowLightUsed = CheckBoxLightUsed.IsChecked.Value;
			showHideColumnSettings.ShowLight2Used = CheckBoxLight2Used.IsChecked.Value;
			showHideColumnSettings.ShowLastCalibration = CheckBoxLastCalibration.IsChecked.Value;
			// Save persists the settings; without it, the choices would last only until the
			// application exits.
			Properties.Settings.Default.Save();

			Close();
		}

		/// <summary>
		/// Cancel discards any check box changes; the columns and settings stay as they were.
		/// </summary>
		private void ButtonCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}

	/// <summary>
	/// XML serialization lets the whole object be stored as a single setting value. Property
	/// initializers set the values a new instance starts with, and XmlSerializer replaces those
	/// found in stored data.
	/// </summary>
	[System.Configuration.SettingsSerializeAsAttribute(System.Configuration.SettingsSerializeAs.Xml)]
	public class ShowHideColumnSettings
	{
		/// <summary>
		/// ShowName has no check box in this dialog and is never written here, so it keeps its
		/// stored or default value.
		/// </summary>
		public bool ShowName { get; set; } = true;

		/// <summary>
		/// Description, DeviceID, Error, DeviceRuntime and Light2Used default to false (hidden);
		/// every other flag defaults to true.
		/// </summary>
		public bool ShowDescription { get; set; }

		public bool ShowGroup { get; set; } = true;

		public bool ShowType { get; set; } = true;

		public bool ShowBrand { get; set; } = true;

		public bool ShowModel { get; set; } = true;

		public bool ShowDeviceID { get; set; }

		public bool ShowPower { get; set; } = true;

		public bool ShowSource { get; set; } = true;

		public bool ShowStatus { get; set; } = true;

		public bool ShowError { get; set; }

		public bool ShowIPAddress { get; set; } = true;

		public bool ShowDeviceRuntime { get; set; }

		public bool ShowLightUsed { get; set; } = true;

		public bool ShowLight2Used { get; set; }

		public bool ShowLastCalibration { get; set; } = true;
	}
}
