/*
 * A WPF user control that shows one device's details in two parallel layouts, a big grid and a
 * small grid, and lets the user rename the device or edit its description. Each text property
 * writes its value into both the Big_ and Small_ control and reads it back from the Big_ one, so
 * both layouts always show the same data. The control is its own data context, and the visibility
 * properties are derived from Type and re-announced through PropertyChanged whenever Type is set.
 * This lets bindings show or hide rows for each kind of device. The button handlers act only when
 * exactly one device is selected in the main window, open modal dialogs, and treat the string
 * "MDA_NullString" as the signal that the user cancelled.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace mdaTool.actionbar
{
    /// <summary>
    /// Interaction logic for ActionBarInfo.xaml
    /// </summary>
    public partial class ActionBarInfo : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised for the computed properties that bindings read: the nine Type-derived visibility
        /// properties and DeviceRuntime. None of the plain text properties raise it, because their
        /// setters write straight into the named controls.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Uses the null-conditional invoke, so raising a change before any binding has subscribed
        /// does nothing and does not throw.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public ActionBarInfo()
        {
            // The data context is set before InitializeComponent, so any binding created while the
            // markup loads already resolves against this control's own properties.
            this.DataContext = this;
            InitializeComponent();
            // The lambda re-raises only DeviceRuntime, the one property whose displayed text is
            // built from a translation inside a getter. The other labels hold plain strings and
            // are not refreshed here.
            CultureHelper.CultureSubscribe(this, () =>
            {
                OnPropertyChanged(nameof(DeviceRuntime));
            });
        }

        /// <summary>
        /// Starts as an empty string rather than null. Until a value is set, DeviceRuntime
        /// therefore yields a space followed by the translated unit.
        /// </summary>
        private string _deviceRuntime = "";
        /// <summary>
        /// Visibility.Collapsed removes the element from layout entirely, unlike Hidden. Every
        /// property in this group returns either Visible or Collapsed based solely on Util checks
        /// of the current Type text.
        /// </summary>
        public Visibility OnlyShowProjector
        {
            get
            {
                return Util.IsProjector(Type) ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        public Visibility OnlyShowForMonitor
        {
            get
            {
                return Util.IsMonitor(Type) ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Hidden for projector and WPS types and shown for everything else, including a null Type
        /// if neither Util check matches it.
        /// </summary>
        public Visibility OnlyNotShowProjector
        {
            get
            {
                return (Util.IsProjector(Type) || Util.IsWPS(Type)) ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        /// <summary>
        /// Extends the exclusion above with LCD types, so only devices matching none of the three
        /// checks see these rows.
        /// </summary>
        public Visibility NotShowProjectorAndLCD
        {
            get
            {
                return (Util.IsProjector(Type) || Util.IsWPS(Type) || Util.IsLCD(Type)) ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        public Visibility OnlyShowWps
        {
            get
            {
                return Util.IsWPS(Type) ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        public Visibility OnlyNotShowWps
        {
            get
            {
                return Util.IsWPS(Type) ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        public Visibility ShowLCD
        {
            get
            {
                return Util.IsLCD(Type) ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        public Visibility NotShowLCD
        {
            get
            {
                return Util.IsLCD(Type) ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        /// <summary>
        /// Unlike the two properties above, this one does not exclude projectors; it collapses only
        /// for WPS and LCD types.
        /// </summary>
        public Visibility NotShowWPSAndLCD
        {
            get
            {
                return (Util.IsWPS(Type) || Util.IsLCD(Type)) ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        /// <summary>
        /// Uses Hidden instead of Collapsed, so the inactive grid keeps its layout space. Because
        /// every setter fills both grids, switching pages never shows stale values.
        /// </summary>
        public void SetBigPage()
        {
            BigGrid.Visibility = Visibility.Visible;
            SmallGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The mirror of SetBigPage. Only one grid is visible at a time, but both stay loaded and
        /// populated.
        /// </summary>
        public void SetSmallPage()
        {
            BigGrid.Visibility = Visibility.Hidden;
            SmallGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Like most getters below, this reads only the Big_ control and calls ToString on its
        /// Content. It assumes a value has been assigned; a null Content throws instead of
        /// returning null.
        /// </summary>
        public string DeviceName
        {
            get
            {
                return Big_DeviceName.Content.ToString();
            }
            set
            {
                Big_DeviceName.Content = value;
                Small_DeviceName.Content = value;
            }
        }
        public string Description
        {
            get
            {
                return Big_Description.Content.ToString();
            }
            set
            {
                Big_Description.Content = value;
                Small_Description.Content = value;
            }
        }
        public string Group
        {
            get
            {
                return Big_Group.Content.ToString();
            }
            set
            {
                Big_Group.Content = value;
                Small_Group.Content = value;
            }
        }

        /// <summary>
        /// The only getter that guards against a missing control or null content. The visibility
        /// properties call it and may be evaluated by bindings before a type has been assigned, so
        /// it returns null instead of throwing.
        /// </summary>
        public string Type
        {
            get
            {
                if (Big_Type == null || Big_Type.Content == null)
                {
                    return null;
                }
                return Big_Type.Content.ToString();
            }
            // Does not raise a change for Type itself. Instead it notifies every property derived
            // from Type, so the visibility bindings re-run their Util checks on the new value.
            set
            {
                Big_Type.Content = value;
                Small_Type.Content = value;
                // These nine calls must match the Type-based visibility properties one for one. A
                // new derived property left out of this list would keep showing its stale
                // visibility after a type change.
                OnPropertyChanged(nameof(OnlyNotShowProjector));
                OnPropertyChanged(nameof(OnlyShowProjector));
                OnPropertyChanged(nameof(OnlyShowForMonitor));
                OnPropertyChanged(nameof(OnlyShowWps));
                OnPropertyChanged(nameof(OnlyNotShowWps));
                OnPropertyChanged(nameof(NotShowWPSAndLCD));
                OnPropertyChanged(nameof(ShowLCD));
                OnPropertyChanged(nameof(NotShowLCD));
                OnPropertyChanged(nameof(NotShowProjectorAndLCD));
            }
        }
        public string Model
        {
            get
            {
                return Big_Model.Content.ToString();
            }
            set
            {
                Big_Model.Content = value;
                Small_Model.Content = value;
            }
        }
        public string Brand
        {
            get
            {
                return Big_Brand.Content.ToString();
            }
            set
            {
                Big_Brand.Content = value;
                Small_Brand.Content = value;
            }
        }

        public string MACAddress
        {
            get
            {
                return Big_MACAddress.Content.ToString();
            }
            set
            {
                Big_MACAddress.Content = value;
                Small_MACAddress.Content = value;
            }
        }
        public string IPAddress
        {
            get
            {
                return Big_IPAddress.Content.ToString();
            }
            set
            {
                Big_IPAddress.Content = value;
                Small_IPAddress.Content = value;
            }
        }
        public string DeviceVersion
        {
            get
            {
                return Big_DeviceVersion.Content.ToString();
            }
            set
            {
                Big_DeviceVersion.Content = value;
                Small_DeviceVersion.Content = value;
            }
        }
        /// <summary>
        /// Backed by controls with a Text property instead of Content. The read still comes from
        /// the Big_ control only.
        /// </summary>
        public string DeviceID
        {
            get
            {
                return Big_DeviceID.Text.ToString();
            }
            set
            {
                Big_DeviceID.Text = value;
                Small_DeviceID.Text = value;
            }
        }
        public string PDP_SN
        {
            get
            {
                return Big_SN.Content.ToString();
            }
            set
            {
                Big_SN.Content = value;
                Small_SN.Content = value;
            }
        }

        public string Error
        {
            get
            {
                return Big_Error.Content.ToString();
            }
            set
            {
                Big_Error.Content = value;
                Small_Error.Content = value;
            }
        }
        public string Power
        {
            get
            {
                return Big_Power.Content.ToString();
            }
            set
            {
                Big_Power.Content = value;
                Small_Power.Content = value;
            }
        }
        public string Source
        {
            get
            {
                return Big_Source.Content.ToString();
            }
            set
            {
                Big_Source.Content = value;
                Small_Source.Content = value;
            }
        }
        public string Blank
        {
            get
            {
                return Big_Blank.Content.ToString();
            }
            set
            {
                Big_Blank.Content = value;
                Small_Blank.Content = value;
            }
        }
        public string Volume
        {
            get
            {
                return Big_Volume.Content.ToString();
            }
            set
            {
                Big_Volume.Content = value;
                Small_Volume.Content = value;
            }
        }
        public string PictureMode
        {
            get
            {
                return Big_PictureMode.Content.ToString();
            }
            set
            {
                Big_PictureMode.Content = value;
                Small_PictureMode.Content = value;
            }
        }
        public string LampMode
        {
            get
            {
                return Big_LampMode.Content.ToString();
            }
            set
            {
                Big_LampMode.Content = value;
                Small_LampMode.Content = value;
            }
        }
        public string AspectRatio
        {
            get
            {
                return Big_AspectRatio.Content.ToString();
            }
            set
            {
                Big_AspectRatio.Content = value;
                Small_AspectRatio.Content = value;
            }
        }
        public string Mute
        {
            get
            {
                return Big_Mute.Content.ToString();
            }
            set
            {
                Big_Mute.Content = value;
                Small_Mute.Content = value;
            }
        }
        /// <summary>
        /// The only text property kept in a field and delivered through binding. The localized unit
        /// is therefore added at read time instead of being stored with the number.
        /// </summary>
        public string DeviceRuntime {
            get
            {
                // "N/A" is passed through unchanged so no unit is appended. For example, "120"
                // would be shown as "120" followed by a space and the translated "Hours" text,
                // while "N/A" stays "N/A".
                if (_deviceRuntime == "N/A")
                {
                    return "N/A";
                }
                return _deviceRuntime + " " + CultureHelper.Translate("Hours");
            }
            set
            {
                _deviceRuntime = value;
                // Raising the change is what pushes the new value to the bound display, since no
                // control is written to directly here.
                OnPropertyChanged(nameof(DeviceRuntime));
            }
        }
        public string KeyLock
        {
            get
            {
                return Big_KeyLock.Content.ToString();
            }
            set
            {
                Big_KeyLock.Content = value;
                Small_KeyLock.Content = value;
            }
        }
        public string RemoteLock
        {
            get
            {
                return Big_RemoteLock.Content.ToString();
            }
            set
            {
                Big_RemoteLock.Content = value;
                Small_RemoteLock.Content = value;
            }
        }
        public string LightUsage
        {
            get
            {
                return Big_LightUsage.Content.ToString();
            }
            set
            {
                Big_LightUsage.Content = value;
                Small_LightUsage.Content = value;
            }
        }
        public string Light2Usage
        {
            get
            {
                return Big_Light2Usage.Content.ToString();
            }
            set
            {
                Big_Light2Usage.Content = value;
                Small_Light2Usage.Content = value;
            }
        }
        public string HighAltitude
        {
            get
            {
                return Big_HighAltitude.Content.ToString();
            }
            set
            {
                Big_HighAltitude.Content = value;
                Small_HighAltitude.Content = value;
            }
        }
        public string FilterUsage
        {
            get
            {
                return Big_FilterUsage.Content.ToString();
            }
            set
            {
                Big_FilterUsage.Content = value;
                Small_FilterUsage.Content = value;
            }
        }
        public string Presenting
        {
            get
            {
                return Big_Presenting.Content.ToString();
            }
            set
            {
                Big_Presenting.Content = value;
                Small_Presenting.Content = value;
            }
        }
        /// <summary>
        /// Like DeviceID, this uses Text-based controls rather than Content-based ones.
        /// </summary>
        public string SSID
        {
            get
            {
                return Big_SSID.Text.ToString();
            }
            set
            {
                Big_SSID.Text = value;
                Small_SSID.Text = value;
            }
        }
        public string WANConnectionStatus
        {
            get
            {
                return Big_WANConnectionStatus.Content.ToString();
            }
            set
            {
                Big_WANConnectionStatus.Content = value;
                Small_WANConnectionStatus.Content = value;
            }
        }
        public string WANConnectionType
        {
            get
            {
                return Big_WANConnectionType.Content.ToString();
            }
            set
            {
                Big_WANConnectionType.Content = value;
                Small_WANConnectionType.Content = value;
            }
        }
        public string twodot4GChannel
        {
            get
            {
                return Big_twodot4GChannel.Content.ToString();
            }
            set
            {
                Big_twodot4GChannel.Content = value;
                Small_twodot4GChannel.Content = value;
            }
        }
        public string fiveGChannel
        {
            get
            {
                return Big_fiveGChannel.Content.ToString();
            }
            set
            {
                Big_fiveGChannel.Content = value;
                Small_fiveGChannel.Content = value;
            }
        }
        public string DFSMode
        {
            get
            {
                return Big_DFSMode.Content.ToString();
            }
            set
            {
                Big_DFSMode.Content = value;
                Small_DFSMode.Content = value;
            }
        }

        public string MobileProjection
        {
            get
            {
                return Big_MobileProjection.Content.ToString();
            }
            set
            {
                Big_MobileProjection.Content = value;
                Small_MobileProjection.Content = value;
            }
        }
        public string AppConnection
        {
            get
            {
                return Big_AppConnection.Content.ToString();
            }
            set
            {
                Big_AppConnection.Content = value;
                Small_AppConnection.Content = value;
            }
        }
        public string UsageTime
        {
            get
            {
                return Big_UsageTime.Content.ToString();
            }
            set
            {
               Big_UsageTime.Content =value;
               Small_UsageTime.Content =value;
            }
        }
        public string RGBRange
        {
            get
            {
                return Big_RGBRange.Content.ToString();
            }
            set
            {
                Big_RGBRange.Content = value;
                Small_RGBRange.Content = value;
            }
        }
        public string ChromaSubsampling
        {
            get
            {
                return Big_ChromaSub.Content.ToString();
            }
            set
            {
                Big_ChromaSub.Content = value;
                Small_ChromaSub.Content = value;
            }
        }
        public string LastCalibrt
        {
            get
            {
                return Big_LastCalibrt.Content.ToString();
            }
            set
            {
                Big_LastCalibrt.Content = value;
                Small_LastCalibrt.Content = value;
            }
        }
        public string ColorMode
        {
            get
            {
                return Big_ColorMode.Content.ToString();
            }
            set
            {
                Big_ColorMode.Content = value;
                Small_ColorMode.Content = value;
            }
        }
        public string OSDLock
        {
            get
            {
                return Big_OSDLock.Content.ToString();
            }
            set
            {
                Big_OSDLock.Content = value;
                Small_OSDLock.Content = value;
            }
        }

        /// <summary>
        /// Reads the address details from the main window's selected device object, not from this
        /// control's labels. It passes MAC, IP, subnet mask and default gateway to a modal dialog.
        /// </summary>
        private void ButtonMoreIPInformation_Click(object sender, RoutedEventArgs e)
        {
            // With zero or several devices selected, the click does nothing, since no single
            // device's details can be shown.
            if (Util.MainWindow.SelectedDeviceList.Count == 1)
            {
                MainWindow.DeviceInformation deviceInformation = Util.MainWindow.SelectedDevice;
                mdaTool.pop.IPAddressDetailDialog dialog = new pop.IPAddressDetailDialog(
                    CultureHelper.Translate("IP_Address_Details"),
                    deviceInformation.MacAddress,
                    deviceInformation.IP,
                    deviceInformation.SubnetMask,
                    deviceInformation.DefaultGateway,
                    "OK");
                // ShowDialog blocks until the dialog closes; its result is not used.
                dialog.ShowDialog();
            }
        }
        /// <summary>
        /// The rename goes through showRenameDialog, which has already rejected duplicate names.
        /// This handler only has to detect cancellation and forward the old and new names to the
        /// main window.
        /// </summary>
        private void ButtonRename_Click(object sender, RoutedEventArgs e)
        {
            if (Util.MainWindow.SelectedDeviceList.Count == 1)
            {
                //開啟Rename視窗
                string name = Util.MainWindow.SelectedDevice.Name;
                string newName = "";
                // The initial empty string is always overwritten by the dialog's result.
                newName = showRenameDialog(name);

                //if MDA_NullString, cancel Rename
                if (newName == "MDA_NullString")
                {
                    return;
                }

                //更新treeView後, 連同更新actionbar
                Util.MainWindow.Rename(name, newName);
            }
        }
        /// <summary>
        /// Edits the description of the single selected device. There is no duplicate check, so any
        /// confirmed text, including an empty one, is accepted.
        /// </summary>
        private void ButtonDescription_Click(object sender, RoutedEventArgs e)
        {
            if (Util.MainWindow.SelectedDeviceList.Count == 1)
            {
                //開啟Description視窗
                MainWindow.DeviceInformation deviceInformation = Util.MainWindow.SelectedDevice;
                string description = deviceInformation.Description;
                string newDescription = "";
                newDescription = showEditDescriptionDialog(description);
                //if MDA_NullString, cancel edit
                if (newDescription == "MDA_NullString")
                {
                    return;
                }
                //更新已選中的device的description資訊
                deviceInformation.Description = newDescription;

                //更新treeView後, 連同更新actionbar
                Util.MainWindow.UpdateActionBarInfoDescription(deviceInformation.Name, description, newDescription);
            }
        }

        /// <summary>
        /// Returns the confirmed new name or the sentinel on cancel. On a duplicate it shows a
        /// warning and then calls itself again. For example, renaming "A" to an existing "B" warns,
        /// reopens the dialog prefilled with "B", and returns whatever the user finally confirms,
        /// or the sentinel if they cancel at any round.
        /// </summary>
        private string showRenameDialog(string name, string text = null)
        {
            // The sentinel is the default, so any outcome other than a confirmed, non-duplicate
            // entry returns it.
            string checkedString = "MDA_NullString";
            pop.Dialog dialog = new pop.Dialog(CultureHelper.Translate("Title_Rename"),
                CultureHelper.Translate("Please_enter_the_new_name_for") + " " + name,
                CultureHelper.Translate("BtnRename"),
                CultureHelper.Translate("BtnCancel"),
                true);
            // On the first call the box shows the current name. On a retry it shows the rejected
            // text so the user can adjust it instead of retyping.
            dialog.TextBox.Text = text == null ? name : text;
            dialog.ShowDialog();
            bool? dialogResult = dialog.DialogResult;
            // DialogResult is a nullable bool, and only true counts as confirmation. Both false
            // and null, such as closing the window, fall through to the sentinel.
            if (dialogResult == true)
            {
                // The duplicate check is made against the "leaf" category through the main window.
                // The result of the nested call replaces this round's result entirely.
                if (Util.MainWindow.CheckDuplicatedName(dialog.TextBox.Text, "leaf"))
                {
                    pop.Dialog warningDialog = new pop.Dialog(CultureHelper.Translate("Title_Duplicated_Name"),
                        CultureHelper.Translate("The_entered_name_is_already_in_use_Please_use_a_different_one_instead"));
                    warningDialog.ShowDialog();
                    checkedString = showRenameDialog(name, dialog.TextBox.Text);
                }
                else
                {
                    checkedString = dialog.TextBox.Text;
                }
            }
            return checkedString;
        }

        /// <summary>
        /// Works like showRenameDialog but without validation, so a single confirmation returns the
        /// typed text. Any other dialog result returns the sentinel.
        /// </summary>
        private string showEditDescriptionDialog(string description, string text = null)
        {
            string checkedString = "MDA_NullString";
            pop.Dialog dialog = new pop.Dialog(CultureHelper.Translate("Edit_Description"),
                CultureHelper.Translate("Please_enter_the_new_description_for") + description,
                CultureHelper.Translate("Edit"),
                CultureHelper.Translate("BtnCancel"),
                true);
            // When text is null the box is prefilled with the current description, so confirming
            // without edits returns it unchanged.
            dialog.TextBox.Text = text == null ? description : text;
            dialog.ShowDialog();
            bool? dialogResult = dialog.DialogResult;
            if (dialogResult == true)
            {
                checkedString = dialog.TextBox.Text;
            }
            return checkedString;
        }
    }
}
