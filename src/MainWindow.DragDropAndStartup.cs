/*
 * Builds the main device window in code and starts it up: a toolbar of drop-down menus, a device
 * tree on the left, a device grid in the middle and a tabbed action bar on the right. The
 * constructor first builds the controls and then loads the command tables and the shared schedule
 * and offline settings. It reads the tree file, recreating it when it cannot be parsed, builds the
 * tree, sorts the devices by name and selects the first name. Tree drag-and-drop checks each
 * selected item against the node under the pointer, and a drop only records its target. Renaming a
 * device or group updates the tree nodes, the device list and the open action bar panels.
 */
using mdaTool.style;
using mdaTool.pop;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Ionic.Zip;
using mdaTool.actionbar;
using mdaTool.pop;
using DataGridComboBoxColumn = System.Windows.Controls.DataGridComboBoxColumn;
using DataGridTextColumn = System.Windows.Controls.DataGridTextColumn;
using Drawing = System.Drawing;
using Forms = System.Windows.Forms;
using ListViewItem = System.Windows.Controls.ListViewItem;
using ListView = System.Windows.Controls.ListView;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using Brushes = System.Windows.Media.Brushes;
using TreeView = System.Windows.Controls.TreeView;
using Util = mdaTool.Util;
using WinReg = Microsoft.Win32.Registry;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Windows.Threading;
using Amazon.CognitoIdentityProvider;
using System.Web;

