/*
 * Lets the user pick which leaf devices from the tree to export, then writes the checked ones
 * either as a password-protected .edf archive holding an XML device list or as a CSV file,
 * depending on the type passed to the constructor. The constructor turns each leaf TreeViewItem's
 * MDATreeNode into an ExportDeviceInfo row in ExportDeviceList, and the grid binds to that list
 * through DataContext = this. The header and row checkboxes keep each IsChecked, the header box
 * and the Export button in step. A per-row button makes the physical device signal itself. The
 * export handler reads deviceType again to pick the format and writes only rows whose IsChecked is
 * true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Linq;
using System.Windows.Controls;
using Ionic.Zip;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using System.Linq;
using System.IO;
using System.Text;
using System.Net;

namespace mdaTool.pop
{
    public partial class ExportDevice : Window
    {
        /// <summary>
        /// Export mode: "cloud" gives the CSV title and export, and "local" gives the .edf export.
        /// Any other value keeps the generic title and makes Export do nothing.
        /// </summary>
        private string deviceType;

        /// <summary>
        /// The password of the .edf archive; SelectAdd's import opens it with this one.
        /// </summary>
        internal const string ArchivePassword = "ZIP_PASSWORD_PLACEHOLDER";

        /// <summary>
        /// One grid row built from a tree node. The six properties with backing fields raise
        /// PropertyChanged so the grid updates when they change. The auto-properties below hold
        /// values that are only read back at export or identify time, and they raise no
        /// notification.
        /// </summary>
        public class ExportDeviceInfo : INotifyPropertyChanged
        {
            private bool _isChecked;
            private string _ipAddress;
            private string _presentModel;

            private string _name;
            private string _description;
            private string _identify;

            public bool IsChecked
            {
                get { return _isChecked; }
                set
                {
                    _isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }

            public string IPAddress
            {
                get { return _ipAddress; }
                set
                {
                    _ipAddress = value;
                    OnPropertyChanged("IPAddress");
                }
            }

            public string PresentModel
            {
                get { return _presentModel; }
                set
                {
                    _presentModel = value;
                    OnPropertyChanged("PresentModel");
                }
            }

            public string Name
            {
                get { return _name; }
                set
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }

            public string Description
            {
                get { return _description; }
                set
                {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }

            public string Identify
            {
                get { return _identify; }
                set
                {
                    _identify = value;
                    OnPropertyChanged("Identify");
                }
            }

            public string Model { get; set; }
            public string MacAdress { get; set; }
            public string SerialNumber { get; set; }
            public string MacRJ45Adress { get; set; }
            public string BrandName { get; set; }
            public string DeviceType { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Raised on every set, even when the new value equals the old one.
            /// </summary>
            private void OnPropertyChanged(string propName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Rows in tree order. The grid shows them through a sorted default view, but the export
        /// loops read this collection directly, so output files keep tree order rather than IP
        /// order.
        /// </summary>
        public ObservableCollection<ExportDeviceInfo> ExportDeviceList
        {
            get;
            set;
        }

        /// <summary>
        /// Every item's Tag is expected to hold an MDATreeNode. Only nodes whose nodeClass is
        /// "leaf" become rows, so group nodes in treelist are skipped.
        /// </summary>
        public ExportDevice(List<TreeViewItem> treelist, string type)
        {
            deviceType = type;
            if (type == "cloud")
            {
                this.Title = CultureHelper.Translate("Export_for_DMS_Cloud_CSV");
            }
            else
            {
                this.Title = CultureHelper.Translate("Export_device_data");
            }
            this.InitializeComponent();
            this.DataContext = this;
            this.ExportDeviceList = new ObservableCollection<ExportDeviceInfo>();
            this.ButtonExport.IsEnabled = treelist.Count > 1;
            // Identify numbers count only the added leaves and start at 1: a list of group, leaf,
            // leaf gives the two leaves "1" and "2".
            int i = 1;
            foreach (TreeViewItem treeItem in treelist)
            {
                MDATreeNode node = treeItem.Tag as MDATreeNode;
                if (node.nodeClass == "leaf")
                {
                    this.ExportDeviceList.Add(new ExportDeviceInfo()
                    {
                        IsChecked = true,
                        IPAddress = node.IPAddress,
                        PresentModel = Util.GetPresentModel(node.modelName),
                        Name = treeItem.Header.ToString(),
                        Description = node.description,
                        Identify = i++.ToString(),
                        Model = node.modelName,
                        BrandName = node.brandName,
                        MacAdress = node.MacAddress,
                        MacRJ45Adress = node.MacRJ45,
                        DeviceType = node.deviceType,
                        SerialNumber = node.serialNumber,
                    });
                }
            }
            // Every row starts checked, so the header checkbox starts checked to match.
            this.DataGridClickAll.IsChecked = true;
            ICollectionView cvm = CollectionViewSource.GetDefaultView(this.ExportDeviceList);
            cvm.SortDescriptions.Clear();
            cvm.SortDescriptions.Add(new SortDescription("IPAddress", ListSortDirection.Ascending));
            cvm.Refresh();
        }

        /// <summary>
        /// Copies the header checkbox state to every row. Export is enabled only when there is at
        /// least one row and the header is now checked.
        /// </summary>
        private void DataGridClickAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (ExportDeviceInfo eachItem in this.ExportDeviceList)
            {
                eachItem.IsChecked = (bool)this.DataGridClickAll.IsChecked;
            }
            this.ButtonExport.IsEnabled = this.ExportDeviceList.Count == 0 ? false : (bool)this.DataGridClickAll.IsChecked;
            (sender as CheckBox).ToolTip = (sender as CheckBox).IsChecked == true ? CultureHelper.Translate("Unselect_All") : CultureHelper.Translate("Select_All");
        }

        /// <summary>
        /// After one row's box is clicked, recomputes the header box and the Export button from all
        /// rows.
        /// </summary>
        private void DataGridRowClick_Click(object sender, RoutedEventArgs e)
        {
            // Both flags start true. The first checked row clears select_none and the first
            // unchecked row clears select_all. With rows checked and unchecked, both end false, so
            // the header clears and Export stays enabled. With no rows both stay true, so the
            // header shows checked while Export is disabled.
            bool select_all = true;
            bool select_none = true;
            foreach (ExportDeviceInfo eachItem in this.ExportDeviceList)
            {
                if (eachItem.IsChecked == true)
                {
                    select_none = false;
                    continue;
                }
                if (eachItem.IsChecked == false)
                {
                    select_all = false;
                    continue;
                }
            }
            this.DataGridClickAll.IsChecked = select_all;
            this.ButtonExport.IsEnabled = !select_none;
        }

        /// <summary>
        /// Makes the device on this row show itself by briefly flipping a state and flipping it
        /// back, with the commands chosen by the row's DeviceType. The internet check runs first,
        /// so without a connection nothing is sent, even to devices on the local network.
        /// </summary>
        private async void ButtonIdentify_Click(object sender, RoutedEventArgs e)
        {
            if (!WebServerService.HasInternetConnected())
            {
                Dialog internetDialog = new Dialog(CultureHelper.Translate("No_Internet_Connection"), CultureHelper.Translate("This_operation_requires_internet_connection") + ".\n\n" + CultureHelper.Translate("Please_check_your_network_condition_and_try_again") + ".");
                internetDialog.ShowDialog();
                return;
            }
            Button identifyBtn = (Button)sender;
            // The clicked button's DataContext is its row's ExportDeviceInfo.
            String ip = ((ExportDeviceInfo)(identifyBtn.DataContext)).IPAddress;

            String type = ((ExportDeviceInfo)(identifyBtn.DataContext)).DeviceType;
            if (Util.IsProjector(type))
            {
                // Reads the blanking state and toggles it twice with a 2 second gap. Any reply
                // other than "ON" or "OFF", such as a failed read, sends nothing. The return keeps
                // projectors out of the checks below.
                string readState = await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_PROJECTOR_BLANKSTATUS_CMD, ip, "", null, IPPort.TCP_CR);
                if (readState == "ON")
                {
                    await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_PROJECTOR_BLANKOFF_CMD, ip, "", null, IPPort.TCP_CR);
                    System.Threading.Thread.Sleep(2000);
                    await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_PROJECTOR_BLANKON_CMD, ip, "", null, IPPort.TCP_CR);
                }
                else if (readState == "OFF")
                {
                    await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_PROJECTOR_BLANKON_CMD, ip, "", null, IPPort.TCP_CR);
                    System.Threading.Thread.Sleep(2000);
                    await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_PROJECTOR_BLANKOFF_CMD, ip, "", null, IPPort.TCP_CR);
                }
                return;
            }

            if (Util.IsMonitor(type))
            {
                string modelName = ((ExportDeviceInfo)(identifyBtn.DataContext)).Model;
                // A power reading of "On" turns the monitor off and back on after 2.5 s. Any other
                // reading, including a failed read, turns it on and then off after 3 s, so the
                // monitor ends up off.
                string readPower = await MdaCommand.Instance.GetOnOffByCommand(modelName, "power", ip, IPPort.TCP_ASCII);
                if (readPower == "On")
                {
                    await MdaCommand.Instance.SetCommand(modelName, "power", "OFF", ip, "", "", IPPort.TCP_ASCII);
                    System.Threading.Thread.Sleep(2500);
                    await MdaCommand.Instance.SetCommand(modelName, "power", "ON", ip, "", "", IPPort.TCP_ASCII);
                }
                else
                {
                    await MdaCommand.Instance.SetCommand(modelName, "power", "ON", ip, "", "", IPPort.TCP_ASCII);
                    System.Threading.Thread.Sleep(3000);
                    await MdaCommand.Instance.SetCommand(modelName, "power", "OFF", ip, "", "", IPPort.TCP_ASCII);
                }
            }
            else if (Util.IsWPS(type))
            {
                string modelName = ((ExportDeviceInfo)(identifyBtn.DataContext)).Model;
                // Same pattern for this type over UDP, with a 6 second gap in both branches.
                string readPower = await MdaCommand.Instance.AyncReadByFunc(modelName, ip, "Power", "", null, IPPort.UDP_WPS);
                if (readPower == "On")
                {
                    await MdaCommand.Instance.AyncSend(modelName, "Power", "Off", ip, IPPort.UDP_WPS);
                    System.Threading.Thread.Sleep(6000);
                    await MdaCommand.Instance.AyncSend(modelName, "Power", "On", ip, IPPort.UDP_WPS);
                }
                else
                {
                    await MdaCommand.Instance.AyncSend(modelName, "Power", "On", ip, IPPort.UDP_WPS);
                    System.Threading.Thread.Sleep(6000);
                    await MdaCommand.Instance.AyncSend(modelName, "Power", "Off", ip, IPPort.UDP_WPS);
                }
            }
            else if (Util.IsLCD(type))
            {
                // LCD types get a single identify command sent to port 5040 rather than a toggle.
                await MdaCommand.Instance.AsyncCommunicate(Util.LCD_IDENTIFIED, ip, 5040);
            }
        }

        /// <summary>
        /// Writes the checked rows in the format chosen by deviceType. Cancelling the save dialog
        /// leaves the window open and writes nothing.
        /// </summary>
        private void ButtonExport_Click(object sender, RoutedEventArgs e)
        {
            if (deviceType == "local")
            {
                // Each checked row becomes a node element under root, with its data held in
                // attributes.
                List<XElement> nodeElementsList = new List<XElement>();
                foreach (ExportDeviceInfo eachItem in this.ExportDeviceList)
                {
                    if (eachItem.IsChecked)
                    {
                        XElement nodeElement = new XElement("node");
                        // An empty Value makes the element serialize as an open and close tag pair
                        // rather than as a self-closing tag.
                        nodeElement.Value = "";
                        // SetAttributeValue with a null value adds no attribute; the import requires
                        // description, so a null one (a scanned device) is written empty.
                        nodeElement.SetAttributeValue("name", eachItem.Name);
                        nodeElement.SetAttributeValue("ip", eachItem.IPAddress);
                        nodeElement.SetAttributeValue("modelName", eachItem.Model);
                        nodeElement.SetAttributeValue("brandName", eachItem.BrandName);
                        nodeElement.SetAttributeValue("mac", eachItem.MacAdress);
                        nodeElement.SetAttributeValue("sn", eachItem.SerialNumber);
                        nodeElement.SetAttributeValue("description", eachItem.Description ?? "");
                        nodeElementsList.Add(nodeElement);
                    }
                }
                XDocument nodesDoc = new XDocument(new XElement("root", nodeElementsList));

                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.FileName = "devices.edf";
                saveFileDialog.DefaultExt = ".edf";
                saveFileDialog.Filter = "Extended DMS File (.edf)|*.edf";
                if (saveFileDialog.ShowDialog() == true)
                {
                    try
                    {
                        // The XML is first saved to a fixed working path, and the compression call
                        // reads it from there. That file is deleted afterward on both success and
                        // failure.
                        nodesDoc.Save(Util.DevicesXmlPath);

                        string zipPath = saveFileDialog.FileName;

                        // A fresh archive with the XML at its root; the import opens it with the
                        // same password.
                        WebServerService.Compression(Util.DevicesXmlPath, zipPath, ArchivePassword, Ionic.Zlib.CompressionLevel.Default);

                        if (File.Exists(Util.DevicesXmlPath))
                            File.Delete(Util.DevicesXmlPath);
                        // The window closes before the success dialog, so the dialog is shown on
                        // its own.
                        this.Close();
                        Dialog successDialog = new Dialog(CultureHelper.Translate("Export_Completed"), CultureHelper.Translate("The_export_process_is_finished_successfully"));
                        successDialog.ShowDialog();
                    }
                    catch (Exception exo)
                    {
                        if (File.Exists(Util.DevicesXmlPath))
                            File.Delete(Util.DevicesXmlPath);
                        // Any exception from saving, compressing or deleting ends here, and only
                        // its message is logged.
                        Util.Log(exo.Message);
                        Dialog errorDialog = new Dialog(CultureHelper.Translate("Export_Failed"), CultureHelper.Translate("The_export_process_is_aborted_No_change_made") + ".\n\n" + CultureHelper.Translate("Please_try_again") + ".");
                        errorDialog.ShowDialog();
                    }
                }
            }
            else if (deviceType == "cloud")
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.FileName = "devices.csv";
                saveFileDialog.DefaultExt = ".csv";
                saveFileDialog.Filter = "csv file|*.csv";

                if (saveFileDialog.ShowDialog() == true)
                {
                    try
                    {
                        string path = saveFileDialog.FileName;
                        // StreamWriter overwrites an existing file at the path. If the file is
                        // held open elsewhere the call throws, and the catch below asks the user
                        // to close the file.
                        using (StreamWriter file = new StreamWriter(path))
                        {
                            // Header row. Data rows join their values with commas as they are,
                            // without quoting.
                            file.WriteLine("Display ID, Model Name, Remark, S/N, Mac");
                            this.ExportDeviceList.Where(item => item.IsChecked == true).ToList().ForEach(device =>
                            {
                                string base64 = "";
                                // Display ID for projectors is the serial number, or the RJ45 MAC
                                // with colons stripped when Util.noSerialNumber rejects the
                                // serial. The chosen text is encoded to bytes in the system's
                                // default ANSI code page and then to Base64, and an empty value
                                // becomes "N/A". Example: "00:11:22:33:44:55" becomes the 12
                                // characters "001122334455", which encode to 16 Base64 characters.
                                if (device.DeviceType == "projector")
                                {
                                    string id = Util.noSerialNumber(device.SerialNumber) ? device.MacRJ45Adress.Replace(":", "") : device.SerialNumber;
                                    base64 = id == "" ? "N/A" : Convert.ToBase64String(Encoding.Default.GetBytes(id));
                                }
                                else
                                {
                                    // A null or empty RJ45 MAC gives "N/A". Unlike the projector
                                    // branch, the colons are kept before encoding.
                                    base64 = device.MacRJ45Adress == null || device.MacRJ45Adress == "" ? "N/A" : Convert.ToBase64String(Encoding.Default.GetBytes(device.MacRJ45Adress));
                                }

                                file.WriteLine("{0},{1},{2},{3},{4}", base64, device.Model, device.Description, device.SerialNumber, device.MacAdress);
                            });
                        }
                    }
                    catch (Exception)
                    {
                        Dialog errorDialog = new Dialog("Export Fail", "Export fail, please close the export file.");
                        errorDialog.ShowDialog();
                    }
                    // Runs after both success and failure, and the window is hidden rather than
                    // closed.
                    this.Hide();
                }
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
