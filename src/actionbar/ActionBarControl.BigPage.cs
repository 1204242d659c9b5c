/*
 * Switches the action bar into its wide layout and then shows or hides whole sections to suit the
 * selected devices. Power controls are resized on every call. A one-time block, guarded by _isBig,
 * then moves elements between grid cells and drops the rows this frees. The last part sets row
 * heights and visibility from the contents of _deviceList: a single device is handled by type, and
 * a mixed selection by counts of wireless presentation units, projectors and WakeOnLAN support.
 * Both _deviceList and _isBig are fields shared with the rest of the control.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static mdaTool.MainWindow;
using static mdaTool.Util;
using System.Diagnostics.Eventing.Reader;
using System.Security.Policy;
using System.Windows.Interop;
using Amazon.Runtime;
using System.Xml.Serialization;

namespace mdaTool.actionbar
{
    /// <summary>
    /// Interaction logic for ActionBarControl.xaml
    /// </summary>
    public partial class ActionBarControl : System.Windows.Controls.UserControl,
    System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Rebuilds the wide layout and applies visibility for the current selection; it may be
        /// called repeatedly, but only the first call changes grid structure.
        /// </summary>
        public void SetBigPage()
        {
            //電源按鈕 
            Radio_Power_On.Width = 65;
            Radio_Power_Standby.Width = 65;
            Radio_Power_Standby.Margin = new Thickness(25, 0, 0, 0);
            // Reads the first device, so _deviceList must hold at least one entry. The shutdown
            // checkbox keeps a width of 155 only when that device has WakeOnLAN and is a monitor;
            // otherwise width 0 hides it.
            CB_Shutdown.Width = _deviceList.First().WakeOnLAN && Util.IsMonitor(_deviceList.First().DeviceType) ? 155 : 0;
            Button_ShutdonwNotice.Visibility = _deviceList.First().WakeOnLAN && Util.IsMonitor(_deviceList.First().DeviceType) ? Visibility.Visible : Visibility.Collapsed;
            // The wide layout uses the full notice button just above, so the compact one stays
            // collapsed.
            Small_Button_ShutdonwNotice.Visibility = Visibility.Collapsed;

            // Guarded because each pass removes rows and applies relative MovePosition shifts, so
            // a second pass would drop further rows and push elements again.
            if (!_isBig)
            {
                Grid.SetColumnSpan(BorderTitle, 7);
                Grid.SetColumnSpan(BorderDeviceNameTitle, 9);
                Grid.SetColumn(BorderColorCalibration, 8);
                Grid.SetColumn(BorderOsd, 7);
                Grid.SetColumnSpan(BorderOsd, 1);
                ButtonOsd.HorizontalAlignment = HorizontalAlignment.Center;
                Grid.SetColumnSpan(Border_Multi_Hints, 7);

                //電源的grid處理
                Grid_Title_Power.RowDefinitions.RemoveRange(Grid_Title_Power.RowDefinitions.Count - 1, 1);
                // The power grid has lost its last row by this point, so the shutdown checkbox and
                // its notice are placed side by side in row 2, columns 6 and 7.
                Grid.SetRow(BorderShutdown, 2);
                Grid.SetColumn(BorderShutdown, 6);
                Grid.SetRow(BorderShutdownNotice, 2);
                Grid.SetColumn(BorderShutdownNotice, 7);
                Grid.SetRow(Power_Separator, 3);
                Grid.SetColumn(Power_Separator, 1);

                //台數控制的grid處理
                MovePosition(Border_LampMode, -1, 0);
                // Each label border and its matching control receive the same MovePosition
                // arguments, so a label and its control stay aligned.
                MovePosition(Border_CB_LampMode, -1, 0);

                // Blank and Mute are moved for a single device, or for several devices when IsCN
                // is false. For example, with IsCN true and three devices they stay where they
                // are.
                if (_deviceList.Count == 1 || (!Util.IsCN && _deviceList.Count > 1))
                {
                    MovePosition(Border_Blank, -2, 3);
                    MovePosition(StackPanel_Blank, -2, 3);
                    MovePosition(Border_Mute, -1, 3);
                    MovePosition(StackPanel_Mute, -1, 3);
                }

                // Trims the two trailing rows of the multi-device grid, which the moves above
                // leave free.
                Grid_Control_Multi.RowDefinitions.RemoveRange(Grid_Control_Multi.RowDefinitions.Count - 2, 2);

                //單機控制的grid處理
                MovePosition(Border_Brightness, -1, 3);
                MovePosition(Border_Backlight, -1, 3);
                MovePosition(Border_BrightnessButtons, -1, 3);
                MovePosition(Border_PictureMode, -1, 0);
                MovePosition(Border_CB_PictureMode, -1, 0);
                MovePosition(Border_Volume, -2, 3);
                MovePosition(Border_VolumeButtons, -2, 3);
                MovePosition(Border_Keylock, -2, 0);
                MovePosition(StackPanel_Keylock, -2, 0);
                MovePosition(Border_Remotelock, -3, 3);
                MovePosition(StackPanel_Remotelock, -3, 3);
                MovePosition(Control_Single_Separator_Upper, -3, 0);
                MovePosition(Border_StandbyModeSettings, -3, 0);
                MovePosition(Border_Network, -3, 0);
                MovePosition(StackPanel_Network, -3, 0);
                MovePosition(Border_AirIonizer, -3, 0);
                MovePosition(StackPanel_AirIonizer, -3, 0);
                MovePosition(Border_MonitorOut, -4, 3);
                MovePosition(StackPaenl_MonitorOut, -4, 3);
                MovePosition(Control_Single_Separator_Lower, -3, 0);

                // Removes four rows starting five from the end, so the final row survives. With 20
                // rows, indices 15 to 18 go and row 19 stays.
                Grid_Control_Single.RowDefinitions.RemoveRange(Grid_Control_Single.RowDefinitions.Count - 5, 4);

                //色彩校正的grid處理
                MovePosition(Border_CM_Contrast, -1, 3);
                MovePosition(Border_CM_ContrastButtons, -1, 3);
                MovePosition(Border_CM_Sharpness, -1, 0);
                MovePosition(Border_CM_SharpnessButtons, -1, 0);
                MovePosition(Border_CM_ColorTemp, -2, 3);
                MovePosition(Border_CB_CM_ColorTemp, -2, 3);
                MovePosition(Border_CM_Hue, -2, 0);
                MovePosition(Border_CM_HueButtons, -2, 0);
                MovePosition(Border_CM_Chroma, -3, 3);
                MovePosition(Border_CM_ChromaButtons, -3, 3);
                MovePosition(ColorManagement_Separator_Lower, -3, 0);

                // Drops the three trailing rows freed by packing the colour-management controls.
                Grid_Control_ColorManagement.RowDefinitions.RemoveRange(Grid_Control_ColorManagement.RowDefinitions.Count - 3, 3);


                //其他功能的grid處理
                MovePosition(Border_Backend_Protocol, 0, 4);
                MovePosition(Border_Control_StartPairing, -1, 3);
                MovePosition(StackPanel_StartPairing, -1, 3);
                MovePosition(Border_Control_ScreenMsg, -1, 0);
                MovePosition(StackPanel_ScreenMsg, -1, 0);
                // Widened to fill the wider row it now shares with the pairing controls.
                TextBox_ScreenMsgInput.Width = 390;

                // Unlike the other grids, this one loses its first row rather than trailing rows.
                Grid_Control_Wireless_Presentation.RowDefinitions.RemoveRange(0, 1);
                
                //保存指令的grid處理
                MovePosition(Border_ButtonZallaRoHelp, 0, 4);
                Border_ButtonZallaRoHelp.HorizontalAlignment = HorizontalAlignment.Left;
                Border_ButtonZallaRoHelp.Margin = new Thickness(0);
                Grid.SetColumnSpan(Border_TextBox_DirectCommandInput, 4);
                MovePosition(Border_Button_CommandSend, 0, 3);
                Border_Button_CommandSend.HorizontalAlignment = HorizontalAlignment.Left;
                Border_Button_CommandSend.Margin = new Thickness(0);
                Border_CommandSave1.HorizontalAlignment = HorizontalAlignment.Left;
                // The three save buttons are pulled up into one row and aligned left, centre and
                // right within their cells.
                MovePosition(Border_CommandSave2, -1, 1);
                Border_CommandSave2.HorizontalAlignment = HorizontalAlignment.Center;
                MovePosition(Border_CommandSave3, -2, 2);
                Border_CommandSave3.HorizontalAlignment = HorizontalAlignment.Right;

                // Drops the two trailing rows emptied by that packing.
                Grid_Control_SavedFunc.RowDefinitions.RemoveRange(Grid_Control_SavedFunc.RowDefinitions.Count - 2, 2);



                MovePosition(Border_ButtonNonZallaRoHelp, 0, 4);
                Border_ButtonNonZallaRoHelp.HorizontalAlignment = HorizontalAlignment.Left;
                Border_ButtonNonZallaRoHelp.Margin = new Thickness (0);
                Grid.SetColumnSpan(Border_NonZallaRo_DirectCommandInput, 5);
                TextBox_NonZallaRo_DirectCommandInput.Margin = new Thickness(0);
                MovePosition(Border_NonZallaRo_CommandSend, 0, 2);
                Button_NonZallaRo_CommandSend.Margin = new Thickness(0);
                // Save borders move in pairs with equal row offsets, alternating between the
                // values 2 and 0 passed as MovePosition's last argument, so two rows of buttons
                // fold into one.
                MovePosition(Border_NonZallaRo_CommandSave3, -1, 2);
                MovePosition(Border_NonZallaRo_CommandSave4, -1, 2);
                MovePosition(Border_NonZallaRo_CommandSave5, -1, 0);
                MovePosition(Border_NonZallaRo_CommandSave6, -1, 0);
                MovePosition(Border_NonZallaRo_CommandSave7, -2, 2);
                MovePosition(Border_NonZallaRo_CommandSave8, -2, 2);
                MovePosition(Border_NonZallaRo_CommandSave9, -2, 0);
                MovePosition(Border_NonZallaRo_CommandSave10, -2, 0);
                MovePosition(Border_NonZallaRo_CommandSave11, -3, 2);
                MovePosition(Border_NonZallaRo_CommandSave12, -3, 2);
                MovePosition(Border_NonZallaRo_CommandSave13, -3, 0);
                MovePosition(Border_NonZallaRo_CommandSave14, -3, 0);
                MovePosition(Border_NonZallaRo_CommandSave15, -4, 2);
                MovePosition(Border_NonZallaRo_CommandSave16, -4, 2);

                // Four trailing rows are left empty by folding saves 3 to 16 and are removed.
                Grid_Control_NonZallaRo_SavedFunc.RowDefinitions.RemoveRange(Grid_Control_NonZallaRo_SavedFunc.RowDefinitions.Count - 4, 4);





                // Set only after all structural edits, so a later call skips straight to the
                // visibility logic.
                _isBig = true;

            }

            //無線簡報頁面調整
            Grid_Control_WaleONLAN.RowDefinitions.ElementAt(Grid.GetRow(WakeOnLAN_Separator_Toper)).Height = new GridLength(Grid_Control_Single.Visibility == Visibility.Collapsed ? 30 : 0);

            // Exactly one device: configure by its type and return before the multi-device branch.
            if (_deviceList.Count == 1)
            {


                bool isProjector = Util.IsProjector(_deviceList.First().DeviceType);

                if (Util.IsWPS(_deviceList.First().DeviceType))
                {

                    // The 2.4GHz section is hidden when the device model does not list that
                    // function.
                    if (!MdaCommand.Instance.IsSupportFunctionName(_deviceList.First().Model, "2.4GHz"))
                    {
                        Border_Control_Grid_Control_2dot4G.Visibility = Visibility.Collapsed;
                    }

                    // A wireless presentation unit uses only the backend protocol and reboot
                    // controls; every monitor and projector grid is collapsed.
                    Border_Backend_Protocol.Visibility = Visibility.Visible;
                    Grid_Control_Multi.Visibility = Visibility.Collapsed;
                    Grid_Control_Single.Visibility = Visibility.Collapsed;
                    Grid_Control_WaleONLAN.Visibility = Visibility.Collapsed;
                    Grid_Control_ColorManagement.Visibility = Visibility.Collapsed;
                    Grid_Control_NonZallaRo_SavedFunc.Visibility = Visibility.Collapsed;
                    Button_Reboot.Visibility = Visibility.Visible;

                    AddTooltipWhenSelectWps();
                    return;
                }

                // Fixed indices refer to rows after the one-time removal. Row 2 is 30 high for
                // non-projectors; rows 5 to 7 are 30 high only for projectors.
                Grid_Control_Single.RowDefinitions.ElementAt(2).Height = new GridLength(isProjector ? 0 : 30);
                Grid_Control_Single.RowDefinitions.ElementAt(5).Height = new GridLength(isProjector ? 30 : 0);
                Grid_Control_Single.RowDefinitions.ElementAt(6).Height = new GridLength(isProjector ? 30 : 0);
                Grid_Control_Single.RowDefinitions.ElementAt(7).Height = new GridLength(isProjector ? 30 : 0);

                Grid_Control_Multi.RowDefinitions.ElementAt(2).Height = new GridLength(isProjector ? 30 : 0);

                // These rows are found through the elements' current rows, so they follow the
                // earlier moves.
                Grid_Control_Single.RowDefinitions.ElementAt(Grid.GetRow(Border_StandbyModeSettings)).Height = new GridLength(isProjector ? 30 : 0);
                Grid_Control_Single.RowDefinitions.ElementAt(Grid.GetRow(Border_Network)).Height = new GridLength(isProjector ? 30 : 0);

                // Projectors show Brightness, other devices show Backlight; exactly one of the
                // pair is visible.
                Border_Brightness.Visibility = isProjector ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                Label_Control_Brightness.Visibility = isProjector ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                Border_Backlight.Visibility = !isProjector ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                Label_Control_Backlight.Visibility = !isProjector ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                // The WakeOnLAN section depends only on the single device's flag.
                Border_Control_WakeONLAN.Visibility = _deviceList.First().WakeOnLAN ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                Border_Control_ColorManagement.Visibility = !isProjector ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                Border_Network_ForWPS.Visibility = Visibility.Collapsed;
                Grid_Control_Wireless_Presentation.Visibility = Visibility.Collapsed;

                Border_Control_Grid_Control_2dot4G.Visibility = Visibility.Collapsed;
                Border_Wireless_Presentation_Separator_Lower.Visibility = Visibility.Collapsed;

                Border_Backend_Protocol.Visibility = Visibility.Collapsed;




                return;
            }

            // Several devices: settings are shown only where they suit every device selected.
            if (_deviceList.Count > 1)
            {
                int numberOfWPS = _deviceList.FindAll(x => Util.IsWPS(x.DeviceType)).Count;

                if (numberOfWPS > 0)
                {
                    // A mixed selection also hides the wireless presentation section. With three
                    // devices and one of them a wireless presentation unit, 1 differs from 3, so
                    // it is hidden; when every device is such a unit it stays visible.
                    if (numberOfWPS != _deviceList.Count)
                    {
                        Border_Network_ForWPS.Visibility = Visibility.Collapsed;
                        Grid_Control_Wireless_Presentation.Visibility = Visibility.Collapsed;
                        Border_Wireless_Presentation_Separator_Lower.Visibility = Visibility.Collapsed;
                    }
                    Border_Control_Grid_Control_2dot4G.Visibility=Visibility.Collapsed;
                    Grid_Control_Multi.Visibility = Visibility.Collapsed;
                    Grid_Control_Single.Visibility = Visibility.Collapsed;
                    Grid_Control_WaleONLAN.Visibility = Visibility.Collapsed;
                    Grid_Control_ColorManagement.Visibility = Visibility.Collapsed;
                    Grid_Control_NonZallaRo_SavedFunc.Visibility = Visibility.Collapsed;

                    AddTooltipWhenSelectWps();
                    return;
                }

                int numberOfProjector = _deviceList.FindAll(x => Util.IsProjector(x.DeviceType)).Count;

                // Row 2 of the multi-device grid collapses when no projector is selected.
                if (numberOfProjector == 0)
                {
                    Grid_Control_Multi.RowDefinitions.ElementAt(2).Height = new GridLength(0);
                }

                int numberOfWakeOnLAN = _deviceList.FindAll(x => x.WakeOnLAN).Count;

                // WakeOnLAN is offered only when every selected device supports it; with 2 of 3
                // supporting it, the section is collapsed.
                Border_Control_WakeONLAN.Visibility = (numberOfWakeOnLAN == _deviceList.Count) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                Border_Network_ForWPS.Visibility = Visibility.Collapsed;
                Grid_Control_Wireless_Presentation.Visibility = Visibility.Collapsed;
                Border_Control_Grid_Control_2dot4G.Visibility = Visibility.Collapsed;
                Border_Wireless_Presentation_Separator_Lower.Visibility = Visibility.Collapsed;
            }

            


        }
    }
}
