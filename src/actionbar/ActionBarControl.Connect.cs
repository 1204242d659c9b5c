using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using static System.Net.Mime.MediaTypeNames;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;
using Newtonsoft.Json.Linq;
using Windows.UI.Notifications;

namespace mdaTool.actionbar
{
    public partial class ActionBarControl : System.Windows.Controls.UserControl, INotifyPropertyChanged, IDisposable, System.Windows.Markup.IComponentConnector
    {
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.BigControl = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 2:
                    this.Grid_Title_Power = ((System.Windows.Controls.Grid)(target));
                    return;
                case 3:
                    this.BorderTitle = ((System.Windows.Controls.Border)(target));
                    return;
                case 4:
                    this.Label_Control_Title = ((System.Windows.Controls.Label)(target));
                    return;
                case 5:
                    this.ButtonControlDeviceList = ((System.Windows.Controls.Button)(target));
                    this.ButtonControlDeviceList.Click += new System.Windows.RoutedEventHandler(this.ButtonControlDeviceList_Click);
                    return;
                case 6:
                    this.BorderOsd = ((System.Windows.Controls.Border)(target));
                    return;
                case 7:
                    this.ButtonOsd = ((System.Windows.Controls.Button)(target));
                    this.ButtonOsd.Click += new System.Windows.RoutedEventHandler(this.ButtonOsd_Click);
                    return;
                case 8:
                    this.Border_Backend_Protocol = ((System.Windows.Controls.Border)(target));
                    return;
                case 9:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Backend_Protocol_Click);
                    return;
                case 10:
                    this.Border_Multi_Hints = ((System.Windows.Controls.Border)(target));
                    return;
                case 11:
                    this.TextBlock_Multi_Hints = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 12:
                    this.Label_Control_Power = ((System.Windows.Controls.Label)(target));
                    return;
                case 13:
                    this.Radio_Power_On = ((System.Windows.Controls.RadioButton)(target));
                    this.Radio_Power_On.Click += new System.Windows.RoutedEventHandler(this.Radio_Power_On_Click);
                    return;
                case 14:
                    this.Radio_Power_Standby = ((System.Windows.Controls.RadioButton)(target));
                    this.Radio_Power_Standby.Click += new System.Windows.RoutedEventHandler(this.Radio_Power_Standby_Click);
                    return;
                case 15:
                    this.BorderShutdown = ((System.Windows.Controls.Border)(target));
                    return;
                case 16:
                    this.CB_Shutdown = ((System.Windows.Controls.ComboBox)(target));
                    this.CB_Shutdown.DropDownClosed += new System.EventHandler(this.CB_Shutdown_DropDownClosed);
                    return;
                case 17:
                    this.Button_Reboot = ((System.Windows.Controls.Button)(target));
                    this.Button_Reboot.Click += new System.Windows.RoutedEventHandler(this.ButtonReboot_Click);
                    return;
                case 18:
                    this.BorderShutdownNotice = ((System.Windows.Controls.Border)(target));
                    return;
                case 19:
                    this.Small_Button_ShutdonwNotice = ((System.Windows.Controls.Button)(target));
                    this.Small_Button_ShutdonwNotice.Click += new System.Windows.RoutedEventHandler(this.Button_ShutdonwNotice_Click);
                    return;
                case 20:
                    this.Button_ShutdonwNotice = ((System.Windows.Controls.Button)(target));
                    this.Button_ShutdonwNotice.Click += new System.Windows.RoutedEventHandler(this.Button_ShutdonwNotice_Click);
                    return;
                case 21:
                    this.Power_Separator = ((System.Windows.Controls.Separator)(target));
                    return;
                case 22:
                    this.Border_Control_Multi = ((System.Windows.Controls.Border)(target));
                    return;
                case 23:
                    this.Grid_Control_Multi = ((System.Windows.Controls.Grid)(target));
                    return;
                case 24:
                    this.Label_Control_QuickSettings = ((System.Windows.Controls.Label)(target));
                    return;
                case 25:
                    this.Label_Control_InputSource = ((System.Windows.Controls.Label)(target));
                    return;
                case 26:
                    this.Border_CB_InputSource = ((System.Windows.Controls.Border)(target));
                    return;
                case 27:
                    this.CB_InputSource = ((System.Windows.Controls.ComboBox)(target));
                    this.CB_InputSource.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.CB_InputSource_SelectionChanged);
                    return;
                case 28:
                    this.InputSourceStar = ((System.Windows.Controls.Label)(target));
                    return;
                case 29:
                    this.Border_Mute = ((System.Windows.Controls.Border)(target));
                    return;
                case 30:
                    this.Label_Control_Mute = ((System.Windows.Controls.Label)(target));
                    return;
                case 31:
                    this.StackPanel_Mute = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 32:
                    this.Radio_Mute_On = ((System.Windows.Controls.RadioButton)(target));
                    this.Radio_Mute_On.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Radio_Mute_On_Click);
                    return;
                case 33:
                    this.Radio_Mute_Off = ((System.Windows.Controls.RadioButton)(target));
                    this.Radio_Mute_Off.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Radio_Mute_Off_Click);
                    return;
                case 34:
                    this.MuteStar = ((System.Windows.Controls.Label)(target));
                    return;
                case 35:
                    this.Border_LampMode = ((System.Windows.Controls.Border)(target));
                    return;
                case 36:
                    this.Label_Control_LampMode = ((System.Windows.Controls.Label)(target));
                    return;
                case 37:
                    this.Border_CB_LampMode = ((System.Windows.Controls.Border)(target));
                    return;
                case 38:
                    this.CB_LampMode = ((System.Windows.Controls.ComboBox)(target));
                    this.CB_LampMode.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.CB_LampMode_SelectionChanged);
                    return;
                case 39:
                    this.LampModeStar = ((System.Windows.Controls.Label)(target));
                    return;
                case 40:
                    this.Border_Blank = ((System.Windows.Controls.Border)(target));
                    return;
                case 41:
                    this.Label_Control_Blank = ((System.Windows.Controls.Label)(target));
                    return;
                case 42:
                    this.StackPanel_Blank = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 43:
                    this.Radio_Blank_On = ((System.Windows.Controls.RadioButton)(target));
                    this.Radio_Blank_On.Click += new System.Windows.RoutedEventHandler(this.Radio_Blank_On_Click);
                    return;
                case 44:
                    this.Radio_Blank_Off = ((System.Windows.Controls.RadioButton)(target));
                    this.Radio_Blank_Off.Click += new System.Windows.RoutedEventHandler(this.Radio_Blank_Off_Click);
                    return;
                case 45:
                    this.BlankStar = ((System.Windows.Controls.Label)(target));
                    return;
                case 46:
                    this.Border_Control_Single = ((System.Windows.Controls.Border)(target));
                    return;
                case 47:
                    this.Grid_Control_Single = ((System.Windows.Controls.Grid)(target));
                    return;
                case 48:
                    this.Label_Control_AspectRatio = ((System.Windows.Controls.Label)(target));
                    return;
                case 49:
                    this.CB_AspectRatio = ((System.Windows.Controls.ComboBox)(target));
                    this.CB_AspectRatio.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.CB_AspectRatio_SelectionChanged);
                    return;
                case 50:
                    this.Border_Brightness = ((System.Windows.Controls.Border)(target));
                    return;
                case 51:
                    this.Label_Control_Brightness = ((System.Windows.Controls.Label)(target));
                    return;
                case 52:
                    this.Border_Backlight = ((System.Windows.Controls.Border)(target));
                    return;
                case 53:
                    this.Label_Control_Backlight = ((System.Windows.Controls.Label)(target));
                    return;
                case 54:
                    this.Border_BrightnessButtons = ((System.Windows.Controls.Border)(target));
                    return;
                case 55:
                    this.Button_BrightnessDown = ((System.Windows.Controls.Button)(target));
                    this.Button_BrightnessDown.Click += new System.Windows.RoutedEventHandler(this.Button_BrightnessDown_Click);
                    return;
                case 56:
                    this.Label_Control_Brightness_Value = ((System.Windows.Controls.Label)(target));
                    return;
                case 57:
                    this.Button_BrightnessUp = ((System.Windows.Controls.Button)(target));
                    this.Button_BrightnessUp.Click += new System.Windows.RoutedEventHandler(this.Button_BrightnessUp_Click);
                    return;
                case 58:
                    this.Border_PictureMode = ((System.Windows.Controls.Border)(target));
                    return;
                case 59:
                    this.Label_Control_PictureMode = ((System.Windows.Controls.Label)(target));
                    return;
                case 60:
                    this.Border_CB_PictureMode = ((System.Windows.Controls.Border)(target));
                    return;
                case 61:
                    this.CB_PictureMode = ((System.Windows.Controls.ComboBox)(target));
                    this.CB_PictureMode.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.CB_PictureMode_SelectionChanged);
                    return;
                case 62:
                    this.Border_Volume = ((System.Windows.Controls.Border)(target));
                    return;
                case 63:
                    this.Label_Control_Volume = ((System.Windows.Controls.Label)(target));
                    return;
                case 64:
                    this.Border_VolumeButtons = ((System.Windows.Controls.Border)(target));
                    return;
                case 65:
                    this.Button_VolumeDown = ((System.Windows.Controls.Button)(target));
                    this.Button_VolumeDown.Click += new System.Windows.RoutedEventHandler(this.Button_VolumeDown_Click);
                    return;
                case 66:
                    this.Label_Control_Volume_Value = ((System.Windows.Controls.Label)(target));
                    return;
                case 67:
                    this.Button_VolumeUp = ((System.Windows.Controls.Button)(target));
                    this.Button_VolumeUp.Click += new System.Windows.RoutedEventHandler(this.Button_VolumeUp_Click);
                    return;
                case 68:
                    this.Border_Keylock = ((System.Windows.Controls.Border)(target));
                    return;
                case 69:
                    this.Label_Control_Keylock = ((System.Windows.Controls.Label)(target));
                    return;
                case 70:
                    this.StackPanel_Keylock = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 71:
                    this.Radio_Keylock_On = ((System.Windows.Controls.RadioButton)(target));
                    this.Radio_Keylock_On.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Radio_Keylock_On_Click);
                    return;
                case 72:
                    this.Radio_Keylock_Off = ((System.Windows.Controls.RadioButton)(target));
                    this.Radio_Keylock_Off.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Radio_Keylock_Off_Click);
                    return;
                case 73:
                    this.Border_Remotelock = ((System.Windows.Controls.Border)(target));
                    return;
                case 74:
                    this.Label_Control_Remotelock = ((System.Windows.Controls.Label)(target));
                    return;
                case 75:
                    this.StackPanel_Remotelock = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 76:
                    this.Radio_Remotelock_On = ((System.Windows.Controls.RadioButton)(target));
                    this.Radio_Remotelock_On.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Radio_Remotelock_On_Click);
                    return;
                case 77:
                    this.Radio_Remotelock_Off = ((System.Windows.Controls.RadioButton)(target));
                    this.Radio_Remotelock_Off.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Radio_Remotelock_Off_Click);
                    return;
                case 78:
                    this.Border_AirIonizer = ((System.Windows.Controls.Border)(target));
                    return;
                case 79:
                    this.Label_Air_Ionizer = ((System.Windows.Controls.Label)(target));
                    return;
                case 80:
                    this.StackPanel_AirIonizer = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 81:
                    this.Radio_AirIonizer_On = ((System.Windows.Controls.RadioButton)(target));
                    this.Radio_AirIonizer_On.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Radio_AirIonizer_On_Click);
                    return;
                case 82:
                    this.Radio_AirIonizer_Off = ((System.Windows.Controls.RadioButton)(target));
                    this.Radio_AirIonizer_Off.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Radio_AirIonizer_Off_Click);
                    return;
                case 83:
                    this.Control_Single_Separator_Upper = ((System.Windows.Controls.Separator)(target));
                    return;
                case 84:
                    this.Border_StandbyModeSettings = ((System.Windows.Controls.Border)(target));
                    return;
                case 85:
                    this.Label_Control_StandbyModeSettings = ((System.Windows.Controls.Label)(target));
                    return;
                case 86:
                    this.Border_Network = ((System.Windows.Controls.Border)(target));
                    return;
                case 87:
                    this.Label_Control_Network = ((System.Windows.Controls.Label)(target));
                    return;
                case 88:
                    this.StackPanel_Network = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 89:
                    this.Radio_Network_On = ((System.Windows.Controls.RadioButton)(target));
                    this.Radio_Network_On.Click += new System.Windows.RoutedEventHandler(this.Radio_Network_On_Click);
                    return;
                case 90:
                    this.Radio_Network_Off = ((System.Windows.Controls.RadioButton)(target));
                    this.Radio_Network_Off.Click += new System.Windows.RoutedEventHandler(this.Radio_Network_Off_Click);
                    return;
                case 91:
                    this.Border_MonitorOut = ((System.Windows.Controls.Border)(target));
                    return;
                case 92:
                    this.Label_Control_MonitorOut = ((System.Windows.Controls.Label)(target));
                    return;
                case 93:
                    this.StackPaenl_MonitorOut = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 94:
                    this.Radio_MonitorOut_On = ((System.Windows.Controls.RadioButton)(target));
                    this.Radio_MonitorOut_On.Click += new System.Windows.RoutedEventHandler(this.Radio_MonitorOut_On_Click);
                    return;
                case 95:
                    this.Radio_MonitorOut_Off = ((System.Windows.Controls.RadioButton)(target));
                    this.Radio_MonitorOut_Off.Click += new System.Windows.RoutedEventHandler(this.Radio_MonitorOut_Off_Click);
                    return;
                case 96:
                    this.Control_Single_Separator_Lower = ((System.Windows.Controls.Separator)(target));
                    return;
                case 97:
                    this.Border_Control_WakeONLAN = ((System.Windows.Controls.Border)(target));
                    return;
                case 98:
                    this.Grid_Control_WaleONLAN = ((System.Windows.Controls.Grid)(target));
                    return;
                case 99:
                    this.WakeOnLAN_Separator_Toper = ((System.Windows.Controls.Separator)(target));
                    return;
                case 100:
                    this.Border_WakeOnLAN_Settings = ((System.Windows.Controls.Border)(target));
                    return;
                case 101:
                    this.Label_Control_WakeOnLAN_Settings = ((System.Windows.Controls.Label)(target));
                    return;
                case 102:
                    this.Border_WakeOnLAN = ((System.Windows.Controls.Border)(target));
                    return;
                case 103:
                    this.Label_WakeOnLAN = ((System.Windows.Controls.Label)(target));
                    return;
                case 104:
                    this.Stack_WakeOnLAN = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 105:
                    this.Radio_WakeOnLAN_On = ((System.Windows.Controls.RadioButton)(target));
                    this.Radio_WakeOnLAN_On.Click += new System.Windows.RoutedEventHandler(this.Radio_WakeOnLan_On_Click);
                    return;
                case 106:
                    this.Radio_WakeOnLAN_Off = ((System.Windows.Controls.RadioButton)(target));
                    this.Radio_WakeOnLAN_Off.Click += new System.Windows.RoutedEventHandler(this.Radio_WakeOnLan_Off_Click);
                    return;
                case 107:
                    this.WakeOnLAN_Separator_Lower = ((System.Windows.Controls.Separator)(target));
                    return;
                case 108:
                    this.Border_Control_ColorManagement = ((System.Windows.Controls.Border)(target));
                    return;
                case 109:
                    this.Grid_Control_ColorManagement = ((System.Windows.Controls.Grid)(target));
                    return;
                case 110:
                    this.Border_ColorManagement_Settings = ((System.Windows.Controls.Border)(target));
                    return;
                case 111:
                    this.Label_Control_ColorManagement_Settings = ((System.Windows.Controls.Label)(target));
                    return;
                case 112:
                    this.Border_CM_Brightness = ((System.Windows.Controls.Border)(target));
                    return;
                case 113:
                    this.Label_Control_CM_Brightness = ((System.Windows.Controls.Label)(target));
                    return;
                case 114:
                    this.Border_CM_BrightnessButtons = ((System.Windows.Controls.Border)(target));
                    return;
                case 115:
                    this.Button_CM_BrightnessDown = ((System.Windows.Controls.Button)(target));
                    this.Button_CM_BrightnessDown.Click += new System.Windows.RoutedEventHandler(this.Button_CM_BrightnessDown_Click);
                    return;
                case 116:
                    this.Label_Control_CM_Brightness_Value = ((System.Windows.Controls.Label)(target));
                    return;
                case 117:
                    this.Button_CM_BrightnessUp = ((System.Windows.Controls.Button)(target));
                    this.Button_CM_BrightnessUp.Click += new System.Windows.RoutedEventHandler(this.Button_CM_BrightnessUp_Click);
                    return;
                case 118:
                    this.Border_CM_Contrast = ((System.Windows.Controls.Border)(target));
                    return;
                case 119:
                    this.Label_Control_CM_Contrast = ((System.Windows.Controls.Label)(target));
                    return;
                case 120:
                    this.Border_CM_ContrastButtons = ((System.Windows.Controls.Border)(target));
                    return;
                case 121:
                    this.Button_CM_ContrastDown = ((System.Windows.Controls.Button)(target));
                    this.Button_CM_ContrastDown.Click += new System.Windows.RoutedEventHandler(this.Button_CM_ContrastDown_Click);
                    return;
                case 122:
                    this.Label_Control_CM_Contrast_Value = ((System.Windows.Controls.Label)(target));
                    return;
                case 123:
                    this.Button_CM_ContrastUp = ((System.Windows.Controls.Button)(target));
                    this.Button_CM_ContrastUp.Click += new System.Windows.RoutedEventHandler(this.Button_CM_ContrastUp_Click);
                    return;
                case 124:
                    this.Border_CM_Sharpness = ((System.Windows.Controls.Border)(target));
                    return;
                case 125:
                    this.Label_Control_CM_Sharpness = ((System.Windows.Controls.Label)(target));
                    return;
                case 126:
                    this.Border_CM_SharpnessButtons = ((System.Windows.Controls.Border)(target));
                    return;
                case 127:
                    this.Button_CM_SharpnessDown = ((System.Windows.Controls.Button)(target));
                    this.Button_CM_SharpnessDown.Click += new System.Windows.RoutedEventHandler(this.Button_CM_SharpnessDown_Click);
                    return;
                case 128:
                    this.Label_Control_CM_Sharpness_Value = ((System.Windows.Controls.Label)(target));
                    return;
                case 129:
                    this.Button_CM_SharpnessUp = ((System.Windows.Controls.Button)(target));
                    this.Button_CM_SharpnessUp.Click += new System.Windows.RoutedEventHandler(this.Button_CM_SharpnessUp_Click);
                    return;
                case 130:
                    this.Border_CM_ColorTemp = ((System.Windows.Controls.Border)(target));
                    return;
                case 131:
                    this.Label_Control_CM_ColorTemp = ((System.Windows.Controls.Label)(target));
                    return;
                case 132:
                    this.Border_CB_CM_ColorTemp = ((System.Windows.Controls.Border)(target));
                    return;
                case 133:
                    this.CM_ColorTemp = ((System.Windows.Controls.ComboBox)(target));
                    this.CM_ColorTemp.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.CM_ColorTemp_SelectionChanged);
                    return;
                case 134:
                    this.Border_CM_Hue = ((System.Windows.Controls.Border)(target));
                    return;
                case 135:
                    this.Label_Control_CM_Hue = ((System.Windows.Controls.Label)(target));
                    return;
                case 136:
                    this.Border_CM_HueButtons = ((System.Windows.Controls.Border)(target));
                    return;
                case 137:
                    this.Button_CM_HueDown = ((System.Windows.Controls.Button)(target));
                    this.Button_CM_HueDown.Click += new System.Windows.RoutedEventHandler(this.Button_CM_HueDown_Click);
                    return;
                case 138:
                    this.Label_Control_CM_Hue_Value = ((System.Windows.Controls.Label)(target));
                    return;
                case 139:
                    this.Button_CM_HueUp = ((System.Windows.Controls.Button)(target));
                    this.Button_CM_HueUp.Click += new System.Windows.RoutedEventHandler(this.Button_CM_HueUp_Click);
                    return;
                case 140:
                    this.Border_CM_Chroma = ((System.Windows.Controls.Border)(target));
                    return;
                case 141:
                    this.Label_Control_CM_Chroma = ((System.Windows.Controls.Label)(target));
                    return;
                case 142:
                    this.Border_CM_ChromaButtons = ((System.Windows.Controls.Border)(target));
                    return;
                case 143:
                    this.Button_CM_ChromaDown = ((System.Windows.Controls.Button)(target));
                    this.Button_CM_ChromaDown.Click += new System.Windows.RoutedEventHandler(this.Button_CM_ChromaDown_Click);
                    return;
                case 144:
                    this.Label_Control_CM_Chroma_Value = ((System.Windows.Controls.Label)(target));
                    return;
                case 145:
                    this.Button_CM_ChromaUp = ((System.Windows.Controls.Button)(target));
                    this.Button_CM_ChromaUp.Click += new System.Windows.RoutedEventHandler(this.Button_CM_ChromaUp_Click);
                    return;
                case 146:
                    this.ColorManagement_Separator_Lower = ((System.Windows.Controls.Separator)(target));
                    return;
                case 147:
                    this.Border_Network_ForWPS = ((System.Windows.Controls.Border)(target));
                    return;
                case 148:
                    this.Label_Control_Network_ForWPS = ((System.Windows.Controls.Label)(target));
                    return;
                case 149:
                    this.StackPanel_Network_ForWPS = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 150:
                    this.CB_NetworkStandby = ((System.Windows.Controls.ComboBox)(target));
                    this.CB_NetworkStandby.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.CB_NetworkStandby_SelectionChanged);
                    return;
                case 151:
                    this.Border_Network_ForWPS_Separator_Lower = ((System.Windows.Controls.Separator)(target));
                    return;
                case 152:
                    this.Border_Control_Wireless_Presentation = ((System.Windows.Controls.Border)(target));
                    return;
                case 153:
                    this.Grid_Control_Wireless_Presentation = ((System.Windows.Controls.Grid)(target));
                    return;
                case 154:
                    this.Label_Control_WirelessSettings = ((System.Windows.Controls.Label)(target));
                    return;
                case 155:
                    this.Border_Control_HDCPMode = ((System.Windows.Controls.Border)(target));
                    return;
                case 156:
                    this.Label_Control_HDCPMode = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 157:
                    this.Border_CB_HDCPMode = ((System.Windows.Controls.Border)(target));
                    return;
                case 158:
                    this.CB_HDCPMode = ((System.Windows.Controls.ComboBox)(target));
                    this.CB_HDCPMode.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.CB_HDCPMode_SelectionChanged);
                    return;
                case 159:
                    this.Border_Control_StartPairing = ((System.Windows.Controls.Border)(target));
                    return;
                case 160:
                    this.Label_Control_StartPairing = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 161:
                    this.StackPanel_StartPairing = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 162:
                    this.Button_StartPairing = ((System.Windows.Controls.Button)(target));
                    this.Button_StartPairing.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Button_StartPairing_Click);
                    return;
                case 163:
                    this.Border_Control_ScreenMsg = ((System.Windows.Controls.Border)(target));
                    return;
                case 164:
                    this.Label_Control_ScreenMsg = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 165:
                    this.StackPanel_ScreenMsg = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 166:
                    this.TextBox_ScreenMsgInput = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 167:
                    this.Button_ScreenMsg = ((System.Windows.Controls.Button)(target));
                    this.Button_ScreenMsg.Click += new System.Windows.RoutedEventHandler(this.Button_ScreenMsgEdit_Click);
                    return;
                case 168:
                    this.Border_Control_Grid_Control_2dot4G = ((System.Windows.Controls.Border)(target));
                    return;
                case 169:
                    this.Grid_Control_2dot4G = ((System.Windows.Controls.Grid)(target));
                    return;
                case 170:
                    this.Border_Control_2dot4G = ((System.Windows.Controls.Border)(target));
                    return;
                case 171:
                    this.Label_Control_2dot4G = ((System.Windows.Controls.Label)(target));
                    return;
                case 172:
                    this.StackPanel_2dot4G = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 173:
                    this.Radio_2dot4G_On = ((System.Windows.Controls.RadioButton)(target));
                    this.Radio_2dot4G_On.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Radio_2dot4G_On_Click);
                    return;
                case 174:
                    this.Radio_2dot4G_Off = ((System.Windows.Controls.RadioButton)(target));
                    this.Radio_2dot4G_Off.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Radio_2dot4G_Off_Click);
                    return;
                case 175:
                    this.Border_Wireless_Presentation_Separator_Lower = ((System.Windows.Controls.Border)(target));
                    return;
                case 176:
                    this.Grid_Wireless_Presentation_Separator_Lower = ((System.Windows.Controls.Grid)(target));
                    return;
                case 177:
                    this.Wireless_Presentation_Separator_Lower = ((System.Windows.Controls.Separator)(target));
                    return;
                case 178:
                    this.Border_Control_SavedFunc = ((System.Windows.Controls.Border)(target));
                    return;
                case 179:
                    this.Grid_Control_SavedFunc = ((System.Windows.Controls.Grid)(target));
                    return;
                case 180:
                    this.Label_Control_DirectCommandInput = ((System.Windows.Controls.Label)(target));
                    return;
                case 181:
                    this.Border_ButtonZallaRoHelp = ((System.Windows.Controls.Border)(target));
                    return;
                case 182:
                    this.ButtonZallaRoHelp = ((System.Windows.Controls.Button)(target));
                    this.ButtonZallaRoHelp.Click += new System.Windows.RoutedEventHandler(this.ButtonZallaRoHelp_Click);
                    return;
                case 183:
                    this.Border_TextBox_DirectCommandInput = ((System.Windows.Controls.Border)(target));
                    return;
                case 184:
                    this.TextBox_DirectCommandInput = ((System.Windows.Controls.TextBox)(target));
                    this.TextBox_DirectCommandInput.GotFocus += new System.Windows.RoutedEventHandler(this.TextBox_DirectCommandInput_GotFocus);
                    this.TextBox_DirectCommandInput.LostFocus += new System.Windows.RoutedEventHandler(this.TextBox_DirectCommandInput_LostFocus);
                    this.TextBox_DirectCommandInput.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.TextBox_DirectCommand_TextChanged);
                    return;
                case 185:
                    this.Border_Button_CommandSend = ((System.Windows.Controls.Border)(target));
                    return;
                case 186:
                    this.Button_CommandSend = ((System.Windows.Controls.Button)(target));
                    this.Button_CommandSend.Click += new System.Windows.RoutedEventHandler(this.Button_CommandSend_Click);
                    return;
                case 187:
                    this.Label_DirectCommandResponse = ((System.Windows.Controls.Label)(target));
                    this.Label_DirectCommandResponse.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Label_Control_DirectCommandResponse_MouseDown);
                    return;
                case 188:
                    this.Button_CommandSave = ((System.Windows.Controls.Button)(target));
                    this.Button_CommandSave.Click += new System.Windows.RoutedEventHandler(this.Button_CommandSave_Click);
                    return;
                case 189:
                    this.Border_CommandSave1 = ((System.Windows.Controls.Border)(target));
                    return;
                case 190:
                    this.Button_CommandSave1 = ((System.Windows.Controls.Button)(target));
                    this.Button_CommandSave1.Click += new System.Windows.RoutedEventHandler(this.Button_CommandSaveNum_Click);
                    return;
                case 191:
                    this.Border_CommandSave2 = ((System.Windows.Controls.Border)(target));
                    return;
                case 192:
                    this.Button_CommandSave2 = ((System.Windows.Controls.Button)(target));
                    this.Button_CommandSave2.Click += new System.Windows.RoutedEventHandler(this.Button_CommandSaveNum_Click);
                    return;
                case 193:
                    this.Border_CommandSave3 = ((System.Windows.Controls.Border)(target));
                    return;
                case 194:
                    this.Button_CommandSave3 = ((System.Windows.Controls.Button)(target));
                    this.Button_CommandSave3.Click += new System.Windows.RoutedEventHandler(this.Button_CommandSaveNum_Click);
                    return;
                case 195:
                    this.Border_Control_NonZallaRo_SavedFunc = ((System.Windows.Controls.Border)(target));
                    return;
                case 196:
                    this.Grid_Control_NonZallaRo_SavedFunc = ((System.Windows.Controls.Grid)(target));
                    return;
                case 197:
                    this.Label_NonZallaRo_DirectCommandInput = ((System.Windows.Controls.Label)(target));
                    return;
                case 198:
                    this.Border_ButtonNonZallaRoHelp = ((System.Windows.Controls.Border)(target));
                    return;
                case 199:
                    this.ButtonNonZallaRoHelp = ((System.Windows.Controls.Button)(target));
                    this.ButtonNonZallaRoHelp.Click += new System.Windows.RoutedEventHandler(this.ButtonNonZallaRoHelp_Click);
                    return;
                case 200:
                    this.Border_NonZallaRo_DirectCommandInput = ((System.Windows.Controls.Border)(target));
                    return;
                case 201:
                    this.TextBox_NonZallaRo_DirectCommandInput = ((System.Windows.Controls.TextBox)(target));
                    this.TextBox_NonZallaRo_DirectCommandInput.GotFocus += new System.Windows.RoutedEventHandler(this.TextBox_DirectCommandInput_GotFocus);
                    this.TextBox_NonZallaRo_DirectCommandInput.LostFocus += new System.Windows.RoutedEventHandler(this.TextBox_DirectCommandInput_LostFocus);
                    this.TextBox_NonZallaRo_DirectCommandInput.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.TextBox_DirectCommand_TextChanged);
                    return;
                case 202:
                    this.Label_NonZallaRo_DirectCommandResponse = ((System.Windows.Controls.Label)(target));
                    return;
                case 203:
                    this.Label_Port = ((System.Windows.Controls.Label)(target));
                    return;
                case 204:
                    this.TextBox_Port = ((System.Windows.Controls.TextBox)(target));
                    this.TextBox_Port.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.TextBox_DirectCommand_TextChanged);
                    return;
                case 205:
                    this.Border_NonZallaRo_CommandSend = ((System.Windows.Controls.Border)(target));
                    return;
                case 206:
                    this.Button_NonZallaRo_CommandSend = ((System.Windows.Controls.Button)(target));
                    this.Button_NonZallaRo_CommandSend.Click += new System.Windows.RoutedEventHandler(this.Button_CommandSend_Click);
                    return;
                case 207:
                    this.Button_NonZallaRo_CommandSave = ((System.Windows.Controls.Button)(target));
                    this.Button_NonZallaRo_CommandSave.Click += new System.Windows.RoutedEventHandler(this.Button_CommandSave_Click);
                    return;
                case 208:
                    this.Button_NonZallaRo_CommandSave1 = ((System.Windows.Controls.Button)(target));
                    this.Button_NonZallaRo_CommandSave1.Click += new System.Windows.RoutedEventHandler(this.Button_CommandSaveNum_Click);
                    return;
                case 209:
                    this.Button_NonZallaRo_CommandSave2 = ((System.Windows.Controls.Button)(target));
                    this.Button_NonZallaRo_CommandSave2.Click += new System.Windows.RoutedEventHandler(this.Button_CommandSaveNum_Click);
                    return;
                case 210:
                    this.Border_NonZallaRo_CommandSave3 = ((System.Windows.Controls.Border)(target));
                    return;
                case 211:
                    this.Button_NonZallaRo_CommandSave3 = ((System.Windows.Controls.Button)(target));
                    this.Button_NonZallaRo_CommandSave3.Click += new System.Windows.RoutedEventHandler(this.Button_CommandSaveNum_Click);
                    return;
                case 212:
                    this.Border_NonZallaRo_CommandSave4 = ((System.Windows.Controls.Border)(target));
                    return;
                case 213:
                    this.Button_NonZallaRo_CommandSave4 = ((System.Windows.Controls.Button)(target));
                    this.Button_NonZallaRo_CommandSave4.Click += new System.Windows.RoutedEventHandler(this.Button_CommandSaveNum_Click);
                    return;
                case 214:
                    this.Border_NonZallaRo_CommandSave5 = ((System.Windows.Controls.Border)(target));
                    return;
                case 215:
                    this.Button_NonZallaRo_CommandSave5 = ((System.Windows.Controls.Button)(target));
                    this.Button_NonZallaRo_CommandSave5.Click += new System.Windows.RoutedEventHandler(this.Button_CommandSaveNum_Click);
                    return;
                case 216:
                    this.Border_NonZallaRo_CommandSave6 = ((System.Windows.Controls.Border)(target));
                    return;
                case 217:
                    this.Button_NonZallaRo_CommandSave6 = ((System.Windows.Controls.Button)(target));
                    this.Button_NonZallaRo_CommandSave6.Click += new System.Windows.RoutedEventHandler(this.Button_CommandSaveNum_Click);
                    return;
                case 218:
                    this.Border_NonZallaRo_CommandSave7 = ((System.Windows.Controls.Border)(target));
                    return;
                case 219:
                    this.Button_NonZallaRo_CommandSave7 = ((System.Windows.Controls.Button)(target));
                    this.Button_NonZallaRo_CommandSave7.Click += new System.Windows.RoutedEventHandler(this.Button_CommandSaveNum_Click);
                    return;
                case 220:
                    this.Border_NonZallaRo_CommandSave8 = ((System.Windows.Controls.Border)(target));
                    return;
                case 221:
                    this.Button_NonZallaRo_CommandSave8 = ((System.Windows.Controls.Button)(target));
                    this.Button_NonZallaRo_CommandSave8.Click += new System.Windows.RoutedEventHandler(this.Button_CommandSaveNum_Click);
                    return;
                case 222:
                    this.Border_NonZallaRo_CommandSave9 = ((System.Windows.Controls.Border)(target));
                    return;
                case 223:
                    this.Button_NonZallaRo_CommandSave9 = ((System.Windows.Controls.Button)(target));
                    this.Button_NonZallaRo_CommandSave9.Click += new System.Windows.RoutedEventHandler(this.Button_CommandSaveNum_Click);
                    return;
                case 224:
                    this.Border_NonZallaRo_CommandSave10 = ((System.Windows.Controls.Border)(target));
                    return;
                case 225:
                    this.Button_NonZallaRo_CommandSave10 = ((System.Windows.Controls.Button)(target));
                    this.Button_NonZallaRo_CommandSave10.Click += new System.Windows.RoutedEventHandler(this.Button_CommandSaveNum_Click);
                    return;
                case 226:
                    this.Border_NonZallaRo_CommandSave11 = ((System.Windows.Controls.Border)(target));
                    return;
                case 227:
                    this.Button_NonZallaRo_CommandSave11 = ((System.Windows.Controls.Button)(target));
                    this.Button_NonZallaRo_CommandSave11.Click += new System.Windows.RoutedEventHandler(this.Button_CommandSaveNum_Click);
                    return;
                case 228:
                    this.Border_NonZallaRo_CommandSave12 = ((System.Windows.Controls.Border)(target));
                    return;
                case 229:
                    this.Button_NonZallaRo_CommandSave12 = ((System.Windows.Controls.Button)(target));
                    this.Button_NonZallaRo_CommandSave12.Click += new System.Windows.RoutedEventHandler(this.Button_CommandSaveNum_Click);
                    return;
                case 230:
                    this.Border_NonZallaRo_CommandSave13 = ((System.Windows.Controls.Border)(target));
                    return;
                case 231:
                    this.Button_NonZallaRo_CommandSave13 = ((System.Windows.Controls.Button)(target));
                    this.Button_NonZallaRo_CommandSave13.Click += new System.Windows.RoutedEventHandler(this.Button_CommandSaveNum_Click);
                    return;
                case 232:
                    this.Border_NonZallaRo_CommandSave14 = ((System.Windows.Controls.Border)(target));
                    return;
                case 233:
                    this.Button_NonZallaRo_CommandSave14 = ((System.Windows.Controls.Button)(target));
                    this.Button_NonZallaRo_CommandSave14.Click += new System.Windows.RoutedEventHandler(this.Button_CommandSaveNum_Click);
                    return;
                case 234:
                    this.Border_NonZallaRo_CommandSave15 = ((System.Windows.Controls.Border)(target));
                    return;
                case 235:
                    this.Button_NonZallaRo_CommandSave15 = ((System.Windows.Controls.Button)(target));
                    this.Button_NonZallaRo_CommandSave15.Click += new System.Windows.RoutedEventHandler(this.Button_CommandSaveNum_Click);
                    return;
                case 236:
                    this.Border_NonZallaRo_CommandSave16 = ((System.Windows.Controls.Border)(target));
                    return;
                case 237:
                    this.Button_NonZallaRo_CommandSave16 = ((System.Windows.Controls.Button)(target));
                    this.Button_NonZallaRo_CommandSave16.Click += new System.Windows.RoutedEventHandler(this.Button_CommandSaveNum_Click);
                    return;
                case 238:
                    this.BigLCDControl = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 239:
                    this.Title_and_Color_Calibration = ((System.Windows.Controls.Grid)(target));
                    return;
                case 240:
                    this.BorderDeviceNameTitle = ((System.Windows.Controls.Border)(target));
                    return;
                case 241:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ButtonControlDeviceList_Click);
                    return;
                case 242:
                    this.BorderColorCalibration = ((System.Windows.Controls.Border)(target));
                    return;
                case 243:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnColorCalibrationClick);
                    return;
                case 244:
                    this.Power = ((System.Windows.Controls.Grid)(target));
                    return;
                case 245:
                    this.LCD_Label_Control_Power = ((System.Windows.Controls.Label)(target));
                    return;
                case 246:
                    this.LCD_Radio_Power_On = ((System.Windows.Controls.RadioButton)(target));
                    this.LCD_Radio_Power_On.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.LCD_Radio_Power_On_Click);
                    return;
                case 247:
                    this.LCD_Radio_Power_Standby = ((System.Windows.Controls.RadioButton)(target));
                    this.LCD_Radio_Power_Standby.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.LCD_Radio_Power_Standby_Click);
                    return;
                case 248:
                    this.ForOnlyLCD = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 249:
                    this.OSD = ((System.Windows.Controls.Grid)(target));
                    return;
                case 250:
                    this.Big_OSDLockTitle = ((System.Windows.Controls.Label)(target));
                    return;
                case 251:
                    this.LCD_Radio_OSD_Active = ((System.Windows.Controls.RadioButton)(target));
                    this.LCD_Radio_OSD_Active.Checked += new System.Windows.RoutedEventHandler(this.LCD_Radio_OSD_Active_Checked);
                    this.LCD_Radio_OSD_Active.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.LCD_Radio_OSD_Active_Click);
                    return;
                case 252:
                    this.LCD_Radio_OSD_Off = ((System.Windows.Controls.RadioButton)(target));
                    this.LCD_Radio_OSD_Off.Checked += new System.Windows.RoutedEventHandler(this.LCD_Radio_OSD_Off_Checked);
                    this.LCD_Radio_OSD_Off.IsEnabledChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.LCD_Radio_OSD_OffIsEnabledChanged);
                    this.LCD_Radio_OSD_Off.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.LCD_Radio_OSD_Off_Click);
                    this.LCD_Radio_OSD_Off.Unchecked += new System.Windows.RoutedEventHandler(this.LCD_Radio_OSD_Off_Unchecked);
                    return;
                case 253:
                    this.ColorAdjustment = ((System.Windows.Controls.Grid)(target));
                    return;
                case 254:
                    this.LCD_Label_Color_Adjustment = ((System.Windows.Controls.Label)(target));
                    return;
                case 255:
                    this.LCD_TextBlock_Color_Mode = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 256:
                    this.ButtonColorModeWarning = ((System.Windows.Controls.Button)(target));
                    this.ButtonColorModeWarning.Click += new System.Windows.RoutedEventHandler(this.OnColorModeWarningClick);
                    return;
                case 257:
                    this.CB_ColorMode = ((System.Windows.Controls.ComboBox)(target));
                    this.CB_ColorMode.IsEnabledChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.CB_ColorModeIsEnabledChanged);
                    return;
                case 258:
                    this.Uniformity = ((System.Windows.Controls.Grid)(target));
                    return;
                case 259:
                    this.LCD_TextBlock_Uniformity = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 260:
                    this.ButtonUniformityWarning = ((System.Windows.Controls.Button)(target));
                    this.ButtonUniformityWarning.Click += new System.Windows.RoutedEventHandler(this.OnUniformityWarningClick);
                    return;
                case 261:
                    this.CB_Uniformity = ((System.Windows.Controls.ComboBox)(target));
                    return;
                default:
                    _contentLoaded = true;
                    return;
            }
        }
    }
}
