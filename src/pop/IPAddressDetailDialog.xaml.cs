/*
 * Shows a device's MAC, IP address, subnet mask and gateway under the given title, with a single
 * button that closes the window and whose label defaults to "OK".
 */
using System.Windows;

namespace mdaTool.pop
{
    /// <summary>
    /// IPAddressDetailDialog.xaml 的互動邏輯
    /// </summary>
    public partial class IPAddressDetailDialog : Window
    {
        public IPAddressDetailDialog(string title, string mac,string ip, string mask, string gateway, string buttonContent = "OK")
        {
            this.InitializeComponent();
            this.DataContext = this;
            this.Title = title;
            this.MacAddress_Value.Text = mac;
            this.IPAddress_Value.Text = ip;
            this.Mask_Value.Text = mask;
            this.Gateway_Value.Text = gateway;
            this.btn_ok.Content = buttonContent;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
