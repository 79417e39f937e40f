/*
 * Wizard page where the user discovers Bluetooth devices, pairs or unpairs the selected one, and
 * connects to it before moving on. The discover, pair and unpair buttons all work on the ListView
 * LvDiscoveredDevices. Discovery fills its ItemsSource, while pairing or unpairing changes the
 * selected item's Authenticated flag and rebinds the list. When the wizard asks to advance,
 * ExecuteNextWizardPageTask needs an authenticated selected device and shows a progress window
 * while BeldeRixService connects over Bluetooth. It returns true only on a Connected status, and
 * WizardWindow then moves to the finished page. Every failure shows a message box and re-enables
 * Next.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using IntercomLib.Communication;
using IntercomLib.Communication.Bluetooth;
using BelbeVo.Components.Service;
using BelbeVo.Components.Wpf.Resources;
using LogLib;

namespace BelbeVo.UI.Wizards.PairNewDeviceWizard
{
    /// <summary>
    ///     Interaction logic for PairNewDeviceWizard0201Bluetooth.xaml
    /// </summary>
    public partial class PairNewDeviceWizard0201Bluetooth
    {
        private const string LogTag = "PairNewDeviceWizardBlth";

        public PairNewDeviceWizard0201Bluetooth(WizardWindow wizardWindow, BeldeRixService beldeRixService)
            : base(wizardWindow, beldeRixService)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returning false keeps the wizard on this page. Each false path first calls
        /// SetPageIsValid(true), which re-enables the Next button so the user can retry.
        /// </summary>
        public override async Task<bool> ExecuteNextWizardPageTask()
        {
            var bluetoothDeviceInfo = EnsureSelectedDeviceWithDialog(LvDiscoveredDevices.SelectedItem);
            if (bluetoothDeviceInfo == null)
            {
                WizardWindow.SetPageIsValid(true);
                return false;
            }
            // Connecting needs a device that is already paired, so an unpaired one is refused
            // here. The Pair button is what sets Authenticated to true.
            if (!bluetoothDeviceInfo.Authenticated)
            {
                MessageBox.Show(
                    StringResources.Get("PairNewDeviceWizard-Bluetooth-DeviceNotPairedText"),
                    StringResources.Get("PairNewDeviceWizard-Bluetooth-DeviceNotPairedCaption"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand
                    );
                WizardWindow.SetPageIsValid(true);
                return false;
            }
            var progressWindow = new PairNewDeviceWizardPairingProgressWindow
            {
                Owner = WizardWindow
            };
            // The owner window is disabled while the connection is awaited, so its buttons take no
            // input until the attempt ends.
            WizardWindow.IsEnabled = false;
            progressWindow.Show();
            // Awaiting keeps the UI thread free, so the progress window stays responsive. A null
            // result is reported as a failure to start the connection.
            var connectDeviceResult = await BeldeRixService.ConnectRemoteDeviceAsync(new RemoteDevice(ConnectionType.Bluetooth, bluetoothDeviceInfo.DeviceAddress), true);
            // Closed after the await in every outcome, before the result is inspected.
            progressWindow.Close();
            WizardWindow.IsEnabled = true;
            if (connectDeviceResult == null)
            {
                MessageBox.Show(
                    StringResources.Get("PairNewDeviceWizard-Bluetooth-FailedToInitializeConnection"),
                    StringResources.Get("Global-Error"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand
                    );
                WizardWindow.SetPageIsValid(true);
                return false;
            }
            // A non-null result must still report Connected; otherwise its status message is shown
            // and the page stays.
            if (connectDeviceResult.ConnectionStatus == ConnectStatus.Connected)
            {
                return true;
            }
            MessageBox.Show(
                connectDeviceResult.StatusMessage,
                StringResources.Get("Global-Error"),
                MessageBoxButton.OK,
                MessageBoxImage.Hand
                );
            WizardWindow.SetPageIsValid(true);
            return false;
        }

        public override WizardPage GetNextWizardPage()
        {
            return new PairNewDeviceWizard99Finished(WizardWindow, BeldeRixService);
        }

        /// <summary>
        /// Both the success path and the failure path restore the button's original caption and
        /// enable it again. On failure the list keeps what it showed before.
        /// </summary>
        private async void BtnDiscoverBluetoothDevices_OnClick(object sender, RoutedEventArgs e)
        {
            var oldContent = BtnDiscoverBluetoothDevices.Content;
            try
            {
                BtnDiscoverBluetoothDevices.IsEnabled = false;
                BtnDiscoverBluetoothDevices.Content = StringResources.Get("PairNewDeviceWizard-DiscoveringThreeDots");
                var iclBluetoothDeviceInfos = await DiscoverBluetoothDevices();
                // The array is copied into a new List that replaces the ListView's source. An
                // empty result leaves the list empty without a message, unlike the USB page.
                LvDiscoveredDevices.ItemsSource = new System.Collections.Generic.List<IclBluetoothDeviceInfo>(iclBluetoothDeviceInfos);
                BtnDiscoverBluetoothDevices.Content = oldContent;
                BtnDiscoverBluetoothDevices.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Log.E(LogTag, "Failed to discover devices", ex);
                MessageBox.Show(
                   string.Format(StringResources.Get("PairNewDeviceWizard-FailedToDiscoverDevices"), ex.Message),
                   StringResources.Get("Global-Error"),
                   MessageBoxButton.OK,
                   MessageBoxImage.Error
                   );
                BtnDiscoverBluetoothDevices.Content = oldContent;
                BtnDiscoverBluetoothDevices.IsEnabled = true;
            }
        }

        /// <summary>
        /// Repeats discovery while it finds nothing: one first call plus up to three more, so at
        /// most four scans. For example, results of empty, empty, then two devices stop after the
        /// third call. Exceptions from any call reach the click handler.
        /// </summary>
        private static async Task<IclBluetoothDeviceInfo[]> DiscoverBluetoothDevices()
        {
            var maxTries = 3;
            var bluetoothDeviceInfos = await BluetoothCommunicationServer.DiscoverBluetoothDevicesAsync();
            while (bluetoothDeviceInfos.Length == 0 && maxTries > 0)
            {
                maxTries--;
                bluetoothDeviceInfos = await BluetoothCommunicationServer.DiscoverBluetoothDevicesAsync();
            }
            return bluetoothDeviceInfos;
        }

        /// <summary>
        /// Asks for confirmation, then removes the pairing of the selected device. A successful
        /// removal sets Authenticated to false; a failed one leaves it true.
        /// </summary>
        private async void BtnUnpairBluetoothDevice_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var selectedDevice = EnsureSelectedDeviceWithDialog(LvDiscoveredDevices.SelectedItem);
                if (selectedDevice == null)
                {
                    return;
                }
                var messageBoxResult = MessageBox.Show(
                    StringResources.Get("PairNewDeviceWizard-Bluetooth-CancelPairingConfirmation"),
                    StringResources.Get("Global-Confirmation"),
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Hand
                    );
                if (messageBoxResult != MessageBoxResult.Yes)
                {
                    return;
                }
                BtnUnpairBluetoothDevice.IsEnabled = false;
                var bluetoothDeviceInfoRemoved = await BluetoothCommunicationServer.RemoveDeviceAsync(selectedDevice.DeviceAddress);
                selectedDevice.Authenticated = !bluetoothDeviceInfoRemoved;
                // Setting ItemsSource to null and back makes the ListView regenerate its rows, so
                // the changed Authenticated value is shown. This clears the selection, which is
                // then set again.
                var oldItemsSource = LvDiscoveredDevices.ItemsSource;
                LvDiscoveredDevices.ItemsSource = null;
                LvDiscoveredDevices.ItemsSource = oldItemsSource;
                LvDiscoveredDevices.SelectedItem = selectedDevice;
                BtnUnpairBluetoothDevice.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Log.E(LogTag, "Failed to unpair bluetooth device.", ex);
                MessageBox.Show("Failed to unpair bluetooth device.");
                BtnUnpairBluetoothDevice.IsEnabled = true;
            }
        }

        /// <summary>
        /// Sends a pairing request for the selected device and stores whether it succeeded in
        /// Authenticated, which ExecuteNextWizardPageTask checks before connecting. If an exception
        /// is thrown, the button is re-enabled and the flag is left unchanged.
        /// </summary>
        private async void BtnPairBluetoothDevice_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var bluetoothDevice = EnsureSelectedDeviceWithDialog(LvDiscoveredDevices.SelectedItem);
                if (bluetoothDevice == null)
                {
                    return;
                }
                BtnPairBluetoothDevice.IsEnabled = false;
                var bluetoothInfoPaired = await BluetoothCommunicationServer.PairRequestAsync(bluetoothDevice.DeviceAddress, "1234");
                bluetoothDevice.Authenticated = bluetoothInfoPaired;
                var oldItemsSource = LvDiscoveredDevices.ItemsSource;
                LvDiscoveredDevices.ItemsSource = null;
                LvDiscoveredDevices.ItemsSource = oldItemsSource;
                LvDiscoveredDevices.SelectedItem = bluetoothDevice;
                BtnPairBluetoothDevice.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Log.E(LogTag, "Failed to pair bluetooth device.", ex);
                MessageBox.Show("Failed to pair bluetooth device.");
                BtnPairBluetoothDevice.IsEnabled = true;
            }
        }

        /// <summary>
        /// Returns the selected item when it is an IclBluetoothDeviceInfo. For null or any other
        /// type it shows the no-device-selected dialog and returns null, so callers need only a
        /// null check.
        /// </summary>
        private static IclBluetoothDeviceInfo EnsureSelectedDeviceWithDialog(object selectedItemObject)
        {
            var selectedDevice = selectedItemObject as IclBluetoothDeviceInfo;
            if (selectedDevice != null)
            {
                return selectedDevice;
            }
            MessageBox.Show(
                StringResources.Get("DeviceManagerWindow-NoDeviceSelectedText"),
                StringResources.Get("DeviceManagerWindow-NoDeviceSelectedCaption"),
                MessageBoxButton.OK,
                MessageBoxImage.Hand
                );
            return null;
        }
    }
}
