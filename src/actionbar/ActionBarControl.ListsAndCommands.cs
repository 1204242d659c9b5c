/*
 * Fills the action bar's option combo boxes from per-model capability data in
 * MdaCommand.Instance.models, and handles the clicks that send power, blank, mute, network,
 * Wake-on-LAN and picture-level commands to the devices in _deviceList. The list builders choose a
 * path by device type: WPS lists, LCD flags, or capability lists read from the first device entry
 * of the model's response. Aspect ratio and picture mode are filtered by a condition id derived
 * from the selected input source. In multi-select mode the lists show the union of the devices'
 * options and star those that not every device shares. Each command handler calls
 * Util.MainWindow.RestartDaemon first, then walks _deviceList in order, awaiting one device before
 * the next, and routes each device by brand and type to MDA commands, raw TCP commands,
 * Wake-on-LAN or PJLink.
 */
using mdaTool.pop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;

namespace mdaTool.actionbar
{
    public partial class ActionBarControl : UserControl
    {
        /// <summary>
        /// Fills the single-device option lists from the capability data of the selected device's
        /// model. Only "ZallaRo" devices that are neither WPS nor LCD get lists here; other brands
        /// get none.
        /// </summary>
        private void InitSingleSelectControlCB()
        {
            // The type checks run in order, so a WPS device never reaches the LCD check, and only
            // devices that are neither reach the brand test.
            if (Util.IsWPS(SelectedDevice.DeviceType))
            {
                InitWPSCB();
            }
            else if (Util.IsLCD(SelectedDevice.DeviceType))
            {
                // Passing true marks the selection as LCD only; InitLCDCB disables uniformity only
                // when _deviceList holds more than one device.
                InitLCDCB(true);
            }
            else if (SelectedDevice.Brand == "ZallaRo")
            {
                try
                {
                    // HasLCD is cleared before the model lookup, so it stays false even when the
                    // lookup fails and the catch below runs.
                    HasLCD = false;
                    // The indexer throws KeyNotFoundException when the model's capability data is
                    // not loaded. The lookup comes before any Add, so on that path no list
                    // receives items.
                    MDA mda = MdaCommand.Instance.models[SelectedDevice.Model];
                    // Only the first device entry of the model response is read. Each function is
                    // matched by its exact name, and names not in the switch are ignored.
                    foreach (Functions func in mda.response.devices[0].functions)
                    {
                        switch (func.function_name)
                        {
                            // Sources come from the first value set alone, with no condition, and
                            // are appended without clearing the list first.
                            case "Video Source":
                                foreach (Discrete dis in func.values[0].value_discrete)
                                {
                                    CB_InputSource.Items.Add(dis.value_discrete_name);
                                }
                                break;
                            // The device type tested here comes from the capability data, not from
                            // SelectedDevice.
                            case "Aspect Ratio":
                                if (Util.IsProjector(mda.response.devices[0].device_type))// Projector, Function Aspect Ratio is no condition.
                                {
                                    foreach (Discrete dis in func.values[0].value_discrete)
                                    {
                                        CB_AspectRatio.Items.Add(dis.value_discrete_name);
                                    }
                                }
                                else
                                {
                                    int conditionId; // LCD, Function Aspect Ratio has condition.
                                    // The condition id depends on the input source selection at
                                    // the moment this case runs; with no selection the fallback id
                                    // 11 is used. Example: if CondictionIDMapping returns 3 for
                                    // the selected source, only value sets whose condition_id is
                                    // "3" contribute.
                                    if (CB_InputSource.SelectedItem != null)
                                        conditionId = Util.CondictionIDMapping(CB_InputSource.SelectedItem.ToString());
                                    else
                                        conditionId = 11;
                                    foreach (Values v in func.values)
                                    {
                                        // Every matching value set is added, not just the first,
                                        // so two sets with the same condition id both append their
                                        // names.
                                        if (string.Compare(v.condition_id, conditionId.ToString()) == 0)
                                        {
                                            foreach (Discrete dis in v.value_discrete)
                                            {
                                                CB_AspectRatio.Items.Add(dis.value_discrete_name);
                                            }
                                        }
                                    }
                                }
                                break;
                            case "Picture Mode":
                                // For projectors, all picture modes come from the first value set,
                                // without regard to the source.
                                if (Util.IsProjector(mda.response.devices[0].device_type)) // Projector
                                {
                                    foreach (Discrete dis in func.values[0].value_discrete)
                                    {
                                        CB_PictureMode.Items.Add(dis.value_discrete_name);
                                    }
                                }
                                else
                                {
                                    int conditionId;
                                    if (CB_InputSource.SelectedItem != null)
                                        conditionId = Util.CondictionIDMapping(CB_InputSource.SelectedItem.ToString());
                                    else
                                        conditionId = 11;
                                    foreach (Values v in func.values)
                                    {
                                        // Unlike Aspect Ratio, a value set with condition_id "0"
                                        // is accepted whatever the source: its names are added and
                                        // the scan stops. Matching sets before it stay in the list
                                        // and later ones are skipped. Example with id 5 and sets
                                        // ordered "5", "0", "5": the first two add names, the
                                        // third is never reached.
                                        if (v.condition_id == "0")
                                        {
                                            foreach (Discrete dis in v.value_discrete)
                                            {
                                                CB_PictureMode.Items.Add(dis.value_discrete_name);
                                            }
                                            break;
                                        }
                                        else if (string.Compare(v.condition_id, conditionId.ToString()) == 0)
                                        {
                                            foreach (Discrete dis in v.value_discrete)
                                            {
                                                CB_PictureMode.Items.Add(dis.value_discrete_name);
                                            }
                                        }
                                    }
                                }
                                break;
                            // Lamp modes ignore conditions and come only from the first value set.
                            case "Lamp Mode":
                                foreach (Discrete dis in func.values[0].value_discrete)
                                {
                                    CB_LampMode.Items.Add(dis.value_discrete_name);
                                }
                                break;
                            case "Color Temp":
                                // With no selected source the fallback here is 0, not 11, so cid
                                // then matches only sets with condition_id "0", which the first
                                // branch below already handles.
                                int cid;
                                if (CB_InputSource.SelectedItem != null)
                                    cid = Util.CondictionIDMapping(CB_InputSource.SelectedItem.ToString());
                                else
                                    cid = 0;
                                // The scan rule is the same as for Picture Mode: a "0" set adds
                                // its names and ends the loop. The items go to CM_ColorTemp.
                                foreach (Values v in func.values)
                                {
                                    if (v.condition_id == "0")
                                    {
                                        foreach (Discrete dis in v.value_discrete)
                                        {
                                            CM_ColorTemp.Items.Add(dis.value_discrete_name);
                                        }
                                        break;
                                    }
                                    else if (string.Compare(v.condition_id, cid.ToString()) == 0)
                                    {
                                        foreach (Discrete dis in v.value_discrete)
                                        {
                                            CM_ColorTemp.Items.Add(dis.value_discrete_name);
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
                catch (KeyNotFoundException)
                {
                    Util.Log("InitSingleSelectControlCB Key Not Found");
                }
            }
        }

        /// <summary>
        /// Refreshes only the aspect ratio and picture mode lists against the current input source
        /// selection; WPS devices get their lists rebuilt through InitWPSCB instead. There is no
        /// LCD branch here, so any non-WPS device carrying the brand name takes the capability
        /// path.
        /// </summary>
        private void UpdateSingleSelectControlCB()
        {
            if (Util.IsWPS(SelectedDevice.DeviceType))
            {
                InitWPSCB();
            }
            else if (SelectedDevice.Brand == "ZallaRo")
            {
                try
                {
                    // A missing model throws before either list is cleared, so both keep their
                    // previous items and only the log line is written.
                    MDA mda = MdaCommand.Instance.models[SelectedDevice.Model];
                    foreach (Functions func in mda.response.devices[0].functions)
                    {
                        switch (func.function_name)
                        {
                            case "Aspect Ratio":
                                // The list is cleared before refilling, so entries for the
                                // previous source are not kept; for non-monitor types the list
                                // ends empty.
                                CB_AspectRatio.Items.Clear();
                                // The filter here is IsMonitor on the capability data's device
                                // type, where the init path tests IsProjector; only monitors get a
                                // source-filtered refill.
                                if (Util.IsMonitor(mda.response.devices[0].device_type))// LCD
                                {
                                    int conditionId;
                                    if (CB_InputSource.SelectedItem != null)
                                        conditionId = Util.CondictionIDMapping(CB_InputSource.SelectedItem.ToString());
                                    else
                                        conditionId = 11;
                                    foreach (Values v in func.values)
                                    {
                                        if (string.Compare(v.condition_id, conditionId.ToString()) == 0)
                                        {
                                            foreach (Discrete dis in v.value_discrete)
                                            {
                                                CB_AspectRatio.Items.Add(dis.value_discrete_name);
                                            }
                                        }
                                    }
                                }
                                // The combo is disabled after every refresh, whether or not items
                                // were added.
                                CB_AspectRatio.IsEnabled = false;
                                break;
                            case "Picture Mode":
                                CB_PictureMode.Items.Clear();
                                if (Util.IsMonitor(mda.response.devices[0].device_type))// LCD
                                {
                                    int conditionId;
                                    if (CB_InputSource.SelectedItem != null)
                                        conditionId = Util.CondictionIDMapping(CB_InputSource.SelectedItem.ToString());
                                    else
                                        conditionId = 11;
                                    // The "0" rule matches the init path: a set with condition_id
                                    // "0" adds its names and stops the scan.
                                    foreach (Values v in func.values)
                                    {
                                        if (v.condition_id == "0")
                                        {
                                            foreach (Discrete dis in v.value_discrete)
                                            {
                                                CB_PictureMode.Items.Add(dis.value_discrete_name);
                                            }
                                            break;
                                        }
                                        else if (string.Compare(v.condition_id, conditionId.ToString()) == 0)
                                        {
                                            foreach (Discrete dis in v.value_discrete)
                                            {
                                                CB_PictureMode.Items.Add(dis.value_discrete_name);
                                            }
                                        }
                                    }
                                }
                                // The combo is disabled regardless of content, like the aspect
                                // ratio list.
                                CB_PictureMode.IsEnabled = false;
                                break;
                        }
                    }
                }
                catch (KeyNotFoundException)
                {
                    Util.Log("InitSingleSelectControlCB Key Not Found");
                }
            }
        }

        /// <summary>
        /// Chooses one of three list modes from the type mix of the whole selection: all WPS, any
        /// LCD, or otherwise the merged capability lists.
        /// </summary>
        private void InitMultiSelectControlCB()
        {
            int wpsAndV18Count = _deviceList.FindAll(x => Util.IsWPS(x.DeviceType)).Count;
            int LCDCount = _deviceList.FindAll(x => Util.IsLCD(x.DeviceType)).Count;

            // An empty _deviceList also satisfies this equality, with both counts at 0, so it
            // takes the WPS branch.
            if (wpsAndV18Count == _deviceList.Count)
            {
                InitWPSCB();
            }
            else if (LCDCount > 0)
            {
                // Any LCD in the selection wins over the merged lists, even when other types are
                // mixed in; the argument is true only when every device is LCD. Example: three
                // devices with one LCD give InitLCDCB(false).
                InitLCDCB(LCDCount == _deviceList.Count);
            }
            else
            {
                HasLCD = false;
                // These four stay null until the first brand device reports the matching function.
                // Null marks that nothing has been reported yet, so the first list is taken as it
                // is instead of being intersected.
                IEnumerable<string> InputIntersect = null;
                IEnumerable<string> LampIntersect = null;
                IEnumerable<string> InputUnion = null;
                IEnumerable<string> LampUnion = null;

                foreach (MainWindow.DeviceInformation device in _deviceList)
                {
                    if (device.Brand == "ZallaRo")
                    {
                        try
                        {
                            // A model without loaded capability data throws here. The catch skips
                            // that device, which then adds nothing to either union and does not
                            // shrink either intersection.
                            MDA mda = MdaCommand.Instance.models[device.Model];
                            foreach (Functions func in mda.response.devices[0].functions)
                            {
                                switch (func.function_name)
                                {
                                    case "Video Source":
                                        List<string> inputList = new List<string>();
                                        foreach (Discrete dis in func.values[0].value_discrete)
                                        {
                                            inputList.Add(dis.value_discrete_name);
                                        }
                                        // Intersect and Union are deferred LINQ queries, so each
                                        // pass wraps the previous query, and nothing runs until
                                        // the loops below enumerate them. Example: sources A, B, C
                                        // on one device and A, C on another give a union of A, B,
                                        // C and an intersection of A, C.
                                        InputIntersect = InputIntersect != null ? InputIntersect.Intersect(inputList) : inputList;
                                        // The first device's list is used directly, so duplicates
                                        // inside it are only removed once a second device's list
                                        // has been combined through Union.
                                        InputUnion = InputUnion != null ? InputUnion.Union(inputList) : inputList;
                                        break;
                                    case "Lamp Mode":
                                        List<string> lampList = new List<string>();
                                        foreach (Discrete dis in func.values[0].value_discrete)
                                        {
                                            lampList.Add(dis.value_discrete_name);
                                        }
                                        LampIntersect = LampIntersect != null ? LampIntersect.Intersect(lampList) : lampList;
                                        LampUnion = LampUnion != null ? LampUnion.Union(lampList) : lampList;
                                        break;
                                }
                            }

                            // A monitor empties the lamp intersection after its functions are
                            // read, so every lamp mode, gathered before or after it, gets a star.
                            // Its own lamp modes, if it reports any, still enter the union.
                            if (Util.IsMonitor(device.DeviceType))
                            {
                                LampIntersect = new List<string>();
                            }
                        }
                        catch (KeyNotFoundException)
                        {
                            Util.Log("InitMultiSelectControlCB Key Not Found");
                        }
                    }
                    else
                    {
                        // A device that is not "ZallaRo" has no capability data. Emptying both
                        // intersections makes every entry starred. Any later "ZallaRo" device
                        // intersects with the empty set, so the intersection stays empty.
                        InputIntersect = new List<string>();
                        LampIntersect = new List<string>();
                    }
                }

                // The union stays null when no "ZallaRo" device reported sources. In that case the
                // list stays empty and no star is shown.
                if (InputUnion != null)
                {
                    // InputIntersect is never null here: it is assigned wherever InputUnion is, or
                    // set to an empty list for a non-brand device. Continuing the example, A and C
                    // are added plainly and B is added as "B *", which also shows the star hint.
                    foreach (string each in InputUnion)
                    {
                        if (InputIntersect.Contains(each))
                        {
                            CB_InputSource.Items.Add(each);
                        }
                        else
                        {
                            CB_InputSource.Items.Add(each + " *");
                            // This method only ever sets the hint to Visible and never hides it.
                            InputSourceStar.Visibility = Visibility.Visible;
                        }
                    }
                }

                // LampUnion is non-null only when some brand device reported Lamp Mode;
                // LampIntersect is then non-null as well.
                if (LampUnion != null)
                {
                    foreach (string each in LampUnion)
                    {
                        // Entries missing from any device get the " *" suffix, and so does every
                        // entry once a monitor with loaded data is in the selection.
                        if (LampIntersect.Contains(each))
                        {
                            CB_LampMode.Items.Add(each);
                        }
                        else
                        {
                            CB_LampMode.Items.Add(each + " *");
                            LampModeStar.Visibility = Visibility.Visible;
                        }
                    }
                }
                // Both lists are tagged "Multi" only on this branch; the WPS and LCD branches
                // leave the Tag untouched.
                CB_InputSource.Tag = "Multi";
                CB_LampMode.Tag = "Multi";
            }
        }

        /// <summary>
        /// Fills the HDCP and network standby lists from the capability data of the first device in
        /// _deviceList only; the multi-select path calls it only when every device is WPS. Items
        /// are appended without clearing the lists.
        /// </summary>
        private void InitWPSCB()
        {
            try
            {
                MDA mda = MdaCommand.Instance.models[_deviceList[0].Model];
                foreach (Functions func in mda.response.devices[0].functions)
                {
                    switch (func.function_name)
                    {
                        case "HDCP Mode":
                            // Both cases check the model's own device type again, so a non-WPS
                            // model at index 0 yields no items even when the function exists.
                            if (Util.IsWPS(mda.response.devices[0].device_type))
                            {
                                foreach (Discrete dis in func.values[0].value_discrete)
                                {
                                    CB_HDCPMode.Items.Add(dis.value_discrete_name);
                                }
                            }
                            break;
                        case "Network Standby After Idle":
                            if (Util.IsWPS(mda.response.devices[0].device_type))
                            {
                                foreach (Discrete dis in func.values[0].value_discrete)
                                {
                                    string str = string.Empty;
                                    // "Off" is shown unchanged; any other value is read as
                                    // minutes, so "30" becomes "after 30 min.".
                                    if (dis.value_discrete_name == "Off")
                                    {
                                        str = dis.value_discrete_name;
                                    }
                                    else
                                    {
                                        str = "after " + dis.value_discrete_name + " min.";
                                    }
                                    CB_NetworkStandby.Items.Add(str);
                                }
                            }
                            break;
                    }
                }
            }
            catch (KeyNotFoundException)
            {
                Util.Log("Init WPS SelectControlCB Key Not Found");
            }
        }

        /// <summary>
        /// Records the LCD flags for the control; onlyLCD is true when the whole selection is LCD.
        /// Any exception is logged with the method name as a prefix.
        /// </summary>
        private void InitLCDCB(bool onlyLCD)
        {
            try
            {
                HasLCD = true;
                IsOnlyLCD = onlyLCD;
                // Uniformity is disabled only for a multi-device, all-LCD selection; a single LCD
                // or a mixed selection leaves its IsEnabled unchanged.
                if (onlyLCD && _deviceList.Count > 1) { CB_Uniformity.IsEnabled = false; }
            }
            catch(Exception ex)
            {
                Util.Log("[InitLCDCB] " + ex.Message);
            }
        }

        /// <summary>
        /// Shifts an element by offsets from its current Grid cell, not to absolute coordinates.
        /// Example: at row 2, column 1, MovePosition(e, 1, -1) puts it at row 3, column 0. The
        /// results must stay non-negative, because Grid rejects negative row and column values.
        /// </summary>
        private void MovePosition(UIElement element, int row, int column)
        {
            Grid.SetRow(element, Grid.GetRow(element) + row);
            Grid.SetColumn(element, Grid.GetColumn(element) + column);
        }

        /// <summary>
        /// Devices are handled one at a time, each awaited before the next, so a slow or
        /// unreachable device delays the ones after it. Routing order: WPS over UDP, projectors by
        /// Wake-on-LAN or TCP, LCD by a raw command on port 5040, other brand types by the ping
        /// test below, and any other brand through PJLink.
        /// </summary>
        private async void Radio_Power_On_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (MainWindow.DeviceInformation device in _deviceList)
            {
                if (device.Brand == "ZallaRo")
                {
                    if (Util.IsWPS(device.DeviceType))
                    {
                        await MdaCommand.Instance.AyncSend(device.Model, "Power", "On", device.IP, IPPort.UDP_WPS);
                    }
                    else if (Util.IsProjector(device.DeviceType))
                    {
                        // A projector with WakeOnLAN set is sent only the Wake-on-LAN packet and
                        // never the power command.
                        if (device.WakeOnLAN)
                        {
                            await Communication.WakeOnLAN(device.MacAddress, device.IP);
                            Util.Log("WakeOnLAN to: " + device.IP);
                        }
                        else
                        {
                            await MdaCommand.Instance.AyncSend(device.Model, "Power", "On", device.IP, IPPort.TCP_CR);
                        }
                    }
                    else if (Util.IsLCD(device.DeviceType))
                    {
                        // LCD devices bypass the model capability data: a fixed command from Util
                        // goes straight to port 5040.
                        await MdaCommand.Instance.AsyncCommunicate(Util.LCD_POWER_SET_ON, device.IP, 5040);
                    }
                    else
                    {
                        try
                        {
                            // For other "ZallaRo" types, a ping with a 1500 ms timeout decides the
                            // method. If the device answers, the power command is sent. If it does
                            // not, Wake-on-LAN is tried when enabled. Otherwise only a log line is
                            // written.
                            Ping pingSender = new Ping();                           
                            // SendPingAsync can throw as well as return a failed status, for
                            // example when a host name cannot be resolved. The catch below logs
                            // either case and the loop moves on to the next device.
                            PingReply reply = await pingSender.SendPingAsync(device.IP, 1500);
                            // Only Success counts as reachable; any other status, such as TimedOut
                            // after 1500 ms, takes the Wake-on-LAN path.
                            if (reply.Status == IPStatus.Success)
                            {
                                await MdaCommand.Instance.SetCommand(device.Model, "power", "ON", device.IP, string.Empty, string.Empty, IPPort.TCP_ASCII);
                            }
                            else
                            {
                                if (device.WakeOnLAN)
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
                            Util.Log(device.DeviceType + " Send On Command Fail");
                        }
                    }
                }
                else
                {
                    // Every device without the brand name is treated as PJLink, whatever its type.
                    await MdaCommand.Instance.PJLinkSetPowerOn(device.IP);
                }     
            }
        }

        /// <summary>
        /// Follows the power-on routing without Wake-on-LAN or ping. Projectors and WPS get the MDA
        /// Power Off command on their own ports, LCDs a fixed off command on port 5040, other brand
        /// types an ASCII power OFF, and other brands PJLink.
        /// </summary>
        private async void Radio_Power_Standby_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (MainWindow.DeviceInformation device in _deviceList)
            {
                if (device.Brand == "ZallaRo")
                {
                    if (Util.IsProjector(device.DeviceType))
                    {
                        await MdaCommand.Instance.AyncSend(device.Model, "Power", "Off", device.IP, IPPort.TCP_CR);
                    }
                    else if (Util.IsWPS(device.DeviceType))
                    {
                        await MdaCommand.Instance.AyncSend(device.Model, "Power", "Off", device.IP, IPPort.UDP_WPS);
                    }
                    else if (Util.IsLCD(device.DeviceType))
                    {
                        await MdaCommand.Instance.AsyncCommunicate(Util.LCD_POWER_SET_OFF, device.IP, 5040);
                    }
                    else
                    {
                        // Only this ASCII path is guarded; a failure is logged and the loop
                        // continues with the next device.
                        try
                        {
                            await MdaCommand.Instance.SetCommand(device.Model, "power", "OFF", device.IP, string.Empty, string.Empty, IPPort.TCP_ASCII);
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
            }
        }

        /// <summary>
        /// Shutdown asks for confirmation first. It acts only on "ZallaRo" monitors; other selected
        /// devices are skipped without notice.
        /// </summary>
        private async void Radio_Power_Shutdown_Click(object sender, RoutedEventArgs e)
        {
            Dialog popUp = new Dialog(CultureHelper.Translate("Lost_Control_Risk"), CultureHelper.Translate("This_device_supports_remote_power_on_after") + "\n" + CultureHelper.Translate("shutdown_via_Power_On_button")
                + "."+ "\n\n" + CultureHelper.Translate("However_there_are_still_risks") + "." + "\n\n" + CultureHelper.Translate("Please_confirm_the_real_Shutdown_with_care") + ".",
                CultureHelper.Translate("Shutdown_"), CultureHelper.Translate("BtnCancel"), false);
            // ShowDialog blocks until the dialog closes, so DialogResult is settled when the next
            // check reads it.
            popUp.ShowDialog();

            // DialogResult is a nullable bool; only an explicit true proceeds, while false or null
            // closes the dialog and sends nothing.
            if (popUp.DialogResult == true)
            {
                Util.MainWindow.RestartDaemon();
                foreach (MainWindow.DeviceInformation device in _deviceList)
                {
                    if (device.Brand == "ZallaRo" && Util.IsMonitor(device.DeviceType))
                    {
                        // The shutdown command is a fixed string from Util, sent straight over the
                        // ASCII port rather than looked up in the model data.
                        await Communication.SendCommand(device.IP, Util.ZALLARO_MONITOR_SHUTDOWN, IPPort.TCP_ASCII);
                    }
                }
            }
            else
            {
                popUp.Close();
            }
        }

        /// <summary>
        /// For projectors, blank is the MDA Blank function; other brand types get the power OFF
        /// command instead, and devices of other brands receive nothing.
        /// </summary>
        private async void Radio_Blank_On_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (MainWindow.DeviceInformation device in _deviceList)
            {
                if (device.Brand == "ZallaRo" )
                {
                    if (Util.IsProjector(device.DeviceType))
                    {
                        await MdaCommand.Instance.AyncSend(device.Model, "Blank", "On", device.IP, IPPort.TCP_CR);
                    }
                    else
                    {
                        try
                        {
                            await MdaCommand.Instance.SetCommand(device.Model, "power", "OFF", device.IP, string.Empty, string.Empty, IPPort.TCP_ASCII);
                        }
                        catch
                        {
                            Util.Log(device.DeviceType + " blank on fail");
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// Reverses blank on: projectors get Blank Off and other brand types the power ON command;
        /// devices of other brands are skipped.
        /// </summary>
        private async void Radio_Blank_Off_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (MainWindow.DeviceInformation device in _deviceList)
            {
                if (device.Brand == "ZallaRo")
                {
                    if (Util.IsProjector(device.DeviceType))
                    {
                        await MdaCommand.Instance.AyncSend(device.Model, "Blank", "Off", device.IP, IPPort.TCP_CR);
                    }
                    else
                    {
                        try
                        {
                            await MdaCommand.Instance.SetCommand(device.Model, "power", "ON", device.IP, string.Empty, string.Empty, IPPort.TCP_ASCII);
                        }
                        catch
                        {
                            Util.Log(device.DeviceType + " blank off fail");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For non-projectors the handler reads the live mute state before acting, so the command
        /// is skipped when neither the cached nor the live state reads off.
        /// </summary>
        private async void Radio_Mute_On_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            
            foreach (MainWindow.DeviceInformation device in _deviceList)
            {
                if (device.Brand == "ZallaRo")
                {
                    if (Util.IsProjector(device.DeviceType))
                    {
                        await MdaCommand.Instance.AyncSend(device.Model, "Mute", "On", device.IP, IPPort.TCP_CR);
                    }
                    else
                    {
                        // volume holds the reply of GetOnOffByCommand for Mute, not a volume
                        // level.
                        string volume = await MdaCommand.Instance.GetOnOffByCommand(device.Model, "Mute", device.IP, IPPort.TCP_ASCII);
                        // The command is sent when either the cached device.Mute or the live reply
                        // says off, compared ignoring case. Example: cached "ON" with a live "off"
                        // still sends Mute ON.
                        if (string.Compare(device.Mute, "OFF", true) == 0 || string.Compare(volume, "Off", true) == 0)
                        {
                            try
                            {
                                await MdaCommand.Instance.SetCommand(device.Model, "Mute", "ON", device.IP, string.Empty, string.Empty, IPPort.TCP_ASCII);
                            }
                            catch
                            {
                                Util.Log(device.DeviceType + " Mute ON fail");
                            }
                        }
                    }   

                    // With a single selected device the volume label is set to 0 after the mute,
                    // on both branches; with several devices the label is left alone.
                    if (_deviceList.Count == 1)
                    {
                        Label_Control_Volume_Value.Content = 0;
                    }
                }
            }      
        }

        private async void Radio_Mute_Off_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();

            foreach (MainWindow.DeviceInformation device in _deviceList)
            {
                if (device.Brand == "ZallaRo")
                {
                    if (Util.IsProjector(device.DeviceType))
                    {
                        await MdaCommand.Instance.AyncSend(device.Model, "Mute", "Off", device.IP, IPPort.TCP_CR);
                    }
                    else
                    {
                        string volume = await MdaCommand.Instance.GetOnOffByCommand(device.Model, "Mute", device.IP, IPPort.TCP_ASCII);
                        // Mirrors mute on: OFF is sent when either the cached state or the live
                        // reply says on, ignoring case.
                        if (string.Compare(device.Mute, "ON", true) == 0 || string.Compare(volume, "On", true) == 0)
                        {
                            try
                            {
                                await MdaCommand.Instance.SetCommand(device.Model, "Mute", "OFF", device.IP, string.Empty, string.Empty, IPPort.TCP_ASCII);
                            }
                            catch
                            {
                                Util.Log(device.DeviceType + " Mute OFF fail");
                            }
                        }
                    }                  

                    // For a single device the volume is read back after unmuting and shown in the
                    // label that mute on set to 0.
                    if (_deviceList.Count == 1)
                    {
                        string volumeValue;
                        if (Util.IsProjector(device.DeviceType))
                        {
                            // Projectors are read over the CR port with AyncReadByFunc, and the
                            // label takes whatever string comes back, an empty one included.
                            volumeValue = await MdaCommand.Instance.AyncReadByFunc(device.Model, device.IP, "Volume", string.Empty, null, IPPort.TCP_CR);
                            Label_Control_Volume_Value.Content = volumeValue;
                        }                       
                        else
                        {
                            try
                            {
                                volumeValue = await MdaCommand.Instance.GetValueByCommand(device.Model, "Volume", device.IP, IPPort.TCP_ASCII);
                                Label_Control_Volume_Value.Content = volumeValue;
                            }
                            catch
                            {
                                Util.Log(device.DeviceType + " get volume fail");
                            }
                        }
                        
                    }
                }
            }
            
        }

        /// <summary>
        /// Sent to every device in the list, whatever its brand or type, through the model's MDA
        /// command on the CR port.
        /// </summary>
        private async void Radio_Network_On_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (MainWindow.DeviceInformation device in _deviceList)
            {
                await MdaCommand.Instance.AyncSend(device.Model, "Network standby", "On", device.IP, IPPort.TCP_CR);
            }
        }

        private async void Radio_Network_Off_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (MainWindow.DeviceInformation device in _deviceList)
            {
                await MdaCommand.Instance.AyncSend(device.Model, "Network standby", "Off", device.IP, IPPort.TCP_CR);
            }
        }

        /// <summary>
        /// Follows the network standby pattern, with no brand or type filter.
        /// </summary>
        private async void Radio_MonitorOut_On_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (MainWindow.DeviceInformation device in _deviceList)
            {
                await MdaCommand.Instance.AyncSend(device.Model, "Monitor Out", "On", device.IP, IPPort.TCP_CR);
            }
        }

        private async void Radio_MonitorOut_Off_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (MainWindow.DeviceInformation device in _deviceList)
            {
                await MdaCommand.Instance.AyncSend(device.Model, "Monitor Out", "Off", device.IP, IPPort.TCP_CR);
            }
        }

        /// <summary>
        /// There is no brand check here. Monitors get a fixed command from Util over the ASCII
        /// port, projectors the MDA Wake On LAN function, and any other type is skipped.
        /// </summary>
        private async void Radio_WakeOnLan_On_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (MainWindow.DeviceInformation device in _deviceList)
            {
                if (Util.IsMonitor(device.DeviceType))
                {
                    await Communication.SendCommand(device.IP, Util.ZALLARO_MONITOR_WOL_ON, IPPort.TCP_ASCII);
                }
                else if (Util.IsProjector(device.DeviceType))
                {
                    await MdaCommand.Instance.AyncSend(device.Model, "Wake On LAN", "On", device.IP, IPPort.TCP_CR);
                }
            }
        }

        /// <summary>
        /// Mirrors the On handler, sending the Off command for each type.
        /// </summary>
        private async void Radio_WakeOnLan_Off_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (MainWindow.DeviceInformation device in _deviceList)
            {
                if (Util.IsMonitor(device.DeviceType))
                {
                    await Communication.SendCommand(device.IP, Util.ZALLARO_MONITOR_WOL_OFF, IPPort.TCP_ASCII);
                }
                else if (Util.IsProjector(device.DeviceType))
                {
                    await MdaCommand.Instance.AyncSend(device.Model, "Wake On LAN", "Off", device.IP, IPPort.TCP_CR);
                }
            }
        }

        /// <summary>
        /// Projectors step with a relative "del" operation; other types read the backlight, compute
        /// the new value and send it with "del". Each step is followed by a read-back, and the
        /// label shows the last non-empty reading, so with several devices the last device read
        /// wins.
        /// </summary>
        private async void Button_BrightnessDown_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (MainWindow.DeviceInformation device in _deviceList)
            {
                if (Util.IsProjector(device.DeviceType))
                {
                    await MdaCommand.Instance.AyncSendOperation(device.Model, "Brightness", "del", device.IP, IPPort.TCP_CR);
                    string brightness = await MdaCommand.Instance.AyncReadByFunc(device.Model, device.IP, "Brightness", string.Empty, null, IPPort.TCP_CR);
                    if (brightness != string.Empty)
                    {
                        Label_Control_Brightness_Value.Content = brightness;
                    }
                }
                else
                {
                    try
                    {
                        // Example: a reply of "50" gives 49, sent as "49". A reply that is not a
                        // whole number, such as an empty string, makes int.Parse throw, and the
                        // empty catch skips the device without a log line.
                        int curValue = int.Parse(await MdaCommand.Instance.GetValueByCommand(device.Model, "Backlight", device.IP, IPPort.TCP_ASCII)) - 1;
                        string value = curValue.ToString();
                        
                        await MdaCommand.Instance.SetCommand(device.Model, "Backlight", string.Empty, device.IP, "del", value, IPPort.TCP_ASCII);
                        string brightness = await MdaCommand.Instance.GetValueByCommand(device.Model, "Backlight", device.IP, IPPort.TCP_ASCII);
                        if (brightness != string.Empty)
                        {
                            Label_Control_Brightness_Value.Content = brightness;
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Follows the down handler, using "add" and plus one; a backlight of 50 is sent as 51.
        /// </summary>
        private async void Button_BrightnessUp_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (MainWindow.DeviceInformation device in _deviceList)
            {
                if (Util.IsProjector(device.DeviceType))
                {
                    await MdaCommand.Instance.AyncSendOperation(device.Model, "Brightness", "add", device.IP, IPPort.TCP_CR);
                    string brightness = await MdaCommand.Instance.AyncReadByFunc(device.Model, device.IP, "Brightness", string.Empty, null, IPPort.TCP_CR);
                    if (brightness != string.Empty)
                    {
                        Label_Control_Brightness_Value.Content = brightness;
                    }
                }
                else
                {
                    try
                    {
                        int curValue = int.Parse(await MdaCommand.Instance.GetValueByCommand(device.Model, "Backlight", device.IP, IPPort.TCP_ASCII)) + 1;
                        string value = curValue.ToString();

                        await MdaCommand.Instance.SetCommand(device.Model, "Backlight", string.Empty, device.IP, "add", value, IPPort.TCP_ASCII);
                        string brightness = await MdaCommand.Instance.GetValueByCommand(device.Model, "Backlight", device.IP, IPPort.TCP_ASCII);
                        if (brightness != string.Empty)
                        {
                            Label_Control_Brightness_Value.Content = brightness;
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Volume steps follow the brightness pattern: a relative "del" for projectors; for others
        /// a read, minus one and "del" with the new value; then a read-back into the volume label.
        /// </summary>
        private async void Button_VolumeDown_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (MainWindow.DeviceInformation device in _deviceList)
            {
                if (Util.IsProjector(device.DeviceType))
                {
                    await MdaCommand.Instance.AyncSendOperation(device.Model, "Volume", "del", device.IP, IPPort.TCP_CR);
                    string volume = await MdaCommand.Instance.AyncReadByFunc(device.Model, device.IP, "Volume", string.Empty, null, IPPort.TCP_CR);
                    if (volume != string.Empty)
                    {
                        Label_Control_Volume_Value.Content = volume;
                    }
                }
                else
                {
                    try
                    {
                        // Example: a reply of "12" sends "11"; a non-numeric reply ends this
                        // device's step silently in the empty catch.
                        int curValue = int.Parse(await MdaCommand.Instance.GetValueByCommand(device.Model, "Volume", device.IP, IPPort.TCP_ASCII)) - 1;
                        string value = curValue.ToString();

                        await MdaCommand.Instance.SetCommand(device.Model, "Volume", string.Empty, device.IP, "del", value, IPPort.TCP_ASCII);
                        string volume = await MdaCommand.Instance.GetValueByCommand(device.Model, "Volume", device.IP, IPPort.TCP_ASCII);
                        if (volume != string.Empty)
                        {
                            Label_Control_Volume_Value.Content = volume;
                        }
                    }
                    catch
                    {

                    }
                }                            
            }
        }

        /// <summary>
        /// Plus-one counterpart of the volume down handler, using the "add" operation; a reading of
        /// 12 is sent as 13.
        /// </summary>
        private async void Button_VolumeUp_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (MainWindow.DeviceInformation device in _deviceList)
            {
                if (Util.IsProjector(device.DeviceType))
                {
                    await MdaCommand.Instance.AyncSendOperation(device.Model, "Volume", "add", device.IP, IPPort.TCP_CR);
                    string volume = await MdaCommand.Instance.AyncReadByFunc(device.Model, device.IP, "Volume", string.Empty, null, IPPort.TCP_CR);
                    if (volume != string.Empty)
                    {
                        Label_Control_Volume_Value.Content = volume;
                    }
                }
                else
                {
                    try
                    {
                        int curValue = int.Parse(await MdaCommand.Instance.GetValueByCommand(device.Model, "Volume", device.IP, IPPort.TCP_ASCII)) + 1;
                        string value = curValue.ToString();

                        await MdaCommand.Instance.SetCommand(device.Model, "Volume", string.Empty, device.IP, "add", value, IPPort.TCP_ASCII);
                        string volume = await MdaCommand.Instance.GetValueByCommand(device.Model, "Volume", device.IP, IPPort.TCP_ASCII);
                        if (volume != string.Empty)
                        {
                            Label_Control_Volume_Value.Content = volume;
                        }
                    }
                    catch
                    {

                    }
                }                    
            }

            
        }

        /// <summary>
        /// Only monitors take part; for them the new level is sent with the "set" operation as an
        /// absolute value, then read back.
        /// </summary>
        private async void Button_CM_BrightnessDown_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (MainWindow.DeviceInformation device in _deviceList)
            {
                if (Util.IsMonitor(device.DeviceType))
                {
                    try
                    {
                        // Example: a reading of "40" sends "39"; an unparsable reply skips the
                        // device silently.
                        int curValue = int.Parse(await MdaCommand.Instance.GetValueByCommand(device.Model, "brightness", device.IP, IPPort.TCP_ASCII)) - 1;
                        string value = curValue.ToString();

                        await MdaCommand.Instance.SetCommand(device.Model, "brightness", string.Empty, device.IP, "set", value, IPPort.TCP_ASCII);
                        string brightness = await MdaCommand.Instance.GetValueByCommand(device.Model, "brightness", device.IP, IPPort.TCP_ASCII);
                        // A reply of "-1" is treated like an empty one and leaves the label
                        // unchanged.
                        if (brightness != string.Empty && brightness != "-1")
                        {
                            Label_Control_CM_Brightness_Value.Content = brightness;
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Follows the down handler with plus one; a reading of 40 sends 41.
        /// </summary>
        private async void Button_CM_BrightnessUp_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (MainWindow.DeviceInformation device in _deviceList)
            {
                if (Util.IsMonitor(device.DeviceType))
                {
                    try
                    {
                        int curValue = int.Parse(await MdaCommand.Instance.GetValueByCommand(device.Model, "brightness", device.IP, IPPort.TCP_ASCII)) + 1;
                        string value = curValue.ToString();

                        await MdaCommand.Instance.SetCommand(device.Model, "brightness", string.Empty, device.IP, "set", value, IPPort.TCP_ASCII);
                        string brightness = await MdaCommand.Instance.GetValueByCommand(device.Model, "brightness", device.IP, IPPort.TCP_ASCII);
                        if (brightness != string.Empty && brightness != "-1")
                        {
                            Label_Control_CM_Brightness_Value.Content = brightness;
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Contrast follows the monitor brightness flow: read, minus one, absolute "set", read
        /// back.
        /// </summary>
        private async void Button_CM_ContrastDown_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (MainWindow.DeviceInformation device in _deviceList)
            {
                if (Util.IsMonitor(device.DeviceType))
                {
                    try
                    {
                        int curValue = int.Parse(await MdaCommand.Instance.GetValueByCommand(device.Model, "contrast", device.IP, IPPort.TCP_ASCII)) - 1;
                        string value = curValue.ToString();

                        await MdaCommand.Instance.SetCommand(device.Model, "contrast", string.Empty, device.IP, "set", value, IPPort.TCP_ASCII);
                        string contrast = await MdaCommand.Instance.GetValueByCommand(device.Model, "contrast", device.IP, IPPort.TCP_ASCII);
                        // Empty and "-1" replies leave the contrast label unchanged.
                        if (contrast != string.Empty && contrast != "-1")
                        {
                            Label_Control_CM_Contrast_Value.Content = contrast;
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Plus-one counterpart for contrast; a reading of 60 sends 61.
        /// </summary>
        private async void Button_CM_ContrastUp_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (MainWindow.DeviceInformation device in _deviceList)
            {
                if (Util.IsMonitor(device.DeviceType))
                {
                    try
                    {
                        int curValue = int.Parse(await MdaCommand.Instance.GetValueByCommand(device.Model, "contrast", device.IP, IPPort.TCP_ASCII)) + 1;
                        string value = curValue.ToString();

                        await MdaCommand.Instance.SetCommand(device.Model, "contrast", string.Empty, device.IP, "set", value, IPPort.TCP_ASCII);
                        string contrast = await MdaCommand.Instance.GetValueByCommand(device.Model, "contrast", device.IP, IPPort.TCP_ASCII);
                        if (contrast != string.Empty && contrast != "-1")
                        {
                            Label_Control_CM_Contrast_Value.Content = contrast;
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Sharpness steps down by one, for monitors only, using the same read, "set" and read-back
        /// sequence. An unparsable reply skips the device silently, and the label ignores empty or
        /// "-1" replies.
        /// </summary>
        private async void Button_CM_SharpnessDown_Click(object sender, RoutedEventArgs e)
        {
            Util.MainWindow.RestartDaemon();
            foreach (MainWindow.DeviceInformation device in _deviceList)
            {
                if (Util.IsMonitor(device.DeviceType))
                {
                    try
                    {
                        int curValue = int.Parse(await MdaCommand.Instance.GetValueByCommand(device.Model, "Sharpness", device.IP, IPPort.TCP_ASCII)) - 1;
                        string value = curValue.ToString();

                        await MdaCommand.Instance.SetCommand(device.Model, "Sharpness", string.Empty, device.IP, "set", value, IPPort.TCP_ASCII);
                        string sharpness = await MdaCommand.Instance.GetValueByCommand(device.Model, "Sharpness", device.IP, IPPort.TCP_ASCII);
                        if (sharpness != string.Empty && sharpness != "-1")
                        {
                            Label_Control_CM_Sharpness_Value.Content = sharpness;
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }
    }
}
