/*
 * Builds and saves the main window's device tree, and restores the grid's column layout and
 * presets from saved settings. BuildTree reads an XML document, stores a root TreeViewItem in the
 * shared root field and hands off to BuildNodes. BuildNodes recurses through the elements, turns
 * each into an MDATreeNode kept in the item's Tag, and also adds device leaves to DeviceList.
 * saveTreeNodes walks the same root through CreateXmlElement and writes the attributes that
 * BuildNodes reads back, so the two must stay in step. GetHeaderStatusTemplate fixes each item's
 * icon and text colour from the node's state when it is built, and the static visual-tree helpers
 * find items around a UI element.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System.Xml.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.Generic;
using mdaTool.pop;
using TreeView = System.Windows.Controls.TreeView;
using Window = System.Windows.Window;

namespace mdaTool
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Applies the saved visibility, order and width to each grid column, then makes sure
        /// presets exist. Each Show flag maps true to Visible and false to Collapsed, and a
        /// collapsed column takes no layout space.
        /// </summary>
        private void LoadSettings()
        {
            var setting = Properties.Settings.Default;

            // On a first run there is no column object. The new one is saved at once, so it also
            // exists on the next start and later reads of setting.Columns do not meet null.
            if (setting.Columns == null)
            {
                setting.Columns = new ShowHideColumnSettings();
                setting.Save();
            }
            ColumnDescription.Visibility = setting.Columns.ShowDescription ? Visibility.Visible : Visibility.Collapsed;
            ColumnGroup.Visibility = setting.Columns.ShowGroup ? Visibility.Visible : Visibility.Collapsed;
            ColumnType.Visibility = setting.Columns.ShowType ? Visibility.Visible : Visibility.Collapsed;
            ColumnBrand.Visibility = setting.Columns.ShowBrand ? Visibility.Visible : Visibility.Collapsed;
            ColumnModel.Visibility = setting.Columns.ShowModel ? Visibility.Visible : Visibility.Collapsed;
            ColumnDeviceID.Visibility = setting.Columns.ShowDeviceID ? Visibility.Visible : Visibility.Collapsed;
            ColumnPower.Visibility = setting.Columns.ShowPower ? Visibility.Visible : Visibility.Collapsed;
            ColumnSource.Visibility = setting.Columns.ShowSource ? Visibility.Visible : Visibility.Collapsed;
            ColumnStatus.Visibility = setting.Columns.ShowStatus ? Visibility.Visible : Visibility.Collapsed;
            ColumnError.Visibility = setting.Columns.ShowError ? Visibility.Visible : Visibility.Collapsed;
            ColumnIPAddress.Visibility = setting.Columns.ShowIPAddress ? Visibility.Visible : Visibility.Collapsed;
            ColumnDeviceRuntime.Visibility = setting.Columns.ShowDeviceRuntime ? Visibility.Visible : Visibility.Collapsed;
            ColumnLightUsed.Visibility = setting.Columns.ShowLightUsed ? Visibility.Visible : Visibility.Collapsed;
            ColumnLight2Used.Visibility = setting.Columns.ShowLight2Used ? Visibility.Visible : Visibility.Collapsed;
            ColumnLastCalibration.Visibility = setting.Columns.ShowLastCalibration ? Visibility.Visible : Visibility.Collapsed;
            SetColumnLastWidth();

            // Order and widths are restored only when a grid layout was saved. Any stored index
            // below 1 falls back to that column's fixed default slot: a stored NameIndex of 0
            // gives 1, while a stored 7 stays 7. Widths are copied as stored, with no check.
            if (setting.Datagrid != null)
            {
                ColumnName.DisplayIndex = setting.Datagrid.NameIndex < 1 ? 1 : setting.Datagrid.NameIndex;
                ColumnName.Width = setting.Datagrid.NameWidth;
                ColumnDescription.DisplayIndex = setting.Datagrid.DescriptionIndex < 1 ? 2 : setting.Datagrid.DescriptionIndex;
                ColumnDescription.Width = setting.Datagrid.DescriptionWidth;
                ColumnGroup.DisplayIndex = setting.Datagrid.GroupIndex < 1 ? 3 : setting.Datagrid.GroupIndex;
                ColumnGroup.Width = setting.Datagrid.GroupWidth;
                ColumnType.DisplayIndex = setting.Datagrid.TypeIndex < 1 ? 4 : setting.Datagrid.TypeIndex;
                ColumnType.Width = setting.Datagrid.TypeWidth;
                ColumnBrand.DisplayIndex = setting.Datagrid.BrandIndex < 1 ? 5 : setting.Datagrid.BrandIndex;
                ColumnBrand.Width = setting.Datagrid.BrandWidth;
                ColumnModel.DisplayIndex = setting.Datagrid.ModelIndex < 1 ? 6 : setting.Datagrid.ModelIndex;
                ColumnModel.Width = setting.Datagrid.ModelWidth;
                ColumnDeviceID.DisplayIndex = setting.Datagrid.DeviceIDIndex < 1 ? 7 : setting.Datagrid.DeviceIDIndex;
                ColumnDeviceID.Width = setting.Datagrid.DeviceIDWidth;
                ColumnPower.DisplayIndex = setting.Datagrid.PowerIndex < 1 ? 8 : setting.Datagrid.PowerIndex;
                ColumnPower.Width = setting.Datagrid.PowerWidth;
                ColumnSource.DisplayIndex = setting.Datagrid.SourceIndex < 1 ? 9 : setting.Datagrid.SourceIndex;
                ColumnSource.Width = setting.Datagrid.SourceWidth;
                ColumnStatus.DisplayIndex = setting.Datagrid.StatusIndex < 1 ? 10 : setting.Datagrid.StatusIndex;
                ColumnStatus.Width = setting.Datagrid.StatusWidth;
                ColumnError.DisplayIndex = setting.Datagrid.ErrorIndex < 1 ? 11 : setting.Datagrid.ErrorIndex;
                ColumnError.Width = setting.Datagrid.ErrorWidth;
                ColumnIPAddress.DisplayIndex = setting.Datagrid.IPAddressIndex < 1 ? 12 : setting.Datagrid.IPAddressIndex;
                ColumnIPAddress.Width = setting.Datagrid.IPAddressWidth;
                ColumnDeviceRuntime.DisplayIndex = setting.Datagrid.DeviceRuntimeIndex < 1 ? 13 : setting.Datagrid.DeviceRuntimeIndex;
                ColumnDeviceRuntime.Width = setting.Datagrid.DeviceRuntimeWidth;
                ColumnLightUsed.DisplayIndex = setting.Datagrid.LightUsedIndex < 1 ? 14 : setting.Datagrid.LightUsedIndex;
                ColumnLightUsed.Width = setting.Datagrid.LightUsedWidth;
                ColumnLight2Used.DisplayIndex = setting.Datagrid.Light2UsedIndex < 1 ? 15 : setting.Datagrid.Light2UsedIndex;
                ColumnLight2Used.Width = setting.Datagrid.Light2UsedWidth;
                // Each DisplayIndex assignment makes DataGrid shift the other columns to keep the
                // indices unique, so the final order depends on this sequence. A stored index at
                // or beyond the column count makes DataGrid throw.
                ColumnLastCalibration.DisplayIndex = setting.Datagrid.LastCalibrationIndex < 1 ? 16 : setting.Datagrid.LastCalibrationIndex;
                ColumnLastCalibration.Width = setting.Datagrid.LastCalibrationWidth;
            }

            // Compares against string.Empty exactly: an empty stored password disables logout, and
            // any other value, null included, enables it.
            MenuItemLogout.IsEnabled = (setting.AccountPassword == string.Empty) ? false : true;
            // Presets are created only when none were saved, so presets edited by the user survive
            // restarts.
            if (setting.SavedFuncs == null)
            {
                SetDefaultSavedFuncsSettings();
            }
        }
        /// <summary>
        /// Creates the default preset lists and saves them right away. There are 3 ZallaRo presets
        /// on port 0 and 16 other presets on port 4352. Each has an empty command and a 1-based
        /// FuncNum.
        /// </summary>
        private void SetDefaultSavedFuncsSettings()
        {

            var setting = Properties.Settings.Default;
            // Both lists are replaced, so calling this again discards any edited presets before
            // saving.
            setting.SavedFuncs = new SavedFuncs()
            {
                ZallaRoFuncs = new List<SavedFunc>(),
                NonZallaRoFuncs = new List<SavedFunc>(),
            };

            for (int i = 1; i <= 3; i++)
            {
                // Each name joins the translated label and the 1-based number with no separator,
                // so the third preset is the label followed by "3".
                setting.SavedFuncs.ZallaRoFuncs.Add(new SavedFunc { Name = CultureHelper.Translate("Saved_Func") + i.ToString(), Command = "", Port = 0, FuncNum = i, IsZallaRo = true });
            }
            for (int i = 1; i <= 16; i++)
            {
                setting.SavedFuncs.NonZallaRoFuncs.Add(new SavedFunc { Name = CultureHelper.Translate("Saved_Func") + i.ToString(), Command = "", Port = 4352, FuncNum = i, IsZallaRo = false });
            }

            setting.Save();
        }
        /// <summary>
        /// Rebuilds the tree from scratch. The document root must carry class and name attributes,
        /// because .Value on a missing attribute throws. The root node's status strings are blanked
        /// rather than left null. isEmptyRepository picks the offline root icon and grey text.
        /// </summary>
        private void BuildTree(TreeView treeView, XDocument doc, bool isEmptyRepository = false)
        {
            treeView.Items.Clear();  // clear exist tree
            MDATreeNode node = new MDATreeNode();
            node.nodeClass = doc.Root.Attribute("class").Value;
            node.groupName = doc.Root.Attribute("name").Value;
            node.brandName = "ZallaRo";
            node.modelName = "";
            node.powerStatus = "";
            node.inputSource = "";
            node.deviceStatus = "";
            node.IPAddress = "";
            node.errorWarning = "";
            node.lightUsage = "";
            node.light2Usage = "";
            node.MacAddress = "";
            DataTemplate headerStatus = GetHeaderStatusTemplate(node, isEmptyRepository);
            TreeViewItem item = new TreeViewItem
            {
                HeaderTemplate = headerStatus,
                Header = doc.Root.Attribute("name").Value,
                Tag = node,
                IsExpanded = true,
            };
            // saveTreeNodes and HasLeafNode start from the root field, so it is set before the
            // children are built and before any save.
            root = item;
            treeView.Items.Add(item);
            root.IsSelected = true;
            BuildNodes(item, doc.Root, isEmptyRepository);
        }
        /// <summary>
        /// Walks the element's child nodes in document order. Element nodes become tree items with
        /// an MDATreeNode tag and recurse; text nodes become plain items; other node kinds, such as
        /// comments, are ignored. Status fields start as placeholders: power N/A, status Offline,
        /// error None.
        /// </summary>
        private async void BuildNodes(TreeViewItem treeRoot, XElement element, bool isEmptyRepository = false)
        {
            foreach (XNode node in element.Nodes())
            {
                switch (node.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        {
                            XElement childElement = node as XElement;

                            MDATreeNode subNode = new MDATreeNode();
                            // First throws InvalidOperationException when an attribute is absent.
                            // So class, groupName, brandName, modelName, input, ip, light,
                            // description, mac and name must all be present (name is read with
                            // First again for the header), while sn is optional.
                            subNode.nodeClass = childElement.Attributes().First(s => s.Name == "class").Value;  //"group" & "leaf" object to "class" 
                            subNode.groupName = childElement.Attributes().First(s => s.Name == "groupName").Value;
                            subNode.brandName = childElement.Attributes().First(s => s.Name == "brandName").Value; ;
                            subNode.modelName = childElement.Attributes().First(s => s.Name == "modelName").Value; ;
                            subNode.powerStatus = "N/A";
                            subNode.inputSource = childElement.Attributes().First(s => s.Name == "input").Value; ;
                            subNode.deviceStatus = "Offline";
                            subNode.IPAddress = childElement.Attributes().First(s => s.Name == "ip").Value; ;
                            subNode.errorWarning = "None";
                            subNode.lightUsage = childElement.Attributes().First(s => s.Name == "light").Value; ;
                            subNode.light2Usage = "N/A";
                            // MacRJ45 holds the raw attribute, or null, and is what
                            // CreateXmlElement writes back. MacAddress below is the value that
                            // DeviceList shows.
                            subNode.MacRJ45 = childElement.Attribute("mac")?.Value;
                            subNode.description = childElement.Attributes().First(s => s.Name == "description").Value;
                            subNode.DeviceName = childElement.Attributes().FirstOrDefault(s => s.Name == "name")?.Value ?? string.Empty;
                            subNode.MacAddress = childElement.Attributes().First(s => s.Name == "mac").Value; ;

                            // Only leaves get a device type, serial number and sub type. Groups
                            // keep whatever MDATreeNode starts them with.
                            if (subNode.nodeClass == "leaf")
                            {
                                try
                                {
                                    // ZallaRo devices take their type from the first device in the
                                    // model's loaded definition. Every other brand is treated as a
                                    // projector.
                                    subNode.deviceType = subNode.brandName == "ZallaRo" ? MdaCommand.Instance.models[subNode.modelName].response.devices[0].device_type : "projector";
                                }
                                catch
                                {
                                    // Any exception in the type lookup lands here, whether from a
                                    // missing model key or an empty device list.
                                    Util.Log("Can't find " + subNode.modelName + "'s json file.");
                                    // This break leaves the switch, not the loop. A leaf whose
                                    // model has no loaded definition is left out of the tree and
                                    // of DeviceList, its own children are not visited, and the
                                    // loop goes on with the next sibling.
                                    break; ;
                                }
                                // A missing sn attribute becomes an empty string.
                                subNode.serialNumber = childElement.Attributes().FirstOrDefault(s => s.Name == "sn")?.Value ?? string.Empty;
                                subNode.SubType = Util.GetSubTypeFromJson(subNode.modelName);
                                // A combo sub type is settled by sending a command to the device's
                                // IP and awaiting the reply. Only the exact reply ANDROID changes
                                // the sub type; any other reply keeps the value from the JSON.
                                // This item is added only after the reply comes back.
                                if (Util.IsComboSubType(subNode.SubType))
                                {
                                    var isAndroid = await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_PROJECTOR_SUBTYPE_CMD, subNode.IPAddress, "");
                                    if (isAndroid == "ANDROID")
                                        subNode.SubType = "Android";
                                }
                            }
                            // Wake On LAN support is looked up by model for groups as well as
                            // leaves. The timer flag is looked up only for monitor types and is
                            // false otherwise.
                            subNode.wakeOnLan = MdaCommand.Instance.IsSupportFunctionName(subNode.modelName, "Wake On LAN");
                            subNode.onOffTimer = Util.IsMonitor(subNode.deviceType) ? MdaCommand.Instance.IsSupportFunctionName(subNode.modelName, "On/Off Timer") : false;

                            // The template is built now from the placeholder status, so the item
                            // keeps the offline look until a new template is assigned.
                            TreeViewItem item = new TreeViewItem
                            {
                                HeaderTemplate = GetHeaderStatusTemplate(subNode, isEmptyRepository),
                                Header = childElement.Attributes().First(s => s.Name == "name").Value,
                                Tag = subNode,
                                IsExpanded = true
                            };
                            if (subNode.nodeClass == "leaf")
                            {
                                // Only leaves enter DeviceList. Device types become display
                                // labels: a monitor type shows as Public Display, an LCD type as
                                // Monitor, and any other type as its raw string. An empty
                                // description shows as N/A.
                                DeviceList.Add(new DeviceInformation()
                                {
                                    IsChecked = false,
                                    Name = childElement.Attributes().First(s => s.Name == "name").Value,
                                    Group = subNode.groupName,
                                    Brand = subNode.brandName,
                                    Model = subNode.modelName,
                                    DeviceType = Util.IsMonitor(subNode.deviceType) ? "Public Display" : 
                                                Util.IsLCD(subNode.deviceType) ? "Monitor" : 
                                                subNode.deviceType,
                                    DeviceSubType = subNode.SubType,
                                    PresentModel = Util.GetPresentModel(subNode.modelName),
                                    Power = subNode.powerStatus,
                                    Input = subNode.inputSource,
                                    Status = subNode.deviceStatus,
                                    MacAddress = subNode.MacAddress,
                                    DeviceID = subNode.DeviceID,
                                    IP = subNode.IPAddress,
                                    Error = subNode.errorWarning,
                                    Light = subNode.lightUsage,
                                    Light2 = subNode.light2Usage,
                                    LastCalibration = subNode.lastCalibrationStatus,
                                    Description = subNode.description == "" ? "N/A" : subNode.description,
                                    WakeOnLAN = subNode.wakeOnLan
                                }); ;
                                // These are switched on here, once a leaf has been added; this
                                // method does not switch them off.
                                button_update.IsEnabled = true;
                                MenuItemBackup.IsEnabled = true;
                            }
                            treeRoot.Items.Add(item);
                            
                            // Recursing into the child element lets groups nest to any depth, with
                            // each level added under its own item.
                            BuildNodes(item, childElement);
                            break;
                        }
                    case System.Xml.XmlNodeType.Text:
                        {
                            XText textElement = node as XText;
                            // A text node gets an item with a header and no Tag.
                            treeRoot.Items.Add(new TreeViewItem { Header = textElement.Value });
                            break;
                        }
                }
            }
        }
        /// <summary>
        /// Save tree'nodes in XML file
        /// </summary>
        public void saveTreeNodes()
        {
            // Nothing is written until BuildTree has set root. The wrapper element gets fixed
            // attributes: class root and name All are what BuildTree reads back, and the rest
            // mirror a group element's attributes.
            if (this.root != null)
            {
                XElement XmlTree = new XElement("root", CreateXmlElement(this.root));
                XmlTree.SetAttributeValue("name", "All");
                XmlTree.SetAttributeValue("ip", ""); XmlTree.SetAttributeValue("modelName", "");
                XmlTree.SetAttributeValue("class", "root");
                XmlTree.SetAttributeValue("groupName", "All");
                XmlTree.SetAttributeValue("brandName", "ZallaRo");
                XmlTree.SetAttributeValue("input", "");
                XmlTree.SetAttributeValue("light", "");
                XmlTree.SetAttributeValue("description", "");

                // Save
                XDocument doc = new XDocument(XmlTree);
                // XDocument.Save replaces the whole file at Util.TreePath.
                doc.Save(Util.TreePath);
            }
        }
        /// <summary>
        /// Save tree's node in xml 
        /// </summary>
        /// <param name="treeViewNodes">MDA Tool's TreeView</param>
        /// <returns>List<XElement></returns>
        static List<XElement> CreateXmlElement(TreeViewItem treeViewNodes)
        {
            // Turns each child item of the given item into one XML element, in order, and recurses
            // into items that have children.
            List<XElement> nodes = new List<XElement>();
            foreach (TreeViewItem treeNode in treeViewNodes.Items)
            {
                MDATreeNode tag = (MDATreeNode)treeNode.Tag;

                // Items tagged root are skipped, so the root is never nested inside itself. Only
                // the wrapper built in saveTreeNodes stands for it.
                if (tag.nodeClass == "root")
                {
                    continue;
                }

                XElement elAhahaB;

                // There are three cases. A childless leaf becomes a node element with its device
                // attributes. A childless group becomes an empty group element. Any item with
                // children becomes a group element with its children nested, whatever its class.
                // BuildNodes reads only the class attribute, not the element name.
                if (treeNode.HasItems == false)
                {
                    if (tag.nodeClass == "leaf")
                    {
                        elAhahaB = new XElement("node");
                        elAhahaB.Value = "";
                        // The header is written through ToString, so it has to be the item's name
                        // string, as BuildNodes sets it and addChild copies it.
                        elAhahaB.SetAttributeValue("name", treeNode.Header.ToString());
                        elAhahaB.SetAttributeValue("ip", tag.IPAddress);
                        elAhahaB.SetAttributeValue("modelName", tag.modelName);
                        elAhahaB.SetAttributeValue("class", tag.nodeClass);
                        elAhahaB.SetAttributeValue("groupName", tag.groupName);
                        elAhahaB.SetAttributeValue("brandName", tag.brandName);
                        // XElement.SetAttributeValue removes the attribute when given null. A null
                        // MacRJ45 or serial number therefore writes no attribute at all, and sn is
                        // read back as optional.
                        elAhahaB.SetAttributeValue("mac", tag.MacRJ45);
                        elAhahaB.SetAttributeValue("sn", tag.serialNumber);
                        elAhahaB.SetAttributeValue("input", tag.inputSource);
                        elAhahaB.SetAttributeValue("light", tag.lightUsage);
                        // A scanned device has no description (null), and a null value would
                        // drop the attribute that BuildNodes requires on the next start.
                        elAhahaB.SetAttributeValue("description", tag.description ?? "");

                    }
                    else
                    {
                        // A childless group still gets every attribute that BuildNodes reads with
                        // First, so an empty group loads again.
                        elAhahaB = new XElement("group");
                        elAhahaB.Value = "";
                        elAhahaB.SetAttributeValue("name", treeNode.Header.ToString());
                        elAhahaB.SetAttributeValue("ip", "");
                        elAhahaB.SetAttributeValue("modelName", "");
                        elAhahaB.SetAttributeValue("class", "group");
                        elAhahaB.SetAttributeValue("groupName", tag.groupName);
                        elAhahaB.SetAttributeValue("brandName", tag.brandName);
                        elAhahaB.SetAttributeValue("mac","");
                        elAhahaB.SetAttributeValue("input", "");
                        elAhahaB.SetAttributeValue("light", "");
                        elAhahaB.SetAttributeValue("description", "");
                    }
                }
                else
                {
                    // Unlike the childless case, no Value is set here, so the nested elements
                    // alone make up the content.
                    elAhahaB = new XElement("group");
                    elAhahaB.SetAttributeValue("name", treeNode.Header.ToString());
                    elAhahaB.SetAttributeValue("ip", "");
                    elAhahaB.SetAttributeValue("modelName", "");
                    elAhahaB.SetAttributeValue("class", "group");
                    elAhahaB.SetAttributeValue("groupName", tag.groupName);
                    elAhahaB.SetAttributeValue("brandName", tag.brandName);
                    elAhahaB.SetAttributeValue("mac", "");
                    elAhahaB.SetAttributeValue("input", "");
                    elAhahaB.SetAttributeValue("light", "");
                    elAhahaB.SetAttributeValue("description", "");
                    // The recursion goes as deep as the tree does.
                    elAhahaB.Add(CreateXmlElement(treeNode));
                }
                nodes.Add(elAhahaB);
            }
            return nodes;
        }
        /***********************************************
        * Reset all Node Status except Power!
        ***********************************************/
        private void ClearTreeNode(MDATreeNode node)
        {
            // Usage readings are reset to N/A and setting values to empty strings. deviceStatus,
            // errorWarning, IP and identity fields are not touched.
            node.inputSource = "N/A";
            node.lightUsage = "N/A";
            node.light2Usage = "N/A";
            node.filterUsage = "";
            node.blank = "";
            node.volume = "";
            node.brightness = "";
            node.muteMode = "";
            node.lampMode = "";
            node.pictureMode = "";
            node.aspectRatio = "";
            node.highAltitude = "";
            node.remoteLock = "";
            node.keyLock = "";
            node.airIonizer = "";
            node.network = "";
            node.monitorOut = "";
        }
        /// <summary>
        /// Builds a horizontal StackPanel template: an 11 by 11 status icon, the header text, and a
        /// warning icon for a powered-on leaf with an error. Every choice reads the node once here,
        /// so later changes to the node only show after a new template is assigned.
        /// </summary>
        public DataTemplate GetHeaderStatusTemplate(MDATreeNode node, bool isEmptyRepository = false)
        {
            DataTemplate dt = new DataTemplate();
            FrameworkElementFactory fef = new FrameworkElementFactory(typeof(StackPanel));
            fef.Name = "parentStackpanel";
            fef.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            var imageSize = 11;
            double height = imageSize;
            double width = imageSize;
            FrameworkElementFactory image = new FrameworkElementFactory(typeof(System.Windows.Controls.Image));
            image.SetValue(HeightProperty, height);
            image.SetValue(WidthProperty, width);
            image.SetValue(MarginProperty, new Thickness(2));

            // Root and group icons depend only on isEmptyRepository. A binding with no path passes
            // the item's data to the converter, and the converter class chosen here decides the
            // picture.
            if (node.nodeClass == "root")
            {
                Binding b = new Binding();
                if (isEmptyRepository) b.Converter = new CustomImageRootOfflineConverter();
                else b.Converter = new CustomImageRootOnlineConverter();
                image.SetBinding(System.Windows.Controls.Image.SourceProperty, b);
            }
            else if (node.nodeClass == "group")
            {
                Binding b = new Binding();
                if (isEmptyRepository) b.Converter = new CustomImageGroupOfflineConverter();
                else b.Converter = new CustomImageGroupOnlineConverter();
                image.SetBinding(System.Windows.Controls.Image.SourceProperty, b);
            }
            else
            {
                // Leaf tooltips follow the type checks in order: projector, then wireless
                // presentation, then LCD, and any other type of the brand that BuildTree gives the
                // root is labelled a public display. Every other brand is labelled as another
                // projector.
                if (node.brandName == "ZallaRo")
                {
                    if (Util.IsProjector(node.deviceType))
                    {
                        image.SetValue(ToolTipProperty, "ZallaRo Projector");
                    }
                    else if (Util.IsWPS(node.deviceType))
                    {
                        image.SetValue(ToolTipProperty, "ZallaRo Wireless Presentation System");
                    }
                    else if (Util.IsLCD(node.deviceType))
                    {
                        image.SetValue(ToolTipProperty, "ZallaRo Monitor");
                    }
                    else
                    {
                        image.SetValue(ToolTipProperty, "ZallaRo Public Display");
                    }
                }
                else 
                {   // display tooltips with other projectors
                    image.SetValue(ToolTipProperty, "Other Projector");
                }

                // Power On, N/A and Standby each pick a converter. Any other power string leaves
                // the icon with no source.
                if (node.powerStatus == "On")
                {
                    image.SetBinding(System.Windows.Controls.Image.SourceProperty, new Binding() { Converter = new CustomImageNodeConverter() });
                }
                else if (node.powerStatus == "N/A")
                {
                    image.SetBinding(System.Windows.Controls.Image.SourceProperty, new Binding() { Converter = new CustomImageNodeOfflineConverter() });
                }
                else if (node.powerStatus == "Standby")
                {
                    image.SetBinding(System.Windows.Controls.Image.SourceProperty, new Binding() { Converter = new CustomImageNodeStandbyConverter() });

                }
            }
            fef.AppendChild(image);

            FrameworkElementFactory textBlockFactory;
            textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
            textBlockFactory.SetBinding(TextBlock.TextProperty, new Binding());
            textBlockFactory.SetValue(ToolTipProperty, new Binding());
            // && binds tighter than ||, so the text turns silver for a leaf whose power is N/A, or
            // for any item when the repository is empty. A group with isEmptyRepository false
            // keeps the default foreground.
            if (node.nodeClass == "leaf" && node.powerStatus == "N/A" || isEmptyRepository == true)
            {
                textBlockFactory.SetValue(TextBlock.ForegroundProperty, Brushes.Silver);
            }
            fef.AppendChild(textBlockFactory);

            // Add warning if there are any errors.
            if (node.nodeClass == "leaf" && node.powerStatus == "On" && node.errorWarning != "N/A" && node.errorWarning != "None")
            {
                // The warning needs power On and an error other than the placeholders N/A and
                // None. A leaf that is not On shows no warning, even with an error stored.
                FrameworkElementFactory imageError = new FrameworkElementFactory(typeof(System.Windows.Controls.Image));
                imageError.SetValue(HeightProperty, height);
                imageError.SetValue(WidthProperty, width);
                imageError.SetValue(MarginProperty, new Thickness(2));
                imageError.SetValue(ToolTipProperty, "Error");
                imageError.SetBinding(System.Windows.Controls.Image.SourceProperty, new Binding() { Converter = new CustomImageWarningConverter() });
                fef.AppendChild(imageError);
            }

            dt.VisualTree = fef;
            return dt;
        }
        /// <summary>
        /// Climbs from source through its visual parents and returns the first TreeViewItem, which
        /// may be source itself, or null at the top. source must be a Visual or Visual3D, because
        /// VisualTreeHelper.GetParent throws for other objects, such as a Run inside text.
        /// </summary>
        private TreeViewItem VisualUpwardSearch(DependencyObject source)
        {
            while (source != null && !(source is TreeViewItem))
                source = VisualTreeHelper.GetParent(source);

            return source as TreeViewItem;
        }

        // Disable horizontal scroll after select.
        private void treeView_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled stops it from travelling further along its route, so
            // handlers above this point do not act on it.
            e.Handled = true;
        }

        /// <summary>
        /// Copies _sourceItem and its whole subtree under _targetItem using new TreeViewItems,
        /// since a WPF element can have only one parent. Each copy shares its source's MDATreeNode
        /// object, so a change to one node shows through both. Templates are rebuilt with
        /// isEmptyRepository false.
        /// </summary>
        public void addChild(TreeViewItem _sourceItem, TreeViewItem _targetItem)
        {
            TreeViewItem newItem = new TreeViewItem();
            MDATreeNode node = (MDATreeNode)_sourceItem.Tag;
            newItem.HeaderTemplate = GetHeaderStatusTemplate(node); ;
            newItem.Header = _sourceItem.Header;
            newItem.Tag = node;

            _targetItem.Items.Add(newItem);
            // Children are copied in their original order, after their parent copy is attached.
            foreach (TreeViewItem childItem in _sourceItem.Items)
            {
                addChild(childItem, newItem);
            }
        }
        /// <summary>
        /// Returns the nearest ancestor of type TObject, not counting child itself, or null. The
        /// walk stops early at a parent that is not a UIElement, because the as cast turns it into
        /// null.
        /// </summary>
        public static TObject FindVisualParent<TObject>(UIElement child) where TObject : UIElement
        {

            if (child == null)
            {
                return null;
            }

            UIElement parent = VisualTreeHelper.GetParent(child) as UIElement;

            while (parent != null)
            {
                TObject found = parent as TObject;
                if (found != null)
                {
                    return found;
                }
                else
                {
                    parent = VisualTreeHelper.GetParent(parent) as UIElement;
                }
            }

            return null;
        }
        /// <summary>
        /// Collects every ancestor of type TObject, nearest first, by recursing one parent at a
        /// time. The recursion ends when a parent is null, which includes a parent that is not a
        /// UIElement.
        /// </summary>
        public static List<TObject> FindVisualParents<TObject>(UIElement child) where TObject : UIElement
        {
            List<TObject> result = new List<TObject>();

            if (child != null)
            {
                UIElement parent = VisualTreeHelper.GetParent(child) as UIElement;

                if (parent != null && parent is TObject)
                {
                    result.Add(parent as TObject);
                }

                result.AddRange(MainWindow.FindVisualParents<TObject>(parent));
            }

            return result;
        }
        /// <summary>
        /// Collects descendants of type TObject depth first, each element before its own children.
        /// Only elements already in the visual tree are found, so items that have not been rendered
        /// are missed.
        /// </summary>
        public static List<TObject> FindVisualChildren<TObject>(UIElement parent) where TObject : UIElement
        {
            List<TObject> result = new List<TObject>();

            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                UIElement child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i) as UIElement;

                if (child != null && child is TObject)
                {
                    result.Add(child as TObject);
                }

                result.AddRange(MainWindow.FindVisualChildren<TObject>(child));
            }

            return result;
        }
        /// <summary>
        /// Same walk as VisualUpwardSearch, but on UIElements: element itself counts, and the
        /// search ends with null at a parent that is not a UIElement.
        /// </summary>
        private TreeViewItem GetNearestContainer(UIElement element)
        {
            // Walk up the element tree to the nearest tree view item.
            TreeViewItem container = element as TreeViewItem;
            while ((container == null) && (element != null))
            {
                element = VisualTreeHelper.GetParent(element) as UIElement;
                container = element as TreeViewItem;
            }
            return container;
        }
        /// <summary>
        /// Reports whether any rendered item under root is a leaf, and returns on the first one
        /// found. It relies on the visual tree, so before root has been rendered it finds no items
        /// and returns false.
        /// </summary>
        private bool HasLeafNode()
        {
            var Descendants = MainWindow.FindVisualChildren<TreeViewItem>(root);
            foreach (var item in Descendants)
            {
                var itemNode = (MDATreeNode)item.Tag;
                if (itemNode.nodeClass == "leaf")
                {
                    return true;
                }
            }

            return false;
        }

    }
}
