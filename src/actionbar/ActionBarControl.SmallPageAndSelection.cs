/*
 * Rearranges the action bar's controls into a compact layout and decides which controls, rows and
 * grids show for the devices currently in _deviceList. SetSmallPage moves elements and appends
 * grid rows once, guarded by _isBig. On every call it then sizes rows and sets visibility by
 * device count, device type, WakeOnLAN support and the Util.IsCN flag. Rows are hidden by giving
 * them a height of 0, so their children stay Visible but take no space. The Show methods switch
 * the title and which control grids are visible for a ZallaRo single selection, a non-ZallaRo
 * single selection or a multi selection. SetActionBarControlEnabled sets one enabled flag across
 * the interactive controls.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using static mdaTool.MainWindow;
using static mdaTool.MdaCommand;

namespace mdaTool.actionbar
{
    /// <summary>
    /// ActionBarControl.xaml 的互動邏輯
    /// </summary>
    public partial class ActionBarControl : UserControl, INotifyPropertyChanged
    {
        #region Set UI size

        /// <summary>
        /// Builds the compact layout, then applies per-selection row heights and visibility. The
        /// first part runs only while _isBig is true and clears it at the end, so later calls skip
        /// it. Without that guard, each call would append more RowDefinitions and repeat every
        /// MovePosition call. The second part runs on every call and reads _deviceList as it
        /// stands, so it should be called again whenever the selection changes.
        /// </summary>
        public void SetSmallPage()
        {
            // Everything up to `_isBig = false` is one-time restructuring; only the code after
            // this block reacts to the current selection.
            if (_isBig)
            {
                //Title
                Grid.SetColumnSpan(BorderTitle, 4);
                //Device Name Title
                Grid.SetColumnSpan(BorderDeviceNameTitle, 5);
                //Color Calibration
                Grid.SetColumn(BorderColorCalibration, 3);
                //OSD
                Grid.SetColumn(BorderOsd, 3);
                // The OSD border now spans two columns starting at column 3, with the button
                // pushed to the right edge of that span.
                Grid.SetColumnSpan(BorderOsd, 2);
                ButtonOsd.HorizontalAlignment = HorizontalAlignment.Right;

                //Power
                Grid.SetColumnSpan(Border_Multi_Hints, 4);
                // Adds one 30-unit row to the power grid; the shutdown controls and separator
                // below are then placed on rows 3 and 4 of that grid.
                Grid_Title_Power.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(30)
                });
                // The shutdown combo and its notice share row 3, sitting side by side in columns
                // 1–2 and 3–4.
                Grid.SetRow(BorderShutdown, 3);
                Grid.SetColumn(BorderShutdown, 1);
                Grid.SetColumnSpan(BorderShutdown, 2);
                Grid.SetRow(BorderShutdownNotice, 3);
                Grid.SetColumn(BorderShutdownNotice, 3);
                Grid.SetColumnSpan(BorderShutdownNotice, 2);
                Grid.SetRow(Power_Separator, 4);
                Grid.SetColumn(Power_Separator, 1);

                //Control - Multi Select
                Grid_Control_Multi.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(30)
                });
                // Grid_Control_Multi gets two extra rows here. Later code reads its rows by index
                // up to ElementAt(4), and ElementAt throws ArgumentOutOfRangeException if the grid
                // has fewer rows than that.
                Grid_Control_Multi.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(30)
                });
                MovePosition(Border_LampMode, 1, 0);
                MovePosition(Border_CB_LampMode, 1, 0);
                // Mute and Blank are moved here for a single device, or for several devices when
                // Util.IsCN is false. For a multi selection with Util.IsCN true they stay put
                // here, and ShowMultiSelect moves them with its own arguments instead.
                if (_deviceList.Count == 1 || (!Util.IsCN && _deviceList.Count > 1))
                {
                    MovePosition(Border_Mute, 1, -3);
                    MovePosition(StackPanel_Mute, 1, -3);
                    MovePosition(Border_Blank, 2, -3);
                    MovePosition(StackPanel_Blank, 2, -3);
                }

                //Control - Single Select
                Grid_Control_Single.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(30)
                });
                // Grid_Control_Single gets four extra 30-unit rows. The selection-dependent code
                // below indexes its rows up to ElementAt(10), so those indices must exist once
                // this block has run.
                Grid_Control_Single.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(30)
                });
                Grid_Control_Single.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(30)
                });
                Grid_Control_Single.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(30)
                });
                // Elements that share a first argument are moved as pairs (a label border and its
                // control), so each pair stays together.
                MovePosition(Border_Brightness, 1, -3);
                MovePosition(Border_Backlight, 1, -3);
                MovePosition(Border_BrightnessButtons, 1, -3);
                MovePosition(Border_PictureMode, 1, 0);
                MovePosition(Border_CB_PictureMode, 1, 0);
                MovePosition(Border_Volume, 2, -3);
                MovePosition(Border_VolumeButtons, 2, -3);
                MovePosition(Border_Keylock, 2, 0);
                MovePosition(StackPanel_Keylock, 2, 0);
                MovePosition(Border_Remotelock, 3, -3);
                MovePosition(StackPanel_Remotelock, 3, -3);
                MovePosition(Control_Single_Separator_Upper, 3, 0);
                MovePosition(Border_StandbyModeSettings, 3, 0);
                MovePosition(Border_Network, 3, 0);
                MovePosition(StackPanel_Network, 3, 0);
                MovePosition(Border_AirIonizer, 3, 0);
                MovePosition(StackPanel_AirIonizer, 3, 0);
                MovePosition(Border_MonitorOut, 4, -3);
                // The element name is spelled StackPaenl_MonitorOut, and it must be used exactly
                // as spelled.
                MovePosition(StackPaenl_MonitorOut, 4, -3);
                MovePosition(Control_Single_Separator_Lower, 5, 0);

                //Control - Color Management
                Grid_Control_ColorManagement.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(30)
                });
                // Three extra rows are appended for the color-management grid before its contrast,
                // sharpness, color-temperature, hue and chroma controls are moved.
                Grid_Control_ColorManagement.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(30)
                });
                Grid_Control_ColorManagement.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(30)
                });
                MovePosition(Border_CM_Contrast, 1, -3);
                MovePosition(Border_CM_ContrastButtons, 1, -3);
                MovePosition(Border_CM_Sharpness, 1, 0);
                MovePosition(Border_CM_SharpnessButtons, 1, 0);
                MovePosition(Border_CM_ColorTemp, 2, -3);
                MovePosition(Border_CB_CM_ColorTemp, 2, -3);
                MovePosition(Border_CM_Hue, 2, 0);
                MovePosition(Border_CM_HueButtons, 2, 0);
                MovePosition(Border_CM_Chroma, 3, -3);
                MovePosition(Border_CM_ChromaButtons, 3, -3);
                MovePosition(ColorManagement_Separator_Lower, 3, 0);
                // The backend-protocol border is moved with a first argument of 0 and a second of
                // -4, unlike the color-management controls around it.
                MovePosition(Border_Backend_Protocol, 0, -4);

                //Wireless Presentation - Control
                Grid_Control_Wireless_Presentation.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(30)
                });

                MovePosition(Border_Control_StartPairing, 1, -3);
                MovePosition(StackPanel_StartPairing, 1, -3);
                MovePosition(Border_Control_ScreenMsg, 1, 0);
                MovePosition(StackPanel_ScreenMsg, 1, 0);
                // Narrows the screen-message input to 130 units so it fits beside the pairing
                // controls in the compact layout.
                TextBox_ScreenMsgInput.Width = 130;

                //ZallaRo Saved Functions
                Grid_Control_SavedFunc.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(30)
                });
                Grid_Control_SavedFunc.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(30)
                });
                MovePosition(Border_ButtonZallaRoHelp, 0, -4);
                // The help and send buttons keep a 50-unit right margin after being right-aligned,
                // so they do not sit against the grid edge.
                Border_ButtonZallaRoHelp.HorizontalAlignment = HorizontalAlignment.Right;
                Border_ButtonZallaRoHelp.Margin = new Thickness(0, 0, 50, 0);
                Grid.SetColumnSpan(Border_TextBox_DirectCommandInput, 2);
                MovePosition(Border_Button_CommandSend, 0, -3);
                Border_Button_CommandSend.HorizontalAlignment = HorizontalAlignment.Right;
                Border_Button_CommandSend.Margin = new Thickness(0, 0, 50, 0);
                Border_CommandSave1.HorizontalAlignment = HorizontalAlignment.Right;
                // Each saved-command border gets a different pair of arguments (1,-1 then 2,-2),
                // while all three are right-aligned.
                MovePosition(Border_CommandSave2, 1, -1);
                Border_CommandSave2.HorizontalAlignment = HorizontalAlignment.Right;
                MovePosition(Border_CommandSave3, 2, -2);
                Border_CommandSave3.HorizontalAlignment = HorizontalAlignment.Right;

                // The non-ZallaRo saved-command grid uses 40-unit rows rather than the 30-unit
                // rows used elsewhere; four are appended here.
                Grid_Control_NonZallaRo_SavedFunc.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(40)
                });
                Grid_Control_NonZallaRo_SavedFunc.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(40)
                });
                Grid_Control_NonZallaRo_SavedFunc.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(40)
                });
                Grid_Control_NonZallaRo_SavedFunc.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(40)
                });
                MovePosition(Border_ButtonNonZallaRoHelp, 0, -4);
                Border_ButtonNonZallaRoHelp.HorizontalAlignment = HorizontalAlignment.Right;
                Border_ButtonNonZallaRoHelp.Margin = new Thickness(0, 0, 60, 0);
                // The direct command input now spans three columns, and it shares the 60-unit
                // right margin with the send button and the help button.
                Grid.SetColumnSpan(Border_NonZallaRo_DirectCommandInput, 3);
                TextBox_NonZallaRo_DirectCommandInput.Margin = new Thickness(0, 0, 60, 0);
                MovePosition(Border_NonZallaRo_CommandSend, 0, -2);
                Button_NonZallaRo_CommandSend.Margin = new Thickness(0, 0, 60, 0);
                // The saved-command slots are moved in groups of four per first argument: two with
                // a second argument of -2 and two with 0. Slots 3–16 are handled this way.
                MovePosition(Border_NonZallaRo_CommandSave3, 1, -2);
                MovePosition(Border_NonZallaRo_CommandSave4, 1, -2);
                MovePosition(Border_NonZallaRo_CommandSave5, 1, 0);
                MovePosition(Border_NonZallaRo_CommandSave6, 1, 0);
                MovePosition(Border_NonZallaRo_CommandSave7, 2, -2);
                MovePosition(Border_NonZallaRo_CommandSave8, 2, -2);
                MovePosition(Border_NonZallaRo_CommandSave9, 2, 0);
                MovePosition(Border_NonZallaRo_CommandSave10, 2, 0);
                MovePosition(Border_NonZallaRo_CommandSave11, 3, -2);
                MovePosition(Border_NonZallaRo_CommandSave12, 3, -2);
                MovePosition(Border_NonZallaRo_CommandSave13, 3, 0);
                MovePosition(Border_NonZallaRo_CommandSave14, 3, 0);
                MovePosition(Border_NonZallaRo_CommandSave15, 4, -2);
                MovePosition(Border_NonZallaRo_CommandSave16, 4, -2);

                // Clearing the flag here makes every later call skip the restructuring above.
                _isBig = false;
            }

            // Reads the Grid_Control_Single visibility before this call changes it further down.
            // On a given call it reflects the state left by an earlier call or by a Show method.
            // The separator row above WakeOnLAN is 30 when the single grid is collapsed and 0 when
            // it is shown.
            Grid_Control_WaleONLAN.RowDefinitions.ElementAt(Grid.GetRow(WakeOnLAN_Separator_Toper)).Height = new GridLength(Grid_Control_Single.Visibility == Visibility.Collapsed ? 30 : 0);


            // A count of exactly 1 means a single selection. A count above 1 means a multi
            // selection. A count of 0 matches neither branch, so only the separator height above
            // is applied.
            if (_deviceList.Count == 1)
            {
                // Being a projector decides which rows below are shown. Projector-only rows get
                // height 30 when this is true, and backlight-related rows get height 30 when it is
                // false.
                bool deviceControlMatch = Util.IsProjector(_deviceList.First().DeviceType);
                // A WPS device hides every projector and monitor control grid and shows the Reboot
                // button instead.
                if (Util.IsWPS(_deviceList.First().DeviceType))
                {
                    // The 2.4GHz border is only collapsed here, never made visible. It stays as it
                    // was when the model supports the function named "2.4GHz".
                    if (!MdaCommand.Instance.IsSupportFunctionName(_deviceList.First().Model, "2.4GHz"))
                        Border_Control_Grid_Control_2dot4G.Visibility = Visibility.Collapsed;
                    Grid_Control_Multi.Visibility = Visibility.Collapsed;
                    Grid_Control_Single.Visibility = Visibility.Collapsed;
                    Grid_Control_WaleONLAN.Visibility = Visibility.Collapsed;
                    Grid_Control_ColorManagement.Visibility = Visibility.Collapsed;
                    Grid_Control_NonZallaRo_SavedFunc.Visibility = Visibility.Collapsed;
                    Button_Reboot.Visibility = Visibility.Visible;
                    AddTooltipWhenSelectWps();
                }
                else
                {
                    // Row heights for a single non-WPS device. For example, for a projector rows
                    // 3–4 of Grid_Control_Multi and rows 7–10 of Grid_Control_Single are 30, and
                    // single rows 4–5 are 0. A non-projector gets the reverse: single rows 4–5 at
                    // 30, and the others at 0.
                    Grid_Control_Multi.RowDefinitions.ElementAt(2).Height = new GridLength(30);
                    Grid_Control_Multi.RowDefinitions.ElementAt(3).Height = new GridLength(deviceControlMatch ? 30 : 0);
                    Grid_Control_Multi.RowDefinitions.ElementAt(4).Height = new GridLength(deviceControlMatch ? 30 : 0);

                    Grid_Control_Single.RowDefinitions.ElementAt(1).Height = new GridLength(30);
                    Grid_Control_Single.RowDefinitions.ElementAt(2).Height = new GridLength(30);
                    Grid_Control_Single.RowDefinitions.ElementAt(3).Height = new GridLength(30);
                    Grid_Control_Single.RowDefinitions.ElementAt(4).Height = new GridLength(deviceControlMatch ? 0 : 30);
                    Grid_Control_Single.RowDefinitions.ElementAt(5).Height = new GridLength(deviceControlMatch ? 0 : 30);
                    Grid_Control_Single.RowDefinitions.ElementAt(6).Height = new GridLength(30);
                    Grid_Control_Single.RowDefinitions.ElementAt(7).Height = new GridLength(deviceControlMatch ? 30 : 0);
                    Grid_Control_Single.RowDefinitions.ElementAt(8).Height = new GridLength(deviceControlMatch ? 30 : 0);
                    Grid_Control_Single.RowDefinitions.ElementAt(9).Height = new GridLength(deviceControlMatch ? 30 : 0);
                    Grid_Control_Single.RowDefinitions.ElementAt(10).Height = new GridLength(deviceControlMatch ? 30 : 0);

                    // Projectors show the Brightness control, and other devices show Backlight in
                    // the same place. Exactly one of the two is visible.
                    Border_Brightness.Visibility = deviceControlMatch ? Visibility.Visible : Visibility.Collapsed;
                    Label_Control_Brightness.Visibility = deviceControlMatch ? Visibility.Visible : Visibility.Collapsed;
                    Border_Backlight.Visibility = deviceControlMatch ? Visibility.Collapsed : Visibility.Visible;
                    Label_Control_Backlight.Visibility = deviceControlMatch ? Visibility.Collapsed : Visibility.Visible;

                    // shutdown
                    Radio_Power_On.Width = 65;
                    Radio_Power_Standby.Width = 65;

                    // Narrows both power radios to 65 and indents Standby by 25 so they fit beside
                    // the shutdown combo in the compact row.
                    Radio_Power_Standby.Margin = new Thickness(25, 0, 0, 0);

                    // The shutdown combo is hidden by a width of 0 rather than by Visibility. It
                    // is 155 wide only for a monitor with WakeOnLAN, and every other device gets
                    // 0.
                    CB_Shutdown.Width = _deviceList.First().WakeOnLAN && Util.IsMonitor(_deviceList.First().DeviceType) ? 155 : 0;
                    // The large notice button is always collapsed in this layout. The small one is
                    // shown only under the same monitor-plus-WakeOnLAN condition as the shutdown
                    // combo.
                    Button_ShutdonwNotice.Visibility = Visibility.Collapsed;
                    Small_Button_ShutdonwNotice.Visibility = _deviceList.First().WakeOnLAN && Util.IsMonitor(_deviceList.First().DeviceType) ? Visibility.Visible : Visibility.Collapsed;
                    Grid.SetColumn(BorderShutdownNotice, 3);
                    Grid.SetColumnSpan(BorderShutdownNotice, 2);
                    Small_Button_ShutdonwNotice.HorizontalAlignment = HorizontalAlignment.Right;

                    // These rows are found with Grid.GetRow, so they follow wherever MovePosition
                    // placed the elements. When the row matches one of the indexed rows set above,
                    // this later assignment decides its height.
                    Grid_Control_Single.RowDefinitions.ElementAt(Grid.GetRow(Border_StandbyModeSettings)).Height = new GridLength(deviceControlMatch ? 30 : 0);
                    Grid_Control_Single.RowDefinitions.ElementAt(Grid.GetRow(Border_Network)).Height = new GridLength(deviceControlMatch ? 30 : 0);

                    // WakeOnLAN controls appear only if the selected device reports WakeOnLAN
                    // support. The WPS-specific network, presentation and 2.4GHz sections are
                    // always collapsed for non-WPS devices.
                    Border_Control_WakeONLAN.Visibility = _deviceList.First().WakeOnLAN ? Visibility.Visible : Visibility.Collapsed;
                    Border_Network_ForWPS.Visibility = Visibility.Collapsed;
                    Grid_Control_Wireless_Presentation.Visibility = Visibility.Collapsed;
                    Border_Control_Grid_Control_2dot4G.Visibility = Visibility.Collapsed;
                    Border_Wireless_Presentation_Separator_Lower.Visibility = Visibility.Collapsed;
                }
            }
            else if (_deviceList.Count > 1)
            {

                // Counts WPS devices in the selection. Any WPS device at all hides the projector
                // and monitor grids for the whole multi selection.
                int countWPS = _deviceList.FindAll(x => Util.IsWPS(x.DeviceType)).Count;
                if (countWPS > 0)
                {
                    // In a mixed selection (for example 2 WPS out of 3 devices), the WPS network
                    // and presentation sections are also hidden. When every device is WPS they are
                    // left as they were.
                    if (countWPS != _deviceList.Count)
                    {
                        Border_Network_ForWPS.Visibility = Visibility.Collapsed;
                        Grid_Control_Wireless_Presentation.Visibility = Visibility.Collapsed;
                        Border_Wireless_Presentation_Separator_Lower.Visibility = Visibility.Collapsed;
                    }
                    Border_Control_Grid_Control_2dot4G.Visibility = Visibility.Collapsed;
                    Grid_Control_Multi.Visibility = Visibility.Collapsed;
                    Grid_Control_Single.Visibility = Visibility.Collapsed;
                    Grid_Control_WaleONLAN.Visibility = Visibility.Collapsed;
                    Grid_Control_ColorManagement.Visibility = Visibility.Collapsed;
                    Grid_Control_NonZallaRo_SavedFunc.Visibility = Visibility.Collapsed;
                    AddTooltipWhenSelectWps();
                }
                else
                {
                    if (!Util.IsCN)
                    {
                        // Outside CN, a multi selection with no projectors gives rows 3 and 4 of
                        // the multi grid a height of 0. If at least one projector is present,
                        // those heights are not changed here.
                        int countProjector = _deviceList.FindAll(x => Util.IsProjector(x.DeviceType)).Count;
                        if (countProjector == 0)
                        {
                            Grid_Control_Multi.RowDefinitions.ElementAt(2).Height = new GridLength(30);
                            Grid_Control_Multi.RowDefinitions.ElementAt(3).Height = new GridLength(0);
                            Grid_Control_Multi.RowDefinitions.ElementAt(4).Height = new GridLength(0);
                        }

                        // WakeOnLAN is offered only when every selected device supports it. For
                        // example, 3 of 4 supporting it collapses the control.
                        int wakeOnLan = _deviceList.FindAll(x => x.WakeOnLAN).Count;
                        Border_Control_WakeONLAN.Visibility = wakeOnLan == _deviceList.Count ? Visibility.Visible : Visibility.Collapsed;
                        Border_Network_ForWPS.Visibility = Visibility.Collapsed;
                        Grid_Control_Wireless_Presentation.Visibility = Visibility.Collapsed;
                        Border_Control_Grid_Control_2dot4G.Visibility = Visibility.Collapsed;
                        Border_Wireless_Presentation_Separator_Lower.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        // In CN, a selection without projectors hides the Blank label and its
                        // radios directly instead of zeroing rows.
                        if (_deviceList.FindAll(x => Util.IsProjector(x.DeviceType)).Count == 0)
                        {
                            Border_Blank.Visibility = Visibility.Collapsed;
                            StackPanel_Blank.Visibility = Visibility.Collapsed;
                        }

                        int wakeOnLan = _deviceList.FindAll(x => x.WakeOnLAN).Count;
                        Border_Control_WakeONLAN.Visibility = wakeOnLan == _deviceList.Count ? Visibility.Visible : Visibility.Collapsed;
                        Border_Network_ForWPS.Visibility = Visibility.Collapsed;
                        Grid_Control_Wireless_Presentation.Visibility = Visibility.Collapsed;
                        Border_Control_Grid_Control_2dot4G.Visibility = Visibility.Collapsed;
                        Border_Wireless_Presentation_Separator_Lower.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }
        #endregion

        #region Device UI Changed

        /// <summary>
        /// Shows the full ZallaRo control set for one selected device. The title comes from
        /// SelectedDevice, while the OSD check reads the first entry of _deviceList, so both need
        /// to refer to the same device. InitSingleSelectControlCB is called after the grids are
        /// made visible.
        /// </summary>
        public void ShowZallaRoSingleSelect()
        {
            Label_Control_Title.Content = SelectedDevice.Name;
            ButtonControlDeviceList.Visibility = Visibility.Collapsed;
            ButtonOsd.Visibility = Util.IsProjector(_deviceList.First().DeviceType) ? Visibility.Visible : Visibility.Collapsed;
            TextBlock_Multi_Hints.Visibility = Visibility.Collapsed;
            Grid_Control_Multi.Visibility = Visibility.Visible;
            Grid_Control_Single.Visibility = Visibility.Visible;
            Grid_Control_SavedFunc.Visibility = Visibility.Visible;
            Grid_Control_NonZallaRo_SavedFunc.Visibility = Visibility.Collapsed;
            Grid_Control_ColorManagement.Visibility = Visibility.Visible;
            InitSingleSelectControlCB();

            // The light-gray text acts as a placeholder. Other handlers presumably compare against
            // this exact string, so changing it here means changing it wherever it is read.
            TextBox_DirectCommandInput.Foreground = Brushes.LightGray;
            TextBox_DirectCommandInput.Text = "Enter command here";
        }

        /// <summary>
        /// Shows only the raw-command grid for a non-ZallaRo device, hiding the ZallaRo-specific
        /// controls and OSD. The port box is filled with 4352.
        /// </summary>
        public void ShowNonZallaRoSingleSelect()
        {
            Label_Control_Title.Content = SelectedDevice.Name;
            ButtonControlDeviceList.Visibility = Visibility.Collapsed;
            ButtonOsd.Visibility = Visibility.Collapsed;
            TextBlock_Multi_Hints.Visibility = Visibility.Collapsed;
            Grid_Control_Multi.Visibility = Visibility.Collapsed;
            Grid_Control_Single.Visibility = Visibility.Collapsed;
            Grid_Control_SavedFunc.Visibility = Visibility.Collapsed;
            Grid_Control_NonZallaRo_SavedFunc.Visibility = Visibility.Visible;
            Grid_Control_ColorManagement.Visibility = Visibility.Collapsed;

            TextBox_NonZallaRo_DirectCommandInput.Foreground = Brushes.LightGray;
            // The placeholder wording differs from the ZallaRo one and mentions hex input, so the
            // two text boxes should not be assumed to share placeholder text.
            TextBox_NonZallaRo_DirectCommandInput.Text = "Enter command here (Hex format)";
            TextBox_Port.Text = 4352.ToString();
        }

        /// <summary>
        /// Configures the controls shared by several devices and hides single-device grids. It then
        /// scans the selection to disable controls that no selected device type supports. Stars
        /// mark controls that only some of the selected devices support.
        /// </summary>
        public void ShowMultiSelect()
        {
            Label_Control_Title.Content = _deviceList.Count.ToString() + " Devices";
            ButtonControlDeviceList.Visibility = Visibility.Visible;
            ButtonOsd.Visibility = Visibility.Collapsed;
            TextBlock_Multi_Hints.Visibility = Visibility.Visible;
            Grid_Control_Multi.Visibility = Visibility.Visible;
            Grid_Control_Single.Visibility = Visibility.Collapsed;
            Grid_Control_SavedFunc.Visibility = Visibility.Collapsed;
            Grid_Control_NonZallaRo_SavedFunc.Visibility = Visibility.Collapsed;
            Grid_Control_ColorManagement.Visibility = Visibility.Collapsed;
            CB_Shutdown.Visibility = Visibility.Collapsed;
            // In CN mode, the input-source and lamp-mode controls are hidden, and Mute and Blank
            // are moved with a first argument of 0.
            if (Util.IsCN)
            {
                Label_Control_InputSource.Visibility = Visibility.Collapsed;
                Label_Control_LampMode.Visibility = Visibility.Collapsed;
                Border_CB_InputSource.Visibility = Visibility.Collapsed;
                Border_CB_LampMode.Visibility = Visibility.Collapsed;
                MovePosition(Border_Mute, 0, -3);
                MovePosition(StackPanel_Mute, 0, -3);
                MovePosition(Border_Blank, 0, -3);
                MovePosition(StackPanel_Blank, 0, -3);
            }

            // The enable and disable decisions below come after InitMultiSelectControlCB, so
            // within this method they take effect last.
            InitMultiSelectControlCB();

            bool hasZallaro = false;
            bool hasNonZallaro = false;
            bool hasMonitor = false;
            // Sorts each device into three flags: projectors split by an exact, case-sensitive
            // Brand match on "ZallaRo", and monitors. Devices of any other type set no flag.
            foreach (DeviceInformation device in _deviceList)
            {
                if (Util.IsProjector(device.DeviceType))
                {
                    if (device.Brand == "ZallaRo")
                        hasZallaro = true;
                    else
                        hasNonZallaro = true;
                }
                else if (Util.IsMonitor(device.DeviceType))
                {
                    hasMonitor = true;
                }
            }

            // Input source and mute need a ZallaRo projector or a monitor. For example, a
            // selection of only non-ZallaRo projectors disables both. These controls are only
            // disabled here; SetActionBarControlEnabled(true) turns them back on.
            if (!hasZallaro && !hasMonitor)
            {
                CB_InputSource.IsEnabled = false;
                Radio_Mute_On.IsEnabled = false;
                Radio_Mute_Off.IsEnabled = false;
            }
            else
            {
                // A star marks Mute when a non-ZallaRo projector is mixed with supported devices.
                // The star is only ever made visible here, never collapsed.
                if (hasNonZallaro)
                {
                    MuteStar.Visibility = Visibility.Visible;
                }
            }
            // Lamp mode and blank need a ZallaRo projector. For example, a selection of monitors
            // plus one ZallaRo projector keeps them enabled and shows the Blank star.
            if (!hasZallaro)
            {
                CB_LampMode.IsEnabled = false;
                Radio_Blank_On.IsEnabled = false;
                Radio_Blank_Off.IsEnabled = false;
            }
            else
            {
                // The non-short-circuit | on two bools gives the same result as ||, since both
                // sides are plain flags.
                if (hasNonZallaro | hasMonitor)
                {
                    BlankStar.Visibility = Visibility.Visible;
                }
            }
        }
        #endregion

        /// <summary>
        /// Sets the same enabled state on the listed power, toggle, slider-button, combo,
        /// color-management and wireless controls. Passing true re-enables controls that
        /// ShowMultiSelect disabled, such as input source, mute, lamp mode and blank. Controls not
        /// listed here keep their own state, such as the direct-command text boxes, the send
        /// buttons and the saved-command buttons.
        /// </summary>
        public void SetActionBarControlEnabled(bool isEnabled)
        {
            Radio_Power_On.IsEnabled = isEnabled;
            Radio_Power_Standby.IsEnabled = isEnabled;
            CB_Shutdown.IsEnabled = isEnabled;
            Radio_Blank_On.IsEnabled = isEnabled;
            Radio_Blank_Off.IsEnabled = isEnabled;
            Radio_Mute_On.IsEnabled = isEnabled;
            Radio_Mute_Off.IsEnabled = isEnabled;
            Radio_Network_On.IsEnabled = isEnabled;
            Radio_Network_Off.IsEnabled = isEnabled;
            Radio_MonitorOut_On.IsEnabled = isEnabled;
            Radio_MonitorOut_Off.IsEnabled = isEnabled;
            Radio_WakeOnLAN_On.IsEnabled = isEnabled;
            Radio_WakeOnLAN_Off.IsEnabled = isEnabled;
            Radio_Keylock_On.IsEnabled = isEnabled;
            Radio_Keylock_Off.IsEnabled = isEnabled;
            Radio_Remotelock_On.IsEnabled = isEnabled;
            Radio_Remotelock_Off.IsEnabled = isEnabled;
            Radio_AirIonizer_On.IsEnabled = isEnabled;
            Radio_AirIonizer_Off.IsEnabled = isEnabled;
            // The brightness and volume value labels are included, so they grey out together with
            // their up and down buttons.
            Label_Control_Brightness_Value.IsEnabled = isEnabled;
            Label_Control_Volume_Value.IsEnabled = isEnabled;
            Button_BrightnessUp.IsEnabled = isEnabled;
            Button_BrightnessDown.IsEnabled = isEnabled;
            Button_VolumeUp.IsEnabled = isEnabled;
            Button_VolumeDown.IsEnabled = isEnabled;
            CB_InputSource.IsEnabled = isEnabled;
            CB_LampMode.IsEnabled = isEnabled;
            CB_AspectRatio.IsEnabled = isEnabled;
            CB_PictureMode.IsEnabled = isEnabled;
            Button_CM_BrightnessDown.IsEnabled = isEnabled;
            Button_CM_BrightnessUp.IsEnabled = isEnabled;
            Button_CM_ContrastDown.IsEnabled = isEnabled;
            Button_CM_ContrastUp.IsEnabled = isEnabled;
            Button_CM_SharpnessDown.IsEnabled = isEnabled;
            Button_CM_SharpnessUp.IsEnabled = isEnabled;
            CM_ColorTemp.IsEnabled = isEnabled;
            Button_CM_HueDown.IsEnabled = isEnabled;
            Button_CM_HueUp.IsEnabled = isEnabled;
            Button_CM_ChromaDown.IsEnabled = isEnabled;
            Button_CM_ChromaUp.IsEnabled = isEnabled;
            CB_NetworkStandby.IsEnabled = isEnabled;
            CB_HDCPMode.IsEnabled = isEnabled;
            // The WPS-side controls (2.4GHz, pairing, screen message, reboot) are toggled here
            // too, even though those sections may be collapsed.
            Radio_2dot4G_On.IsEnabled = isEnabled;
            Radio_2dot4G_Off.IsEnabled = isEnabled;
            Button_StartPairing.IsEnabled = isEnabled;
            Button_ScreenMsg.IsEnabled = isEnabled;
            Button_Reboot.IsEnabled = isEnabled;
        }
    }
}
