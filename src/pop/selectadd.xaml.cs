using Ionic.Zip;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Xml.Linq;

namespace mdaTool.pop
{
    /// <summary>
    /// SelectAdd.xaml 的互動邏輯
    /// </summary>
    public partial class SelectAdd : Window
    {
        public SelectAdd()
        {
            InitializeComponent();
            DataContext = this;
            RadioScan.IsChecked = true;
        }

        /// <summary>
        /// The window hides while the scan or import runs, then shows again as a modal dialog on
        /// success or cancel, or closes. ShowDialog works here because Hide leaves the window open.
        /// </summary>
        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            Hide();

            if (RadioScan.IsChecked == true)
            {
                SelectNetworkInterface pop = new SelectNetworkInterface();
                pop.ShowDialog();

                if (pop.DialogResult == true)
                {
                    ShowDialog();
                }
                else
                {
                    this.Close();
                }
            }
            else if (RadioImport.IsChecked == true)
            {
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.DefaultExt = ".edf";
                dialog.Filter = "Extended DMS File (.edf)|*.edf";
                if (dialog.ShowDialog() == true)
                {
                    try
                    {
                        // Every entry's path is checked before it is extracted. The first entry
                        // that falls outside the folder aborts the import, but entries before it
                        // are already written.
                        using (ZipFile zip = ZipFile.Read(dialog.FileName))
                        {
                            zip.Password = "<EXPORT_ARCHIVE_PASSWORD>";
                            foreach (ZipEntry file in zip)
                            {
                                if (!IsInsideFolder(Util.MdaFolderPath, file.FileName))
                                {
                                    throw new InvalidDataException("Invalid entry in archive: " + file.FileName);
                                }
                                file.Extract(Util.MdaFolderPath, ExtractExistingFileAction.OverwriteSilently);
                            }
                        }

                        // The device list is loaded into memory and the extracted file is then
                        // deleted, so the imported devices.xml does not stay in the folder.
                        XDocument tmpXdoc = XDocument.Load(Util.DevicesXmlPath);
                        if (File.Exists(Util.DevicesXmlPath))
                        {
                            File.Delete(Util.DevicesXmlPath);
                        }

                        AddNewDevice pop = new AddNewDevice(tmpXdoc);
                        if (pop.NewDeviceList.Count == 0)
                        {
                            Dialog dialog2 = new Dialog(CultureHelper.Translate("No_new_device_found"), CultureHelper.Translate("Unable_to_find_any_new_device") + ".\n\n" + CultureHelper.Translate("Please_have_a_check_if_they_are_already_added_before") + ".\n", true, "OK");
                            dialog2.ShowDialog();
                            if (dialog2.DialogResult == true)
                            {
                                dialog2.Close();
                            }
                        }
                        else
                        {
                            pop.ShowDialog();

                            if (pop.DialogResult == true)
                            {
                                ShowDialog();
                            }
                            else
                            {
                                this.Close();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Removes any extracted device file so a failed import leaves no partial
                        // device list in place, then logs the error and returns to this dialog.
                        if (File.Exists(Util.DevicesXmlPath))
                        {
                            File.Delete(Util.DevicesXmlPath);
                        }
                        Util.Log(ex.Message);
                        Dialog dialog2 = new Dialog(CultureHelper.Translate("Title_Error"), CultureHelper.Translate("ErrorDialogDescriptio1") + dialog.SafeFileName + "\n\n" + CultureHelper.Translate("ErrorDialogDescriptio2"));
                        dialog2.ShowDialog();
                        ShowDialog();
                    }
                }
                else
                {
                    // Cancelling the file picker returns to this dialog.
                    ShowDialog();
                }
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Returns true only when the entry resolves under baseFolder. With root "C:\mda\", the
        /// entry "..\x" resolves to "C:\x" and is rejected. The trailing separator stops
        /// "C:\mda2\..." from matching "C:\mda" by prefix. An empty baseFolder means the current
        /// directory.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string entryName)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string target = Path.GetFullPath(Path.Combine(root, entryName));
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
