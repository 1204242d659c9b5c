/*
 * Builds the whole Control pane in code: a root StackPanel holds one part for devices other than
 * LCD monitors and one for LCD monitors, and the root becomes the Content of a ScrollViewer that
 * scrolls vertically only as needed. InitializeComponent creates each element, passes those with a
 * nonzero id to Connect, which fills the fields below, and then places the element in a grid cell
 * or a border. Switch uses five consecutive ids, Stepper four and Adjuster six, so changing one of
 * them shifts every id after it. Some lines read a field, such as BigControl or Label_Air_Ionizer,
 * right after the call that connects it, so each Connect must assign its field before the next
 * line runs. The HasLCD and IsOnlyLCD bindings decide which part is visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace mdaTool.actionbar
{
    /// <summary>
    /// The named controls of the pane and the code that builds them. There is no
    /// ActionBarControl.xaml: the controls are created here and connected through the
    /// generated-style Connect of piece 6.
    /// </summary>
    public partial class ActionBarControl
    {
        /// <summary>
        /// BigControl is collapsed by a DataTrigger while HasLCD is true. BigLCDControl and
        /// ForOnlyLCD use BooleanToVisibilityConverter, so they are collapsed rather than hidden
        /// while HasLCD and IsOnlyLCD are false. The On/Off panels such as StackPanel_Mute each
        /// span two columns to the right of their caption.
        /// </summary>
        internal StackPanel BigControl, StackPanel_Mute, StackPanel_Blank, StackPanel_Keylock, StackPanel_Remotelock,
            StackPanel_AirIonizer, StackPanel_Network, StackPaenl_MonitorOut, Stack_WakeOnLAN,
            StackPanel_Network_ForWPS, StackPanel_StartPairing, StackPanel_ScreenMsg, StackPanel_2dot4G, BigLCDControl,
            ForOnlyLCD;
        /// <summary>
        /// All of the non-LCD grids share the six 105-unit halves columns. Grid_Title_Power instead
        /// uses titleColumns, which add up to 680, with the 160-wide column 6 holding the shutdown
        /// controls. Grid_Control_Single has eight 30-unit rows, and the page-switching code
        /// indexes these rows.
        /// </summary>
        internal Grid Grid_Title_Power, Grid_Control_Multi, Grid_Control_Single, Grid_Control_WaleONLAN,
            Grid_Control_ColorManagement, Grid_Control_Wireless_Presentation, Grid_Control_2dot4G,
            Grid_Wireless_Presentation_Separator_Lower, Grid_Control_SavedFunc, Grid_Control_NonZallaRo_SavedFunc,
            Title_and_Color_Calibration, Power, OSD, ColorAdjustment, Uniformity;
        /// <summary>
        /// In the non-numbered saved-command grid, slot n from 3 to 16 gets the border at id 204 +
        /// 2n, row 4 + (n − 1) / 4 and column (n − 1) % 4. For example, slot 7 gets border 218,
        /// button 219, row 5 and column 2. Slot 16 gets border 236, row 7 and column 3, and id 238
        /// comes next.
        /// </summary>
        internal Border BorderTitle, BorderOsd, Border_Backend_Protocol, Border_Multi_Hints, BorderShutdown,
            BorderShutdownNotice, Border_Control_Multi, Border_CB_InputSource, Border_Mute, Border_LampMode,
            Border_CB_LampMode, Border_Blank, Border_Control_Single, Border_Brightness, Border_Backlight,
            Border_BrightnessButtons, Border_PictureMode, Border_CB_PictureMode, Border_Volume, Border_VolumeButtons,
            Border_Keylock, Border_Remotelock, Border_AirIonizer, Border_StandbyModeSettings, Border_Network,
            Border_MonitorOut, Border_Control_WakeONLAN, Border_WakeOnLAN_Settings, Border_WakeOnLAN,
            Border_Control_ColorManagement, Border_ColorManagement_Settings, Border_CM_Brightness,
            Border_CM_BrightnessButtons, Border_CM_Contrast, Border_CM_ContrastButtons, Border_CM_Sharpness,
            Border_CM_SharpnessButtons, Border_CM_ColorTemp, Border_CB_CM_ColorTemp, Border_CM_Hue,
            Border_CM_HueButtons, Border_CM_Chroma, Border_CM_ChromaButtons, Border_Network_ForWPS,
            Border_Control_Wireless_Presentation, Border_Control_HDCPMode, Border_CB_HDCPMode,
            Border_Control_StartPairing, Border_Control_ScreenMsg, Border_Control_Grid_Control_2dot4G,
            Border_Control_2dot4G, Border_Wireless_Presentation_Separator_Lower, Border_Control_SavedFunc,
            Border_ButtonZallaRoHelp, Border_TextBox_DirectCommandInput, Border_Button_CommandSend, Border_CommandSave1,
            Border_CommandSave2, Border_CommandSave3, Border_Control_NonZallaRo_SavedFunc, Border_ButtonNonZallaRoHelp,
            Border_NonZallaRo_DirectCommandInput, Border_NonZallaRo_CommandSend, Border_NonZallaRo_CommandSave3,
            Border_NonZallaRo_CommandSave4, Border_NonZallaRo_CommandSave5, Border_NonZallaRo_CommandSave6,
            Border_NonZallaRo_CommandSave7, Border_NonZallaRo_CommandSave8, Border_NonZallaRo_CommandSave9,
            Border_NonZallaRo_CommandSave10, Border_NonZallaRo_CommandSave11, Border_NonZallaRo_CommandSave12,
            Border_NonZallaRo_CommandSave13, Border_NonZallaRo_CommandSave14, Border_NonZallaRo_CommandSave15,
            Border_NonZallaRo_CommandSave16, BorderDeviceNameTitle, BorderColorCalibration;
        /// <summary>
        /// The star labels (InputSourceStar, MuteStar, LampModeStar, BlankStar) show "*" and start
        /// Collapsed. The stepper value labels are 45 wide and centred between the "-" and "+"
        /// buttons. Label_Control_Brightness and Label_Control_Backlight are placed in the same
        /// cell, row 0 column 3.
        /// </summary>
        internal Label Label_Control_Title, Label_Control_Power, Label_Control_QuickSettings, Label_Control_InputSource,
            InputSourceStar, Label_Control_Mute, MuteStar, Label_Control_LampMode, LampModeStar, Label_Control_Blank,
            BlankStar, Label_Control_AspectRatio, Label_Control_Brightness, Label_Control_Backlight,
            Label_Control_Brightness_Value, Label_Control_PictureMode, Label_Control_Volume, Label_Control_Volume_Value,
            Label_Control_Keylock, Label_Control_Remotelock, Label_Air_Ionizer, Label_Control_StandbyModeSettings,
            Label_Control_Network, Label_Control_MonitorOut, Label_Control_WakeOnLAN_Settings, Label_WakeOnLAN,
            Label_Control_ColorManagement_Settings, Label_Control_CM_Brightness, Label_Control_CM_Brightness_Value,
            Label_Control_CM_Contrast, Label_Control_CM_Contrast_Value, Label_Control_CM_Sharpness,
            Label_Control_CM_Sharpness_Value, Label_Control_CM_ColorTemp, Label_Control_CM_Hue,
            Label_Control_CM_Hue_Value, Label_Control_CM_Chroma, Label_Control_CM_Chroma_Value,
            Label_Control_Network_ForWPS, Label_Control_WirelessSettings, Label_Control_2dot4G,
            Label_Control_DirectCommandInput, Label_DirectCommandResponse, Label_NonZallaRo_DirectCommandInput,
            Label_NonZallaRo_DirectCommandResponse, Label_Port, LCD_Label_Control_Power, Big_OSDLockTitle,
            LCD_Label_Color_Adjustment;
        /// <summary>
        /// The Device_List button in Grid_Title_Power, OSD, Reboot and both shutdown-notice buttons
        /// start Collapsed. Saved-function buttons are 100 by 26, and "-", "+", "?" and "!" buttons
        /// are 25 wide.
        /// </summary>
        internal Button ButtonControlDeviceList, ButtonOsd, Button_Reboot, Small_Button_ShutdonwNotice,
            Button_ShutdonwNotice, Button_BrightnessDown, Button_BrightnessUp, Button_VolumeDown, Button_VolumeUp,
            Button_CM_BrightnessDown, Button_CM_BrightnessUp, Button_CM_ContrastDown, Button_CM_ContrastUp,
            Button_CM_SharpnessDown, Button_CM_SharpnessUp, Button_CM_HueDown, Button_CM_HueUp, Button_CM_ChromaDown,
            Button_CM_ChromaUp, Button_StartPairing, Button_ScreenMsg, ButtonZallaRoHelp, Button_CommandSend,
            Button_CommandSave, Button_CommandSave1, Button_CommandSave2, Button_CommandSave3, ButtonNonZallaRoHelp,
            Button_NonZallaRo_CommandSend, Button_NonZallaRo_CommandSave, Button_NonZallaRo_CommandSave1,
            Button_NonZallaRo_CommandSave2, Button_NonZallaRo_CommandSave3, Button_NonZallaRo_CommandSave4,
            Button_NonZallaRo_CommandSave5, Button_NonZallaRo_CommandSave6, Button_NonZallaRo_CommandSave7,
            Button_NonZallaRo_CommandSave8, Button_NonZallaRo_CommandSave9, Button_NonZallaRo_CommandSave10,
            Button_NonZallaRo_CommandSave11, Button_NonZallaRo_CommandSave12, Button_NonZallaRo_CommandSave13,
            Button_NonZallaRo_CommandSave14, Button_NonZallaRo_CommandSave15, Button_NonZallaRo_CommandSave16,
            ButtonColorModeWarning, ButtonUniformityWarning;
        /// <summary>
        /// These are TextBlocks because Caption builds a TextBlock with a 5-unit left margin.
        /// TextBlock_Multi_Hints starts Collapsed.
        /// </summary>
        internal TextBlock TextBlock_Multi_Hints, Label_Control_HDCPMode, Label_Control_StartPairing,
            Label_Control_ScreenMsg, LCD_TextBlock_Color_Mode, LCD_TextBlock_Uniformity;
        /// <summary>
        /// No radio button is given a GroupName, so WPF groups them by parent panel. Each On/Off
        /// pair shares a StackPanel and is therefore mutually exclusive only within that pair.
        /// </summary>
        internal RadioButton Radio_Power_On, Radio_Power_Standby, Radio_Mute_On, Radio_Mute_Off, Radio_Blank_On,
            Radio_Blank_Off, Radio_Keylock_On, Radio_Keylock_Off, Radio_Remotelock_On, Radio_Remotelock_Off,
            Radio_AirIonizer_On, Radio_AirIonizer_Off, Radio_Network_On, Radio_Network_Off, Radio_MonitorOut_On,
            Radio_MonitorOut_Off, Radio_WakeOnLAN_On, Radio_WakeOnLAN_Off, Radio_2dot4G_On, Radio_2dot4G_Off,
            LCD_Radio_Power_On, LCD_Radio_Power_Standby, LCD_Radio_OSD_Active, LCD_Radio_OSD_Off;
        /// <summary>
        /// CB_Shutdown is created with Width 0. CB_ColorMode and CB_Uniformity start disabled.
        /// CB_LampMode, CB_AspectRatio, CB_PictureMode and CM_ColorTemp carry the Tag "Selected".
        /// </summary>
        internal ComboBox CB_Shutdown, CB_InputSource, CB_LampMode, CB_AspectRatio, CB_PictureMode, CM_ColorTemp,
            CB_NetworkStandby, CB_HDCPMode, CB_ColorMode, CB_Uniformity;
        /// <summary>
        /// Each separator spans its grid's columns in a row of its own. WakeOnLAN_Separator_Toper
        /// sits in row 0 of Grid_Control_WaleONLAN, above the header.
        /// </summary>
        internal Separator Power_Separator, Control_Single_Separator_Upper, Control_Single_Separator_Lower,
            WakeOnLAN_Separator_Toper, WakeOnLAN_Separator_Lower, ColorManagement_Separator_Lower,
            Border_Network_ForWPS_Separator_Lower, Wireless_Presentation_Separator_Lower;
        /// <summary>
        /// TextBox_ScreenMsgInput is read-only and 390 wide, with an Edit button beside it.
        /// TextBox_Port is 80 wide and left-aligned.
        /// </summary>
        internal TextBox TextBox_ScreenMsgInput, TextBox_DirectCommandInput, TextBox_NonZallaRo_DirectCommandInput,
            TextBox_Port;

        /// <summary>
        /// Set on the first InitializeComponent call so that later calls return at once. Without
        /// it, a second call would add a second copy of every element and connect the ids again.
        /// </summary>
        private bool _contentLoaded;

        /// <summary>
        /// Builds the pane in code, as the designer would from a .xaml file, and hands every
        /// connected element to Connect (piece 6) with its connection id, which assigns the named
        /// fields and wires the handlers. The layout built here is the big one, because _isBig
        /// starts true: SetSmallPage regrids it from these rows and columns, and SetBigPage undoes
        /// that, so the row counts and cells below are the ones both methods index.
        /// </summary>
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;

            IComponentConnector connector = this;
            // The big layout puts two halves of three columns side by side; the small layout
            // moves the right half three columns left into added rows.
            double[] halves = { 105, 105, 105, 105, 105, 105 };
            double[] titleColumns = { 65, 65, 65, 65, 65, 65, 160, 65, 65 };
            double[] lcdTitleColumns = { 65, 65, 65, 65, 65, 65, 65, 65, 130 };
            double[] lcdColumns = { 130, 195 };
            BooleanToVisibilityConverter visibleWhenTrue = new BooleanToVisibilityConverter();

            string Tr(string key) => CultureHelper.Translate(key);

            // Connects the element (an id of 0 means an unnamed element without events) and puts
            // it into its parent, in the given cell when the parent is a grid.
            TElement Add<TElement>(int id, TElement element, Panel parent, int row = 0, int column = 0, int span = 1) where TElement : UIElement
            {
                if (id != 0)
                {
                    connector.Connect(id, element);
                }
                Grid.SetRow(element, row);
                Grid.SetColumn(element, column);
                if (span != 1)
                {
                    Grid.SetColumnSpan(element, span);
                }
                parent.Children.Add(element);
                return element;
            }

            TElement In<TElement>(int id, TElement element, Border border) where TElement : UIElement
            {
                if (id != 0)
                {
                    connector.Connect(id, element);
                }
                border.Child = element;
                return element;
            }

            Grid NewGrid(double[] columns, params double[] rows)
            {
                Grid grid = new Grid();
                foreach (double width in columns)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(width) });
                }
                foreach (double height in rows)
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(height) });
                }
                return grid;
            }

            Label Text(string text) => new Label { Content = text, VerticalAlignment = VerticalAlignment.Center };
            Label Header(string text) => new Label { Content = text, FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center };
            TextBlock Caption(string text) => new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5, 0, 0, 0) };
            Label Star() => new Label { Content = "*", Visibility = Visibility.Collapsed, VerticalAlignment = VerticalAlignment.Center };
            StackPanel Row() => new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            RadioButton Radio(string text) => new RadioButton { Content = text, Margin = new Thickness(0, 0, 15, 0), VerticalAlignment = VerticalAlignment.Center };
            Button Small(string text) => new Button { Content = text, Width = 25, Margin = new Thickness(3, 0, 3, 0), VerticalAlignment = VerticalAlignment.Center };
            Button Slot() => new Button { Width = 100, Height = 26 };
            TextBox Input() => new TextBox { VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 2, 0, 2) };

            // A border (id) holding its caption (id + 1).
            Border Titled(int id, Grid grid, int row, int column, UIElement caption, int span = 1)
            {
                Border border = Add(id, new Border(), grid, row, column, span);
                In(id + 1, caption, border);
                return border;
            }

            // Caption border (id, id + 1) and the panel (id + 2) with the On (id + 3) and Off
            // (id + 4) radios right of it.
            StackPanel Switch(int id, Grid grid, int row, int column, string text, int captionSpan = 1)
            {
                Titled(id, grid, row, column, Text(text), captionSpan);
                StackPanel panel = Add(id + 2, Row(), grid, row, column + captionSpan, 2);
                Add(id + 3, Radio(Tr("On_")), panel);
                Add(id + 4, Radio(Tr("Off_")), panel);
                return panel;
            }

            // Border (id) with the down button (id + 1), the value (id + 2) and the up button (id + 3).
            void Stepper(int id, Grid grid, int row, int column)
            {
                StackPanel panel = In(0, Row(), Add(id, new Border(), grid, row, column, 2));
                Add(id + 1, Small("-"), panel);
                Add(id + 2, new Label { Width = 45, HorizontalContentAlignment = HorizontalAlignment.Center }, panel);
                Add(id + 3, Small("+"), panel);
            }

            // Caption border (id, id + 1) followed by its stepper (id + 2 to id + 5).
            void Adjuster(int id, Grid grid, int row, int column, string text)
            {
                Titled(id, grid, row, column, Text(text));
                Stepper(id + 2, grid, row, column + 1);
            }

            StackPanel root = new StackPanel();

            // Everything but LCD monitors; hidden while the selection holds an LCD.
            Add(1, new StackPanel(), root);
            Style bigControlStyle = new Style(typeof(StackPanel));
            DataTrigger hasLCD = new DataTrigger { Binding = new Binding("HasLCD"), Value = true };
            hasLCD.Setters.Add(new Setter(VisibilityProperty, Visibility.Collapsed));
            bigControlStyle.Triggers.Add(hasLCD);
            BigControl.Style = bigControlStyle;

            // Title, power and shutdown: r0 title, OSD, backend protocol; r1 multi-select hint;
            // r2 power; r3 separator.
            Add(2, NewGrid(titleColumns, 30, 30, 30, 30), BigControl);
            StackPanel title = In(0, Row(), Add(3, new Border(), Grid_Title_Power, 0, 0, 7));
            Add(4, Header(""), title);
            Add(5, new Button { Content = Tr("Device_List"), Visibility = Visibility.Collapsed, VerticalAlignment = VerticalAlignment.Center }, title);
            In(7, new Button { Content = "OSD", ToolTip = Tr("Launch_Virtual_Keypad"), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Visibility = Visibility.Collapsed }, Add(6, new Border(), Grid_Title_Power, 0, 7));
            In(9, new Button { Content = "Backend", ToolTip = "Backend Administration", VerticalAlignment = VerticalAlignment.Center }, Add(8, new Border { Visibility = Visibility.Collapsed }, Grid_Title_Power, 0, 8));
            In(11, new TextBlock { Text = "* " + Tr("Not_supported_by_all_devices"), VerticalAlignment = VerticalAlignment.Center, Visibility = Visibility.Collapsed }, Add(10, new Border(), Grid_Title_Power, 1, 0, 7));
            Add(12, Text(Tr("Power_")), Grid_Title_Power, 2, 0);
            StackPanel power = Add(0, Row(), Grid_Title_Power, 2, 1, 5);
            Add(13, new RadioButton { Content = Tr("Power_On"), Width = 65, VerticalAlignment = VerticalAlignment.Center }, power);
            Add(14, new RadioButton { Content = Tr("Standby_"), Width = 65, Margin = new Thickness(25, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center }, power);
            StackPanel shutdown = In(0, Row(), Add(15, new Border(), Grid_Title_Power, 2, 6));
            Add(16, new ComboBox { Width = 0, VerticalAlignment = VerticalAlignment.Center }, shutdown);
            Add(17, new Button { Content = Tr("Reboot_"), Visibility = Visibility.Collapsed, VerticalAlignment = VerticalAlignment.Center }, shutdown);
            Grid notice = In(0, new Grid(), Add(18, new Border(), Grid_Title_Power, 2, 7, 2));
            Add(19, new Button { Content = "?", Width = 25, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center, Visibility = Visibility.Collapsed }, notice);
            Add(20, new Button { Content = Tr("Shutdown_Notice"), HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center, Visibility = Visibility.Collapsed }, notice);
            Add(21, new Separator(), Grid_Title_Power, 3, 1, 8);

            // Quick settings: r0 header; r1 input source | mute; r2 lamp mode | blank (projectors).
            In(23, NewGrid(halves, 30, 30, 30), Add(22, new Border(), BigControl));
            Add(24, Header(Tr("Quick_Settings")), Grid_Control_Multi, 0, 0, 6);
            Add(25, Text(Tr("Input_Source_")), Grid_Control_Multi, 1, 0);
            StackPanel inputSource = In(0, Row(), Add(26, new Border(), Grid_Control_Multi, 1, 1, 2));
            Add(27, new ComboBox { Width = 180 }, inputSource);
            Add(28, Star(), inputSource);
            Add(34, Star(), Switch(29, Grid_Control_Multi, 1, 3, Tr("Mute_")));
            Titled(35, Grid_Control_Multi, 2, 0, Text("Lamp Mode"));
            StackPanel lampMode = In(0, Row(), Add(37, new Border(), Grid_Control_Multi, 2, 1, 2));
            Add(38, new ComboBox { Width = 180, Tag = "Selected" }, lampMode);
            Add(39, Star(), lampMode);
            Add(45, Star(), Switch(40, Grid_Control_Multi, 2, 3, Tr("Blank_")));

            // One device: r0 aspect ratio | brightness or backlight; r1 picture mode | volume;
            // r2 key lock | remote lock (not projectors); r3 air ionizer; r4 separator; r5-r6
            // standby settings, network | monitor out (projectors); r7 separator, the last row.
            In(47, NewGrid(halves, 30, 30, 30, 30, 30, 30, 30, 30), Add(46, new Border(), BigControl));
            Add(48, Text(Tr("Aspect_Ratio_")), Grid_Control_Single, 0, 0);
            Add(49, new ComboBox { Tag = "Selected", VerticalAlignment = VerticalAlignment.Center }, Grid_Control_Single, 0, 1, 2);
            Titled(50, Grid_Control_Single, 0, 3, Text(Tr("Brightness_")));
            Titled(52, Grid_Control_Single, 0, 3, Text(Tr("Backlight_")));
            Stepper(54, Grid_Control_Single, 0, 4);
            Titled(58, Grid_Control_Single, 1, 0, Text(Tr("Picture_Mode_")));
            In(61, new ComboBox { Tag = "Selected", VerticalAlignment = VerticalAlignment.Center }, Add(60, new Border(), Grid_Control_Single, 1, 1, 2));
            Adjuster(62, Grid_Control_Single, 1, 3, Tr("Volume_"));
            Switch(68, Grid_Control_Single, 2, 0, Tr("Key_Lock"));
            Switch(73, Grid_Control_Single, 2, 3, Tr("Remote_Lock"));
            Switch(78, Grid_Control_Single, 3, 0, Tr("Air_Ionizer"));
            Label_Air_Ionizer.Visibility = Radio_AirIonizer_On.Visibility = Radio_AirIonizer_Off.Visibility = Visibility.Hidden;
            Add(83, new Separator(), Grid_Control_Single, 4, 0, 6);
            Titled(84, Grid_Control_Single, 5, 0, Header(Tr("Standby_Mode_Settings")), 6);
            Switch(86, Grid_Control_Single, 6, 0, Tr("Network_"));
            Switch(91, Grid_Control_Single, 6, 3, Tr("Monitor_Out"));
            Add(96, new Separator(), Grid_Control_Single, 7, 0, 6);

            // Wake-on-LAN: r0 top separator (its height is set by the page methods), r1 header,
            // r2 setting, r3 separator.
            In(98, NewGrid(halves, 30, 30, 30, 30), Add(97, new Border(), BigControl));
            Add(99, new Separator(), Grid_Control_WaleONLAN, 0, 0, 6);
            Titled(100, Grid_Control_WaleONLAN, 1, 0, Header(Tr("WOL_Wake_on_LAN_Settings")), 6);
            Switch(102, Grid_Control_WaleONLAN, 2, 0, Tr("WOL_"));
            Add(107, new Separator(), Grid_Control_WaleONLAN, 3, 0, 6);

            // Colour management: r0 header; r1 brightness | contrast; r2 sharpness | colour
            // temperature; r3 hue | chroma; r4 separator.
            In(109, NewGrid(halves, 30, 30, 30, 30, 30), Add(108, new Border(), BigControl));
            Titled(110, Grid_Control_ColorManagement, 0, 0, Header(Tr("Color_Management_Settings")), 6);
            Adjuster(112, Grid_Control_ColorManagement, 1, 0, Tr("Brightness_"));
            Adjuster(118, Grid_Control_ColorManagement, 1, 3, Tr("Contrast"));
            Adjuster(124, Grid_Control_ColorManagement, 2, 0, Tr("Sharpness"));
            Titled(130, Grid_Control_ColorManagement, 2, 3, Text(Tr("Color_Tempe")));
            In(133, new ComboBox { Tag = "Selected", VerticalAlignment = VerticalAlignment.Center }, Add(132, new Border(), Grid_Control_ColorManagement, 2, 4, 2));
            Adjuster(134, Grid_Control_ColorManagement, 3, 0, Tr("Hue"));
            Adjuster(140, Grid_Control_ColorManagement, 3, 3, Tr("Chroma"));
            Add(146, new Separator(), Grid_Control_ColorManagement, 4, 0, 6);

            // Wireless presentation: network standby after idle.
            Grid networkForWPS = In(0, NewGrid(halves, 30, 30), Add(147, new Border(), BigControl));
            Add(148, Text(Tr("Network_Standby_After_Idle")), networkForWPS, 0, 0, 2);
            Add(150, new ComboBox { Width = 100 }, Add(149, Row(), networkForWPS, 0, 2));
            Add(151, new Separator(), networkForWPS, 1, 0, 6);

            // Wireless presentation: r0 header; r1 HDCP mode | start pairing; r2 screen message.
            In(153, NewGrid(halves, 30, 30, 30), Add(152, new Border(), BigControl));
            Add(154, Header(Tr("Wireless_Presentation_System")), Grid_Control_Wireless_Presentation, 0, 0, 6);
            Titled(155, Grid_Control_Wireless_Presentation, 1, 0, Caption(Tr("HDCP_Mode")));
            In(158, new ComboBox { VerticalAlignment = VerticalAlignment.Center }, Add(157, new Border(), Grid_Control_Wireless_Presentation, 1, 1, 2));
            Titled(159, Grid_Control_Wireless_Presentation, 1, 3, Caption(Tr("Start_Pairing")));
            Add(162, new Button { Content = Tr("Start"), Width = 80 }, Add(161, Row(), Grid_Control_Wireless_Presentation, 1, 4, 2));
            Titled(163, Grid_Control_Wireless_Presentation, 2, 0, Caption(Tr("Screen_Message")));
            StackPanel screenMessage = Add(165, Row(), Grid_Control_Wireless_Presentation, 2, 1, 5);
            Add(166, new TextBox { Width = 390, IsReadOnly = true, VerticalContentAlignment = VerticalAlignment.Center }, screenMessage);
            Add(167, new Button { Content = Tr("Edit"), Margin = new Thickness(5, 0, 0, 0) }, screenMessage);

            // Wireless presentation: 2.4 GHz channel, then the closing separator.
            In(169, NewGrid(halves, 30), Add(168, new Border(), BigControl));
            Switch(170, Grid_Control_2dot4G, 0, 0, Tr("Wireless_Channel_2_4GHz_"), 2);
            Add(177, new Separator(), In(176, new Grid(), Add(175, new Border(), BigControl)));

            // Direct command, own brand: r0 caption and help; r1 input and send; r2 response and
            // save; r3 saved functions 1-3.
            In(179, NewGrid(halves, 30, 30, 30, 30), Add(178, new Border(), BigControl));
            Add(180, Text(Tr("Direct_Command_Input")), Grid_Control_SavedFunc, 0, 0, 2);
            In(182, Small("?"), Add(181, new Border { HorizontalAlignment = HorizontalAlignment.Left }, Grid_Control_SavedFunc, 0, 5));
            In(184, Input(), Add(183, new Border(), Grid_Control_SavedFunc, 1, 0, 4));
            In(186, new Button { Content = Tr("Btn_Send_command"), Width = 60, Height = 26 }, Add(185, new Border { HorizontalAlignment = HorizontalAlignment.Left }, Grid_Control_SavedFunc, 1, 5));
            Add(187, new Label { VerticalAlignment = VerticalAlignment.Center }, Grid_Control_SavedFunc, 2, 0, 2);
            Add(188, new Button { Content = Tr("BtnSave"), Width = 60, Height = 26 }, Grid_Control_SavedFunc, 2, 2);
            In(190, Slot(), Add(189, new Border { HorizontalAlignment = HorizontalAlignment.Left }, Grid_Control_SavedFunc, 3, 0));
            In(192, Slot(), Add(191, new Border { HorizontalAlignment = HorizontalAlignment.Center }, Grid_Control_SavedFunc, 3, 1));
            In(194, Slot(), Add(193, new Border { HorizontalAlignment = HorizontalAlignment.Right }, Grid_Control_SavedFunc, 3, 2));

            // Direct command, other brands: r0 caption and help; r1 input; r2 port and send;
            // r3 response and save; r4-r7 saved functions 1-16, four to a row.
            In(196, NewGrid(halves, 30, 30, 30, 30, 40, 40, 40, 40), Add(195, new Border(), BigControl));
            Add(197, Text(Tr("Direct_Command_Input")), Grid_Control_NonZallaRo_SavedFunc, 0, 0, 2);
            In(199, Small("?"), Add(198, new Border { HorizontalAlignment = HorizontalAlignment.Left }, Grid_Control_NonZallaRo_SavedFunc, 0, 5));
            In(201, Input(), Add(200, new Border(), Grid_Control_NonZallaRo_SavedFunc, 1, 0, 5));
            Add(202, new Label { VerticalAlignment = VerticalAlignment.Center }, Grid_Control_NonZallaRo_SavedFunc, 3, 0, 2);
            Add(203, Text(Tr("Port_")), Grid_Control_NonZallaRo_SavedFunc, 2, 0);
            Add(204, new TextBox { Width = 80, HorizontalAlignment = HorizontalAlignment.Left, VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 2, 0, 2) }, Grid_Control_NonZallaRo_SavedFunc, 2, 1);
            In(206, new Button { Content = Tr("Btn_Send_command"), Width = 60, Height = 26, HorizontalAlignment = HorizontalAlignment.Right }, Add(205, new Border(), Grid_Control_NonZallaRo_SavedFunc, 2, 4));
            Add(207, new Button { Content = Tr("BtnSave"), Width = 60, Height = 26 }, Grid_Control_NonZallaRo_SavedFunc, 3, 2);
            Add(208, Slot(), Grid_Control_NonZallaRo_SavedFunc, 4, 0);
            Add(209, Slot(), Grid_Control_NonZallaRo_SavedFunc, 4, 1);
            // Slot n (3 to 16) has its border at id 204 + 2n and its button at the next id.
            for (int slot = 3; slot <= 16; slot++)
            {
                int id = 204 + 2 * slot;
                In(id + 1, Slot(), Add(id, new Border(), Grid_Control_NonZallaRo_SavedFunc, 4 + (slot - 1) / 4, (slot - 1) % 4));
            }

            // LCD monitors; shown while the selection holds one.
            Add(238, new StackPanel(), root);
            BigLCDControl.SetBinding(VisibilityProperty, new Binding("HasLCD") { Converter = visibleWhenTrue });
            Add(239, NewGrid(lcdTitleColumns, 30), BigLCDControl);
            StackPanel deviceTitle = In(0, Row(), Add(240, new Border(), Title_and_Color_Calibration, 0, 0, 9));
            Add(0, Header(null), deviceTitle).SetBinding(ContentProperty, new Binding("DeviceTitle"));
            Add(241, new Button { Content = Tr("Device_List"), VerticalAlignment = VerticalAlignment.Center }, deviceTitle).SetBinding(VisibilityProperty, new Binding("MultipleDevices") { Converter = visibleWhenTrue });
            In(243, new Button { Content = Tr("ColorCalibration_"), HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center }, Add(242, new Border(), Title_and_Color_Calibration, 0, 8)).SetBinding(IsEnabledProperty, new Binding("IsAnyDevicePowerOn"));
            Add(244, NewGrid(lcdColumns, 30), BigLCDControl);
            Add(245, Text(Tr("Power_")), Power, 0, 0);
            StackPanel lcdPower = Add(0, Row(), Power, 0, 1);
            Add(246, Radio(Tr("Power_On")), lcdPower);
            Add(247, Radio(Tr("Standby_")), lcdPower);
            Add(248, new StackPanel(), BigLCDControl);
            ForOnlyLCD.SetBinding(VisibilityProperty, new Binding("IsOnlyLCD") { Converter = visibleWhenTrue });
            Add(249, NewGrid(lcdColumns, 30), ForOnlyLCD);
            Add(250, Text(Tr("OSD_Lock_Title")), OSD, 0, 0);
            StackPanel osdLock = Add(0, Row(), OSD, 0, 1);
            Add(251, Radio(Tr("Active_")), osdLock);
            Add(252, Radio(Tr("Off_")), osdLock);
            Add(253, NewGrid(lcdColumns, 30, 30), ForOnlyLCD);
            Add(254, Header(Tr("ColorAdjustment_")), ColorAdjustment, 0, 0, 2);
            StackPanel colorMode = Add(0, Row(), ColorAdjustment, 1, 0);
            Add(255, Caption(Tr("Color_Mode_Title")), colorMode);
            Add(256, Small("!"), colorMode);
            // Colour mode and uniformity open only once the OSD is unlocked (the OSD and device
            // handlers enable them).
            Add(257, new ComboBox { IsEnabled = false, VerticalAlignment = VerticalAlignment.Center }, ColorAdjustment, 1, 1);
            Add(258, NewGrid(lcdColumns, 30), ForOnlyLCD);
            StackPanel uniformity = Add(0, Row(), Uniformity, 0, 0);
            Add(259, Caption(Tr("Uniformity_")), uniformity);
            Add(260, Small("!"), uniformity);
            Add(261, new ComboBox { IsEnabled = false, VerticalAlignment = VerticalAlignment.Center }, Uniformity, 0, 1);

            // The Control tab has no scroll viewer of its own.
            Content = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = root };
        }
    }
}
