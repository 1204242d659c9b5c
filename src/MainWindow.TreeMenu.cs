/*
 * Handles the device tree of the main window: its context menu, its naming rules, the three-column
 * layout around it, and selection and drag-and-drop of its nodes. Each tree item is a TreeViewItem
 * whose Tag holds an MDATreeNode, and its nodeClass ("leaf", "group" and so on) decides what the
 * menu allows. The name checks and lookups all scan FindVisualChildren(root), so they see whatever
 * items sit under root when called. Selection goes through a MultiSelectedManger that is created
 * on the first selection, and the drag code moves its SelectedItems. The layout handlers keep the
 * star widths of the tree, data grid and action bar columns summing to 1040.
 */
using mdaTool.pop;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Timer = System.Timers.Timer;

namespace mdaTool
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Sets the enabled state and caption of the tree menu items each time the menu opens.
        /// While the menu is open, _isTreeviewMenuOpen keeps treeView_MouseMove from starting a
        /// drag.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            _isTreeviewMenuOpen = true;
            var targetNode = treeView.SelectedItem as TreeViewItem;
            if (targetNode is not null)
            {
                // Only non-leaf descendants count here, because only they can be expanded or
                // collapsed.
                var anyChildNodes = FindVisualChildren<TreeViewItem>(root).Where(x => ((MDATreeNode)x.Tag).nodeClass != "leaf");
                bool isAllCollapsed = anyChildNodes.All(x => !x.IsExpanded);
                // Expand All is disabled only when root and every non-leaf descendant are already
                // expanded. Collapse All is disabled when none of them is expanded.
                bool isRootExpanded = root.IsExpanded && anyChildNodes.All(x => x.IsExpanded);
                bool isSelectLeaf = (targetNode.Tag as MDATreeNode).nodeClass == "leaf";
                bool isMultipleTarget = multiSelectedManger.SelectedItems.Count > 1;
                Tree_ExpandAll.IsEnabled = !isMultipleTarget && !isRootExpanded;
                Tree_CollapseAll.IsEnabled = !isMultipleTarget && !isAllCollapsed;
                Tree_CollapseOrExpand.IsEnabled = !isMultipleTarget && !isSelectLeaf;
                // The caption names the action the click will perform, so an expanded node reads
                // as Collapse. OnPropertyChanged then pushes the new text to the binding.
                TreeCollapseOrExpand = targetNode.IsExpanded ? CultureHelper.Translate("TreeCollapse") : CultureHelper.Translate("TreeExpand");
                OnPropertyChanged("TreeCollapseOrExpand");
            }
        }
        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            _isTreeviewMenuOpen = false;
        }

        private void MenuItem_AddNewDevice(object sender, RoutedEventArgs e)
        {
            // The dialog is modal, so this handler returns only after it closes.
            SelectAdd a = new SelectAdd();
            a.ShowDialog();
        }

        /// <summary>
        /// Asks for a group name and returns it, or the sentinel "MDA_NullString" when the user
        /// cancels. The text parameter pre-fills the box.
        /// </summary>
        private string showAddGroupDialog(TreeViewItem item, string text)
        {
            string value = "MDA_NullString";
            MDATreeNode mdaTreeNode = item.Tag as MDATreeNode;
            Dialog dialog = new Dialog(CultureHelper.Translate("Add_New_Group"), CultureHelper.Translate("Group_Name"), CultureHelper.Translate("AddDeviceBtnAdd"), CultureHelper.Translate("BtnCancel"), true);
            dialog.TextBox.Text = text;
            dialog.ShowDialog();
            if (dialog.DialogResult == true)
            {
                // A duplicate name shows an error and reopens this dialog, pre-filled with the
                // rejected text. The recursion ends only when the user cancels or enters a name
                // that CheckDuplicatedName accepts.
                if (CheckDuplicatedName(dialog.TextBox.Text, "group"))
                {
                    Dialog dialog2 = new Dialog(CultureHelper.Translate("Title_Duplicated_Name"), CultureHelper.Translate("Duplicated_Name_Message"));
                    dialog2.ShowDialog();

                    value = showAddGroupDialog(item, dialog.TextBox.Text);
                }
                else
                {
                    value = dialog.TextBox.Text;
                }
            }

            return value;
        }

        /// <summary>
        /// Toggles the selected node open or closed. Leaves have no children, so the toggle is
        /// skipped for them.
        /// </summary>
        private void MenuItem_CollapseOrExpand(object sender, RoutedEventArgs e)
        {
            TreeViewItem selectedTreeViewItem = treeView.SelectedItem as TreeViewItem;
            MDATreeNode mdaNode = selectedTreeViewItem.Tag as MDATreeNode;
            if (mdaNode is null || mdaNode.nodeClass == "leaf")
            {
                return;
            }

            selectedTreeViewItem.IsExpanded = !selectedTreeViewItem.IsExpanded;
        }

        /// <summary>
        /// Adds a new group under the selected node. It first proposes a free name, such as
        /// "Group2" when "Group1" exists, and lets the user edit it in showAddGroupDialog.
        /// </summary>
        private void MenuItem_AddGroup(object sender, RoutedEventArgs e)
        {
            TreeViewItem parent = (TreeViewItem)treeView.SelectedItem;
            MDATreeNode nodeData = parent.Tag as MDATreeNode;
            MDATreeNode newMdaNode = new MDATreeNode();
            string newGroupName = showAddGroupDialog(parent, getUniqueName("Group1", nodeData.nodeClass));
            // "MDA_NullString" means the dialog was cancelled, so nothing is added.
            if (newGroupName != "MDA_NullString")
            {
                // A group carries only its name; the device fields stay empty strings rather than
                // null.
                newMdaNode.modelName = "";
                newMdaNode.nodeClass = "group";
                newMdaNode.IPAddress = "";
                newMdaNode.groupName = newGroupName;
                newMdaNode.brandName = "";
                newMdaNode.MacAddress = "";

                // The new item is selected and expanded so the user lands on it at once.
                TreeViewItem target = new TreeViewItem() { HeaderTemplate = GetHeaderStatusTemplate(newMdaNode, false), Header = newGroupName, Tag = newMdaNode };
                target.IsSelected = true;
                target.IsExpanded = true;
                parent.Items.Add(target);

                UpdateAppControls();
                // A new group means the repository is no longer shown as empty.
                UpdateEmptyRepository(false);
            }
        }

        /// <summary>
        /// Deletes every selected item after one confirmation. The wording of the dialog depends on
        /// whether one leaf, one group or several items are selected.
        /// </summary>
        private void MenuItem_Delete(object sender, RoutedEventArgs e)
        {
            var selectedItem = (TreeViewItem)treeView.SelectedItem;
            // The All and Uncategorized nodes are recognised by the key their translated header
            // maps back to. The deletion is refused as a whole if either one is part of the
            // selection.
            if (multiSelectedManger.SelectedItems.Any(x =>
                    CultureHelper.TranslateToKey(x.Header.ToString()).Equals("Tree_All") ||
                    CultureHelper.TranslateToKey(x.Header.ToString()).Equals("Tree_Uncategorized")))
            {
                Dialog warningDialog = new Dialog(CultureHelper.Translate("Title_Warning"), CultureHelper.Translate("You_cant_delete_this_item"));
                warningDialog.ShowDialog();
                return;
            }

            // The single-item texts are built from selectedItem, but the removal below acts on the
            // whole multi-selection.
            var itemType = ((MDATreeNode)selectedItem.Tag).nodeClass;
            bool isLeafItem = itemType == "leaf";
            bool isGroupItem = itemType == "group";
            var itemTypeString = isLeafItem ? CultureHelper.Translate("Node_Device") : CultureHelper.Translate("Node_Group");
            var deleteMultipleString = CultureHelper.Translate("Delete_Multiple_Items");
            var delete_Item_Group_String = CultureHelper.Translate("Delete") + " " + (isLeafItem ? CultureHelper.Translate("Node_Device") : CultureHelper.Translate("Group_And_Devices"));
            var delete_Multiple_String =
                CultureHelper.Translate("Multiple_items_are_going_to_be_deleted_for_good") + "\n\n* " +
                CultureHelper.Translate("It_includes_deleting_all_devices_in_selected_groups") + "\n\n" +
                CultureHelper.Translate("This_cannot_be_undone_Please_confirm_the_action");
            var delete_item_string = itemTypeString + " " + selectedItem.Header.ToString() + " " + CultureHelper.Translate("is_going_to_be_deleted") + (isGroupItem ? "\n\n* " + CultureHelper.Translate("It_includes_deleting_all_devices_in_it") : "") + " \n\n" +
                                     CultureHelper.Translate("This_cannot_be_undone_Please_confirm_the_action");
            var isMultiple = multiSelectedManger.SelectedItems.Count > 1;
            var title_string = isMultiple ? deleteMultipleString : delete_Item_Group_String;
            var info_string = isMultiple ? delete_Multiple_String : delete_item_string;
            // A group or a multi-selection gets the stronger "Delete anyway" button, because
            // devices inside groups are removed too.
            var bth1_string = isMultiple || isGroupItem ? CultureHelper.Translate("Delete_anyway") : CultureHelper.Translate("Delete");
            var bth2_string = CultureHelper.Translate("BtnCancel");
            Dialog dialog = new Dialog(title_string, info_string, bth1_string, bth2_string, false);
            dialog.ShowDialog();
            if (dialog.DialogResult == true)
            {
                // The loop runs over a snapshot taken before any item is removed. Each item is
                // taken off the Items of its visual parent TreeViewItem.
                TreeViewItem[] items = new TreeViewItem[multiSelectedManger.SelectedItems.Count];
                multiSelectedManger.SelectedItems.CopyTo(items);

                foreach (TreeViewItem item in items)
                {
                    var parent = FindVisualParent<TreeViewItem>(item);
                    parent.Items.Remove(item);
                }

                UpdateAppControls();
                // These settings are refreshed only after every selected item has been removed.
                Util.FWScheduleUpdate.UpdateFWScheduleSettings();
                Util.OffLineConfig?.UpdateOffLineSettings();
                // A count of one remaining tree item is taken to mean the repository is empty.
                UpdateEmptyRepository(FindVisualChildren<TreeViewItem>(root).Count == 1);
                // Re-runs the selection logic so the menu states and the data grid match the tree
                // after the removal. The handler does not read its arguments, so null is passed.
                treeView_Select(null, null);
            }
        }

        private void MenuItem_ExpandAll(object sender, RoutedEventArgs e)
        {
            // Root is set explicitly first, then every TreeViewItem found under it.
            root.IsExpanded = true;
            FindVisualChildren<TreeViewItem>(root).ForEach(item => item.IsExpanded = true);
        }

        private void MenuItem_CollapseAll(object sender, RoutedEventArgs e)
        {
            // Unlike ExpandAll, root is not set explicitly here.
            FindVisualChildren<TreeViewItem>(root).ForEach(item => item.IsExpanded = false);
        }

        /// <summary>
        /// Returns source if it is free, otherwise the first free variant. For a leaf the variants
        /// are "Name_1", "Name_2" and so on. For "group" or "root", the last character is replaced
        /// by index+1, so "Group1" is followed by "Group2", "Group3" and so on.
        /// </summary>
        public string getUniqueName(string source, string type)
        {
            string result = source;
            int index = 1;
            if (CheckDuplicatedName(source, type))
            {
                List<TreeViewItem> list = FindVisualChildren<TreeViewItem>(root);
                // At most list.Count-1 candidates are tried. If all of them are taken, source is
                // returned unchanged even though it is a duplicate.
                while (index < list.Count)
                {
                    string newName = "";

                    if (type == "leaf")
                    {
                        newName = source + "_" + index.ToString();
                    }
                    else if (type == "group" || type == "root")
                    {
                        // This assumes source ends in a single character to replace. For example,
                        // "Group9" gives "Group2", not "Group10".
                        newName = source.Substring(0, source.Length - 1) + (index + 1).ToString();
                    }

                    if (!CheckDuplicatedName(newName, type))
                    {
                        result = newName;
                        break;
                    }
                    index++;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns true when the name is taken by another node of the same kind, or when it is a
        /// reserved name.
        /// </summary>
        public bool CheckDuplicatedName(string source, string type)
        {
            List<TreeViewItem> list = FindVisualChildren<TreeViewItem>(root);
            // Every non-leaf type, including "root", is checked against group names only. Leaf
            // names and group names therefore may coincide.
            var compareType = type != "leaf" ? "group" : "leaf";
            var sourceTranslateToKey = CultureHelper.TranslateToKey(source);
            bool isSourceAllOrUncategorized = sourceTranslateToKey == "Tree_All" || sourceTranslateToKey == "Tree_Uncategorized";
            // string.Compare without options is case-sensitive and culture-sensitive, so "group1"
            // and "Group1" count as different names.
            bool isDuplicated = list.Any(treeNode => (treeNode.Tag as MDATreeNode).nodeClass == compareType && string.Compare(source, treeNode.Header.ToString()) == 0);

            // Names that translate back to Tree_All or Tree_Uncategorized are always reported as
            // duplicates, so no node can take a reserved name.
            return isSourceAllOrUncategorized || isDuplicated;
        }

        /// <summary>
        /// Linear scan of all tree items for a node whose IPAddress equals ip.
        /// </summary>
        public bool isExistedIP(string ip)
        {
            bool isExistedIP = false;
            List<TreeViewItem> list = FindVisualChildren<TreeViewItem>(root);
            foreach (TreeViewItem treeNode in list)
            {
                MDATreeNode mdaNode = (MDATreeNode)treeNode.Tag;
                if (string.Compare(ip, mdaNode.IPAddress) == 0)
                {
                    isExistedIP = true;
                    break;
                }
            }
            return isExistedIP;
        }

        public async Task<string> GetDeviceName(string ip)
        {
            string deviceName = string.Format("N/A({0})", ip);
            // The tree items belong to the UI thread, so the scan is run through the Dispatcher.
            // Awaiting the operation makes sure deviceName has been set before it is returned.
            await this.Dispatcher.BeginInvoke(new Action(() =>
            {
                List<TreeViewItem> list = FindVisualChildren<TreeViewItem>(root);
                foreach (TreeViewItem treeNode in list)
                {
                    MDATreeNode mdaNode = (MDATreeNode)treeNode.Tag;
                    if (string.Compare(ip, mdaNode.IPAddress) == 0)
                    {
                        deviceName = treeNode.Header.ToString();
                        // This return exits only the lambda, ending the scan at the first match.
                        return;
                    }
                }
            }));
            return deviceName;
        }

        /// <summary>
        /// Finds the node whose MacRJ45 or serialNumber matches deviceUId, and returns null on any
        /// exception.
        /// </summary>
        public MDATreeNode getTreeNode(string deviceUId)
        {
            try
            {
                List<TreeViewItem> list = FindVisualChildren<TreeViewItem>(root);
                // The first 12 characters are split into six pairs and joined with colons. For
                // example, "0011223344AA" becomes "00:11:22:33:44:AA". An id shorter than 12
                // characters makes Substring throw, which the catch turns into null.
                var macRj45 = Enumerable.Range(0, 6).Select(position => deviceUId.Substring(position * 2, 2)).Aggregate((l, r) => l + ":" + r);
                // When no item matches, FirstOrDefault yields null and reading its Tag throws. The
                // catch then logs the error and returns null.
                return (MDATreeNode)list.FirstOrDefault(treeNode =>
                    ((MDATreeNode)treeNode.Tag).MacRJ45 == macRj45 ||
                    ((MDATreeNode)treeNode.Tag).serialNumber == deviceUId).Tag;
            }
            catch (Exception ex)
            {
                Util.Log("getTreeNode Exception:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Works like showAddGroupDialog but for renaming. name stays the original name shown in
        /// the prompt, while text pre-fills the box on a retry.
        /// </summary>
        private string showRenameDialog(TreeViewItem item, string name, string text = null)
        {
            string value = "MDA_NullString";
            // Leaves are checked against leaf names, and every other node against group names.
            var compareType = (item.Tag as MDATreeNode).nodeClass == "leaf" ? "leaf" : "group";

            var header = CultureHelper.Translate("Title_Rename");
            var info2 = CultureHelper.Translate("Please_enter_the_new_name_for");
            var button1Text = CultureHelper.Translate("BtnRename");
            var button2Text = CultureHelper.Translate("BtnCancel");
            var info = info2 + name;
            Dialog dialog = new Dialog(header, info, button1Text, button2Text, true);
            dialog.TextBox.Text = text ?? name;
            dialog.ShowDialog();
            if (dialog.DialogResult == true)
            {
                // If the user confirms the unchanged current name, it is found among the existing
                // names and reported as a duplicate.
                if (CheckDuplicatedName(dialog.TextBox.Text, compareType))
                {
                    Dialog dialog2 = new Dialog(CultureHelper.Translate("Title_Duplicated_Name"), CultureHelper.Translate("Duplicated_Name_Message"));
                    dialog2.ShowDialog();

                    value = showRenameDialog(item, name, dialog.TextBox.Text);
                }
                else
                {
                    value = dialog.TextBox.Text;
                }
            }

            return value;
        }

        /// <summary>
        /// The reserved All and Uncategorized nodes cannot be renamed. For any other node, the new
        /// name from the dialog is passed to Rename together with the current header.
        /// </summary>
        private void MenuItem_Rename(object sender, RoutedEventArgs e)
        {
            TreeViewItem selectedItem = (TreeViewItem)treeView.SelectedItem;

            string translate2Key = CultureHelper.TranslateToKey(selectedItem.Header.ToString());
            if (translate2Key == "Tree_All" || translate2Key == "Tree_Uncategorized")
            {
                Dialog dialog = new Dialog(CultureHelper.Translate("Title_Warning"), CultureHelper.Translate("You_cant_rename_this_item"));
                dialog.ShowDialog();
                return;
            }

            string oldName = selectedItem.Header.ToString();
            string newName = oldName;
            newName = showRenameDialog(selectedItem, selectedItem.Header.ToString());
            // A cancelled dialog leaves the tree untouched.
            if (newName == "MDA_NullString")
            {
                return;
            }

            Rename(selectedItem.Header.ToString(), newName);
        }

        /// <summary>
        /// Shows or hides the empty-repository panel and redraws the root header with the matching
        /// status template.
        /// </summary>
        public void UpdateEmptyRepository(bool isEmptyRepository)
        {
            EmptyRepository.Visibility = isEmptyRepository ? Visibility.Visible : Visibility.Collapsed;
            IsEmptyRepository = isEmptyRepository;

            root.HeaderTemplate = GetHeaderStatusTemplate(root.Tag as MDATreeNode, isEmptyRepository);
            // root is the All node. Its first child is Uncategorized, which always stays first
            // (it can be neither dragged nor deleted) and is the only child while the
            // repository is empty, so its header is refreshed together with root's header.
            var allNode = root.Items.GetItemAt(0) as TreeViewItem;
            allNode.HeaderTemplate = GetHeaderStatusTemplate(allNode.Tag as MDATreeNode, isEmptyRepository);
        }

        /// <summary>
        /// A click on the panel while the action bar is collapsed opens it in the same way as
        /// checking actionButton. The tree is hidden, the action bar gets 740 and the data grid
        /// gets the rest of 1040, which is 300.
        /// </summary>
        private void Panel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // SetColumnLastWidth below runs whether or not the layout changed.
            if (actionButton.IsChecked == false)
            {
                treeViewSplitter.IsEnabled = false;
                treeViewColumn.MinWidth = 0;
                treeViewButton.IsChecked = true;
                treeViewColumn.Width = new GridLength(0, GridUnitType.Star);

                actionButton.IsChecked = true;
                actionSplitter.IsEnabled = true;
                ActionBarColumn.MinWidth = 54;
                ActionBarColumn.Width = new GridLength(740, GridUnitType.Star);
                UpdateBigSmallPage();

                DataGridColumn.Width = new GridLength(1040 - treeViewColumn.Width.Value - ActionBarColumn.Width.Value, GridUnitType.Star);
            }

            SetColumnLastWidth();
        }

        /// <summary>
        /// A checked treeViewButton means the tree column is hidden. The data grid width always
        /// makes the three star widths add up to 1040.
        /// </summary>
        private void treeViewButton_Click(object sender, RoutedEventArgs e)
        {
            if (treeViewButton.IsChecked == true)
            {
                treeViewSplitter.IsEnabled = false;
                treeViewColumn.MinWidth = 0;
                treeViewColumn.Width = new GridLength(0, GridUnitType.Star);

                // With the tree hidden, for example with the action bar at 54, the data grid gets
                // 1040-54 = 986.
                DataGridColumn.Width = new GridLength(1040 - ActionBarColumn.Width.Value, GridUnitType.Star);
            }
            else if (treeViewButton.IsChecked == false)
            {
                treeViewSplitter.IsEnabled = true;
                treeViewColumn.MinWidth = 200;
                // Showing the tree reserves 200 and enforces a minimum width of 200 while the
                // splitter is enabled.
                treeViewColumn.Width = new GridLength(200, GridUnitType.Star);

                // A wide action bar is narrowed to 440 so the tree fits. The data grid then gets
                // 840-440 = 400, and 200+440+400 = 1040.
                if (ActionBarColumn.Width.Value > 550)
                {
                    ActionBarColumn.Width = new GridLength(440, GridUnitType.Star);
                    UpdateBigSmallPage();
                }

                DataGridColumn.Width = new GridLength(840 - ActionBarColumn.Width.Value, GridUnitType.Star);
            }

            SetColumnLastWidth();
        }

        /// <summary>
        /// Checked opens the action bar at 740 and hides the tree. Unchecked collapses the action
        /// bar to its 54 minimum and brings the tree back if it was hidden.
        /// </summary>
        private void actionButton_Click(object sender, RoutedEventArgs e)
        {
            if (actionButton.IsChecked == true)
            {
                treeViewSplitter.IsEnabled = false;
                treeViewColumn.MinWidth = 0;
                treeViewButton.IsChecked = true;
                treeViewColumn.Width = new GridLength(0, GridUnitType.Star);

                actionSplitter.IsEnabled = true;
                ActionBarColumn.MinWidth = 54;
                ActionBarColumn.Width = new GridLength(740, GridUnitType.Star);
                UpdateBigSmallPage();

                // Worked example: 1040-0-740 = 300 for the data grid.
                DataGridColumn.Width = new GridLength(1040 - treeViewColumn.Width.Value - ActionBarColumn.Width.Value, GridUnitType.Star);
            }
            else if (actionButton.IsChecked == false)
            {
                if (treeViewButton.IsChecked == true)
                {
                    treeViewSplitter.IsEnabled = true;
                    treeViewColumn.MinWidth = 200;
                    treeViewButton.IsChecked = false;
                    treeViewColumn.Width = new GridLength(200, GridUnitType.Star);
                }

                actionSplitter.IsEnabled = false;
                ActionBarColumn.MinWidth = 54;
                ActionBarColumn.Width = new GridLength(54, GridUnitType.Star);

                // Worked example with the tree shown: 1040-200-54 = 786 for the data grid.
                DataGridColumn.Width = new GridLength(1040 - treeViewColumn.Width.Value - ActionBarColumn.Width.Value, GridUnitType.Star);
            }

            SetColumnLastWidth();
        }

        /// <summary>
        /// Keeps treeViewButton in step with a manual drag: a width of exactly 0 counts as hidden.
        /// </summary>
        private void treeViewSplitter_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (treeViewColumn.Width.Value == 0)
            {
                treeViewButton.IsChecked = true;
            }
            else
            {
                treeViewButton.IsChecked = false;
            }

            SetColumnLastWidth();
        }

        private void actionSplitter_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // A width of exactly 54, the minimum, counts as collapsed. Any other width marks the
            // bar open and refreshes its page size through UpdateBigSmallPage.
            if (ActionBarColumn.Width.Value == 54)
            {
                actionButton.IsChecked = false;
            }
            else
            {
                actionButton.IsChecked = true;
                UpdateBigSmallPage();
            }

            SetColumnLastWidth();
        }

        /// <summary>
        /// After a drag ends, an action bar wider than 550 hides the tree and otherwise restores it
        /// at 200. The data grid takes what is left of 1040 in both cases.
        /// </summary>
        private void actionSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (ActionBarColumn.Width.Value > 550)
            {
                treeViewSplitter.IsEnabled = false;
                treeViewColumn.MinWidth = 0;
                treeViewButton.IsChecked = true;
                treeViewColumn.Width = new GridLength(0, GridUnitType.Star);

                DataGridColumn.Width = new GridLength(1040 - treeViewColumn.Width.Value - ActionBarColumn.Width.Value, GridUnitType.Star);
            }
            else
            {
                treeViewSplitter.IsEnabled = true;
                treeViewColumn.MinWidth = 200;
                treeViewButton.IsChecked = false;
                treeViewColumn.Width = new GridLength(200, GridUnitType.Star);

                DataGridColumn.Width = new GridLength(1040 - treeViewColumn.Width.Value - ActionBarColumn.Width.Value, GridUnitType.Star);
            }

            SetColumnLastWidth();
        }

        /// <summary>
        /// Makes a right-click focus the item under the cursor, which in WPF moves the selection to
        /// it, before the context menu opens.
        /// </summary>
        private void treeView_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem treeViewItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);
            if (treeViewItem != null)
            {
                // The focus change is skipped when the right-click lands on an item of a
                // multi-selection, so the multi-selection survives for the menu.
                if (multiSelectedManger.SelectedItems.Count <= 1 || !((TreeViewItem)e.Source).IsSelected)
                {
                    treeViewItem.Focus();
                }

                // Handling the event stops the TreeView from processing the right-click itself.
                e.Handled = true;
            }
        }

        private void TreeView_MouseRightButtonDown(object sender, MouseEventArgs e)
        {
            if ((sender as TreeView).SelectedItem is not null)
            {
                var targetNode = (TreeViewItem)(sender as TreeView).SelectedItem;
            }
        }

        /// <summary>
        /// Runs on every selection change and after a delete. It updates the multi-selection, the
        /// enabled state of the menu items, and the data grid.
        /// </summary>
        private void treeView_Select(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                TreeViewItem selectedItem = (TreeViewItem)treeView.SelectedItem;
                if (selectedItem is not null)
                {
                    // The manager is created lazily on the first selection. FindVisualParent is
                    // passed to it as the delegate for finding parent items.
                    if (multiSelectedManger is null)
                    {
                        multiSelectedManger = new MultiSelectedManger(treeView, FindVisualParent<TreeViewItem>);
                    }

                    multiSelectedManger.DoSelectAction(selectedItem);

                    bool isLeaf = (selectedItem.Tag as MDATreeNode).nodeClass == "leaf";
                    bool isAllNode = CultureHelper.TranslateToKey(selectedItem.Header.ToString()) == "Tree_All";
                    bool isUncategorizedNode = CultureHelper.TranslateToKey(selectedItem.Header.ToString()) == "Tree_Uncategorized";
                    // A selection counts as multiple only while Ctrl or Shift is held. A leftover
                    // multi-selection without a modifier key therefore still allows Rename, New
                    // Group and New Device.
                    bool isMultiple = multiSelectedManger.SelectedItems.Count > 1 && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift));
                    // Delete is allowed for leaves and for any node other than the All and
                    // Uncategorized nodes.
                    Tree_Delete.IsEnabled = isLeaf || (!isUncategorizedNode && !isAllNode);
                    Tree_Rename.IsEnabled = !isMultiple && (isLeaf || (!isAllNode && !isUncategorizedNode));
                    Tree_NewGroup.IsEnabled = !isMultiple && (isAllNode || (!isUncategorizedNode && !isLeaf));
                    Tree_NewDevice.IsEnabled = !isMultiple;

                    MenuItemAddNewGroup.IsEnabled = (!isMultiple & isAllNode) || (!isUncategorizedNode && !isLeaf);

                    // True when the selected node has no leaf under it. For a non-leaf node,
                    // UpdateDataGrid then receives true; a selected leaf always gets false.
                    bool isEmptyRepositoryOrRoot = FindVisualChildren<TreeViewItem>(selectedItem).Select(treeNode => (MDATreeNode)treeNode.Tag).Where(mdaNode => mdaNode.nodeClass == "leaf").ToList().Count == 0;
                    if (isEmptyRepositoryOrRoot && !isLeaf)
                    {
                        UpdateDataGrid(true);
                    }
                    else
                    {
                        UpdateDataGrid(false);
                    }
                }
            }
            catch (Exception ex)
            {
                Util.Log($"[treeView_Select] Exception: {ex}");
            }
        }

        /// <summary>
        /// Clicking an item that is already selected raises no selection change. When
        /// IsSelectTrigger is false, the select action is applied here instead. The flag is reset
        /// after every left-button release.
        /// </summary>
        private void treeView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem treeViewItem = e.Source as TreeViewItem;
            if (!multiSelectedManger.IsSelectTrigger && treeViewItem is not null)
            {
                multiSelectedManger.DoSelectAction(treeViewItem);
                UpdateDataGrid(false);
            }

            multiSelectedManger.IsSelectTrigger = false;
        }

        /// <summary>
        /// Tunnelling handler that runs before the TreeView's own mouse handling.
        /// </summary>
        private void TreeView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem treeNode = e.Source as TreeViewItem;
            if (treeNode is not null)
            {
                //handle the selection into expander toggleButton case
                if (multiSelectedManger.SelectedItems.Count > 1 && treeNode.IsSelected)
                {
                    var expander = FindVisualChildren<ToggleButton>(treeNode).Find(x => x.IsMouseOver);
                    if (expander is not null)
                    {
                        expander.IsChecked = !expander.IsChecked;
                    }

                    e.Handled = true;
                }

                //fix click (not-drag, just click) on a multiple selection
                if (e.ChangedButton == MouseButton.Left)
                {
                    // This position is the start point for the drag threshold in
                    // treeView_MouseMove.
                    _lastMouseDown = e.GetPosition(treeView);
                }
            }
        }

        private void treeView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //fix click (not-drag, just click) on a multiple selection
            if (e.ChangedButton == MouseButton.Left)
            {
                _lastMouseDown = e.GetPosition(treeView);
            }
        }

        /// <summary>
        /// Starts a drag once the left button is held and the pointer has moved more than 10 units
        /// on either axis from _lastMouseDown. No drag starts while either context menu is open.
        /// </summary>
        private void treeView_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed &&
                    !_isTreeviewMenuOpen && !_isControlMenuOpen)
                {
                    var mousePos = e.GetPosition(treeView);
                    if ((Math.Abs(mousePos.X - _lastMouseDown.X) > 10.0) ||
                        (Math.Abs(mousePos.Y - _lastMouseDown.Y) > 10.0))
                    {
                        // The current selection is preferred as the dragged item, with the element
                        // under the pointer as a fallback.
                        draggedItem = (treeView.SelectedItem ?? e.Source) as TreeViewItem;
                        if (draggedItem is not null && draggedItem.Tag is MDATreeNode)
                        {
                            // A selection that includes All or Uncategorized gets no DragManager,
                            // and the drag runs with DragDropEffects.None.
                            bool predicate(TreeViewItem item) => CultureHelper.TranslateToKey(item.Header.ToString()) == "Tree_All" || CultureHelper.TranslateToKey(item.Header.ToString()) == "Tree_Uncategorized";
                            if (!multiSelectedManger.SelectedItems.Any(predicate))
                            {
                                dragManager = new DragManager(multiSelectedManger.SelectedItems);
                            }

                            var dragDropEffects = multiSelectedManger.SelectedItems.Any(predicate) ? DragDropEffects.None : DragDropEffects.Move;
                            // DoDragDrop blocks until the drop or the cancel, so the lines after
                            // it run once the drag has ended.
                            DragDropEffects finalDropEffect = DragDrop.DoDragDrop(treeView, draggedItem, dragDropEffects);

                            // The custom cursor is closed and the manager cleared on every path,
                            // including a drag that was cancelled.
                            dragManager?.closeCursor();
                            dragManager = null;

                            //Copy the item here
                            if ((finalDropEffect == DragDropEffects.Move) && (_target is not null)
                                                                          && (((MDATreeNode)_target.Tag).nodeClass != "leaf"))
                            {
                                TreeViewItem[] temp = new TreeViewItem[multiSelectedManger.SelectedItems.Count];
                                multiSelectedManger.SelectedItems.CopyTo(temp);

                                //first of all remove any expanded existing child (duplication cleanup)
                                temp.Where(x => ((MDATreeNode)x.Tag).nodeClass != "leaf").ToList().ForEach(groupItem =>
                                {
                                    // A selected item that already lies under a selected group is
                                    // dropped from the list, since it moves with its group. This
                                    // keeps it from being copied twice.
                                    temp = temp.Where(item => !FindVisualChildren<TreeViewItem>(groupItem).Contains(item)).ToArray();
                                });

                                foreach (var selectedItem in temp)
                                {
                                    // Groups are never moved into Uncategorized, which takes only
                                    // leaves. An item whose header equals the target's header is
                                    // skipped.
                                    if (((MDATreeNode)selectedItem.Tag).nodeClass.Equals("leaf") || CultureHelper.TranslateToKey(_target.Header.ToString()) != "Tree_Uncategorized")
                                    {
                                        if (!selectedItem.Header.ToString().Equals(_target.Header.ToString()))
                                        {
                                            CopyItem(selectedItem, _target);
                                        }

                                    }
                                }
                                // _target is cleared so a later drag cannot reuse a stale drop
                                // target.
                                _target = null;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Keeps the drag cursor of the DragManager current while a drag is in progress.
        /// </summary>
        private void TreeView_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            dragManager?.UpdateCursor();
        }
    }
}
