/*
 * Second wizard page: it offers Bluetooth, network and USB radio buttons, keeps the wizard's Next
 * state in step with whether any of them is checked, and picks the next page from the checked one.
 * When the page is shown, it preselects network if nothing is checked and disables Bluetooth when
 * the platform reports no support.
 */
using System.Windows;
using IntercomLib.Communication.Bluetooth;
using BelbeVo.Components.Service;
using BelbeVo.Components.Util;

namespace BelbeVo.UI.Wizards.PairNewDeviceWizard
{
    public partial class PairNewDeviceWizard01ConnectionType
    {
        public PairNewDeviceWizard01ConnectionType(WizardWindow wizardWindow, BeldeRixService beldeRixService)
            : base(wizardWindow, beldeRixService)
        {
            InitializeComponent();
        }

        /// <summary>
        /// The buttons are checked in the order Bluetooth, network, USB; null comes back only when
        /// none is checked, and the page is marked invalid in that case.
        /// </summary>
        public override WizardPage GetNextWizardPage()
        {
            if (IsBluetoothConnectionSelected)
                return new PairNewDeviceWizard0201Bluetooth(WizardWindow, BeldeRixService);
            if (IsNetworkConnectionSelected)
                return new PairNewDeviceWizard0202Wifi(WizardWindow, BeldeRixService);
            if (IsUsbConnectionSelected)
                return new PairNewDeviceWizard0203Usb(WizardWindow, BeldeRixService);
            return null;
        }

        public override void OnPageActivated()
        {
            // Preselecting network makes the page valid on first view, so the last line normally
            // passes true.
            if (IsAnyConnectionSelected == false)
                RbtnNetworkConnection.IsChecked = true;

            RbtnBluetoothConnection.IsEnabled = BluetoothCommunicationServer.IsBluetoothSupported;
            TbBluetoothNotSupported.Visibility = RbtnBluetoothConnection.IsEnabled == false ? Visibility.Visible : Visibility.Collapsed;
            WizardWindow.SetPageIsValid(IsAnyConnectionSelected);
        }

        private void RbtnConnectionType_OnChecked(object sender, RoutedEventArgs e)
        {
            WizardWindow.SetPageIsValid(IsAnyConnectionSelected);
        }

        private void ConnectionTypesLearnMoreHyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            UrlHelpers.OpenUrl("https://www.product-site.example/fw?id=connection-types");
            e.Handled = true;
        }

        private bool IsAnyConnectionSelected => (
            IsBluetoothConnectionSelected || 
            IsNetworkConnectionSelected || 
            IsUsbConnectionSelected);

        /// <summary>
        /// IsChecked is a nullable bool, so an indeterminate (null) state counts as not selected.
        /// </summary>
        private bool IsBluetoothConnectionSelected => RbtnBluetoothConnection.IsChecked ?? false;

        private bool IsNetworkConnectionSelected => RbtnNetworkConnection.IsChecked ?? false;

        private bool IsUsbConnectionSelected => RbtnUsbConnection.IsChecked ?? false;
    }
}