namespace mdaTool
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Controls created by InitializeComponent below; handlers and the other parts of the class
        /// reach the layout through these fields.
        /// </summary>
        internal ColumnDefinition treeViewColumn;
        internal ColumnDefinition DataGridColumn;
        internal ColumnDefinition ActionBarColumn;
        internal ToggleButton button_update;
        internal DropDownButton button_add;
        internal ContextMenu MenuAdd;
        internal MenuItem MenuItemAddNewDevice;
        internal MenuItem MenuItemAddNewGroup;
        internal DropDownButton button_settings;
        internal ContextMenu MenuSettings;
        internal MenuItem MenuItemErrorReport;
        internal MenuItem MenuItemEmailAlert;
        internal MenuItem MenuItemExportDeviceData;
        internal MenuItem MenuItemExportForDMSCloud;
        internal MenuItem MenuItemBackup;
        internal MenuItem MenuItemRestore;
        internal MenuItem MenuItemUpdateJson;
        internal MenuItem MenuItemSwitchAgent;
        internal MenuItem MenuItemLanguage;
        internal MenuItem MenuItemStatusAndLog;
        internal MenuItem MenuItemAbout;
        internal DropDownButton button_user;
        internal ContextMenu MenuUser;
        internal MenuItem MenuItemChangePassword;
        internal MenuItem MenuItemLogout;
        internal TreeView treeView;
        internal MenuItem Tree_CollapseOrExpand;
        internal MenuItem Tree_NewDevice;
        internal MenuItem Tree_NewGroup;
        internal MenuItem Tree_Rename;
        internal MenuItem Tree_Delete;
        internal MenuItem Tree_ExpandAll;
        internal MenuItem Tree_CollapseAll;
        internal StackPanel EmptyRepository;
        internal GridSplitter treeViewSplitter;
        internal ToggleButton treeViewButton;
        internal Label label_GroupName;
        internal DataGrid dataGrid;
        internal CheckBox DataGridClickAll;
        internal DataGridTextColumn ColumnName;
        internal DataGridTextColumn ColumnDescription;
        internal DataGridTextColumn ColumnGroup;
        internal DataGridTextColumn ColumnType;
        internal DataGridTextColumn ColumnBrand;
        internal DataGridTextColumn ColumnModel;
        internal DataGridTextColumn ColumnDeviceID;
        internal DataGridTextColumn ColumnPower;
        internal DataGridTextColumn ColumnSource;
        internal DataGridTextColumn ColumnStatus;
        internal DataGridTemplateColumn ColumnError;
        internal DataGridTextColumn ColumnIPAddress;
        internal DataGridTextColumn ColumnDeviceRuntime;
        internal DataGridTextColumn ColumnLightUsed;
        internal DataGridTextColumn ColumnLight2Used;
        internal DataGridTextColumn ColumnLastCalibration;
        internal DataGridTextColumn ColumnLast;
        internal GridSplitter actionSplitter;
        internal ToggleButton actionButton;
        internal TabControl ActionBarControl;
        internal TabItem TabInformation;
        internal Image img1;
        internal Border BorderInfo;
        internal TabItem TabControl;
        internal Image img2;
        internal Border BorderControl;
        internal TabItem TabUpgrade;
        internal Image img4;
        internal Border BorderUpgrade;
        internal TabItem TabSchedule;
        internal Image img3;
        internal Border BorderSchedule;
        internal TabItem TabTxUpdate;
        internal Image img6;
        internal Border BorderTxUpdate;
        internal Border BorderRefresh;

        /// <summary>
        /// Chooses what ShowMainWindow brings up: the shared Util.AgentMode window when true, this
        /// window otherwise.
        /// </summary>
        public bool IsLocalAgent { get; set; }

        /// <summary>
        /// The grid binds to this by the name "DeviceList", and the constructor sorts its default
        /// view by Name.
        /// </summary>
        public ObservableCollection<MainWindow.DeviceInformation> DeviceList { get; set; }
        /// <summary>
        /// Returns the live field, not a copy; Rename only updates the action bar panels when its
        /// Count is exactly 1.
        /// </summary>
        public List<DeviceInformation> SelectedDeviceList { get => selectedDeviceList; }

        /// <summary>
        /// The setter raises PropertyChanged under the property's own name, so bound controls
        /// follow each change.
        /// </summary>
        public bool IsRefreshChecked
        {
            get => _isRefreshChecked;
            set
            {
                _isRefreshChecked = value;
                OnPropertyChanged("IsRefreshChecked");
            }
        }

        public bool HasNewError
        {
            get => _hasNewError;
            set
            {
                _hasNewError = value;
                OnPropertyChanged("HasNewError");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached, so the property setters can run before any
        /// binding exists.
        /// </summary>
        private void OnPropertyChanged(String propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        /// <summary>
        /// Repeats DragOver's drop check for the item under the pointer, then clears that item's
        /// drag and multi-select flags that DragOver set on it. Any exception is swallowed, so a
        /// failed check never ends the drag with an error.
        /// </summary>
        private void treeView_DragLeave(object sender, DragEventArgs e)
        {
            TreeViewItem targetItem;
            try
            {
                Point pt = e.GetPosition(treeView);
                targetItem = GetNearestContainer(e.OriginalSource as UIElement);
                // Effects are only decided once the pointer is more than 10 px from the mouse-down
                // point on either axis; for example, down at (100,50) and now at (105,62) differs
                // by 12 in Y, so the check runs.
                if (Math.Abs(pt.X - _lastMouseDown.X) > 10.0 || Math.Abs(pt.Y - _lastMouseDown.Y) > 10.0)
                {
                    // All() is true for an empty selection, so with no selected items the drop
                    // counts as allowed and the target is expanded.
                    bool canDrop = multiSelectedManger.SelectedItems.All(dragItem => CheckDropTarget(dragItem, targetItem));
                    if (canDrop)
                    {
                        targetItem.IsExpanded = true;
                        e.Effects = DragDropEffects.Move;
                    }
                    else
                    {
                        e.Effects = DragDropEffects.None;
                    }
                }
                e.Handled = true;

                DragManager.SetIsDraging(targetItem, false);
                DragManager.SetIsMultiSelect(targetItem, false);
                
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Runs repeatedly while the drag moves over the tree: it shows Move only when every
        /// selected item may go under the item beneath the pointer, expands that item, and marks it
        /// as a drag and multi-select target through DragManager.
        /// </summary>
        private void treeView_DragOver(object sender, DragEventArgs e)
        {
            TreeViewItem targetItem;
            try
            {  
                Point pt = e.GetPosition(treeView);
                targetItem = GetNearestContainer(e.OriginalSource as UIElement);
                if (Math.Abs(pt.X - _lastMouseDown.X) > 10.0 || Math.Abs(pt.Y - _lastMouseDown.Y) > 10.0)
                {
                    bool canDrop = multiSelectedManger.SelectedItems.All(dragItem => CheckDropTarget(dragItem, targetItem));
                    if (canDrop)
                    {
                        targetItem.IsExpanded = true;
                        e.Effects = DragDropEffects.Move;
                    }
                    else
                    {
                        e.Effects = DragDropEffects.None;
                    }
                }
                e.Handled = true;

                DragManager.SetIsDraging(targetItem, true);
                DragManager.SetIsMultiSelect(targetItem, true);
                
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Effects start at None, so the drop reports Move only when both a tree item under the
        /// pointer and a dragged item exist. This method only stores the target in _target; no node
        /// is moved here.
        /// </summary>
        private void treeView_Drop(object sender, DragEventArgs e)
        {
            try
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                TreeViewItem dropItem = GetNearestContainer(e.OriginalSource as UIElement);
                if (dropItem != null && draggedItem != null)
                {
                    _target = dropItem;
                    e.Effects = DragDropEffects.Move;
                }
                DragManager.SetIsDraging(dropItem, false);

            }
            catch (Exception ex)
            {
            }

        }
        /// <summary>
        /// A drop is allowed only when the headers differ, the target is not a leaf (device) node,
        /// and the target is not among the source's visual descendants, so a group cannot move into
        /// its own subtree. For example, dragging group "A" onto its child group "B" fails the
        /// third test.
        /// </summary>
        private bool CheckDropTarget(TreeViewItem _sourceItem, TreeViewItem _targetItem)
        {
            return !_sourceItem.Header.ToString().Equals(_targetItem.Header.ToString()) &&
                   ((MDATreeNode)_targetItem.Tag).nodeClass != "leaf" &&
                   !FindVisualChildren<TreeViewItem>(_sourceItem).Contains(_targetItem);
        }
        /// <summary>
        /// Adds the source under the target, sets its node's groupName to the target's header, then
        /// removes it from the TreeViewItem that FindVisualParent returns, or from the tree's top
        /// level when that is null, so the result is a move. Any failure is swallowed.
        /// </summary>
        private void CopyItem(TreeViewItem _sourceItem, TreeViewItem _targetItem)
        {
            try
            {
                addChild(_sourceItem, _targetItem);
                ((MDATreeNode)_sourceItem.Tag).groupName = _targetItem.Header.ToString();
                var parent = FindVisualParent<TreeViewItem>(_sourceItem);
                if (parent == null)
                    treeView.Items.Remove(_sourceItem);
                else
                    parent.Items.Remove(_sourceItem);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Header of the tree menu's collapse/expand item, bound by name; it starts as the
        /// translated collapse-all text.
        /// </summary>
        public string TreeCollapseOrExpand { get; set; } = CultureHelper.Translate("TreeCollapseAll");
        /// <summary>
        /// Set by the constructor from the tree file; true until then.
        /// </summary>
        public bool IsEmptyRepository { get; set; } = true;

        private List<System.Threading.CancellationTokenSource> _tokenSourceList = new List<System.Threading.CancellationTokenSource>();
        private List<System.Threading.CancellationTokenSource> _webTokenSourceList = new List<System.Threading.CancellationTokenSource>();
        private DispatcherTimer daemonTimer = new DispatcherTimer();
        private ErrorReport _errorReport = new ErrorReport();

        private List<DeviceInformation> selectedDeviceList = new List<DeviceInformation>();
        /// <summary>
        /// The order matters: controls must exist before the menus' visibility, the tree and the
        /// settings are touched, and the command tables are loaded before the tree is built.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // Bindings set up in InitializeComponent, such as "DeviceList" and
            // "TreeCollapseOrExpand", resolve against this window.
            this.DataContext = this;
            Closing += MainWindow_Closing;
            Closed += MainWindow_Closed;
            dialog = new NotifyPasswordWindow(this) {
                Topmost = true
            };
            // On a culture change, re-translates the root header and the uncategorized node;
            // First() throws if no node under root maps back to the "Tree_Uncategorized" key.
            CultureHelper.CultureSubscribe(this, () => {
                CultureHelper.TranslateItem<TreeViewItem>(root, "Tree_All", (item, key) => { item.Header = CultureHelper.Translate(key); });
                CultureHelper.TranslateItem<TreeViewItem>(FindVisualChildren<TreeViewItem>(root).First(treeNode => CultureHelper.TranslateToKey(treeNode.Header.ToString()) == "Tree_Uncategorized"), "Tree_Uncategorized", (item, key) => { item.Header = CultureHelper.Translate(key); });
            });
            MdaCommand.Instance.LoadJson();
            MdaCommand.Instance.LoadCommandTable();
            // Both menu items are hidden when Util.IsCN is set.
            MenuItemExportForDMSCloud.Visibility = Util.IsCN ? Visibility.Collapsed : Visibility.Visible;
            MenuItemSwitchAgent.Visibility = Util.IsCN ? Visibility.Collapsed : Visibility.Visible;
            HasNewError = false;
            DeviceList = new ObservableCollection<DeviceInformation>();
            // The shared Util objects are only created when absent, so an instance that already
            // exists is kept along with its state.
            if (Util.ActionBarSchedule == null)
            {
                Util.ActionBarSchedule = new ActionBarSchedule();
            }
            if (Util.FWScheduleUpdate == null)
            {
                Util.FWScheduleUpdate = new FWScheduleUpdate();
            }
            Util.FWScheduleUpdate.LoadFWSecheduleSetting();
            if (Util.OffLineConfig == null)
            {
                Util.OffLineConfig = new OffLineConfig();
            }
            Util.OffLineConfig.LoadOffLineSetting();
            bool isEmpty = true;
            try
            {
                // Descendants of a document include its root element, so a count of 2 means the
                // root plus one element; any other count, such as 5, shows the tree instead of the
                // empty panel.
                isEmpty = XDocument.Load(Util.TreePath).Descendants().Count() == 2;
            }
            catch
            {
                // An unreadable or unparsable tree file is deleted and replaced by a new one;
                // isEmpty stays true, so the empty-repository panel is shown.
                if (File.Exists(Util.TreePath))
                {
                    File.Delete(Util.TreePath);
                }
                Util.CreateNewMDATreeFile();
                Util.Log("MDATree.xml might be empty. Delete origin one and create a new one.");
            }
            EmptyRepository.Visibility = isEmpty ? Visibility.Visible : Visibility.Collapsed;
            IsEmptyRepository = isEmpty;
            // Loads the file again, so a file recreated by the catch above is the one the tree is
            // built from.
            BuildTree(treeView, XDocument.Load(Util.TreePath), isEmpty);
            var view = System.Windows.Data.CollectionViewSource.GetDefaultView(DeviceList);
            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(new System.ComponentModel.SortDescription("Name", System.ComponentModel.ListSortDirection.Ascending));
            view.Refresh();
            // Selects every device whose name equals the smallest name; for names "B", "A", "C"
            // only "A" is selected, and duplicates of the smallest name are all selected.
            foreach (var device in DeviceList)
            {
                if (device.Name == DeviceList.Min(s => s.Name))
                    device.IsSelected = true;
            }
            // Runs after the grid exists, so saved column settings can be applied to its columns.
            LoadSettings();
            InitDispatcherTimer();
            MdaCommand.Instance.LoadLEDIndicator();
        }

        /// <summary>
        /// Builds the whole layout in code: a grid with an auto-height toolbar row and a
        /// star-height content row, split into 250 px tree, star-width grid and 350 px action bar
        /// columns. Each toolbar drop-down button carries its menu as a ContextMenu, the tree gets
        /// mouse and drag handlers plus its own menu, and the action bar holds five tabs whose
        /// content borders are filled by other code. The column and tab fields assigned here are
        /// the ones the rest of the class uses, so they must be set before the constructor goes on.
        /// </summary>
        private void InitializeComponent()
        {
            Grid layoutRoot = new Grid();
            layoutRoot.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            layoutRoot.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            treeViewColumn = new ColumnDefinition { Width = new GridLength(250) };
            DataGridColumn = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
            ActionBarColumn = new ColumnDefinition { Width = new GridLength(350) };
            layoutRoot.ColumnDefinitions.Add(treeViewColumn);
            layoutRoot.ColumnDefinitions.Add(DataGridColumn);
            layoutRoot.ColumnDefinitions.Add(ActionBarColumn);

            // Toolbar
            StackPanel toolBar = new StackPanel { Orientation = Orientation.Horizontal };
            Grid.SetRow(toolBar, 0);
            Grid.SetColumnSpan(toolBar, 3);

            button_update = new ToggleButton { Content = "Refresh" };
            button_update.Checked += button_update_Checked;
            button_update.Unchecked += button_update_Unchecked;
            toolBar.Children.Add(button_update);

            MenuAdd = new ContextMenu();
            MenuAdd.Closed += ControlMenu_Closed;
            MenuAdd.Opened += ControlMenu_Opened;
            MenuItemAddNewDevice = new MenuItem { Header = "New Device" };
            MenuItemAddNewDevice.Click += MenuItemAddNewDevice_Click;
            MenuItemAddNewGroup = new MenuItem { Header = "New Group" };
            MenuItemAddNewGroup.Click += MenuItem_AddGroup;
            MenuAdd.Items.Add(MenuItemAddNewDevice);
            MenuAdd.Items.Add(MenuItemAddNewGroup);
            button_add = new DropDownButton { ToolTip = "Add", ContextMenu = MenuAdd };
            toolBar.Children.Add(button_add);

            MenuSettings = new ContextMenu();
            MenuSettings.Closed += ControlMenu_Closed;
            MenuSettings.Opened += ControlMenu_Opened;
            MenuItemErrorReport = new MenuItem { Header = "Error Report" };
            MenuItemErrorReport.Click += MenuItemErrorReport_Click;
            MenuItemEmailAlert = new MenuItem { Header = "Email Alert" };
            MenuItemEmailAlert.Click += MenuItemEmailAlert_Click;
            MenuItemExportDeviceData = new MenuItem { Header = "Export Device Data" };
            MenuItemExportDeviceData.Click += MenuItemExportDeviceData_Click;
            MenuItemExportForDMSCloud = new MenuItem { Header = "Export for DMS Cloud" };
            MenuItemExportForDMSCloud.Click += MenuItemExportForDMSCloud_Click;
            MenuItemBackup = new MenuItem { Header = "Backup" };
            MenuItemBackup.Click += MenuItemBackup_Click;
            MenuItemRestore = new MenuItem { Header = "Restore" };
            MenuItemRestore.Click += MenuItemRestore_Click;
            MenuItemUpdateJson = new MenuItem { Header = "Update Command Table" };
            MenuItemUpdateJson.Click += MenuItemUpdateJson_Click;
            MenuItemSwitchAgent = new MenuItem { Header = "Switch to Agent" };
            MenuItemSwitchAgent.Click += MenuItemSwitchAgent_Click;
            MenuItemLanguage = new MenuItem { Header = "Language" };
            MenuItemLanguage.Click += MenuItemLanguage_Click;
            MenuItemStatusAndLog = new MenuItem { Header = "Status and Log" };
            MenuItemStatusAndLog.Click += MenuItemStatusAndLog_Click;
            MenuItemAbout = new MenuItem { Header = "About" };
            MenuItemAbout.Click += MenuItemAbout_Click;
            MenuSettings.Items.Add(MenuItemErrorReport);
            MenuSettings.Items.Add(MenuItemEmailAlert);
            MenuSettings.Items.Add(MenuItemExportDeviceData);
            MenuSettings.Items.Add(MenuItemExportForDMSCloud);
            MenuSettings.Items.Add(MenuItemBackup);
            MenuSettings.Items.Add(MenuItemRestore);
            MenuSettings.Items.Add(MenuItemUpdateJson);
            MenuSettings.Items.Add(MenuItemSwitchAgent);
            MenuSettings.Items.Add(MenuItemLanguage);
            MenuSettings.Items.Add(MenuItemStatusAndLog);
            MenuSettings.Items.Add(MenuItemAbout);
            button_settings = new DropDownButton { ToolTip = "Settings", ContextMenu = MenuSettings };
            toolBar.Children.Add(button_settings);

            MenuUser = new ContextMenu();
            MenuUser.Closed += ControlMenu_Closed;
            MenuUser.Opened += ControlMenu_Opened;
            MenuItemChangePassword = new MenuItem { Header = "Change Password" };
            MenuItemChangePassword.Click += MenuItemChangePassword_Click;
            MenuItemLogout = new MenuItem { Header = "Logout" };
            MenuItemLogout.Click += MenuItemLogout_Click;
            MenuUser.Items.Add(MenuItemChangePassword);
            MenuUser.Items.Add(MenuItemLogout);
            button_user = new DropDownButton { ToolTip = "User", ContextMenu = MenuUser };
            toolBar.Children.Add(button_user);

            layoutRoot.Children.Add(toolBar);

            // Device tree
            Grid treePanel = new Grid();
            Grid.SetRow(treePanel, 1);
            Grid.SetColumn(treePanel, 0);

            treeView = new TreeView { AllowDrop = true };
            treeView.PreviewMouseRightButtonDown += treeView_PreviewMouseRightButtonDown;
            treeView.MouseRightButtonDown += TreeView_MouseRightButtonDown;
            treeView.SelectedItemChanged += treeView_Select;
            treeView.PreviewMouseDown += TreeView_PreviewMouseDown;
            treeView.MouseDown += treeView_MouseDown;
            treeView.MouseMove += treeView_MouseMove;
            treeView.MouseLeftButtonUp += treeView_MouseLeftButtonUp;
            treeView.DragOver += treeView_DragOver;
            treeView.DragLeave += treeView_DragLeave;
            treeView.Drop += treeView_Drop;
            treeView.GiveFeedback += TreeView_GiveFeedback;
            treeView.RequestBringIntoView += treeView_RequestBringIntoView;

            ContextMenu treeMenu = new ContextMenu();
            treeMenu.Closed += ContextMenu_Closed;
            treeMenu.Opened += ContextMenu_Opened;
            Tree_CollapseOrExpand = new MenuItem();
            Tree_CollapseOrExpand.SetBinding(HeaderedItemsControl.HeaderProperty, new System.Windows.Data.Binding("TreeCollapseOrExpand"));
            Tree_CollapseOrExpand.Click += MenuItem_CollapseOrExpand;
            Tree_NewDevice = new MenuItem { Header = "New Device" };
            Tree_NewDevice.Click += MenuItem_AddNewDevice;
            Tree_NewGroup = new MenuItem { Header = "New Group" };
            Tree_NewGroup.Click += MenuItem_AddGroup;
            Tree_Rename = new MenuItem { Header = "Rename" };
            Tree_Rename.Click += MenuItem_Rename;
            Tree_Delete = new MenuItem { Header = "Delete" };
            Tree_Delete.Click += MenuItem_Delete;
            Tree_ExpandAll = new MenuItem { Header = "Expand All" };
            Tree_ExpandAll.Click += MenuItem_ExpandAll;
            Tree_CollapseAll = new MenuItem { Header = "Collapse All" };
            Tree_CollapseAll.Click += MenuItem_CollapseAll;
            treeMenu.Items.Add(Tree_CollapseOrExpand);
            treeMenu.Items.Add(Tree_NewDevice);
            treeMenu.Items.Add(Tree_NewGroup);
            treeMenu.Items.Add(Tree_Rename);
            treeMenu.Items.Add(Tree_Delete);
            treeMenu.Items.Add(Tree_ExpandAll);
            treeMenu.Items.Add(Tree_CollapseAll);
            treeView.ContextMenu = treeMenu;
            treePanel.Children.Add(treeView);

            EmptyRepository = new StackPanel { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
            EmptyRepository.Children.Add(new TextBlock { Text = "No devices" });
            treePanel.Children.Add(EmptyRepository);

            treeViewSplitter = new GridSplitter { Width = 5, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Stretch };
            treeViewSplitter.DragDelta += treeViewSplitter_DragDelta;
            // A splitter resizes the columns of its own Grid, so it sits in the window's grid.
            Grid.SetRow(treeViewSplitter, 1);

            layoutRoot.Children.Add(treePanel);
            layoutRoot.Children.Add(treeViewSplitter);

            // Device table
            Grid dataPanel = new Grid();
            Grid.SetRow(dataPanel, 1);
            Grid.SetColumn(dataPanel, 1);
            dataPanel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            dataPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            DockPanel dataHeader = new DockPanel();
            treeViewButton = new ToggleButton { Content = "<" };
            treeViewButton.Click += treeViewButton_Click;
            DockPanel.SetDock(treeViewButton, Dock.Left);
            dataHeader.Children.Add(treeViewButton);
            actionButton = new ToggleButton { Content = ">" };
            actionButton.Click += actionButton_Click;
            DockPanel.SetDock(actionButton, Dock.Right);
            dataHeader.Children.Add(actionButton);
            label_GroupName = new Label();
            dataHeader.Children.Add(label_GroupName);
            Grid.SetRow(dataHeader, 0);
            dataPanel.Children.Add(dataHeader);

            dataGrid = new DataGrid { AutoGenerateColumns = false, CanUserAddRows = false, Tag = "None" };
            dataGrid.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding("DeviceList"));
            // A row's selection and its device's IsSelected follow each other; check boxes and
            // select-all work through that flag.
            Style rowStyle = new Style(typeof(DataGridRow));
            rowStyle.Setters.Add(new Setter(DataGridRow.IsSelectedProperty, new System.Windows.Data.Binding("IsSelected") { Mode = System.Windows.Data.BindingMode.TwoWay }));
            dataGrid.RowStyle = rowStyle;
            dataGrid.SelectionChanged += dataGrid_SelectionChanged;

            ContextMenu columnMenu = new ContextMenu();
            MenuItem showHideColumnMenuItem = new MenuItem { Header = "Show/Hide Columns" };
            showHideColumnMenuItem.Click += ShowHideColumnMenuItem_Click;
            columnMenu.Items.Add(showHideColumnMenuItem);
            dataGrid.ContextMenu = columnMenu;

            DataGridClickAll = new CheckBox();
            DataGridClickAll.Click += DataGridClickAll_Click;
            // A click on a row's check box toggles that row's selection (CheckBox_PreviewMouseLeftButtonDown).
            Style checkBoxStyle = new Style(typeof(CheckBox));
            checkBoxStyle.Setters.Add(new EventSetter(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(CheckBox_PreviewMouseLeftButtonDown)));
            dataGrid.Columns.Add(new DataGridCheckBoxColumn { Header = DataGridClickAll, Binding = new System.Windows.Data.Binding("IsChecked"), IsReadOnly = true, ElementStyle = checkBoxStyle });

            ColumnName = CreateTextColumn("Name", "Name");
            ColumnDescription = CreateTextColumn("Description", "Description");
            ColumnGroup = CreateTextColumn("Group", "Group");
            ColumnType = CreateTextColumn("Type", "DeviceType");
            ColumnBrand = CreateTextColumn("Brand", "Brand");
            ColumnModel = CreateTextColumn("Model", "PresentModel");
            ColumnDeviceID = CreateTextColumn("Device ID", "DeviceID");
            ColumnPower = CreateTextColumn("Power", "Power");
            ColumnSource = CreateTextColumn("Source", "Input");
            ColumnStatus = CreateTextColumn("Status", "Status");
            // The error column shows the icon of the error's category, with the text as tooltip.
            FrameworkElementFactory errorImage = new FrameworkElementFactory(typeof(Image));
            errorImage.SetValue(Image.HeightProperty, 16.0);
            errorImage.SetBinding(Image.SourceProperty, new System.Windows.Data.Binding("Error") { Converter = new CustomImageErrorWarningConverter() });
            errorImage.SetBinding(FrameworkElement.ToolTipProperty, new System.Windows.Data.Binding("Error"));
            ColumnError = new DataGridTemplateColumn { Header = "Error", Width = 100, CellTemplate = new DataTemplate { VisualTree = errorImage } };
            ColumnIPAddress = CreateTextColumn("IP Address", "IP");
            ColumnDeviceRuntime = CreateTextColumn("Device Runtime", "DeviceRuntime");
            ColumnLightUsed = CreateTextColumn("Light Used", "Light");
            ColumnLight2Used = CreateTextColumn("Light 2 Used", "Light2");
            ColumnLastCalibration = CreateTextColumn("Last Calibration", "LastCalibration");
            // The last column only fills the width left over (SetColumnLastWidth).
            ColumnLast = new DataGridTextColumn { IsReadOnly = true };
            dataGrid.Columns.Add(ColumnName);
            dataGrid.Columns.Add(ColumnDescription);
            dataGrid.Columns.Add(ColumnGroup);
            dataGrid.Columns.Add(ColumnType);
            dataGrid.Columns.Add(ColumnBrand);
            dataGrid.Columns.Add(ColumnModel);
            dataGrid.Columns.Add(ColumnDeviceID);
            dataGrid.Columns.Add(ColumnPower);
            dataGrid.Columns.Add(ColumnSource);
            dataGrid.Columns.Add(ColumnStatus);
            dataGrid.Columns.Add(ColumnError);
            dataGrid.Columns.Add(ColumnIPAddress);
            dataGrid.Columns.Add(ColumnDeviceRuntime);
            dataGrid.Columns.Add(ColumnLightUsed);
            dataGrid.Columns.Add(ColumnLight2Used);
            dataGrid.Columns.Add(ColumnLastCalibration);
            dataGrid.Columns.Add(ColumnLast);
            Grid.SetRow(dataGrid, 1);
            dataPanel.Children.Add(dataGrid);

            layoutRoot.Children.Add(dataPanel);

            // Action bar
            Grid actionPanel = new Grid();
            Grid.SetRow(actionPanel, 1);
            Grid.SetColumn(actionPanel, 2);

            ActionBarControl = new TabControl { Margin = new Thickness(5, 0, 0, 0) };

            img1 = new Image();
            BorderInfo = new Border();
            TabInformation = new TabItem { Header = CreateTabHeader(img1, "Information"), Content = BorderInfo };
            ActionBarControl.Items.Add(TabInformation);

            img2 = new Image();
            BorderControl = new Border();
            TabControl = new TabItem { Header = CreateTabHeader(img2, "Control"), Content = BorderControl };
            ActionBarControl.Items.Add(TabControl);

            img4 = new Image();
            BorderUpgrade = new Border();
            ScrollViewer upgradeScrollViewer = new ScrollViewer { Content = BorderUpgrade };
            upgradeScrollViewer.PreviewMouseWheel += ScrollViewer_PreviewMouseWheel;
            TabUpgrade = new TabItem { Header = CreateTabHeader(img4, "Upgrade"), Content = upgradeScrollViewer };
            ActionBarControl.Items.Add(TabUpgrade);

            img3 = new Image();
            BorderSchedule = new Border();
            ScrollViewer scheduleScrollViewer = new ScrollViewer { Content = BorderSchedule };
            scheduleScrollViewer.PreviewMouseWheel += ScrollViewer_PreviewMouseWheel;
            TabSchedule = new TabItem { Header = CreateTabHeader(img3, "Schedule"), Content = scheduleScrollViewer };
            ActionBarControl.Items.Add(TabSchedule);

            img6 = new Image();
            BorderTxUpdate = new Border();
            ScrollViewer txUpdateScrollViewer = new ScrollViewer { Content = BorderTxUpdate };
            txUpdateScrollViewer.PreviewMouseWheel += ScrollViewer_PreviewMouseWheel;
            TabTxUpdate = new TabItem { Header = CreateTabHeader(img6, "Tx Update"), Content = txUpdateScrollViewer };
            ActionBarControl.Items.Add(TabTxUpdate);

            actionPanel.Children.Add(ActionBarControl);
            actionPanel.MouseLeftButtonDown += Panel_MouseLeftButtonDown;

            BorderRefresh = new Border();
            actionPanel.Children.Add(BorderRefresh);

            actionSplitter = new GridSplitter { Width = 5, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Stretch };
            actionSplitter.DragCompleted += actionSplitter_DragCompleted;
            actionSplitter.DragDelta += actionSplitter_DragDelta;
            Grid.SetRow(actionSplitter, 1);
            Grid.SetColumn(actionSplitter, 2);

            layoutRoot.Children.Add(actionPanel);
            layoutRoot.Children.Add(actionSplitter);

            Title = CultureHelper.Translate("MainWindowTitle");
            Content = layoutRoot;
        }

        /// <summary>
        /// Builds a read-only text column whose header can differ from its bound path; "Type", for
        /// example, binds to DeviceType.
        /// </summary>
        private static DataGridTextColumn CreateTextColumn(string header, string path)
        {
            return new DataGridTextColumn
            {
                Header = header,
                Binding = new System.Windows.Data.Binding(path),
                IsReadOnly = true,
                // A pixel width, so the width SaveDatagridSettings stores is the one LoadSettings
                // gives back.
                Width = 100
            };
        }

        /// <summary>
        /// Forces the icon to 16x16 and places the label 4 px to its right, giving every action bar
        /// tab the same header shape.
        /// </summary>
        private static StackPanel CreateTabHeader(Image icon, string text)
        {
            StackPanel header = new StackPanel { Orientation = Orientation.Horizontal };
            icon.Width = 16;
            icon.Height = 16;
            header.Children.Add(icon);
            header.Children.Add(new TextBlock { Text = text, Margin = new Thickness(4, 0, 0, 0) });
            return header;
        }

        /// <summary>
        /// Loads the tray icon from the application's resources and gives it a one-item menu with
        /// the translated Exit; a double-click on the icon runs NotifyIconMda_MouseDoubleClick.
        /// </summary>
        public void InitNotifyIcon()
        {
            System.Windows.Resources.StreamResourceInfo streamResourceInfo = Application.GetResourceStream(new Uri("pack://application:,,,/icons/window/MDA2.ico"));
            NotifyIconMda = new Forms.NotifyIcon()
            {

                Icon = new Drawing.Icon(streamResourceInfo.Stream),
                Text = "DMS Local"
            };
            NotifyIconMda.MouseDoubleClick += new Forms.MouseEventHandler(NotifyIconMda_MouseDoubleClick);
            NotifyIconMda.Visible = true;

            Forms.ContextMenuStrip contextMenu = new Forms.ContextMenuStrip();
            Forms.ToolStripMenuItem item = new Forms.ToolStripMenuItem()
            {
                Text = CultureHelper.Translate("Exit_")
            };
            contextMenu.Items.Add(item);
            NotifyIconMda.ContextMenuStrip = contextMenu;
            item.Click += new EventHandler(NotifyIconMenuItem_Close_Click);
        }

        /// <summary>
        /// The title-bar X hides the window to the tray. The program ends only through Shutdown
        /// (tray Exit, Logout), which closes the window whatever this handler says.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            Visibility = Visibility.Hidden;
            // Cancelling keeps the window object alive, so ShowMainWindow can show the same
            // instance again.
            e.Cancel = true;
        }

        /// <summary>
        /// Runs when the program ends: the tree and the grid layout are saved for the next start,
        /// and the tray icon goes with the program.
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            saveTreeNodes();
            SaveDatagridSettings();
            SaveWpsTxDatagridSettings();
            // The null check covers a run in which InitNotifyIcon was never called.
            NotifyIconMda?.Dispose();
        }

        private void NotifyIconMenuItem_Close_Click(object sender, EventArgs e)
        {
            // The icon is hidden before Shutdown, which closes the window and so runs
            // MainWindow_Closed with its saves.
            NotifyIconMda.Visible = false;
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Restores normal size, puts the window back in the taskbar and clears Topmost before
        /// showing it, whichever window IsLocalAgent selects.
        /// </summary>
        public void ShowMainWindow()
        {
            if (IsLocalAgent)
            {
                AgentMode agentMode = Util.AgentMode;
                agentMode.WindowState = WindowState.Normal;
                agentMode.ShowInTaskbar = true;
                agentMode.Topmost = false;
                agentMode.Show();
            }
            else
            {
                WindowState = WindowState.Normal;
                ShowInTaskbar = true;
                Topmost = false;
                Show();
            }

        }
        private void NotifyIconMda_MouseDoubleClick(object sender, EventArgs e)
        {
            // With a saved account password and the window hidden, the double-click opens the
            // topmost password dialog instead; an empty password or a visible window shows the
            // main window directly.
            if (Properties.Settings.Default.AccountPassword != string.Empty && !IsVisible)
            {
                dialog.Topmost = true;
                dialog.Show();
                
            }
            else
            {
                ShowMainWindow();
            }
        }
        /// <summary>
        /// Renames the first tree item whose header equals oldName, then leaves the loop in every
        /// branch, so only one item is renamed. A leaf also renames the first device with that name
        /// and its node's DeviceName; a group renames the groupName of every node, each device's
        /// Group and the group label.
        /// </summary>
        public void Rename(string oldName, string newName)
        {
            List<TreeViewItem> allTreeViewItem = FindVisualChildren<TreeViewItem>(root);
            foreach (TreeViewItem targetItem in allTreeViewItem)
            {
                if (targetItem.Header.ToString() == oldName)
                {
                    targetItem.Header = newName;
                    MDATreeNode node = (MDATreeNode)targetItem.Tag;
                    if (node.nodeClass == "leaf")
                    {
                        foreach (DeviceInformation device in DeviceList)
                        {
                            if (device.Name == oldName)
                            {
                                device.Name = newName;
                                (targetItem.Tag as MDATreeNode).DeviceName = newName;
                                break;
                            }
                        }
                        // The action bar panels are only touched when exactly one device is
                        // selected; the schedule tab is updated for whichever of the two schedule
                        // panel types it holds.
                        if (SelectedDeviceList.Count == 1)
                        {
                            (BorderInfo.Child as ActionBarInfo).DeviceName = newName;
                            (BorderControl.Child as ActionBarControl).Label_Control_Title.Content = newName;
                            if (BorderSchedule.Child is ActionBarSchedule)
                            {
                                (BorderSchedule.Child as ActionBarSchedule).Label_Schedule_Title.Content = newName;
                                (BorderSchedule.Child as ActionBarSchedule).RenameScheduleDevice(oldName, newName);
                                break;
                            }
                            if (BorderSchedule.Child is ActionBarDailySchedule)
                            {
                                (BorderSchedule.Child as ActionBarDailySchedule).DeviceName = newName;
                                break;
                            }
                        }
                        break;
                    }
                    else if (node.nodeClass == "group")
                    {
                        // Every node, nested groups included, whose groupName is the old name
                        // takes the new one.
                        foreach (TreeViewItem node1 in allTreeViewItem)
                        {
                            var nodeTagConvert = (MDATreeNode)node1.Tag;
                            if (nodeTagConvert.groupName == oldName)
                            {
                                nodeTagConvert.groupName = newName;
                            }
                        }

                        // The label shows the group between slashes, for example "/Lab/".
                        label_GroupName.Content = "/" + newName + "/";
                        foreach (DeviceInformation device in DeviceList)
                        {
                            if (device.Group == oldName)
                            {
                                device.Group = newName;
                            }
                        }
                        if (SelectedDeviceList.Count == 1)
                        {
                            ActionBarInfo info = BorderInfo.Child as ActionBarInfo;
                            // The info panel's Group changes only when it still shows the old
                            // group name.
                            if (info.Group == oldName)
                            {
                                info.Group = newName;
                                break;
                            }
                        }
                        break;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Reads the whole status log when the file exists and opens it in a non-modal window. A
        /// missing file or a failed read, which is logged, opens the window with empty text.
        /// </summary>
        private void MenuItemStatusAndLog_Click(object sender, RoutedEventArgs e)
        {
            string log = string.Empty;
            if (File.Exists(Util.StatusLogPath))
            {
                try
                {
                    StreamReader reader = new StreamReader(Util.StatusLogPath);
                    log = reader.ReadToEnd();
                    reader.Close();

                }
                catch(Exception ex){
                    Util.Log($"Open Status Log exception: {ex}");

                }
            }
            StatusLog statusLog = new StatusLog(log);
            statusLog.Show();
        }
    }
}
