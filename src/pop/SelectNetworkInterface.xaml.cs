/*
 * Builds a scan-target dialog. The constructor lists the IPv4 addresses of Ethernet and wireless
 * adapters in ComboBoxNetwork and keeps the bare addresses in a parallel _ipList. The radio
 * buttons and range text boxes call UpdateUI, which validates the input and enables scanning.
 * ButtonScan_Click checks for internet access and takes either the typed range or the chosen
 * adapter address. It then hides this window and opens AddNewDevice modally, reshowing this window
 * or closing it depending on that dialog's result.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Media;
using System.Collections.Generic;
using System.Net.Sockets;

namespace mdaTool.pop
{
    /// <summary>
    /// SelectNetworkInterface.xaml 的互動邏輯
    /// </summary>
    public partial class SelectNetworkInterface : Window
    {
		/// <summary>
		/// Holds the address for each ComboBoxNetwork item at the same index, because both are
		/// appended together; ButtonScan_Click looks up the selected index here.
		/// </summary>
		List<string> _ipList = new List<string>();

		public SelectNetworkInterface()
		{
			InitializeComponent();
			DataContext = this;

			try
			{
				NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
				Util.Log("NetworkInterface adapters count: " + adapters.Length);

				if (adapters.Length < 1)
				{
					Util.Log("Break SelectNetworkInterface!");
					return;
				}

				foreach (NetworkInterface n in adapters)
				{
					Util.Log("Adapter name: " + n.Name);

					// Only these two interface types are examined; any other type falls through to
					// the "We don't need" log.
					if (n.NetworkInterfaceType.ToString() == "Ethernet" || n.NetworkInterfaceType.ToString() == "Wireless80211")
					{
						foreach (var ip in n.GetIPProperties().UnicastAddresses)
						{
							// Loopback and IPv6 entries are skipped, so only IPv4 addresses are
							// listed; an adapter with two IPv4 addresses yields two items.
							if (!IPAddress.IsLoopback(ip.Address) && ip.Address.AddressFamily != AddressFamily.InterNetworkV6)
							{
								Util.Log("Network Interface: " + n.Description);
								Util.Log("Address: " + ip.Address?.ToString());

								if (n.Description != "" && ip.Address.ToString() != "")
								{
									ComboBoxNetwork.Items.Add($"{n.Description} - [{ip.Address.ToString()}]");
									_ipList.Add(ip.Address.ToString());
								}
								else
								{
									Util.Log("IPAddress: or Network Interface Description is empty string");
								}
							}
						}

						// Keeps the handled adapter types from also reaching the "We don't need"
						// log below.
						continue;
					}

					Util.Log("We don't need " + n.NetworkInterfaceType.ToString());
				}

				// With no qualifying address the combo is empty and setting index 0 has no item to
				// select; the Network scan then has no adapter address to use.
				ComboBoxNetwork.SelectedIndex = 0;
			}
			catch (NetworkInformationException ex)
			{
				Util.Log(ex.Message);
			}

			IP_RadioButton.Checked += (object sender, RoutedEventArgs e) =>
			{
				UpdateUI();
			};

			Network_RadioButton.Checked += (object sender, RoutedEventArgs e) =>
			{
				UpdateUI();
			};
		}

		private void TextBoxRange_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			UpdateUI();
		}

		private void RadioButton_Checked(object sender, RoutedEventArgs e)
		{
			UpdateUI();
		}

		private void UpdateUI()
		{
			// If neither radio button is checked, both branches are skipped and the colors and
			// ButtonScan keep their previous state.
			if (IP_RadioButton.IsChecked.GetValueOrDefault())
			{
				TextBoxStartIp.Foreground = ValidateIPv4(TextBoxStartIp.Text) ? Brushes.Black : Brushes.Red;
				TextBoxEndIp.Foreground = ValidateIPv4(TextBoxEndIp.Text) ? Brushes.Black : Brushes.Red;
				ButtonScan.IsEnabled = ValidateIPv4(TextBoxStartIp.Text) && ValidateIPv4(TextBoxEndIp.Text);
			}

			if (Network_RadioButton.IsChecked.GetValueOrDefault())
			{
				TextBoxStartIp.Foreground = Brushes.Gray;
				TextBoxEndIp.Foreground = Brushes.Gray;
				ButtonScan.IsEnabled = true;
			}
		}

		private bool ValidateIPv4(string ip)
		{
			if (ip.Count(c => c == '.') != 3)
			{
				return false;
			}

			return IPAddress.TryParse(ip, out IPAddress address);
		}

		private void ButtonBack_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		private void ButtonScan_Click(object sender, RoutedEventArgs e)
		{
			if (!WebServerService.HasInternetConnected())
			{
				Dialog no_internet = new Dialog(
					CultureHelper.Translate("No_Internet_Connection"),
					CultureHelper.Translate("This_operation_requires_internet_connection") + ".\n\n" + CultureHelper.Translate("Please_check_your_network_condition_and_try_again") + ".");
				no_internet.Show();

				return;
			}

			if (Network_RadioButton.IsChecked.GetValueOrDefault() && ComboBoxNetwork.SelectedIndex < 0)
			{
				return;
			}

			Hide();

			string ipStart = string.Empty;
			string ipEnd = string.Empty;

			if (IP_RadioButton.IsChecked.GetValueOrDefault())
			{
				ipStart = TextBoxStartIp.Text;
				ipEnd = TextBoxEndIp.Text;
			}
			else if (Network_RadioButton.IsChecked.GetValueOrDefault())
			{
				// In network mode only the adapter's own address is passed, and ipEnd stays empty.
				ipStart = _ipList[ComboBoxNetwork.SelectedIndex];
			}

			AddNewDevice addNewDevice = new AddNewDevice(ipStart, ipEnd);
			addNewDevice.ShowDialog();

			// A true result from AddNewDevice brings this dialog back so another scan can be
			// chosen; any other result closes it.
			if (addNewDevice.DialogResult.GetValueOrDefault())
			{
				addNewDevice.isCancel = true;
				ShowDialog();
			}
			else
			{
				Close();
			}
		}

		private void ButtonCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
