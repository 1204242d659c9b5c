/*
 * Turns each action-bar control into commands for every device in _deviceList. The controls cover
 * pairing, the screen message, network standby, HDCP mode, power, OSD lock, color mode,
 * uniformity, the backend page and reboot. Handlers that send either await one send per device in
 * turn, or start one Task.Run per device and return at once so the UI thread does not wait on the
 * network. Raw byte commands come from Util and go through Communication.Send, named settings go
 * through MdaCommand.AyncSend or SetCommand with the device model, and framed text commands go
 * through AyncReadByCommand. The OSD radios, the color-mode box and the uniformity box form an
 * enable chain, and the color mode stored on each device later decides whether a uniformity Off is
 * sent to it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;


namespace mdaTool.actionbar
{
    public partial class ActionBarControl : UserControl, INotifyPropertyChanged, IDisposable
    {
        private async void Button_StartPairing_Click(object sender, MouseButtonEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            // The button shows the pairing state the device reports (MainWindow sets it from the
            // "Start Pairing" reading), so a click sends the other state to every device.
            string pairing = Button_StartPairing.Content.ToString() == CultureHelper.Translate("Stop") ? "Start" : "Stop";
            // The label flips at once, before any device answers, so it shows the requested state
            // rather than one a device has confirmed.
            Button_StartPairing.Content = CultureHelper.Translate(pairing);
            // Sends are awaited one after another in list order, so each device waits for the one
            // before it to finish.
            foreach (var device in _deviceList)
            {
                await MdaCommand.Instance.AyncSend(device.Model, "Start Pairing", pairing, device.IP);
            }
        }

        /// <summary>
        /// Asks for a message and, only when the dialog returns true, writes it to every device
        /// through a framed text command.
        /// </summary>
        private async void Button_ScreenMsgEdit_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            // The command built below places the text between '*screenmessage=' and '#', and the
            // character pattern given to this dialog contains those same framing characters along
            // with a few others.
            pop.Dialog screenMsgEdit = new pop.Dialog(CultureHelper.Translate("Edit_Screen_Message"), CultureHelper.Translate("It_will_be_shown_on_top_of_the_WPS_screen"), CultureHelper.Translate("BtnSave"), CultureHelper.Translate("BtnCancel"), 20, true, "[#*=&<>]", true);
            screenMsgEdit.ShowDialog();
            if (screenMsgEdit.DialogResult == true)
            {
                foreach (var device in _deviceList)
                {
                    // Example: the text Hello gives *screenmessage=Hello#, while an empty text
                    // gives *screenmessage=# and the box below then shows N/A.
                    var cmd = "*screenmessage=" + screenMsgEdit.TextBox.Text + "#";
                    await MdaCommand.Instance.AyncReadByCommand(cmd, device.IP);
                    TextBox_ScreenMsgInput.Text = screenMsgEdit.TextBox.Text == "" ? "N/A" : screenMsgEdit.TextBox.Text;
                }
            }
            // The dialog is closed on both outcomes, after the send loop when there was one.
            screenMsgEdit.Close();
        }

        /// <summary>
        /// Sends the chosen idle time to each device in turn; a cleared selection or an empty
        /// device list sends nothing.
        /// </summary>
        private async void CB_NetworkStandby_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (var device in _deviceList)
            {
                if (CB_NetworkStandby.SelectedItem != null)
                {
                    string tmpValue = string.Empty;
                    // Off is sent as it stands; any other item sends its second space-separated
                    // word, so an item reading 'After 30 min' sends 30, and an item with no space
                    // would make the index throw.
                    if (CB_NetworkStandby.SelectedItem.ToString() == "Off")
                    {
                        tmpValue = CB_NetworkStandby.SelectedItem.ToString();
                    }
                    else
                    {
                        tmpValue = CB_NetworkStandby.SelectedItem.ToString().Split(' ')[1];
                    }

                    await MdaCommand.Instance.AyncSend(device.Model, "Network Standby After Idle", tmpValue, device.IP);
                }
            }
        }

        /// <summary>
        /// Passes the selected item's text unchanged as the HDCP Mode value to each device, awaited
        /// in turn; a cleared selection sends nothing.
        /// </summary>
        private async void CB_HDCPMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (var device in _deviceList)
            {
                if (CB_HDCPMode.SelectedItem != null)
                {
                    await MdaCommand.Instance.AyncSend(device.Model, "HDCP Mode", CB_HDCPMode.SelectedItem.ToString(), device.IP);
                }
            }
        }

        private void LCD_Radio_OSD_Active_Checked(object sender, RoutedEventArgs e)
        {
            // Locking the OSD disables the color-mode box whatever the radio's own enabled state
            // is.
            CB_ColorMode.IsEnabled = false;
        }

        private void LCD_Radio_OSD_Off_Checked(object sender, RoutedEventArgs e)
        {
            // The box follows the radio's enabled state, so a checked but disabled OSD-off radio,
            // as after standby disables both radios, still leaves the box disabled.
            var radioButton = sender as RadioButton;
            CB_ColorMode.IsEnabled = radioButton.IsEnabled;
        }

        private void LCD_Radio_OSD_Off_Unchecked(object sender, RoutedEventArgs e)
        {
            CB_ColorMode.IsEnabled = false;
        }

        private void LCD_Radio_OSD_OffIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Color mode needs the OSD-off radio both enabled and checked; uniformity additionally
            // needs a chosen color mode, where SelectedIndex -1 means none.
            CB_ColorMode.IsEnabled = (LCD_Radio_OSD_Off.IsEnabled && LCD_Radio_OSD_Off.IsChecked == true);
            CB_Uniformity.IsEnabled = CB_ColorMode.IsEnabled && (CB_ColorMode.SelectedIndex != -1);
        }

        /// <summary>
        /// Keeps uniformity in step with color mode: it can only be enabled while color mode is
        /// enabled and has a selection.
        /// </summary>
        private void CB_ColorModeIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Returns when the uniformity box is not yet assigned, so an early call leaves state
            // alone instead of throwing.
            if(CB_Uniformity == null)
            {
                return;
            }

            if (CB_ColorMode.IsEnabled)
            {
                CB_Uniformity.IsEnabled = (CB_ColorMode.SelectedIndex != -1);
            }
            else
            {
                CB_Uniformity.IsEnabled = false;
            }
        }

        /// <summary>
        /// Runs on a click on a color-mode item, sends the matching byte command to every reachable
        /// device, then selects the item itself.
        /// </summary>
        private void CB_ColorModeItem_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                var item = sender as ComboBoxItem;
                // Clicking the item already selected does nothing, so no command is resent.
                if (item == CB_ColorMode.SelectedItem)
                {
                    return;
                }

                var colorModeSelected = item.Content.ToString();
                Console.WriteLine("You clicked: " + colorModeSelected);
                // With several devices and not all of them powered on, a notice is shown first;
                // its result is not checked, so the sends go ahead either way.
                if (_deviceList.Count > 1 && !_isAllDevicePowerOn)
                {

                    pop.Dialog confirmation = new pop.Dialog(CultureHelper.Translate("ColorModeSetTitle"),
                                                                    CultureHelper.Translate("ColorModeSetMsg"));
                    confirmation.ShowDialog();
                }

                Util.Log("[CB_ColorModeItem_PreviewMouseLeftButtonDown] colorMode changed to: " + colorModeSelected);
                Util.MainWindow.RestartDaemon();

                // Null when the label has no entry in GetCommandByColorMode.
                byte[] setCommand = GetCommandByColorMode(colorModeSelected);

                foreach (var device in _deviceList)
                {
                    // One task per device runs without being awaited, so the handler finishes
                    // before any send and sends to different devices can overlap.
                    Task.Run(async () =>
                    {
                        // A ping with a 1500 ms timeout screens out unreachable devices, which are
                        // skipped without a log line.
                        Ping pingSender = new Ping();
                        PingReply reply = await pingSender.SendPingAsync(device.IP, 1500);
                        if (reply.Status != IPStatus.Success)
                        {
                            return;
                        }

                        await Communication.Send(device.IP, setCommand, 5040);
                        Util.Log("[CB_ColorModeItem_PreviewMouseLeftButtonDown] send " + BitConverter.ToString(setCommand) + " to " + device.Name);
                    });

                    //누르면 만족이라 이렇게 안해도 되긴하지만 그래도 넣어준당 일단~~ 
                    device.ColorMode = colorModeSelected;
                }

                // Each device's stored ColorMode was set before and regardless of its send's
                // outcome, and the uniformity handler reads it; uniformity is enabled here because
                // a color mode is now chosen.
                CB_ColorMode.SelectedItem = item;
                CB_Uniformity.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Util.Log("[CB_ColorModeItem_PreviewMouseLeftButtonDown] Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Follows the color-mode handler for uniformity items, but without the power notice and
        /// without selecting the item afterwards.
        /// </summary>
        private void CB_UniformityItem_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                var item = sender as ComboBoxItem;
                if (item == CB_Uniformity.SelectedItem)
                {
                    return;
                }

                var uniformitySelected = item.Content.ToString();
                Console.WriteLine("You clicked: " + uniformitySelected);

                Util.Log("[CB_UniformityItem_PreviewMouseLeftButtonDown] uniformity changed to: " + uniformitySelected);
                Util.MainWindow.RestartDaemon();

                byte[] setCommand = GetCommandByUniformity(uniformitySelected);

                // The stored Uniformity is updated on every device, including those whose task
                // skips the Off command.
                foreach (var device in _deviceList)
                {
                    Task.Run(async () =>
                    {
                        // Off goes only to devices whose stored ColorMode is User: with two
                        // devices in User and sRGB, only the first gets it, while Uniformity First
                        // or Brightness First go to every reachable device.
                        if (uniformitySelected == "Off" && device.ColorMode != "User")
                        {
                            return;
                        }

                        Ping pingSender = new Ping();
                        PingReply reply = await pingSender.SendPingAsync(device.IP, 1500);
                        if (reply.Status != IPStatus.Success)
                        {
                            return;
                        }

                        await Communication.Send(device.IP, setCommand, 5040);
                        Util.Log("[CB_UniformityItem_PreviewMouseLeftButtonDown] send " + BitConverter.ToString(setCommand) + " to " + device.Name);
                    });

                    //누르면 만족이라 이렇게 안해도 되긴하지만 그래도 넣어준당 일단~~ 
                    device.Uniformity = uniformitySelected;
                }
            }
            catch (Exception ex)
            {
                Util.Log("[CB_UniformityItem_PreviewMouseLeftButtonDown] Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Maps the exact, case-sensitive item label to a preset byte command from Util, so sRGB
        /// matches but SRGB does not; any other text returns null.
        /// </summary>
        private byte[] GetCommandByColorMode(string colorMode)
        {
            switch (colorMode)
            {
                case "Adobe RGB":
                    return Util.LCD_COLOR_MODE_SET_ADOBE_RGB;

                case "sRGB":
                    return Util.LCD_COLOR_MODE_SET_SRGB;

                case "DCI-P3":
                    return Util.LCD_COLOR_MODE_SET_DCI_P3;

                case "Display P3":
                    return Util.LCD_COLOR_MODE_SET_DISPLAY_P3;

                case "Rec.709":
                    return Util.LCD_COLOR_MODE_SET_REC709;

                case "HDR":
                    return Util.LCD_COLOR_MODE_SET_HDR;

                case "M-book":
                    return Util.LCD_COLOR_MODE_SET_MBOOK;

                case "DICOM":
                    return Util.LCD_COLOR_MODE_SET_DICOM;

                case "CAD/CAM":
                    return Util.LCD_COLOR_MODE_SET_CADCAM;

                case "Animation":
                    return Util.LCD_COLOR_MODE_SET_ANIMATE;

                case "Darkroom":
                    return Util.LCD_COLOR_MODE_SET_DARKROOM;

                case "User":
                    return Util.LCD_COLOR_MODE_SET_USER;

                case "Calibration 1":
                    return Util.LCD_COLOR_MODE_SET_CALIBRTE_1;

                case "Calibration 2":
                    return Util.LCD_COLOR_MODE_SET_CALIBRTE_2;

                case "Calibration 3":
                    return Util.LCD_COLOR_MODE_SET_CALIBRTE_3;

                default:
                    return null;
            }
        }

        /// <summary>
        /// The same mapping for the three uniformity labels; anything else returns null.
        /// </summary>
        private byte[] GetCommandByUniformity(string uniformity)
        {
            switch (uniformity)
            {
                case "Uniformity First":
                    return Util.LCD_UNIFORMITY_SET_UNIFORMITY;

                case "Brightness First":
                    return Util.LCD_UNIFORMITY_SET_BRIGHTNESS;

                case "Off":
                    return Util.LCD_UNIFORMITY_SET_OFF;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Powers on every device by a path chosen per device, and enables both OSD radios, which
        /// feeds the enable chain down to the color-mode and uniformity boxes.
        /// </summary>
        private void LCD_Radio_Power_On_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Returns without enabling or sending anything when the on radio already reads
                // checked.
                if (LCD_Radio_Power_On.IsChecked == true)
                {
                    return;
                }

                LCD_Radio_OSD_Active.IsEnabled = true;
                LCD_Radio_OSD_Off.IsEnabled = true;
                Util.MainWindow.RestartDaemon();

                foreach (var device in _deviceList)
                {
                    Task.Run(async () =>
                    {
                        // Only "ZallaRo" devices are routed by type. Every other brand gets a
                        // PJLink power command.
                        if (device.Brand == "ZallaRo")
                        {
                            // LCDs get the raw power-on bytes, and WPS devices get the named Power
                            // setting through MdaCommand's default path.
                            if (Util.IsLCD(device.DeviceType))
                            {
                                await Communication.Send(device.IP, Util.LCD_POWER_SET_ON, 5040);
                                Util.Log("[LCD_Radio_Power_On_Click] send " + BitConverter.ToString(Util.LCD_POWER_SET_ON) + " to " + device.Name);
                            }
                            else if (Util.IsWPS(device.DeviceType))
                            {
                                await MdaCommand.Instance.AyncSend(device.Model, "Power", "On", device.IP);
                            }

                            else if (Util.IsProjector(device.DeviceType))
                            {
                                // Projectors flagged for Wake-on-LAN get a magic packet instead of
                                // a network command. The other path sends on port 8000.
                                if(device.WakeOnLAN == true)
                                {
                                    await Communication.WakeOnLAN(device.MacAddress, device.IP);
                                    Util.Log("WakeOnLAN to: " + device.IP);

                                }
                                else
                                {
                                    await MdaCommand.Instance.AyncSend(device.Model, "Power", "On", device.IP, IPPort.TCP_CR);
                                }
                            }
                            else //為了 old panel新增函式
                            {
                                //就看metting table 是否標示支援就用wake on lan
                                //否則就是照BenQ命令打 On command
                                try
                                {
                                    // A 1500 ms ping decides the path: a reachable panel gets an
                                    // ASCII power ON command, and an unreachable one gets a magic
                                    // packet only when flagged for Wake-on-LAN, otherwise just a
                                    // log line.
                                    Ping pingSender = new Ping();
                                    PingReply reply = await pingSender.SendPingAsync(device.IP, 1500);
                                    if (reply.Status == IPStatus.Success)
                                    {
                                        await MdaCommand.Instance.SetCommand(device.Model, "power", "ON", device.IP,"","",IPPort.TCP_ASCII);
                                    }
                                    else
                                    {
                                        if (device.WakeOnLAN == true)
                                        {
                                            Util.Log("WakeOnLAN to: " + device.IP);
                                            await Communication.WakeOnLAN(device.MacAddress, device.IP);
                                        }
                                        else
                                        {
                                            Util.Log("Do nothing : Ping fail but not support Wake On LAN");
                                        }
                                        
                                    }
                                }
                                catch
                                {
                                    // Any failure in this branch, including one from the ping, is
                                    // logged and swallowed so the task ends quietly.
                                    Util.Log(device.DeviceType + " Send On Command Fail");
                                }
                            }
                        }
                        else
                        {
                            await MdaCommand.Instance.PJLinkSetPowerOn(device.IP);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Util.Log("[LCD_Radio_Power_On_Click] Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// The standby counterpart of power-on: disables both OSD radios and sends each device its
        /// off command by the same per-type routing.
        /// </summary>
        private void LCD_Radio_Power_Standby_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (LCD_Radio_Power_Standby.IsChecked == true)
                {
                    return;
                }

                LCD_Radio_OSD_Active.IsEnabled = false;
                LCD_Radio_OSD_Off.IsEnabled = false;
                Util.MainWindow.RestartDaemon();

                foreach (var device in _deviceList)
                {
                    Task.Run(async () =>
                    {
                        if (device.Brand == "ZallaRo")
                        {
                            if (Util.IsLCD(device.DeviceType))
                            {
                                await Communication.Send(device.IP, Util.LCD_POWER_SET_OFF, 5040);
                                Util.Log("[LCD_Radio_Power_Standby_Click] send " + BitConverter.ToString(Util.LCD_POWER_SET_OFF) + " to " + device.Name);
                            }
                            else if (Util.IsProjector(device.DeviceType))
                            {
                                // Projectors are sent to on port 8000, as in power-on.
                                await MdaCommand.Instance.AyncSend(device.Model, "Power", "Off", device.IP, IPPort.TCP_CR);
                            }
                            else if (Util.IsWPS(device.DeviceType))
                            {
                                await MdaCommand.Instance.AyncSend(device.Model, "Power", "Off", device.IP);
                            }
                            else  //為了 old panel新增函式
                            {
                                //就是照BenQ命令打 Off command
                                try
                                {
                                    // Unlike power-on, panels in this branch get OFF directly,
                                    // with no ping and no Wake-on-LAN path; a failure is only
                                    // logged.
                                    await MdaCommand.Instance.SetCommand(device.Model, "power", "OFF", device.IP, "", "", IPPort.TCP_ASCII);
                                }
                                catch
                                {
                                    Util.Log(device.DeviceType + " power off fail");
                                }
                            }
                        }
                        else
                        {
                            await MdaCommand.Instance.PJLinkSetPowerOff(device.IP);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Util.Log("[LCD_Radio_Power_Standby_Click] Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Locks the OSD on every device after a confirmation; nothing changes unless the dialog
        /// returns true.
        /// </summary>
        private void LCD_Radio_OSD_Active_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (LCD_Radio_OSD_Active.IsChecked == true)
                {
                    return;
                }

                var title = CultureHelper.Translate("OSD_Lock_Confirm");
                var boldMsg = CultureHelper.Translate("OSD_Lock_Bold_Msg") + "\r\n\r\n";
                var normalMgs = CultureHelper.Translate("OSD_Lock_Normal_Msg");

                // The message is built from two runs: the bold lead text followed by two line
                // breaks, then the normal text.
                pop.Dialog confirmation = new pop.Dialog(title, string.Empty, CultureHelper.Translate("BtnYes"), CultureHelper.Translate("BtnCancel"), false)
                {

                    TextBlock = {
                        Inlines =
                        {
                            new Run(boldMsg) { FontWeight = FontWeights.Bold},
                            new Run(normalMgs)}
                    }
                };

                confirmation.ShowDialog();
                if (confirmation.DialogResult != true)
                {
                    return;
                }


                // Radio states are set here only after confirmation, and the lock bytes then go to
                // every device in the list whatever its type.
                LCD_Radio_OSD_Active.IsChecked = true;
                LCD_Radio_OSD_Off.IsChecked = false;
                Util.MainWindow.RestartDaemon();

                foreach (var device in _deviceList)
                {
                    Task.Run(async () =>
                    {
                        await Communication.Send(device.IP, Util.LCD_OSD_SET_LOCK, 5040);
                        Util.Log("[LCD_Radio_OSD_Active_Click] send " + BitConverter.ToString(Util.LCD_OSD_SET_LOCK) + " to " + device.Name);
                    });
                }
            }
            catch (Exception ex)
            {
                Util.Log("[LCD_Radio_OSD_Active_Click] Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// The unlock counterpart of the OSD lock handler, with its own texts and the unlock bytes.
        /// </summary>
        private void LCD_Radio_OSD_Off_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (LCD_Radio_OSD_Off.IsChecked == true)
                {
                    return;
                }

                var title = CultureHelper.Translate("OSD_Unlock_Confirm");
                var boldMsg = CultureHelper.Translate("OSD_Unlock_Bold_Msg") + "\r\n\r\n";
                var normalMgs = CultureHelper.Translate("OSD_Unlock_Normal_Msg");

                pop.Dialog confirmation = new pop.Dialog(title, string.Empty, CultureHelper.Translate("BtnYes"), CultureHelper.Translate("BtnCancel"), false)
                {
                    TextBlock = {
                        Inlines =
                        {
                            new Run(boldMsg) { FontWeight = FontWeights.Bold},
                            new Run(normalMgs)}
                    }
                };

                confirmation.ShowDialog();
                if (confirmation.DialogResult != true)
                {
                    return;
                }

                LCD_Radio_OSD_Active.IsChecked = false;
                LCD_Radio_OSD_Off.IsChecked = true;
                Util.MainWindow.RestartDaemon();

                foreach (var device in _deviceList)
                {
                    Task.Run(async () =>
                    {
                        await Communication.Send(device.IP, Util.LCD_OSD_SET_UNLOCK, 5040);
                        Util.Log("[LCD_Radio_OSD_Off_Click] send " + BitConverter.ToString(Util.LCD_OSD_SET_UNLOCK) + " to " + device.Name);
                    });
                }
            }
            catch (Exception ex)
            {
                Util.Log("[LCD_Radio_OSD_Off_Click] Exception: " + ex.Message);
            }
        }

        private void OnColorCalibrationClick(object sender, RoutedEventArgs e)
        {
            var filteredDevices = _deviceList.FindAll(device => Util.IsLCD(device.DeviceType) && device.IsPowerOn);

            // Opens the color calibration window modally with the whole device list and a
            // translated title.
            pop.ColorCalibrationPop colorCalibrationWindow = new pop.ColorCalibrationPop(_deviceList, CultureHelper.Translate("ColorCalibration_"));
            colorCalibrationWindow.ShowDialog();
        }

        /// <summary>
        /// Shows a translated help dialog for color mode; no device is contacted.
        /// </summary>
        private void OnColorModeWarningClick(object sender, RoutedEventArgs e)
        {
            var message = CultureHelper.Translate("ColorModeWarningMsg_");
            pop.Dialog helpMsg = new pop.Dialog(CultureHelper.Translate("ColorMode_"), message);
            helpMsg.ShowDialog();
        }

        /// <summary>
        /// The same help pattern for uniformity.
        /// </summary>
        private void OnUniformityWarningClick(object sender, RoutedEventArgs e)
        {
            var message = CultureHelper.Translate("UniformityWarningMsg_");
            pop.Dialog helpMsg = new pop.Dialog(CultureHelper.Translate("Uniformity_"), message);
            helpMsg.ShowDialog();
        }

        /// <summary>
        /// Asks each WPS device which web protocol its backend uses and opens that page through the
        /// shell, one window per device; other device types are skipped.
        /// </summary>
        private async void Backend_Protocol_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (var device in _deviceList)
            {
                if (Util.IsWPS(device.DeviceType))
                {
                    var rt = await MdaCommand.Instance.AyncReadByCommand("*webprotocol=?#", device.IP);
                    Util.Log(rt);
                    if (rt != null && Regex.IsMatch(rt, "^https?$", RegexOptions.IgnoreCase))
                    {
                        string launchUrl = rt + "://";
                        // One fixed device address is replaced by a different fixed host; every
                        // other device uses its own IP.
                        if (device.IP == "192.168.168.200")
                        {
                            launchUrl += "192.168.20.1";
                        }
                        else
                        {
                            launchUrl += device.IP;
                        }

                        try
                        {
                            // With UseShellExecute the system opens the URL with its default
                            // handler; a failure is logged with the full exception.
                            Process.Start(new ProcessStartInfo(launchUrl) { UseShellExecute = true });
                        }
                        catch (Exception ex)
                        {
                            Util.Log("Open Backend Administration protocol fail, reason: " + ex.ToString());
                        }
                    }
                    else
                    {
                        Util.Log("Can't open Backend Administration protocol");
                    }
                }
            }
        }

        /// <summary>
        /// Puts translated tooltips on the two power radios; each call creates new ToolTip objects
        /// that replace the old ones.
        /// </summary>
        private void AddTooltipWhenSelectWps()
        {
            System.Windows.Controls.ToolTip toolTipRadio_Power_On = new System.Windows.Controls.ToolTip();
            toolTipRadio_Power_On.Content = CultureHelper.Translate("InstaShow_Power_On_Tooltip");
            Radio_Power_On.ToolTip = toolTipRadio_Power_On;

            System.Windows.Controls.ToolTip toolTipRadio_Power_Standby = new System.Windows.Controls.ToolTip();
            toolTipRadio_Power_Standby.Content = CultureHelper.Translate("InstaShow_Standby_Tooltip");
            Radio_Power_Standby.ToolTip = toolTipRadio_Power_Standby;
        }

        /// <summary>
        /// Asks for confirmation once per device, in list order, so with three devices the dialog
        /// can appear three times; each confirmation sends the restart command to that device and
        /// waits for it before the next prompt.
        /// </summary>
        private async void ButtonReboot_Click(object sender, RoutedEventArgs e)
        {
            foreach (var device in _deviceList)
            {
                pop.Dialog confirmation = new pop.Dialog(CultureHelper.Translate("Lost_Control_Risk_Reboot"), CultureHelper.Translate("This_device_will_be_back_online_after_reboot") + "\n\n" + CultureHelper.Translate("However_there_are_still_risks") + ".\n\n" + CultureHelper.Translate("Please_do_necessary_backup_first_and_confirm") + "\n" + CultureHelper.Translate("the_real_Reboot_with_care"), CultureHelper.Translate("Reboot_"), CultureHelper.Translate("BtnCancel"), false);
                confirmation.ShowDialog();
                if (confirmation.DialogResult == true)
                {
                    // The reply is not checked; the log line is written once the call returns.
                    await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_WPS_RESTARTRX_CMD, device.IP);
                    Util.Log("Reboot InstaShow");
                }
                else
                {
                    confirmation.Close();
                }
            }
        }
    }
}
