/*
 * Network pairing page: the user types an IPv4 address and a port, or fills them by clicking a
 * device found by broadcast discovery. Next runs ExecuteNextWizardPageTask, which validates the
 * input, disables the wizard behind a progress window and asks the service to connect to
 * "address:port". Every failure shows a message and calls SetPageIsValid(true), so Next can be
 * pressed again. Success returns true, and the wizard moves on to the finished page.
 */
using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using IntercomLib.Communication;
using IntercomLib.Communication.Network;
using LogLib;
using BelbeVo.Components.Service;
using BelbeVo.Components.Wpf.Resources;
using BelbeVo.Extensions;

namespace BelbeVo.UI.Wizards.PairNewDeviceWizard
{   
    public partial class PairNewDeviceWizard0202Wifi : WizardPage
    {
        private const string LogTag = "PairNewDeviceWizardWifi";

        public PairNewDeviceWizard0202Wifi(WizardWindow wizardWindow, BeldeRixService beldeRixService)
            : base(wizardWindow, beldeRixService)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns true only when the service reports Connected. The checks run cheapest first:
        /// empty fields, then address form, then port range.
        /// </summary>
        public override async Task<bool> ExecuteNextWizardPageTask()
        {
            if (string.IsNullOrEmpty(tbIpAddress.Text) || string.IsNullOrEmpty(tbPort.Text))
            {
                MessageBox.Show("Please specify remote device's IP address and port.", "Invalid remote address", MessageBoxButton.OK, MessageBoxImage.Hand);
                WizardWindow.SetPageIsValid(true);
                return false;
            }

            var remoteAddress = tbIpAddress.Text.Trim();
            // Only IPv4 is taken, since the address is stored and connected to as "ip:port".
            IPAddress ipAddress;
            if (!IPAddress.TryParse(remoteAddress, out ipAddress) || ipAddress.AddressFamily != AddressFamily.InterNetwork)
            {
                MessageBox.Show("Invalid IP address. Please correct your input and try again.", "Invalid remote address", MessageBoxButton.OK, MessageBoxImage.Hand);
                WizardWindow.SetPageIsValid(true);
                return false;
            }

            int remotePort;
            // Accepts 1 to IPEndPoint.MaxPort (65535); 0, negatives, non-numbers and values such
            // as "70000" are rejected.
            if (!int.TryParse(tbPort.Text.Trim(), out remotePort) || remotePort < 1 || remotePort > IPEndPoint.MaxPort)
            {
                MessageBox.Show("Invalid port number. Please correct your input and try again.", "Invalid address", MessageBoxButton.OK, MessageBoxImage.Hand);
                WizardWindow.SetPageIsValid(true);
                return false;
            }

            var progressWindow = new PairNewDeviceWizardPairingProgressWindow { Owner = WizardWindow };
            // While the window is disabled, its Closing handler cancels closing for pages that ask
            // for close confirmation.
            WizardWindow.IsEnabled = false;
            progressWindow.Show();

            ConnectDeviceResult connectDeviceResult = await BeldeRixService.ConnectRemoteDeviceAsync(
                new RemoteDevice(
                    ConnectionType.Network,
                    remoteAddress + ":" + remotePort),
                    true);
            // Close and re-enable run only when the await returns normally; an exception here
            // leaves the wizard disabled and the progress window owned by it.
            progressWindow.Close();
            WizardWindow.IsEnabled = true;

            if (connectDeviceResult == null)
            {
                // Indicates a general failure.
                MessageBox.Show("Failed to initialize connection.", "Connection error", MessageBoxButton.OK, MessageBoxImage.Hand);
                WizardWindow.SetPageIsValid(true);
                return false;
            }

            if (connectDeviceResult.ConnectionStatus == ConnectStatus.Connected)
                return true;

            // Any other status is shown with the service's own message.
            MessageBox.Show(connectDeviceResult.StatusMessage, "Connection failed", MessageBoxButton.OK, MessageBoxImage.Hand);
            WizardWindow.SetPageIsValid(true);
            return false;
        }

        public override WizardPage GetNextWizardPage()
        {
            return new PairNewDeviceWizard99Finished(WizardWindow, BeldeRixService);
        }

        /// <summary>
        /// Each click replaces the list's collection, which clears earlier results. The button
        /// stays disabled until the search finishes or fails, and its original content is put back
        /// on both paths.
        /// </summary>
        private async void BtnDiscoverNetworkDevices_OnClick(object sender, RoutedEventArgs e)
        {
            var oldContent = BtnDiscoverDevices.Content;
            try
            {
                BtnDiscoverDevices.IsEnabled = false;
                BtnDiscoverDevices.Content = "Discovering...";
                LvDiscoveredDevices.ItemsSource = new ObservableCollection<NetworkDiscoveryDeviceInfo>();
                var networkDiscoveryClient = new NetworkDiscoveryClient();
                // The handler reads ItemsSource when the event fires, so devices go into the
                // collection created just above.
                networkDiscoveryClient.OnNetworkDeviceDiscovered += (o, args) => ((ObservableCollection<NetworkDiscoveryDeviceInfo>) LvDiscoveredDevices.ItemsSource).AddOnUiThread(args.DiscoveredDevice);
                await networkDiscoveryClient.DiscoverDevicesAsync(NetworkCommunicationServer.GetBroadcastAddresses(), 1910, 1911);
                BtnDiscoverDevices.Content = oldContent;
                BtnDiscoverDevices.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Log.E(LogTag, "Failed to discover devices.", ex);
                MessageBox.Show(string.Format(StringResources.Get("PairNewDeviceWizard-FailedToDiscoverDevices"), ex.Message), StringResources.Get("Global-Error"), MessageBoxButton.OK, MessageBoxImage.Hand);
                BtnDiscoverDevices.Content = oldContent;
                BtnDiscoverDevices.IsEnabled = true;
            }
        }

        /// <summary>
        /// Copies the clicked device's address and port into the input fields, and
        /// ExecuteNextWizardPageTask then validates them like typed input; a row without a
        /// NetworkDiscoveryDeviceInfo shows an error.
        /// </summary>
        private void EventSetter_OnHandler(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var listViewItem = sender as ListViewItem;
            if (listViewItem == null)
                return;

            NetworkDiscoveryDeviceInfo selectedItem = listViewItem.Content as NetworkDiscoveryDeviceInfo;
            if (selectedItem == null)
            {
                MessageBox.Show("Invalid item selected.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            tbIpAddress.Text = selectedItem.Address;
            tbPort.Text = selectedItem.Port.ToString();
        }
    }
}
