/*
 * Wizard page for choosing a device found over USB and connecting to it with the UsbAdb connection
 * type. The discover button fills the ListView LvDiscoveredUsbDevices, or shows a warning with
 * help text when no device is found. ExecuteNextWizardPageTask requires a selected device that
 * reports IsOnline, then shows a progress window while BeldeRixService connects. The wizard
 * advances to the finished page only when the status is Connected.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using IntercomLib.Communication;
using IntercomLib.Communication.Usb;
using BelbeVo.Components.Service;
using BelbeVo.Components.Util;
using BelbeVo.Components.Wpf.Resources;
using LogLib;

namespace BelbeVo.UI.Wizards.PairNewDeviceWizard
{
    /// <summary>
    ///     Interaction logic for PairNewDeviceWizard0203Usb.xaml
    /// </summary>
    public partial class PairNewDeviceWizard0203Usb
    {
        private const string LogTag = "PairNewDeviceWizardUsb";

        public PairNewDeviceWizard0203Usb(WizardWindow wizardWindow, BeldeRixService beldeRixService) : base(wizardWindow, beldeRixService)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every path that returns false re-enables Next through SetPageIsValid(true), so the
        /// wizard stays on this page and the user can pick another device or retry.
        /// </summary>
        public override async Task<bool> ExecuteNextWizardPageTask()
        {
            var iclUsbDeviceInfo = EnsureSelectedDeviceWithDialog(LvDiscoveredUsbDevices.SelectedItem);
            if (iclUsbDeviceInfo == null)
            {
                WizardWindow.SetPageIsValid(true);
                return false;
            }
            // Only a selected device that reports IsOnline is connected. Any other device gets a
            // warning, and the page stays.
            if (!iclUsbDeviceInfo.IsOnline)
            {
                MessageBox.Show(
                    StringResources.Get("PairNewDeviceWizard-Usb-DeviceNotOnlineText"),
                    StringResources.Get("PairNewDeviceWizard-Usb-DeviceNotOnlineCaption"),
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
            // The wizard window is disabled for the duration of the await, so its buttons cannot
            // start a second attempt. It is enabled again before any result message is shown.
            WizardWindow.IsEnabled = false;
            progressWindow.Show();
            var connectDeviceResult = await BeldeRixService.ConnectRemoteDeviceAsync(new RemoteDevice(ConnectionType.UsbAdb, iclUsbDeviceInfo.DeviceAddress), true);
            // The window is closed after the await whatever the result; the next attempt makes a
            // new one.
            progressWindow.Close();
            WizardWindow.IsEnabled = true;
            if (connectDeviceResult == null)
            {
                MessageBox.Show("Failed to initialize connection.", "Connection error", MessageBoxButton.OK, MessageBoxImage.Hand);
                WizardWindow.SetPageIsValid(true);
                return false;
            }
            // A non-null result still has to report Connected; any other status shows its message
            // and blocks advancing.
            if (connectDeviceResult.ConnectionStatus == ConnectStatus.Connected)
            {
                return true;
            }
            MessageBox.Show(
                connectDeviceResult.StatusMessage,
                "Connection failed",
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
        /// Unlike the Bluetooth page, this makes a single discovery call with no retry. An empty
        /// result shows the help text and returns early, leaving the previous list content in
        /// place.
        /// </summary>
        private async void BtnDiscoverUsbDevices_OnClick(object sender, RoutedEventArgs e)
        {
            var oldContent = BtnDiscoverDevices.Content;
            try
            {
                BtnDiscoverDevices.IsEnabled = false;
                BtnDiscoverDevices.Content = StringResources.Get("PairNewDeviceWizard-DiscoveringThreeDots");
                var iclUsbDeviceInfos = await UsbCommunicationServer.DiscoverDevicesAsync();
                if (iclUsbDeviceInfos.Length == 0)
                {
                    // The message is built from three resource texts separated by blank lines,
                    // since AppendLine with no argument adds only a line break.
                    var stringBuilder = new StringBuilder();
                    stringBuilder.AppendLine(StringResources.Get("PairNewDeviceWizard-Usb-NoUsbDevicesFound"));
                    stringBuilder.AppendLine();
                    stringBuilder.AppendLine(StringResources.Get("PairNewDeviceWizard-Usb-UsbDebuggingRequiredNote"));
                    stringBuilder.AppendLine();
                    stringBuilder.AppendLine(StringResources.Get("PairNewDeviceWizard-Usb-UsbDebuggingMoreHelp"));
                    MessageBox.Show(
                        stringBuilder.ToString(),
                        StringResources.Get("PairNewDeviceWizard-NoDevicesFound"),
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning
                        );
                    BtnDiscoverDevices.Content = oldContent;
                    BtnDiscoverDevices.IsEnabled = true;
                    return;
                }
                // Wraps the array in a new List, so each successful discovery replaces the whole
                // source of the ListView.
                LvDiscoveredUsbDevices.ItemsSource = new System.Collections.Generic.List<IclUsbDeviceInfo>(iclUsbDeviceInfos);
                BtnDiscoverDevices.Content = oldContent;
                BtnDiscoverDevices.IsEnabled = true;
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
                BtnDiscoverDevices.Content = oldContent;
                BtnDiscoverDevices.IsEnabled = true;
            }
        }

        /// <summary>
        /// Marks the click as handled so the routed event does not bubble on to parent elements
        /// after the link is opened.
        /// </summary>
        private void ConnectionTypesLearnMoreHyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            UrlHelpers.OpenUrl("https://www.product-site.example/fw?id=connection-types");
            e.Handled = true;
        }

        /// <summary>
        /// Same check as on the Bluetooth page, but for IclUsbDeviceInfo: returns the item when it
        /// has that type, otherwise shows the no-device-selected dialog and returns null.
        /// </summary>
        private static IclUsbDeviceInfo EnsureSelectedDeviceWithDialog(object selectedItemObject)
        {
            var selectedDevice = selectedItemObject as IclUsbDeviceInfo;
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
