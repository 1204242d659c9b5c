/*
 * Event handlers for the action bar push picture, input, power, lock and network settings to the
 * devices in _deviceList, and run the raw direct-command panel for a single selected device. Most
 * handlers call Util.MainWindow.RestartDaemon first, then loop over _deviceList, filter by brand
 * and device type, and choose a transport: TCP_CR for projectors, TCP_ASCII for other displays,
 * and UDP_WPS for WPS traffic. The combo boxes share a Tag protocol. "init" marks an index set by
 * code, so the handler skips sending, and every accepted pass leaves "selected". The
 * direct-command panel treats a LightGray foreground as placeholder text. It logs each send into
 * _commandLog and keeps saved commands as SavedFunc objects in button Tags, which are persisted
 * through Settings.Default.
 */
using MQTTnet;
using MQTTnet.Protocol;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Eventing.Reader;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Windows.Controls;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.RightsManagement;
using System.Windows.Media;
using System.Diagnostics;
using System.Windows.Shapes;
using Microsoft.Win32;
using String = System.String;
using mdaTool.pop;
using File = System.IO.File;
using System.Windows.Media.Media3D;
using mdaTool.Properties;
using Exception = System.Exception;
using Path = System.IO.Path;
using System.Windows.Media.Animation;
using mdaTool.Services;
using System.Windows.Controls.Primitives;

namespace mdaTool.actionbar
{
    public partial class ActionBarControl : UserControl, INotifyPropertyChanged
    {
        #region Click Events

        #region Basic Image Adjust

        /// <summary>
        /// Steps Sharpness up by one on every selected monitor: read the current value, send
        /// value+1, then read it back for the label. There is no range check here, so a reading of
        /// 10 is sent as 11. Non-monitors are skipped.
        /// </summary>
        private async void Button_CM_SharpnessUp_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (var item in _deviceList)
            {
                if (!Util.IsMonitor(item.DeviceType)) continue;
                // A reply that Int32.Parse cannot read, or any send failure, lands in the empty
                // catch and only skips this monitor. The loop goes on with the next device.
                try
                {
                    string intStr = await MdaCommand.Instance.GetValueByCommand(item.Model, "Sharpness", item.IP, IPPort.TCP_ASCII);
                    int curValue = Int32.Parse(intStr);
                    int nextValue = curValue + 1;
                    
                    string value = nextValue.ToString();
                    await MdaCommand.Instance.SetCommand(item.Model, "Sharpness", "", item.IP, "set", value, IPPort.TCP_ASCII);
                    // This read-back uses the GetValueByCommand overload without a port argument,
                    // unlike the first read.
                    var result = await MdaCommand.Instance.GetValueByCommand(item.Model, "Sharpness", item.IP);
                    // "" and "-1" are treated as no usable reading and leave the label unchanged.
                    // With several monitors, the label ends up showing the last monitor whose
                    // read-back succeeded.
                    if (result != "" && result != "-1")
                        Label_Control_CM_Sharpness_Value.Content = result;
                }
                catch{}
            }

        }

