/*
 * Main-window logic that copies the state of a device tree node into the action-bar panels and
 * handles the menu and refresh-button events. UpdateActionBarUI reads an MDATreeNode and fills the
 * information panel, showing "N/A" for empty values. It then sets the control panel's radios,
 * combo boxes and buttons to match, disabling controls whose value the device did not report.
 * UpdateBigSmallPage switches each action-bar panel hosted in a Border between its big and small
 * layout, depending on the action-bar column width. Description edits go from
 * UpdateActionBarInfoDescription into every tree item under root whose header matches. The refresh
 * toggle restarts the daemon when checked or unchecked, but cancels pending web requests instead
 * when its tooltip shows the cancel text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;
using System.Runtime.CompilerServices;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Windows.Interop;
using System.ComponentModel;
using System.Web;
using System.Xml.XPath;
using System.Collections.Concurrent;
using System.Xml.Serialization;
using ZXing;
using mdaTool.actionbar;
using mdaTool.pop;
using mdaTool.style;
using System.Windows.Media.Effects;
using System.Timers;
using System.Windows.Forms;
using Xceed.Wpf.Toolkit;
using static mdaTool.Util;

namespace mdaTool
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        #region Member Variables
        /// <summary>
        /// Set when the control menu opens; cleared on close only if no other top menu is still
        /// open (see ControlMenu_Closed).
        /// </summary>
        private bool _isControlMenuOpen = false;
        private bool _isTreeviewMenuOpen = false;
        #endregion

        #region Public Properties
        private Point _lastMouseDown;
        private System.Windows.Controls.TreeViewItem draggedItem;
        private TreeViewItem _target;

        private DragManager dragManager;
        private MultiSelectedManger multiSelectedManger;
        private NotifyPasswordWindow dialog;
        #endregion
        /// <summary>
        /// Root tree item whose visual descendants are searched by UpdateTreeNodeDescription and
        /// handed to the export dialogs.
        /// </summary>
        public TreeViewItem root;
        /// <summary>
        /// Windows Forms tray icon, hosted from this WPF window.
        /// </summary>
        private System.Windows.Forms.NotifyIcon NotifyIconMda;
        private bool _isRefreshChecked = false;
        private bool _hasNewError = false;

        #region function
        /// <summary>
        /// Applies the big or small layout to each action-bar panel that is currently hosted, based
        /// on the column width. Example: width 551 gives the big layout, while 550 or less gives
        /// the small one. Empty Borders are skipped, so panels not yet created are left alone.
        /// </summary>
        private void UpdateBigSmallPage()
        {
            // Width.Value is read directly, so the threshold is compared against the numeric part
            // of the GridLength whatever its unit type.
            if (ActionBarColumn.Width.Value > 550)
            {
                //Information BigPage
                if (BorderInfo.Child != null)
                {
                    ((BorderInfo.Child as mdaTool.actionbar.ActionBarInfo)).SetBigPage();
                }
                //Control BigPage
                if (BorderControl.Child != null)
                {
                    ((BorderControl.Child as mdaTool.actionbar.ActionBarControl)).SetBigPage();
                }
                //Upgrade BigPage
                if (BorderUpgrade.Child != null)
                {
                    ((BorderUpgrade.Child as mdaTool.actionbar.ActionBarUpgrade)).SetBigPage();
                }
                //Schedule BigPage
                if (BorderSchedule.Child != null)
                {
                    // The schedule panel is called by reflection rather than by a cast, so its
                    // child must expose a public parameterless SetBigPage method.
                    BorderSchedule.Child.GetType().GetMethod("SetBigPage").Invoke(BorderSchedule.Child, null);
                }
                //TxUpdate BigPage
                if (BorderTxUpdate.Child != null)
                {
                    (BorderTxUpdate.Child as mdaTool.actionbar.ActionBarTxUpdate).SetBigPage();
                }
            }
            else
            {
                //Information SmallPage
                if (BorderInfo.Child != null)
                {
                    (BorderInfo.Child as mdaTool.actionbar.ActionBarInfo).SetSmallPage();
                }
                //Control SmallPage
                if (BorderControl.Child != null)
                {
                    (BorderControl.Child as mdaTool.actionbar.ActionBarControl).SetSmallPage();
                }
                //Upgrade SmallPage
                if (BorderUpgrade.Child != null)
                {
                    (BorderUpgrade.Child as mdaTool.actionbar.ActionBarUpgrade).SetSmallPage();
                }
                //Schedule SmallPage
                if (BorderSchedule.Child != null)
                {
                    // Same reflection call as the big-page branch; the child must expose a public
                    // parameterless SetSmallPage method.
                    BorderSchedule.Child.GetType().GetMethod("SetSmallPage").Invoke(BorderSchedule.Child, null);
                }
                //TxUpdate SmallPage
                if (BorderTxUpdate.Child != null)
                {
                    (BorderTxUpdate.Child as mdaTool.actionbar.ActionBarTxUpdate).SetSmallPage();
                }
            }
        }
        /// <summary>
        /// Writes the new description into the information panel, then into each matching tree
        /// node. Returns true when at least one tree item with the given name was updated.
        /// </summary>
        public bool UpdateActionBarInfoDescription(string name,string oldDescription,string newDescription)
        {
            bool updated = false;
            mdaTool.actionbar.ActionBarInfo info = BorderInfo.Child as mdaTool.actionbar.ActionBarInfo;
            if(newDescription!= "MDA_NullString" || newDescription != "")
            {
                // The panel is updated before the tree, so the panel shows the new text even when
                // no tree item matches the name.
                info.Description = newDescription;
                updated=UpdateTreeNodeDescription(name,oldDescription, newDescription);
            }
            return updated;
        }
        /// <summary>
        /// Walks every TreeViewItem in the visual tree below root and compares its header text with
        /// name. Every match is updated, so duplicate names all receive the same description.
        /// </summary>
        private bool UpdateTreeNodeDescription(string name,string oldDescription, string newDescription)
        {
            bool updated = false;
            foreach (var o in FindVisualChildren<System.Windows.Controls.TreeViewItem>(root))
            {
                if(o.Header.ToString()== name)
                {
                    // Each matched item's Tag is expected to hold its MDATreeNode; the description
                    // is stored on that node object.
                    MDATreeNode node = (MDATreeNode)o.Tag;
                    if(newDescription!= "MDA_NullString" || newDescription != "")
                    {
                        node.description = newDescription;
                        updated = true;
                    }
                }
            }
            return updated;
        }
        /// <summary>
        /// Copies one node's status into the information panel and sets the control panel to match.
        /// Information fields become "N/A" when empty. Control rows are checked, selected or
        /// disabled according to the reported value.
        /// </summary>
        private void UpdateActionBarUI(MDATreeNode node)
        {
            mdaTool.actionbar.ActionBarInfo info = BorderInfo.Child as mdaTool.actionbar.ActionBarInfo;
            info.Power = node.powerStatus;
            // Fields tested with == "" map only the empty string to "N/A"; a null value is passed
            // on as null, while the IsNullOrEmpty checks further down map both.
            info.LightUsage = node.lightUsage == "" ? "N/A" : node.lightUsage;
            // Copied as is, without the "N/A" substitution used for the other fields.
            info.Light2Usage = node.light2Usage;
            info.Blank = node.blank == "" ? "N/A" : node.blank;
            info.Volume = node.volume == "" ? "N/A" : node.volume;
            info.Error = node.errorWarning == "" ? "N/A" : node.errorWarning;
            info.HighAltitude = node.highAltitude == "" ? "N/A" : node.highAltitude;
            info.FilterUsage = node.filterUsage == "" ? "N/A" : node.filterUsage;
            info.Source = node.inputSource == "" ? "N/A" : node.inputSource;
            info.LampMode = node.lampMode == "" ? "N/A" : node.lampMode;
            info.PictureMode = node.pictureMode == "" ? "N/A" : node.pictureMode;
            info.AspectRatio = node.aspectRatio == "" ? "N/A" : node.aspectRatio;
            // An empty brand name shows as "Non-ZallaRo" instead of "N/A".
            info.Brand = node.brandName == "" ? "Non-ZallaRo" : node.brandName;
            info.Mute = node.muteMode == "" ? "N/A" : node.muteMode;
            info.MACAddress = node.MacAddress == "" ? "N/A" : node.MacAddress;
            info.DeviceID= node.DeviceID == "" ? "N/A" : node.DeviceID;
            info.PDP_SN = string.IsNullOrEmpty(node.displaySerialNumber) ? "N/A" : node.displaySerialNumber;
            info.Presenting = String.IsNullOrEmpty(node.presenting) ? "N/A" : node.presenting;
            info.SSID= String.IsNullOrEmpty(node.sSID) ? "N/A" : node.sSID;
            info.WANConnectionStatus= String.IsNullOrEmpty(node.wanConnectionStatus) ? "N/A" : node.wanConnectionStatus;
            info.WANConnectionType= String.IsNullOrEmpty(node.wanConnectionType) ? "N/A" : node.wanConnectionType;
            info.twodot4GChannel= String.IsNullOrEmpty(node.twoDotFourGChannel) ? "N/A" : node.twoDotFourGChannel;
            info.fiveGChannel= String.IsNullOrEmpty(node.fiveGChannel) ? "N/A" : node.fiveGChannel;
            info.DFSMode= String.IsNullOrEmpty(node.dfsMode) ? "N/A" : node.dfsMode;
            info.MobileProjection= String.IsNullOrEmpty(node.mobileProjection) ? "N/A" : node.mobileProjection;
            info.AppConnection= String.IsNullOrEmpty(node.appConnection) ? "N/A" : node.appConnection;
            if (node.DeviceVersion == "" || node.DeviceVersion == null)
            {
                info.DeviceVersion = "N/A";
            }else
            {
                info.DeviceVersion = node.DeviceVersion;
            }

            // Runtime, key lock and remote lock are filled only for monitors; other device types
            // get "N/A" runtime and keep their previous lock values on the panel.
            if (Util.IsMonitor(node.deviceType))
            {
                int deviceRuntime = 0;
                // "-1", "N/A" and null all mean the runtime is unknown and become -1. Any other
                // text goes through int.Parse, which throws FormatException for non-numeric text
                // such as an empty string.
                if (node.DeviceRuntime == "-1" || node.DeviceRuntime =="N/A" || node.DeviceRuntime == null)
                {
                    deviceRuntime = -1;
                }else
                {
                    deviceRuntime = int.Parse(node.DeviceRuntime);
                }
                // Any negative runtime shows as "N/A". Example: "1200" parses to 1200 and shows
                // "1200", while "-5" parses to -5 and shows "N/A".
                info.DeviceRuntime = deviceRuntime < 0 ? "N/A" : deviceRuntime.ToString();
                if (node.keyLock == "" || node.keyLock == null)
                {
                    info.KeyLock = "N/A";
                }else
                {
                    info.KeyLock = node.keyLock;
                }
                if (node.remoteLock == "" || node.remoteLock == null)
                {
                    info.RemoteLock = "N/A";
                }
                else
                {
                    info.RemoteLock = node.remoteLock;
                }
            }
            else
            {
                info.DeviceRuntime= "N/A";
            }
            // The usage, colour and calibration fields are set only for LCD devices; for other
            // types the panel keeps whatever it showed before.
            if (Util.IsLCD(node.deviceType))
            {
                info.UsageTime=string.IsNullOrEmpty(node.usageTime) ? "N/A" : node.usageTime.ToString();
                info.RGBRange= String.IsNullOrEmpty(node.rgbRange) ? "N/A" : node.rgbRange;
                info.ChromaSubsampling=String.IsNullOrEmpty(node.chomaSubSample) ? "N/A" : node.chomaSubSample;
                info.LastCalibrt=String.IsNullOrEmpty(node.lastCalibrationStatus) ? "N/A" : node.lastCalibrationStatus;
                info.ColorMode = String.IsNullOrEmpty(node.colorMode) ? "N/A" : node.colorMode;
                // The comparison is case-sensitive, so only the exact text "On" shows the
                // translated "Active_" label. Any other non-empty value, including "on", shows
                // "Off_".
                info.OSDLock = String.IsNullOrEmpty(node.osdLock) ? "N/A" : (string.Compare(node.osdLock, "On", false) == 0 ? CultureHelper.Translate("Active_") : CultureHelper.Translate("Off_"));
            }

            mdaTool.actionbar.ActionBarControl control = BorderControl.Child as mdaTool.actionbar.ActionBarControl;
            // Power "On" enables the whole control bar; every branch below then disables the
            // individual rows the device did not report.
            if (node.powerStatus == "On")
            {
                control.SetActionBarControlEnabled(true);

                control.Radio_Power_On.IsChecked = true;
                control.Radio_Power_Standby.IsChecked = false;
                //Source
                if (node.inputSource != "")
                {
                    // The Tag reads "init" while SelectedItem is assigned and "Selected"
                    // afterwards, so anything reading the Tag during the selection change can tell
                    // a programmatic selection from a user one. The same three steps are used for
                    // each combo box below.
                    control.CB_InputSource.Tag = "init";
                    control.CB_InputSource.SelectedItem = node.inputSource;
                    control.CB_InputSource.Tag = "Selected";
                }
                else
                {
                    control.CB_InputSource.IsEnabled = false;
                }
                //Aspectratio
                if (!String.IsNullOrEmpty(node.aspectRatio) && node.aspectRatio != "N/A")
                {
                    control.CB_AspectRatio.Tag = "init";
                    control.CB_AspectRatio.SelectedItem = node.aspectRatio;
                    control.CB_AspectRatio.Tag = "Selected";
                }
                else
                {
                    control.CB_AspectRatio.IsEnabled = false;
                }

                //PictureMode
                if (!String.IsNullOrEmpty(node.pictureMode)&& node.pictureMode != "N/A" && control.CB_PictureMode.Items.Contains(node.pictureMode))
                {
                    control.CB_PictureMode.Tag = "init";
                    control.CB_PictureMode.SelectedItem = node.pictureMode;
                    control.CB_PictureMode.Tag = "Selected";
                }
                else
                {
                    control.CB_PictureMode.IsEnabled = false;
                }

                //lampmode
                if (node.lampMode != "")
                {
                    control.CB_LampMode.Tag = "init";
                    control.CB_LampMode.SelectedItem = node.lampMode;
                    control.CB_LampMode.Tag = "Selected";
                }
                else
                {
                    control.CB_LampMode.IsEnabled = false;
                }
                //shut down
                if (Util.IsMonitor(node.deviceType) || Util.IsWPS(node.deviceType))
                { 
                    // The shutdown list is rebuilt for each node. "Shutdown" is added when the
                    // node supports wake-on-LAN, "Reboot" for Android sub-types, and index 0
                    // selects whichever was added first.
                    control.CB_Shutdown.Items.Clear();
                    if (node.wakeOnLan)
                    {
                        control.CB_Shutdown.Items.Add("Shutdown");
                    }
                    if (Util.IsAndroidSubType(node.SubType))
                    {
                        control.CB_Shutdown.Items.Add("Reboot");
                    }
                    control.CB_Shutdown.Tag = "init";
                    control.CB_Shutdown.SelectedIndex = 0;
                    control.CB_Shutdown.Tag = "Selected";
                }

                //volume
                control.Label_Control_Volume_Value.Content = node.muteMode == "On" ? "0" : node.volume;
                //brigttness
                if (node.brightness == "-1")
                {
                    control.Button_BrightnessUp.IsEnabled = false;
                    control.Button_BrightnessDown.IsEnabled = false;
                }
                else
                {
                    control.Label_Control_Brightness_Value.Content = node.brightness;
                }

                //blank
                if (node.blank == "On")
                {
                    control.Radio_Blank_On.IsChecked = true;
                    control.Radio_Blank_Off.IsChecked = false;
                }
                else if (node.blank == "Off")
                {
                    control.Radio_Blank_On.IsChecked = false;
                    control.Radio_Blank_Off.IsChecked = true;
                }
                else
                {
                    control.Radio_Blank_On.IsEnabled = false;
                    control.Radio_Blank_Off.IsEnabled = false;
                }
                //Mute
                if (node.muteMode == "On")
                {
                    control.Radio_Mute_On.IsChecked = true;
                    control.Radio_Mute_Off.IsChecked = false;
                }
                else if (node.muteMode == "Off")
                {
                    control.Radio_Mute_On.IsChecked = false;
                    control.Radio_Mute_Off.IsChecked = true;
                }
                else
                {
                    control.Radio_Mute_On.IsEnabled = false;
                    control.Radio_Mute_Off.IsEnabled = false;
                }
                //airIonizer
                if (node.airIonizer == "On")
                {
                    control.Radio_AirIonizer_On.IsChecked = true;
                    control.Radio_AirIonizer_Off.IsChecked = false;
                }
                else if (node.airIonizer == "Off")
                {
                    control.Radio_AirIonizer_On.IsChecked = false;
                    control.Radio_AirIonizer_Off.IsChecked = true;
                }
                // The air-ionizer row is made visible for any value except "N/A", and no value
                // hides it here. A value other than On/Off leaves the radios visible with their
                // previous checks.
                if (node.airIonizer != "N/A")
                {
                    control.Radio_AirIonizer_On.Visibility = Visibility.Visible;
                    control.Radio_AirIonizer_Off.Visibility = Visibility.Visible;
                    control.Label_Air_Ionizer.Visibility = Visibility.Visible;
                }
                //network
                if (node.network == "On")
                {
                    control.Radio_Network_On.IsChecked = true;
                    control.Radio_Network_Off.IsChecked = false;
                }
                else if (node.network == "Off")
                {
                    control.Radio_Network_On.IsChecked = false;
                    control.Radio_Network_Off.IsChecked = true;
                }
                else
                {
                    control.Radio_Network_On.IsEnabled = false;
                    control.Radio_Network_Off.IsEnabled = false;
                }
                //monitorout
                if (node.monitorOut == "On")
                {
                    control.Radio_MonitorOut_On.IsChecked = true;
                    control.Radio_MonitorOut_Off.IsChecked = false;
                }
                else if (node.monitorOut == "Off")
                {
                    control.Radio_MonitorOut_On.IsChecked = false;
                    control.Radio_MonitorOut_Off.IsChecked = true;
                }
                else
                {
                    control.Radio_MonitorOut_On.IsEnabled = false;
                    control.Radio_MonitorOut_Off.IsEnabled = false;
                }
                //wol status
                if (node.wolStatus == "On")
                {
                    control.Radio_WakeOnLAN_On.IsChecked = true;
                    control.Radio_WakeOnLAN_Off.IsChecked = false;
                }
                else if (node.wolStatus == "Off")
                {
                    control.Radio_WakeOnLAN_On.IsChecked = false;
                    control.Radio_WakeOnLAN_Off.IsChecked = true;
                }
                else
                {
                    control.Radio_WakeOnLAN_On.IsEnabled = false;
                    control.Radio_WakeOnLAN_Off.IsEnabled = false;
                }
                //keylock
                if (node.keyLock == "On")
                {
                    control.Radio_Keylock_On.IsChecked = true;
                    control.Radio_Keylock_Off.IsChecked = false;
                }
                else if (node.keyLock == "Off")
                {
                    control.Radio_Keylock_On.IsChecked = false;
                    control.Radio_Keylock_Off.IsChecked = true;
                }
                else //unsupport command
                {
                    control.Radio_Keylock_On.IsChecked = false;
                    control.Radio_Keylock_Off.IsChecked = false;
                    control.Radio_Keylock_On.IsEnabled = false;
                    control.Radio_Keylock_Off.IsEnabled = false;
                }
                //remotelock
                if (node.remoteLock == "On")
                {
                    control.Radio_Remotelock_On.IsChecked = true;
                    control.Radio_Remotelock_Off.IsChecked = false;
                }
                else if (node.remoteLock == "Off")
                {
                    control.Radio_Remotelock_On.IsChecked = false;
                    control.Radio_Remotelock_Off.IsChecked = true;
                }
                else //unsupport command
                {
                    control.Radio_Remotelock_On.IsChecked = false;
                    control.Radio_Remotelock_Off.IsChecked = false;
                    control.Radio_Remotelock_On.IsEnabled = false;
                    control.Radio_Remotelock_Off.IsEnabled = false;
                }
                //CM_brigthess
                if (node.CM_brightness == "-1")
                {
                    control.Button_CM_BrightnessUp.IsEnabled = false;
                    control.Button_CM_BrightnessDown.IsEnabled = false;
                }
                else
                {
                    control.Label_Control_CM_Brightness_Value.Content = node.CM_brightness;
                }
                //CM_contrast
                if (node.CM_contrast == "-1")
                {
                    control.Button_CM_ContrastUp.IsEnabled = false;
                    control.Button_CM_ContrastDown.IsEnabled = false;
                }
                else
                {
                    control.Label_Control_CM_Contrast_Value.Content = node.CM_contrast;
                }
                //CM_sharpness
                if (node.CM_sharpnesss == "-1")
                {
                    control.Button_CM_SharpnessUp.IsEnabled = false;
                    control.Button_CM_SharpnessDown.IsEnabled = false;
                }
                else
                {
                    control.Label_Control_CM_Sharpness_Value.Content = node.CM_sharpnesss;
                }
                //CM_colortemp
                if (node.CM_colorTemp != "" && node.CM_colorTemp != "N/A")
                {
                    control.CM_ColorTemp.Tag = "init";
                    control.CM_ColorTemp.SelectedItem = node.CM_colorTemp;
                    control.CM_ColorTemp.Tag = "Selected";
                }
                else
                {
                    control.CM_ColorTemp.IsEnabled = false;
                }
                //CM_hue
                if (node.CM_hue == "-1")
                {
                    control.Button_CM_HueUp.IsEnabled = false;
                    control.Button_CM_HueDown.IsEnabled = false;
                }
                else
                {
                    control.Label_Control_CM_Hue_Value.Content = node.CM_hue;
                }
                //CM_chroma
                if (node.CM_chroma == "-1")
                {
                    control.Button_CM_ChromaUp.IsEnabled = false;
                    control.Button_CM_ChromaDown.IsEnabled = false;
                }
                else
                {
                    control.Label_Control_CM_Chroma_Value.Content = node.CM_chroma;
                }
                // Wireless and pairing controls are filled only for WPS devices.
                if (Util.IsWPS(node.deviceType))
                {
                    //twodot4Ghz
                    if (node.twoDotFourGHz == "On")
                    {
                        // The 2.4 GHz pair is explicitly re-enabled in its On/Off cases, so a
                        // disable left over from an earlier node does not persist.
                        control.Radio_2dot4G_On.IsChecked = true;
                        control.Radio_2dot4G_Off.IsChecked = false;
                        control.Radio_2dot4G_On.IsEnabled = true;
                        control.Radio_2dot4G_Off.IsEnabled = true;
                    }
                    else if (node.twoDotFourGHz == "Off")
                    {
                        control.Radio_2dot4G_On.IsChecked = false;
                        control.Radio_2dot4G_Off.IsChecked = true;
                        control.Radio_2dot4G_On.IsEnabled = true;
                        control.Radio_2dot4G_Off.IsEnabled = true;
                    }
                    else
                    {
                        control.Radio_2dot4G_On.IsChecked = false;
                        control.Radio_2dot4G_Off.IsChecked = false;
                        control.Radio_2dot4G_On.IsEnabled = false;
                        control.Radio_2dot4G_Off.IsEnabled = false;
                    }
                    //HDCPMode
                    if (!string.IsNullOrEmpty(node.CB_HDCPMode))
                    {
                        // HDCP mode is assigned without the init/Selected Tag steps used by the
                        // other combo boxes.
                        control.CB_HDCPMode.SelectedItem = node.CB_HDCPMode;
                    }
                    else
                    {
                        control.CB_HDCPMode.IsEnabled = false;
                    }
                    //NetworkStandby
                    if (!string.IsNullOrEmpty(node.CB_networkStandby))
                    {
                        if (node.CB_networkStandby == "Off")
                        {
                            control.CB_NetworkStandby.SelectedItem = node.CB_networkStandby;
                        }
                        else
                        {
                            // A numeric standby value is turned into the list's display text.
                            // Example: "30" selects "after 30 min."; "Off" is selected as is.
                            control.CB_NetworkStandby.SelectedItem = "after " + node.CB_networkStandby + " min.";
                        }

                    }
                    else
                    {
                        control.CB_NetworkStandby.IsEnabled = false;
                    }
                    //StartPairing
                    if (!string.IsNullOrEmpty(node.startPairing))
                    {
                        // "Start" and "Stop" set the translated button label, and any other
                        // non-empty value disables the button. An empty value leaves the button
                        // unchanged.
                        if (node.startPairing == "Start")
                        {
                            control.Button_StartPairing.Content = CultureHelper.Translate("Start");
                        }
                        else if (node.startPairing == "Stop")
                        {
                            control.Button_StartPairing.Content = CultureHelper.Translate("Stop");
                        }
                        else
                        {
                            control.Button_StartPairing.IsEnabled = false;
                        }
                    }

                    //ScreenMessage
                    if (string.IsNullOrEmpty(node.screenMessage))
                    {
                        // An empty screen message is replaced by "N/A" in the node itself as well
                        // as in the text box, so later reads of the node see "N/A".
                        node.screenMessage = "N/A";
                        control.TextBox_ScreenMsgInput.Text = "N/A";
                    }
                    else
                    {
                        control.TextBox_ScreenMsgInput.Text = node.screenMessage;
                    }

                }
            }
            else
            {
                // Power not "On": the whole control bar is disabled, and only the power radios are
                // re-enabled where switching on is possible.
                control.SetActionBarControlEnabled(false);
                if (node.powerStatus == "Standby")
                {
                    // Standby devices can be switched either way, so both power radios are enabled
                    // and Standby is checked.
                    control.Radio_Power_On.IsEnabled = true;
                    control.Radio_Power_Standby.IsEnabled = true;

                    control.Radio_Power_On.IsChecked = false;
                    control.Radio_Power_Standby.IsChecked = true;
                }

                else
                {
                    // Any other power state, such as off or unknown, allows switching on only when
                    // the node supports wake-on-LAN; the On radio is then enabled but left
                    // unchecked.
                    if (node.wakeOnLan)
                    {
                        control.Radio_Power_On.IsEnabled = true;
                        control.Radio_Power_On.IsChecked = false;
                    }
                }
                // Wake-on-LAN radios stay disabled whenever the device is not powered on.
                control.Radio_WakeOnLAN_On.IsEnabled = false;
                control.Radio_WakeOnLAN_Off.IsEnabled = false;
            }
        }
        /// <summary>
        /// Refreshes both the version and the device information on the upgrade panel; it is
        /// skipped when no upgrade panel is hosted.
        /// </summary>
        private void UpdateActionBarUpgrade()
        {
            mdaTool.actionbar.ActionBarUpgrade upgrade = BorderUpgrade.Child as mdaTool.actionbar.ActionBarUpgrade;
            if (upgrade != null)
            {
                upgrade.UpdateDeviceVersion();
                upgrade.UpdateDeviceInfo();
            }
        }
        /// <summary>
        /// Scrolls by the raw wheel delta and marks the event handled, so the ScrollViewer's own
        /// wheel handling does not scroll a second time. Example: one notch up (Delta 120) at
        /// offset 300 moves to 180.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollviewer = (ScrollViewer)sender;
            scrollviewer.ScrollToVerticalOffset(scrollviewer.VerticalOffset - e.Delta);

            e.Handled = true;
        }
        /// <summary>
        /// Like UpdateActionBarUpgrade but refreshes only the version, not the device information.
        /// </summary>
        private void UpdateActionBarRxVersion()
        {
            mdaTool.actionbar.ActionBarUpgrade upgrade = BorderUpgrade.Child as mdaTool.actionbar.ActionBarUpgrade;
            if (upgrade != null)
            {
                upgrade.UpdateDeviceVersion();
            }
        }
        /// <summary>
        /// Reloads the transmitter list when the TxUpdate panel is hosted.
        /// </summary>
        private void UpdateActionBarTx()
        {
            mdaTool.actionbar.ActionBarTxUpdate tx = BorderTxUpdate.Child as mdaTool.actionbar.ActionBarTxUpdate;
            if (tx != null)
            {
                tx.UpdateTxList();
            }
        }
        #endregion
        #region UI event

        private void ControlMenu_Opened(object sender, RoutedEventArgs e)
        {
            _isControlMenuOpen = true;
        }

        /// <summary>
        /// The flag stays set while MenuAdd, MenuSettings or MenuUser is still open, so closing one
        /// menu while another is open does not clear it.
        /// </summary>
        private void ControlMenu_Closed(object sender, RoutedEventArgs e)
        {
            if (!MenuAdd.IsOpen && !MenuSettings.IsOpen && !MenuUser.IsOpen)
            {
                _isControlMenuOpen = false;
            }
        }

        /// <summary>
        /// update sender button to enabled status or not
        /// </summary>
        public void UpdateAppControls()
        {
            // The update button and the backup menu item are enabled only while the tree has a
            // leaf node; HasLeafNode is evaluated once for each.
            button_update.IsEnabled = HasLeafNode() ? true : false;
            MenuItemBackup.IsEnabled = HasLeafNode() ? true : false;
        }


        /// <summary>
        /// Unchecking stops refreshing: the tooltip and the refresh indicator are reset, then the
        /// daemon is restarted.
        /// </summary>
        private void button_update_Unchecked(object sender, RoutedEventArgs e)
        {
            IsRefreshChecked = false;
            button_update.ToolTip = CultureHelper.Translate("ButtonUpdateTooltip");
            BorderRefresh.Visibility = Visibility.Collapsed;
            RestartDaemon();
        }

        private void button_update_Checked(object sender, RoutedEventArgs e)
        {
            IsRefreshChecked = true;
            // The tooltip text selects the meaning of the check. If it shows the translated cancel
            // text, checking cancels the pending web token sources and does not start refreshing.
            if (button_update.ToolTip.ToString() == CultureHelper.Translate("CancelUpdate_"))
            {
                CancelWebTokenList(_webTokenSourceList);
            }
            else
            {
                button_update.ToolTip = CultureHelper.Translate("StopRefreshing_");
                BorderRefresh.Visibility = Visibility.Visible;
                // RestartDaemon runs before Daemon(true); the upgrade panel is refreshed last.
                RestartDaemon();
                Daemon(true);
                UpdateActionBarUpgrade();
            }
        }

        private void MenuItemAddNewDevice_Click(object sender, RoutedEventArgs e)
        {
            SelectAdd selectAdd = new SelectAdd();
            selectAdd.ShowDialog();
        }
        private void MenuItemErrorReport_Click(object sender, RoutedEventArgs e)
        {
            // Opening the error report clears the new-error indicator before any dialog is shown.
            HasNewError = false;
            Dialog dialog1 = new Dialog(CultureHelper.Translate("ZallaRo_Projectors_Only"), CultureHelper.Translate("This_function_supports_only_ZallaRo") + "\n" + CultureHelper.Translate("projectors") + ".\n\n" + CultureHelper.Translate("Please_click_Ok_to_continue") + ".");
            dialog1.ShowDialog();
            // The error report opens after the notice dialog closes, whatever the notice returned.
            _errorReport.ShowDialog();
        }

        private void MenuItemEmailAlert_Click(object sender, RoutedEventArgs e)
        {
            Dialog dialog1 = new Dialog(CultureHelper.Translate("ZallaRo_Projectors_Only"), CultureHelper.Translate("This_function_supports_only_ZallaRo") + "\n" + CultureHelper.Translate("projectors") + ".\n\n" + CultureHelper.Translate("Please_click_Ok_to_continue") + ".");
            dialog1.ShowDialog();
            EmailAlert emailAlert = new EmailAlert();
            emailAlert.ShowDialog();
        }
        private void MenuItemExportDeviceData_Click(object sender, RoutedEventArgs e)
        {
            var devices = FindVisualChildren<System.Windows.Controls.TreeViewItem>(root);
            // All TreeViewItems under root are handed to the export dialog; the "local" mode
            // separates this export from the cloud one below.
            ExportDevice exportDevice = new ExportDevice(devices, "local");
            exportDevice.ShowDialog();

        }
        private void MenuItemExportForDMSCloud_Click(object sender, RoutedEventArgs e)
        {
            var devices = FindVisualChildren<System.Windows.Controls.TreeViewItem>(root);
            ExportDevice exportDevice = new ExportDevice(devices, "cloud");
            exportDevice.ShowDialog();
        }
        #endregion
    }
}
