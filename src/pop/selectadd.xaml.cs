/*
 * Lets the user choose between scanning the network and importing an .edf device archive, then
 * opens the matching follow-up dialog. Next hides this window and runs the chosen path. After a
 * successful child dialog, or after an error or an empty import, the window shows itself modally
 * again. If a child dialog is cancelled, the window closes. An import unpacks the archive into
 * Util.MdaFolderPath and reads the devices XML into memory. It then deletes that file and hands
 * the in-memory document to AddNewDevice.
 */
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
            // Scan is preselected, so Next always has a path to follow.
            RadioScan.IsChecked = true;
        }

        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            // Hiding first keeps only one modal window visible while a child dialog runs.
            Hide();

            if (RadioScan.IsChecked == true)
            {
                SelectNetworkInterface pop = new SelectNetworkInterface();
                pop.ShowDialog();

                if (pop.DialogResult == true)
                {
                    // Showing the window again lets the user add more devices after a successful
                    // scan.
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
                        // The archive is opened with the password the export wrote it with.
                        WebServerService.Decompression(dialog.FileName, Util.MdaFolderPath, ExportDevice.ArchivePassword, "");

                        // The XML is loaded into memory before the extracted file is deleted, so
                        // AddNewDevice works from this copy and the file does not stay in the
                        // folder.
                        XDocument tmpXdoc = XDocument.Load(Util.DevicesXmlPath);
                        if (File.Exists(Util.DevicesXmlPath))
                        {
                            File.Delete(Util.DevicesXmlPath);
                        }

                        AddNewDevice pop = new AddNewDevice(tmpXdoc);
                        // An empty NewDeviceList means the import had nothing to add, so the
                        // message is shown and the user returns to this window without
                        // AddNewDevice appearing.
                        if (pop.NewDeviceList.Count == 0)
                        {
                            Dialog dialog2 = new Dialog(CultureHelper.Translate("No_new_device_found"), CultureHelper.Translate("Unable_to_find_any_new_device") + ".\n\n" + CultureHelper.Translate("Please_have_a_check_if_they_are_already_added_before") + ".\n", true, "OK");
                            dialog2.ShowDialog();
                            if (dialog2.DialogResult == true)
                            {
                                dialog2.Close();
                            }
                            ShowDialog();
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
                        // Any failure in extraction, loading or the dialogs removes a leftover
                        // devices XML, logs the message and reports the file name before returning
                        // to this window.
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
                    // Cancelling the file picker simply returns to this window.
                    ShowDialog();
                }
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