        /// <summary>
        /// Sends the chosen color temperature to every selected device, as a TCP_CR AyncSend for
        /// projectors and a TCP_ASCII SetCommand for everything else.
        /// </summary>
        private async void CM_ColorTemp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //判斷是否是手動選擇的CM_ColorTemp，若是程式碼改變index，則直接跳過動作
            if (CM_ColorTemp.SelectedItem != null)
            {
                // Tag must already hold a value here, because ToString is called on it directly.
                // "init" means the index was set by code, so nothing is sent.
                if (CM_ColorTemp.Tag.ToString() != "init")
                {
                    Util.MainWindow.RestartDaemon();
                    foreach (var item in _deviceList)
                    {
                        if (Util.IsProjector(item.DeviceType))
                        {
                            await MdaCommand.Instance.AyncSend(item.Model, "Color Temp", CM_ColorTemp.SelectedItem.ToString(), item.IP, IPPort.TCP_CR);
                        }
                        else
                        {
                            await MdaCommand.Instance.SetCommand(item.Model, "Color Temp", CM_ColorTemp.SelectedItem.ToString(), item.IP, "", "", IPPort.TCP_ASCII);
                        }
                    }
                }
                // Set after every pass, including an "init" pass, so the next change made by the
                // user is sent.
                CM_ColorTemp.Tag = "selected";
            }
        }

        /// <summary>
        /// Same read, modify and write cycle as Sharpness, but lowers "hue" by one. For example, a
        /// reading of 0 sends -1 without any clamping. Only monitors take part.
        /// </summary>
        private async void Button_CM_HueDown_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (var item in _deviceList)
            {
                if (!Util.IsMonitor(item.DeviceType)) continue;
                try
                {
                    // A non-numeric reply throws in Int32.Parse below and is swallowed by the
                    // catch. That monitor is then left unchanged.
                    string intStr = await MdaCommand.Instance.GetValueByCommand(item.Model, "hue", item.IP, IPPort.TCP_ASCII);
                    int curValue = Int32.Parse(intStr);
                    int nextValue = curValue - 1;

                    string value = nextValue.ToString();
                    await MdaCommand.Instance.SetCommand(item.Model, "hue", "", item.IP, "set", value, IPPort.TCP_ASCII);
                    var result = await MdaCommand.Instance.GetValueByCommand(item.Model, "hue", item.IP);
                    // Only a reply other than "" or "-1" updates the hue label.
                    if (result != "" && result != "-1")
                        Label_Control_CM_Hue_Value.Content = result;
                }
                catch{}
            }
        }

        /// <summary>
        /// Raises "hue" by one on each selected monitor, using the same read, send and read-back
        /// order as the down handler.
        /// </summary>
        private async void Button_CM_HueUp_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (var item in _deviceList)
            {
                if (!Util.IsMonitor(item.DeviceType)) continue;
                try
                {
                    string intStr = await MdaCommand.Instance.GetValueByCommand(item.Model, "hue", item.IP, IPPort.TCP_ASCII);
                    int curValue = Int32.Parse(intStr);
                    int nextValue = curValue + 1;
                                        
                    string value = nextValue.ToString();
                    await MdaCommand.Instance.SetCommand(item.Model, "hue", "", item.IP, "set", value, IPPort.TCP_ASCII);
                    var result = await MdaCommand.Instance.GetValueByCommand(item.Model, "hue", item.IP);
                    if (result != "" && result != "-1")
                        Label_Control_CM_Hue_Value.Content = result;
                }
                catch{}
            }
        }

        /// <summary>
        /// Lowers Chroma by one on each selected monitor. The read, send and read-back steps mirror
        /// the hue and sharpness handlers.
        /// </summary>
        private async void Button_CM_ChromaDown_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (var item in _deviceList)
            {
                if (!Util.IsMonitor(item.DeviceType)) continue;
                try
                {
                    string intStr = await MdaCommand.Instance.GetValueByCommand(item.Model, "Chroma", item.IP, IPPort.TCP_ASCII);
                    int curValue = Int32.Parse(intStr);
                    int nextValue = curValue - 1;
                    
                    string value = nextValue.ToString();
                    await MdaCommand.Instance.SetCommand(item.Model, "Chroma", "", item.IP, "set", value, IPPort.TCP_ASCII);
                    var result = await MdaCommand.Instance.GetValueByCommand(item.Model, "Chroma", item.IP);
                    if (result != "" && result != "-1")
                        Label_Control_CM_Chroma_Value.Content = result;
                }
                catch{}
            }
        }

        /// <summary>
        /// Raises Chroma by one on each selected monitor. A failure on one device is swallowed and
        /// does not stop the others.
        /// </summary>
        private async void Button_CM_ChromaUp_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (var item in _deviceList)
            {
                if (!Util.IsMonitor(item.DeviceType)) continue;
                try
                {
                    string intStr = await MdaCommand.Instance.GetValueByCommand(item.Model, "Chroma", item.IP, IPPort.TCP_ASCII);
                    int curValue = Int32.Parse(intStr);
                    int nextValue = curValue + 1;

                    string value = nextValue.ToString();
                    await MdaCommand.Instance.SetCommand(item.Model, "Chroma", "", item.IP, "set", value, IPPort.TCP_ASCII);
                    var result = await MdaCommand.Instance.GetValueByCommand(item.Model, "Chroma", item.IP);
                    // The label shows the last valid read-back across the loop, not a per-device
                    // value.
                    if (result != "" && result != "-1")
                        Label_Control_CM_Chroma_Value.Content = result;
                }
                catch{}
            }
        }

        /// <summary>
        /// Switches the input source on ZallaRo devices only. Unlike the other combo handlers, this
        /// one uses Tag?. so a null Tag does not throw.
        /// </summary>
        private async void CB_InputSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //判斷是否是手動選擇的CB_InputSource，若是程式碼改變index，則直接跳過動作
            if (CB_InputSource.SelectedItem != null)
            {
                if (CB_InputSource.Tag?.ToString() != "init")
                {
                    Util.MainWindow.RestartDaemon();
                    string strOption = CB_InputSource.SelectedItem.ToString();
                    // A trailing " *" is a display marker in the list entry and is removed before
                    // sending. For example, "HDMI *" has length 6, so Remove(4, 2) leaves "HDMI".
                    if (strOption.EndsWith(" *"))
                    {
                        strOption = strOption.Remove(strOption.Length - 2, 2);
                    }

                    foreach (var item in _deviceList)
                    {
                        // Devices of any other brand are skipped entirely.
                        if (item.Brand != "ZallaRo") continue;
                        if (Util.IsProjector(item.DeviceType))
                        {
                            await MdaCommand.Instance.AyncSend(item.Model, "Video Source", strOption, item.IP, IPPort.TCP_CR);
                        }
                        else
                        {
                            // UpdateSingleSelectControlCB runs once for each non-projector ZallaRo
                            // device, before its input source is set.
                            UpdateSingleSelectControlCB();
                            try
                            {
                                await MdaCommand.Instance.SetCommand(item.Model, "Video Source", strOption, item.IP, "", "", IPPort.TCP_ASCII);
                            }
                            catch { Util.Log(item.DeviceType + " input source set fail"); }
                        }
                    }
                }
                // Marks the combo box as user-driven even when the "init" pass sent nothing.
                CB_InputSource.Tag = "selected";
            }
            
        }

        /// <summary>
        /// Lamp mode applies to ZallaRo devices only and is always sent over TCP_CR, whatever the
        /// device type. The " *" marker is stripped the same way as for the input source.
        /// </summary>
        private async void CB_LampMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //判斷是否是手動選擇的CB_LampMode，若是程式碼改變index，則直接跳過動作
            if (CB_LampMode.SelectedItem != null)
            {
                // Unlike CB_InputSource, Tag is dereferenced directly here, so it must be set
                // before the first selection change.
                if (CB_LampMode.Tag.ToString() != "init")
                {
                    Util.MainWindow.RestartDaemon();
                    string strOption = CB_LampMode.SelectedItem.ToString();
                    if (strOption.EndsWith(" *"))
                    {
                        // Same removal of the " *" marker as for the input source, so the sent
                        // option has no trailing marker.
                        strOption = strOption.Remove(strOption.Length - 2, 2);
                    }
                    foreach (var item in _deviceList)
                    {
                        if (item.Brand != "ZallaRo") continue;
                        // No try/catch wraps this send, so an exception from AyncSend leaves this
                        // async void handler and ends the loop.
                        await MdaCommand.Instance.AyncSend(item.Model, "Lamp Mode", strOption, item.IP, IPPort.TCP_CR);
                    }
                }
                CB_LampMode.Tag = "selected";
            }
        }

        /// <summary>
        /// Sends the aspect ratio to all selected devices, choosing TCP_CR for projectors and
        /// TCP_ASCII SetCommand for the rest. It follows the same "init"/"selected" Tag gating as
        /// the other combos.
        /// </summary>
        private async void CB_AspectRatio_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //判斷是否是手動選擇的CB_AspectRatio，若是程式碼改變index，則直接跳過動作
            if (CB_AspectRatio.SelectedItem != null)
            {
                // Tag must be non-null here. An "init" value suppresses the send for index changes
                // made by code.
                if (CB_AspectRatio.Tag.ToString() != "init")
                {
                    Util.MainWindow.RestartDaemon();
                    foreach (var item in _deviceList)
                    {
                        if (Util.IsProjector(item.DeviceType))
                        {
                            await MdaCommand.Instance.AyncSend(item.Model, "Aspect Ratio", CB_AspectRatio.SelectedItem.ToString(), item.IP, IPPort.TCP_CR);
                        }
                        else
                        {
                            await MdaCommand.Instance.SetCommand(item.Model, "Aspect Ratio", CB_AspectRatio.SelectedItem.ToString(), item.IP, "", "", IPPort.TCP_ASCII);
                        }
                    }
                }
                CB_AspectRatio.Tag = "selected";
            }
        }

        #endregion
        #region PictureMode
        /// <summary>
        /// Applies the picture mode to every selected device, with the same projector/display
        /// transport split as the aspect ratio handler.
        /// </summary>
        private async void CB_PictureMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //判斷是否是手動選擇的CB_PictureMode，若是程式碼改變index，則直接跳過動作
            if (CB_PictureMode.SelectedItem != null)
            {
                // Programmatic index changes, marked "init" in Tag, skip the device loop but still
                // reach the Tag reset below.
                if (CB_PictureMode.Tag.ToString() != "init")
                {
                    Util.MainWindow.RestartDaemon();
                    foreach (var item in _deviceList)
                    {
                        if (Util.IsProjector(item.DeviceType))
                        {
                            await MdaCommand.Instance.AyncSend(item.Model, "Picture Mode", CB_PictureMode.SelectedItem.ToString(), item.IP, IPPort.TCP_CR);
                        }
                        else
                        {
                            await MdaCommand.Instance.SetCommand(item.Model, "Picture Mode", CB_PictureMode.SelectedItem.ToString(), item.IP, "", "", IPPort.TCP_ASCII);
                        }
                    }
                }
                CB_PictureMode.Tag = "selected";
            }
        }

        /// <summary>
        /// Runs when the drop-down closes rather than on selection change. It offers Reboot or
        /// Shutdown to ZallaRo devices after a confirmation dialog.
        /// </summary>
        private async void CB_Shutdown_DropDownClosed(object sender, EventArgs e)
        {
            if (CB_Shutdown.SelectedItem != null)
            {
                // Tag?. tolerates a null Tag, so a box whose Tag was never set is treated as
                // user-driven.
                if (CB_Shutdown.Tag?.ToString() != "init")
                {
                    // Closing the drop-down with the mouse away from the combo box returns here,
                    // before the Tag is set to "selected".
                    if (!((ComboBox)sender).IsMouseOver)
                        return;

                    foreach (var item in _deviceList)
                    {
                        if (item.Brand == "ZallaRo")
                        {
                            // The confirmation dialog is shown once per ZallaRo device, so a
                            // multi-device selection asks for confirmation repeatedly.
                            Util.MainWindow.RestartDaemon();
                            // The option is compared by its exact string. Any other entry produces
                            // no dialog and no command.
                            if (CB_Shutdown.SelectedItem.ToString() == "Reboot")
                            {
                                // Reboot is only offered for Android-based monitors. Other ZallaRo
                                // devices get no action and no dialog for "Reboot".
                                if (Util.IsAndroidSubType(item.DeviceSubType) && Util.IsMonitor(item.DeviceType))
                                {
                                    Dialog dialog = new Dialog(CultureHelper.Translate("Lost_Control_Risk_Reboot"), CultureHelper.Translate("This_device_will_be_back_online_after_reboot") + "\n\n" +
                                        CultureHelper.Translate("However_there_are_still_risks") + ".\n\n" +
                                        CultureHelper.Translate("Please_do_necessary_backup_first_and_confirm") + "\n" + CultureHelper.Translate("the_real_Reboot_with_care"), CultureHelper.Translate("Reboot_"), CultureHelper.Translate("BtnCancel"), false);
                                    // ShowDialog blocks until the user answers, so devices are
                                    // handled one at a time.
                                    dialog.ShowDialog();
                                    // DialogResult is null when the dialog closes without an
                                    // answer. Only an explicit true sends the reboot.
                                    if (dialog.DialogResult != null && ((bool)dialog.DialogResult))
                                    {
                                        // The reboot goes through ClientCommunicater as a
                                        // "power_reboot" message with an empty JObject payload,
                                        // not over the TCP ports used elsewhere in this file.
                                        await ClientCommunicater.TranslateMsgToClient(item.IP, "power_reboot", new JObject());
                                    }
                                    else
                                    {
                                        // On cancel the dialog is closed explicitly, and the loop
                                        // moves on to the next device.
                                        dialog.Close();
                                    }
                                }
                            }
                            else if (CB_Shutdown.SelectedItem.ToString() == "Shutdown")
                            {
                                // The shutdown warning uses its own translation keys, and the text
                                // pieces are joined with "\n" and ".\n\n" separators.
                                Dialog dialog = new Dialog(CultureHelper.Translate("Lost_Control_Risk"), CultureHelper.Translate("This_device_supports_remote_power_on_after") + "\n" +
                                CultureHelper.Translate("shutdown_via_Power_On_button") + ".\n\n" +
                                CultureHelper.Translate("However_there_are_still_risks") + ".\n\n" +
                                CultureHelper.Translate("Please_confirm_the_real_Shutdown_with_care") + ".", CultureHelper.Translate("Shutdown_"), CultureHelper.Translate("BtnCancel"), false);
                                dialog.ShowDialog();
                                // The shutdown confirmation appears for every ZallaRo device, but
                                // the command below is only sent to monitors.
                                if (dialog.DialogResult != null && ((bool)dialog.DialogResult))
                                {
                                    if (Util.IsMonitor(item.DeviceType))
                                    {
                                        // Sends the predefined ZallaRo monitor shutdown string over
                                        // TCP_ASCII.
                                        await Communication.SendCommand(item.IP, Util.ZALLARO_MONITOR_SHUTDOWN, IPPort.TCP_ASCII);
                                    }
                                }
                                else
                                {
                                    // A cancelled shutdown closes the dialog and leaves that
                                    // device untouched.
                                    dialog.Close();
                                }
                            }

                        }
                    }
                }
                // Reached on every accepted pass, including ones where no ZallaRo device was
                // selected.
                CB_Shutdown.Tag = "selected";
            }
        }

        #endregion
        #region Key and Remote Lock

        /// <summary>
        /// Sends "Disable" for "Button Control" to each selected ZallaRo monitor, but only when it
        /// is not already locked by both counts.
        /// </summary>
        private async void Radio_Keylock_On_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (var item in _deviceList)
            {
                if (item.Brand != "ZallaRo" || !Util.IsMonitor(item.DeviceType)) continue;

                // The live state from the device is read before deciding. It is combined with the
                // cached item.KeyLock below.
                string buttonControl = await MdaCommand.Instance.GetEnableDisableByCommand(item.Model, "Button Control", item.IP);
                // Compare with ignoreCase true, so "off", "OFF" and "Off" all match. The command
                // is sent if either the cached value or the device reply says off, and it is
                // skipped only when neither does.
                if (string.Compare(item.KeyLock, "OFF", true) == 0 || string.Compare(buttonControl, "Off", true) == 0)
                {
                    try
                    {
                        await MdaCommand.Instance.SetCommand(item.Model, "Button Control", "Disable", item.IP, "", "", IPPort.TCP_ASCII);
                    }
                    catch { Util.Log(item.DeviceType + " Key Disable fail"); }
                }
            }
        }

        /// <summary>
        /// Mirror of the key lock On handler. It sends "Enable" when the cached KeyLock or the
        /// device's "Button Control" reading is on.
        /// </summary>
        private async void Radio_Keylock_Off_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (var item in _deviceList)
            {
                if (item.Brand != "ZallaRo" || !Util.IsMonitor(item.DeviceType)) continue;

                string buttonControl = await MdaCommand.Instance.GetEnableDisableByCommand(item.Model, "Button Control", item.IP);
                // A null or unrecognised reply does not equal "On", so in that case only the
                // cached item.KeyLock decides.
                if (string.Compare(item.KeyLock, "ON", true) == 0 || string.Compare(buttonControl, "On", true) == 0)
                {
                    try
                    {
                        await MdaCommand.Instance.SetCommand(item.Model, "Button Control", "Enable", item.IP, "", "", IPPort.TCP_ASCII);
                    }
                    catch { Util.Log(item.DeviceType + " Key Enable fail"); }
                }
            }
        }

        /// <summary>
        /// Locks the IR remote by sending "IR Control" "Disable" to ZallaRo monitors whose cached
        /// RemoteLock or live reading is off.
        /// </summary>
        private async void Radio_Remotelock_On_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (var item in _deviceList)
            {
                if (item.Brand != "ZallaRo" || !Util.IsMonitor(item.DeviceType)) continue;

                string buttonControl = await MdaCommand.Instance.GetEnableDisableByCommand(item.Model, "IR Control", item.IP);
                // Either source being off is enough to send. Comparisons ignore case.
                if (string.Compare(item.RemoteLock, "OFF", true) == 0  || string.Compare(buttonControl, "Off", true) == 0)
                {
                    try
                    {
                        await MdaCommand.Instance.SetCommand(item.Model, "IR Control", "Disable", item.IP, "", "", IPPort.TCP_ASCII);
                    }
                    catch { Util.Log(item.DeviceType + " Remote Disable fail"); }
                }
            }
        }

        /// <summary>
        /// Unlocks the IR remote by sending "IR Control" "Enable" when the cached RemoteLock or the
        /// live reading is on.
        /// </summary>
        private async void Radio_Remotelock_Off_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (var item in _deviceList)
            {
                if (item.Brand != "ZallaRo" || !Util.IsMonitor(item.DeviceType)) continue;
                
                string buttonControl = await MdaCommand.Instance.GetEnableDisableByCommand(item.Model, "IR Control", item.IP);
                if (string.Compare(item.RemoteLock, "ON", true) == 0 || string.Compare(buttonControl, "On", true) == 0)
                {

                    try
                    {
                        await MdaCommand.Instance.SetCommand(item.Model, "IR Control", "Enable", item.IP, "", "", IPPort.TCP_ASCII);
                    }
                    catch { Util.Log(item.DeviceType + " Remote Enable fail"); }
                }
            }
        }

        #endregion
        #region Air Ionizer

        /// <summary>
        /// Turns the air ionizer on for ZallaRo monitors whose cached AirIonizer or live reading is
        /// off. It is wired to a mouse event, not a routed Click.
        /// </summary>
        private async void Radio_AirIonizer_On_Click(object sender, MouseButtonEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (var item in _deviceList)
            {
                if (item.Brand != "ZallaRo" || !Util.IsMonitor(item.DeviceType)) continue;

                string buttonControl = await MdaCommand.Instance.GetEnableDisableByCommand(item.Model, "Air Ionizer", item.IP);
                // The live reading is fetched through GetEnableDisableByCommand even though the
                // value sent below is "on", not "Enable".
                if (string.Compare(item.AirIonizer, "OFF", true) == 0 || string.Compare(buttonControl, "Off", true) == 0)
                {
                    try
                    {
                        await MdaCommand.Instance.SetCommand(item.Model, "Air Ionizer", "on", item.IP, "", "", IPPort.TCP_ASCII);
                    }
                    catch { Util.Log(item.DeviceType + " airIonizer on fail"); }
                }
            }
        }

        /// <summary>
        /// Turns the air ionizer off for ZallaRo monitors whose cached AirIonizer or live reading
        /// is on. Failures are logged per device.
        /// </summary>
        private async void Radio_AirIonizer_Off_Click(object sender, MouseButtonEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (var item in _deviceList)
            {
                if (item.Brand != "ZallaRo" || !Util.IsMonitor(item.DeviceType)) continue;

                string buttonControl = await MdaCommand.Instance.GetEnableDisableByCommand(item.Model, "Air Ionizer", item.IP);
                if (string.Compare(item.AirIonizer, "ON", true) == 0 || string.Compare(buttonControl, "On", true) == 0)
                {
                    try
                    {
                        await MdaCommand.Instance.SetCommand(item.Model, "Air Ionizer", "off", item.IP, "", "", IPPort.TCP_ASCII);
                    }
                    catch { Util.Log(item.DeviceType + " airIonizer off fail"); }
                }
            }
        }
        #endregion //Air Ionizer
        #region Advanced Function (ZallaRo only)

        /// <summary>
        /// Restores the placeholder when the box is left empty. The LightGray foreground is the
        /// marker that other handlers use to tell placeholder text from a real command.
        /// </summary>
        private void TextBox_DirectCommandInput_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            if (textbox.Text == "")
            {
                textbox.Foreground = Brushes.LightGray;
                // The placeholder wording depends on the brand, and non-ZallaRo devices get the
                // hex-format prompt. SelectedDevice is a blank device unless exactly one device is
                // selected.
                textbox.Text = SelectedDevice.Brand == "ZallaRo" ? CultureHelper.Translate("Enter_command_here"): CultureHelper.Translate("Enter_command_here_Hex_format");
            }
        }

        /// <summary>
        /// Clears placeholder text on focus. It keys off the LightGray foreground, not the text, so
        /// a real command typed in black is kept.
        /// </summary>
        private void TextBox_DirectCommandInput_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            if (textbox.Foreground == Brushes.LightGray)
            {
                textbox.Foreground = Brushes.Black;
                textbox.Text = "";
            }
        }

        /// <summary>
        /// Shared text-changed logic for the command and port boxes. It decides whether Send and
        /// Save are enabled and colours invalid input red.
        /// </summary>
        private void TextBox_DirectCommand_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (SelectedDevice.Brand == "ZallaRo")
            {
                // A black foreground excludes the LightGray placeholder, so placeholder text never
                // enables the buttons.
                if (TextBox_DirectCommandInput.Text != "" && TextBox_DirectCommandInput.Foreground == Brushes.Black)
                {
                    Button_CommandSend.IsEnabled = true;
                    Button_CommandSave.IsEnabled = true;
                }
                else
                {
                    Button_CommandSend.IsEnabled = false;
                    Button_CommandSave.IsEnabled = false;
                }
            }
            else //for non-ZallaRo
            {
                //設定只能輸入HEx格式
                if (TextBox_NonZallaRo_DirectCommandInput.Foreground != Brushes.LightGray)
                {
                    // Placeholder text keeps its LightGray colour. Other text turns red when
                    // Util.IsHexFormat rejects it.
                    TextBox_NonZallaRo_DirectCommandInput.Foreground = Util.IsHexFormat(TextBox_NonZallaRo_DirectCommandInput.Text) ? Brushes.Black : Brushes.Red;
                }

                TextBox_Port.Foreground = Util.IsValidPort(TextBox_Port.Text) ? Brushes.Black : Brushes.Red;

                // Send and Save need all three: non-empty text, a port accepted by
                // Util.IsValidPort, and hex-format input.
                if (TextBox_NonZallaRo_DirectCommandInput.Text != "" && Util.IsValidPort(TextBox_Port.Text) && Util.IsHexFormat(TextBox_NonZallaRo_DirectCommandInput.Text))
                {
                    Button_NonZallaRo_CommandSend.IsEnabled = true;
                    Button_NonZallaRo_CommandSave.IsEnabled = true;
                }
                else
                {
                    Button_NonZallaRo_CommandSend.IsEnabled = false;
                    Button_NonZallaRo_CommandSave.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Picks the text box for the selected device's brand and forwards its text with the parsed
        /// port.
        /// </summary>
        private void Button_CommandSend_Click(object sender, RoutedEventArgs e)
        {
            TextBox textbox = SelectedDevice.Brand == "ZallaRo" ? TextBox_DirectCommandInput : TextBox_NonZallaRo_DirectCommandInput;
            string currentCommand = textbox.Text;
            // On a parse failure TryParse leaves port at 0. The ZallaRo path of SendCommand never
            // uses the port.
            int.TryParse(TextBox_Port.Text, out int port);
            SendCommand(currentCommand, port);
        }

        /// <summary>
        /// Opens a StatusLog window over the accumulated _commandLog text that SendCommand appends
        /// to.
        /// </summary>
        private void Label_Control_DirectCommandResponse_MouseDown(object sender, MouseButtonEventArgs e)
        {
            StatusLog log = new StatusLog(_commandLog);
            log.ShowDialog();
        }

        /// <summary>
        /// Lets the user pick a saved-command slot for the current text. The non-ZallaRo variant
        /// also carries the port text, while ZallaRo passes "".
        /// </summary>
        private void Button_CommandSave_Click(object sender, RoutedEventArgs e)
        {
            SelectSaveTarget dialog;
            if (SelectedDevice.Brand == "ZallaRo")
            {
                dialog = new SelectSaveTarget(TextBox_DirectCommandInput.Text, "");
            }
            else
            {
                dialog = new SelectSaveTarget(TextBox_NonZallaRo_DirectCommandInput.Text, TextBox_Port.Text);
            }

            dialog.ShowDialog();
            // A non-null Tag after the dialog closes is read as the chosen slot button. The
            // SavedFunc in that button's Tag is then persisted and the button caption refreshed.
            if (dialog.Tag != null)
            {
                Button button = dialog.Tag as Button;
                SaveFuncSettings(button.Tag as SavedFunc);
                UpdateSavedFuncButton(dialog.Tag as Button);
            }
        }

        /// <summary>
        /// Opens a saved-command slot. The dialog's Tag, "Send" or "Save", decides between sending
        /// the stored command and persisting edits.
        /// </summary>
        private void Button_CommandSaveNum_Click(object sender, RoutedEventArgs e)
        {
            Button click = (Button)sender;
            SavedFunc clickedFunc = click.Tag as SavedFunc;

            //只有一台被選中時才可以執行saved func
            if (_deviceList.Count == 1)
            {
            
                // The dialog receives the single device's type, since this only runs with exactly
                // one device selected.
                SavedFuncDialog dialog = new SavedFuncDialog(clickedFunc, _deviceList.First().DeviceType);
                dialog.ShowDialog();


                // dialog.Tag must be non-null after ShowDialog. Any value other than "Send" or
                // "Save" does nothing.
                if (dialog.Tag.ToString() == "Send")
                {
                    SendCommand(clickedFunc.Command, clickedFunc.Port);
                }
                else if (dialog.Tag.ToString() == "Save")
                {
                    SaveFuncSettings(clickedFunc);
                    // Saving and refreshing use the same SavedFunc instance as the button's Tag,
                    // so the caption reflects any edits made in the dialog.
                    UpdateSavedFuncButton(click);

                }
            }
        }

        /// <summary>
        /// Projectors and WPS devices share DirectCommandHelp, and every other device type gets
        /// DirectCommandHelpDS.
        /// </summary>
        private void ButtonZallaRoHelp_Click(object sender, RoutedEventArgs e)
        {
            if (Util.IsProjector(SelectedDevice.DeviceType))
            {
                DirectCommandHelp dm = new DirectCommandHelp();
                dm.ShowDialog();
            }
            else if (Util.IsWPS(SelectedDevice.DeviceType))
            {
                DirectCommandHelp dm = new DirectCommandHelp();
                dm.ShowDialog();
            }

            else
            {
                DirectCommandHelpDS dm = new DirectCommandHelpDS();
                dm.ShowDialog();
            }
        }

        private void ButtonNonZallaRoHelp_Click(object sender, RoutedEventArgs e)
        {
            DirectCommandHelpNonZallaRo dm = new DirectCommandHelpNonZallaRo();
            dm.ShowDialog();
        }

        /// <summary>
        /// Shows an informational shutdown notice with no confirm or cancel buttons, so it sends
        /// nothing to devices.
        /// </summary>
        private void Button_ShutdonwNotice_Click(object sender, RoutedEventArgs e)
        {
            Dialog dialog = new Dialog(CultureHelper.Translate("Shutdown_Notice"), CultureHelper.Translate("This_device_supports_remote_power_on_after") + "\n" +
                CultureHelper.Translate("shutdown_via_Power_On_button") + ".\n\n" +
                CultureHelper.Translate("However_there_are_still_risks_occasionally") + ",\ni.e." + CultureHelper.Translate("poor_network_connection") + ", etc.\n\n" +
                CultureHelper.Translate("Please_perform_it_with_care") + ".");
            dialog.ShowDialog();
        }

        #region OSD

        private void ButtonOsd_Click(object sender, RoutedEventArgs e)
        {
            // The keypad executable is expected in an "external" folder beside the running
            // assembly.
            string exeLocationVKP = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\external\VirtualKeypad.exe";
            if (File.Exists(exeLocationVKP))
            {
                // The selected device's IP is passed as the only command-line argument.
                System.Diagnostics.Process.Start(exeLocationVKP, SelectedDevice.IP);
            }
            else
            {
                Dialog dialog = new Dialog(CultureHelper.Translate("Title_Warning"), CultureHelper.Translate("Please_check_whether_VirtualKeypadexe_does_exist_or_not")+"?");
                dialog.ShowDialog();
            }
        }
        #endregion

        /// <summary>
        /// Opens a read-only style dialog listing the current _deviceList. This handler does not
        /// act on any result.
        /// </summary>
        private void ButtonControlDeviceList_Click(object sender, RoutedEventArgs e)
        {
            DeviceListDialog dialog = new DeviceListDialog(_deviceList);
            dialog.ShowDialog();
        }
        #endregion
        #endregion

        #region Func

        /// <summary>
        /// Sends one raw command to the single selected device. Projectors use TCP_CR, WPS devices
        /// use UDP_WPS, other ZallaRo devices use direct TCP_ASCII, and every non-ZallaRo device goes
        /// through PJLinkRead on the given port.
        /// </summary>
        private async void SendCommand(string command, int port)
        {
            // Called before any device traffic, as in the other handlers.
            Util.MainWindow.RestartDaemon();
            // The text box and response label are chosen by brand, so the result goes back to the
            // panel the command came from.
            TextBox textbox = SelectedDevice.Brand == "ZallaRo" ? TextBox_DirectCommandInput : TextBox_NonZallaRo_DirectCommandInput;
            Label label = SelectedDevice.Brand == "ZallaRo" ? Label_DirectCommandResponse : Label_NonZallaRo_DirectCommandResponse;

            string response = "";

            if (SelectedDevice.Brand == "ZallaRo")
            {
                if (Util.IsProjector(SelectedDevice.DeviceType))
                {
                    // Projector replies are read over TCP_CR with a null third argument.
                    response = await MdaCommand.Instance.AyncReadByDirectCommand(command, SelectedDevice.IP, null, IPPort.TCP_CR);
                }
                else if (Util.IsWPS(SelectedDevice.DeviceType))
                {
                    response = await MdaCommand.Instance.AyncReadByDirectCommand(command, SelectedDevice.IP, null, IPPort.UDP_WPS);
                }
                else
                {
                    // ZallaRo devices that are neither projectors nor WPS bypass MdaCommand and
                    // send the raw text directly.
                    response = await Communication.DirectSendCommand(SelectedDevice.IP, command, IPPort.TCP_ASCII);
                }
            }
            else
            {
                // Every non-ZallaRo device goes through PJLinkRead on the user-supplied port,
                // which is 0 if the port text did not parse.
                response = await MdaCommand.Instance.PJLinkRead(command, SelectedDevice.IP, port);
            }

            //Load Response to GUI component
            if (SelectedDevice.Brand == "ZallaRo" && Util.IsMonitor(SelectedDevice.DeviceType)) {
                string timestamp = DateTime.Now.ToString("yyyy/MM/dd, HH:mm:ss");
                string message = SelectedDevice.Name;
                // Success needs a reply longer than 4 characters that starts with "401+". For
                // example, "401+OK" gives "Success", while exactly "401+" gives "Fail".
                string status = response.Length > 4 && string.Compare("401+", response.Substring(0, 4)) == 0  ? "Success" : "Fail";
                    
                textbox.Foreground = Brushes.LightGray;
                // The box goes back to placeholder state with a fixed English text and LightGray
                // colour, so the Send and Save buttons become disabled again through the
                // text-changed handler.
                textbox.Text = "Enter command here";
                label.Content = timestamp + ", " + message + ", " + command + ", " + status;
                // Each send appends one comma-separated line to _commandLog, which the response
                // label's click shows in full.
                _commandLog += timestamp + ", " + message + ", " + command + ", " + status + "\n";
            }
            else {
                string timestamp = DateTime.Now.ToString("yyyy/MM/dd, HH:mm:ss");
                string message = SelectedDevice.Name;

                textbox.Foreground = Brushes.LightGray;
                textbox.Text = "Enter command here";
                // Outside ZallaRo monitors, the raw response is shown and logged instead of a
                // Success/Fail status.
                label.Content = timestamp + ", " + message + ", " + command + ", " + response;
                _commandLog += timestamp + ", " + message + ", " + command + ", " + response + "\n";
            }
        }
        /// <summary>
        /// The caption comes from the SavedFunc in the button's Tag, and empty slots use the
        /// smaller font. For example, Command "" gives 10, and any non-empty command gives 12.
        /// </summary>
        private void UpdateSavedFuncButton(Button button)
        {
            SavedFunc func = button.Tag as SavedFunc;
            button.Content = func.Name;
            button.FontSize = func.Command == "" ? 10 : 12;
        }

        /// <summary>
        /// Every slot button must already carry a SavedFunc in its Tag, so LoadSavedFuncsSettings
        /// has to run first.
        /// </summary>
        private void UpdateAllSavedFuncButton()
        {
            UpdateSavedFuncButton(Button_CommandSave1);
            UpdateSavedFuncButton(Button_CommandSave2);
            UpdateSavedFuncButton(Button_CommandSave3);
            UpdateSavedFuncButton(Button_NonZallaRo_CommandSave1);
            UpdateSavedFuncButton(Button_NonZallaRo_CommandSave2);
            UpdateSavedFuncButton(Button_NonZallaRo_CommandSave3);
            UpdateSavedFuncButton(Button_NonZallaRo_CommandSave4);
            UpdateSavedFuncButton(Button_NonZallaRo_CommandSave5);
            UpdateSavedFuncButton(Button_NonZallaRo_CommandSave6);
            UpdateSavedFuncButton(Button_NonZallaRo_CommandSave7);
            UpdateSavedFuncButton(Button_NonZallaRo_CommandSave8);
            UpdateSavedFuncButton(Button_NonZallaRo_CommandSave9);
            UpdateSavedFuncButton(Button_NonZallaRo_CommandSave10);
            UpdateSavedFuncButton(Button_NonZallaRo_CommandSave11);
            UpdateSavedFuncButton(Button_NonZallaRo_CommandSave12);
            UpdateSavedFuncButton(Button_NonZallaRo_CommandSave13);
            UpdateSavedFuncButton(Button_NonZallaRo_CommandSave14);
            UpdateSavedFuncButton(Button_NonZallaRo_CommandSave15);
            UpdateSavedFuncButton(Button_NonZallaRo_CommandSave16);
        }

        /// <summary>
        /// This expects at least 3 ZallaRo entries and 16 non-ZallaRo entries in the saved settings,
        /// because any shorter list throws on indexing.
        /// </summary>
        private void LoadSavedFuncsSettings()
        {
            // Each button's Tag holds the SavedFunc object itself, and the click, save and caption
            // handlers all read it back from there.
            Settings settings = Settings.Default;

            Button_CommandSave1.Tag = settings.SavedFuncs.ZallaRoFuncs[0];
            Button_CommandSave2.Tag = settings.SavedFuncs.ZallaRoFuncs[1];
            Button_CommandSave3.Tag = settings.SavedFuncs.ZallaRoFuncs[2];

            Button_NonZallaRo_CommandSave1.Tag = settings.SavedFuncs.NonZallaRoFuncs[0];
            Button_NonZallaRo_CommandSave2.Tag = settings.SavedFuncs.NonZallaRoFuncs[1];
            Button_NonZallaRo_CommandSave3.Tag = settings.SavedFuncs.NonZallaRoFuncs[2];
            Button_NonZallaRo_CommandSave4.Tag = settings.SavedFuncs.NonZallaRoFuncs[3];
            Button_NonZallaRo_CommandSave5.Tag = settings.SavedFuncs.NonZallaRoFuncs[4];
            Button_NonZallaRo_CommandSave6.Tag = settings.SavedFuncs.NonZallaRoFuncs[5];
            Button_NonZallaRo_CommandSave7.Tag = settings.SavedFuncs.NonZallaRoFuncs[6];
            Button_NonZallaRo_CommandSave8.Tag = settings.SavedFuncs.NonZallaRoFuncs[7];
            Button_NonZallaRo_CommandSave9.Tag = settings.SavedFuncs.NonZallaRoFuncs[8];
            Button_NonZallaRo_CommandSave10.Tag = settings.SavedFuncs.NonZallaRoFuncs[9];
            Button_NonZallaRo_CommandSave11.Tag = settings.SavedFuncs.NonZallaRoFuncs[10];
            Button_NonZallaRo_CommandSave12.Tag = settings.SavedFuncs.NonZallaRoFuncs[11];
            Button_NonZallaRo_CommandSave13.Tag = settings.SavedFuncs.NonZallaRoFuncs[12];
            Button_NonZallaRo_CommandSave14.Tag = settings.SavedFuncs.NonZallaRoFuncs[13];
            Button_NonZallaRo_CommandSave15.Tag = settings.SavedFuncs.NonZallaRoFuncs[14];
            Button_NonZallaRo_CommandSave16.Tag = settings.SavedFuncs.NonZallaRoFuncs[15];
        }

        /// <summary>
        /// FuncNum is 1-based. For example, a ZallaRo func with FuncNum 3 is written to
        /// ZallaRoFuncs[2], the slot loaded into Button_CommandSave3.
        /// </summary>
        private void SaveFuncSettings(SavedFunc func)
        {

            Settings settings = Settings.Default;
            if (func.IsZallaRo)
            {
                settings.SavedFuncs.ZallaRoFuncs[func.FuncNum - 1] = func;
            }
            else
            {
                settings.SavedFuncs.NonZallaRoFuncs[func.FuncNum - 1] = func;
            }
            // Save persists every settings value, not just this entry.
            settings.Save();
        }
        #endregion
        /// <summary>
        /// Yields the only device when exactly one is selected. Otherwise it returns a new blank
        /// DeviceInformation rather than null, so brand checks never throw on it.
        /// </summary>
        public MainWindow.DeviceInformation SelectedDevice
        {
            get
            {
                if (this._deviceList != null && this._deviceList.Count == 1)
                {
                    return this._deviceList[0];
                }
                return new MainWindow.DeviceInformation();
            }
        }

        /// <summary>
        /// The 2.4GHz band switch is sent over UDP_WPS to every ZallaRo device in the list,
        /// regardless of device type.
        /// </summary>
        private async void Radio_2dot4G_On_Click(object sender, MouseButtonEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (var item in _deviceList)
            {
                if (item.Brand != "ZallaRo") continue;
                try
                {
                    // Each device has its own try/catch, so one failed send is logged and the loop
                    // continues.
                    await MdaCommand.Instance.AyncSend(item.Model, "2.4GHz", "On", item.IP, IPPort.UDP_WPS);
                }
                catch { Util.Log(item.DeviceType + " wl24 ON fail"); }
            }
        }

        private async void Radio_2dot4G_Off_Click(object sender, MouseButtonEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (var item in _deviceList)
            {
                if (item.Brand != "ZallaRo") continue;
                try
                {
                    // The same per-device UDP_WPS send with "Off". Failures are logged under "wl24
                    // Off fail".
                    await MdaCommand.Instance.AyncSend(item.Model, "2.4GHz", "Off", item.IP, IPPort.UDP_WPS);
                }
                catch { Util.Log(item.DeviceType + " wl24 Off fail"); }
            }
        }
    }
}
