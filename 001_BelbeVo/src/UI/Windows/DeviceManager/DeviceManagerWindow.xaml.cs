/*
 * Lists the registered devices from the communication service and lets the user pair, connect,
 * edit, configure or remove the selected one. Each selection-based action first resolves the list
 * selection through EnsureSelectedDeviceWithDialog, then opens a dialog or calls the service.
 * After a change to the stored devices, the list is reloaded from the service and
 * RegisteredDevicesDatastoreChanged is raised so listeners can refresh. When the native handle is
 * created, the window's Win32 style is changed to drop its minimize and maximize buttons.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using BelbeVo.Components.Service;
using BelbeVo.Components.Wpf.Resources;
using BelbeVo.UI.Wizards.PairNewDeviceWizard;
using IntercomLib.Communication;
using IntercomLib.Communication.Dto;
using LogLib;

namespace BelbeVo.UI.Windows.DeviceManager;

/// <summary>
///     Interaction logic for DeviceManagerWindow.xaml
/// </summary>
public partial class DeviceManagerWindow : Window
{
    #region Constructor(s)

    /// <summary>
    /// The service is the single source of device data, connections and per-device options for
    /// every handler below.
    /// </summary>
    public DeviceManagerWindow(BeldeRixService beldeRixService)
    {
        InitializeComponent();
        _beldeRixService = beldeRixService;
    }

    #endregion Constructor(s)

    #region Private Methods

    private void BtnPairNewDevice_OnClick(object sender, RoutedEventArgs e)
    {
        var window = new PairNewDeviceWizardWindow(_beldeRixService)
        {
            Owner = this
        };

        // The list is reloaded and the event raised after the wizard closes in every case, whether
        // or not a device was paired.
        window.ShowDialog();
        LvPairedDevices.ItemsSource = _beldeRixService.CommunicationService.GetRegisteredDevices();
        RegisteredDevicesDatastoreChanged?.Invoke(this, new RegisteredDevicesDatastoreChangedEventArgs());
    }

    private void DeviceManager_OnLoaded(object sender, RoutedEventArgs e)
    {
        LvPairedDevices.ItemsSource = _beldeRixService.CommunicationService.GetRegisteredDevices();
    }

    #endregion Private Methods

    #region Public Events

    /// <summary>
    /// Raised after pairing, editing or removing a device, once the list has been reloaded. Options
    /// changes do not raise it.
    /// </summary>
    public event EventHandler<RegisteredDevicesDatastoreChangedEventArgs> RegisteredDevicesDatastoreChanged;

    #endregion Public Events

    #region Private Methods

    /// <summary>
    /// Returns the item only when it is a RegisteredDeviceDto. For null or any other object it
    /// shows a warning and returns null, so callers simply return on null.
    /// </summary>
    private static RegisteredDeviceDto EnsureSelectedDeviceWithDialog(object selectedItemObject)
    {
        if (selectedItemObject != null)
            if (selectedItemObject is RegisteredDeviceDto selectedDevice)
                return selectedDevice;

        MessageBox.Show(
            StringResources.Get("DeviceManagerWindow-NoDeviceSelectedText"),
            StringResources.Get("DeviceManagerWindow-NoDeviceSelectedCaption"),
            MessageBoxButton.OK,
            MessageBoxImage.Warning);

        return null;
    }

    private void BtnConnectDevice_OnClick(object sender, RoutedEventArgs e)
    {
        var selectedRegisteredDevice = EnsureSelectedDeviceWithDialog(LvPairedDevices.SelectedItem);
        if (selectedRegisteredDevice == null)
            return;
        // A disabled device is refused with a message, and the window stays open.
        if (!selectedRegisteredDevice.Enabled)
        {
            MessageBox.Show(StringResources.Get("DeviceManagerWindow-SelectedDeviceDisabled"));
            return;
        }

        // The connect task is started but not awaited, and the window closes at once, so this
        // window never sees the outcome.
        _beldeRixService?.ConnectRemoteDeviceAsync(
            new RemoteDevice(selectedRegisteredDevice.DeviceAddressGuid)
            {
                DeviceName = selectedRegisteredDevice.DeviceName
            }, false);
        Close();
    }

    private void BtnDeviceProperties_OnClick(object sender, RoutedEventArgs e)
    {
        var selectedRegisteredDevice = EnsureSelectedDeviceWithDialog(LvPairedDevices.SelectedItem);
        if (selectedRegisteredDevice == null)
            return;

        var changesHaveBeenMade = false;

        // Picks the edit dialog by connection type. Each helper returns true only if the user
        // confirmed and the device was saved. An unknown code shows an error and leaves the flag
        // false.
        switch (selectedRegisteredDevice.ConnectionTypeCode)
        {
            case ConnectionTypes.NetworkConnectionCode:
                changesHaveBeenMade = EditNetworkDevice(selectedRegisteredDevice);
                break;

            case ConnectionTypes.BluetoothConnectionCode:
                changesHaveBeenMade = EditBluetoothDevice(selectedRegisteredDevice);
                break;

            case ConnectionTypes.UsbAdbConnectionCode:
                changesHaveBeenMade = EditUsbAdbDevice(selectedRegisteredDevice);
                break;

            default:
                MessageBox.Show(StringResources.Get("DeviceManagerWindow-UnknownDeviceType"), StringResources.Get("Global-Error"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
                break;
        }

        // Cancelled or unknown edits skip the reload and the event.
        if (!changesHaveBeenMade)
            return;

        LvPairedDevices.ItemsSource = _beldeRixService.CommunicationService.GetRegisteredDevices();
        RegisteredDevicesDatastoreChanged?.Invoke(this, new RegisteredDevicesDatastoreChangedEventArgs());
    }

    private void BtnDeviceOptions_OnClick(object sender, RoutedEventArgs e)
    {
        var selectedRegisteredDevice = EnsureSelectedDeviceWithDialog(LvPairedDevices.SelectedItem);
        if (selectedRegisteredDevice == null)
            return;

        // Options are read and written by the device's own GUID, while the connection check below
        // compares the address GUID.
        var options = _beldeRixService.GetRegisteredDeviceOptions(selectedRegisteredDevice.DeviceGuid);
        var window = new DeviceManagerDeviceOptions(options)
        {
            Owner = this
        };

        // Cancel ends here with nothing saved.
        if (window.ShowDialog() != true) return;
        _beldeRixService.SetRegisteredDeviceOptions(selectedRegisteredDevice.DeviceGuid, window.RegisteredDeviceOptions);

        // Reconnect is offered only when a device is connected and its address GUID equals the
        // selected one; otherwise nothing more happens.
        if (_beldeRixService.CommunicationService.ConnectedRemoteDevice == null || !_beldeRixService
                .CommunicationService.ConnectedRemoteDevice.DeviceAddressGuid.Equals(
                    selectedRegisteredDevice.DeviceAddressGuid)) return;
        if (MessageBox.Show(StringResources.Get("DeviceManagerWindow-OptionsChangedReconnectText"),
                StringResources.Get("DeviceManagerWindow-OptionsChangedReconnectCaption"), MessageBoxButton.YesNo,
                MessageBoxImage.Warning) == MessageBoxResult.No)
            return;

        // Unlike the Connect button, this starts the reconnect without closing the window, and the
        // task is not awaited.
        _beldeRixService?.ConnectRemoteDeviceAsync(new RemoteDevice(selectedRegisteredDevice.DeviceAddressGuid)
        {
            DeviceName = selectedRegisteredDevice.DeviceName
        }, false);
    }

    /// <summary>
    /// This is an async void event handler. The try/catch catches a failing unregister inside the
    /// handler, logs it, and shows a box with the exception message as its caption.
    /// </summary>
    private async void BtnRemoveDevice_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            var selectedRegisteredDevice = EnsureSelectedDeviceWithDialog(LvPairedDevices.SelectedItem);
            if (selectedRegisteredDevice == null)
                return;

            if (MessageBox.Show(string.Format(StringResources.Get("DeviceManagerWindow-AreYouSureToRemoveDevice"), selectedRegisteredDevice.DeviceName),
                    StringResources.Get("DeviceManagerWindow-RemoveDevice"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                return;

            // The list is reloaded and the event raised only after the unregister has completed.
            await _beldeRixService.CommunicationService.UnregisterDeviceAsync(new RemoteDevice(selectedRegisteredDevice.DeviceAddressGuid));
            LvPairedDevices.ItemsSource = _beldeRixService.CommunicationService.GetRegisteredDevices();
            RegisteredDevicesDatastoreChanged?.Invoke(this, new RegisteredDevicesDatastoreChangedEventArgs());
        }
        catch (Exception exception)
        {
            Log.E(LogTag, "Failed to remove remote device.", exception);
            MessageBox.Show("Failed to remove remote device.", exception.Message);
        }
    }

    /// <summary>
    /// Only the name is copied back and saved. The address is shown in the dialog, but the stored
    /// address stays as it was.
    /// </summary>
    private bool EditUsbAdbDevice(RegisteredDeviceDto registeredDevice)
    {
        var window = new DeviceManagerEditDeviceUsbAdbWindow
        {
            Owner = this,
            DeviceName = registeredDevice.DeviceName,
            Address = registeredDevice.DeviceAddress
        };
        if (window.ShowDialog() != true)
            return false;

        registeredDevice.DeviceName = window.DeviceName;
        _beldeRixService.CommunicationService.UpdateRegisteredDevice(registeredDevice);
        return true;
    }

    /// <summary>
    /// Only the name is copied back and saved. The address is shown in the dialog, but the stored
    /// address stays as it was.
    /// </summary>
    private bool EditBluetoothDevice(RegisteredDeviceDto registeredDevice)
    {
        var window = new DeviceManagerEditDeviceBluetoothWindow
        {
            Owner = this,
            DeviceName = registeredDevice.DeviceName,
            Address = registeredDevice.DeviceAddress
        };
        if (window.ShowDialog() != true)
            return false;

        registeredDevice.DeviceName = window.DeviceName;
        _beldeRixService.CommunicationService.UpdateRegisteredDevice(registeredDevice);
        return true;
    }

    private bool EditNetworkDevice(RegisteredDeviceDto registeredDevice)
    {
        var splitAddress = registeredDevice.DeviceAddress.Split(':');
        if (splitAddress.Length != 2)
        {
            MessageBox.Show("Invalid device address: " + registeredDevice.DeviceAddress);
            return false;
        }

        var window = new DeviceManagerEditDeviceNetworkWindow
        {
            Owner = this,
            DeviceName = registeredDevice.DeviceName,
            IpAddress = splitAddress[0],
            Port = int.Parse(splitAddress[1])
        };
        if (window.ShowDialog() != true)
            return false;

        // Rebuilt in the same "ip:port" form so the next edit can split it again.
        registeredDevice.DeviceAddress = $"{window.IpAddress}:{window.Port}";
        registeredDevice.DeviceName = window.DeviceName;
        _beldeRixService.CommunicationService.UpdateRegisteredDevice(registeredDevice);
        return true;
    }

    #endregion Private Methods

    #region Properties, Indexers

    /// <summary>
    /// Set once in the constructor and used by every handler.
    /// </summary>
    private readonly BeldeRixService _beldeRixService;

    #endregion Properties, Indexers

    #region Fields, Constants

    /// <summary>
    /// Tag passed to Log.E for entries from this window.
    /// </summary>
    private const string LogTag = "DeviceManager";

    /// <summary>
    /// The GWL_STYLE index and the WS_MAXIMIZEBOX and WS_MINIMIZEBOX style bits from the Win32 API.
    /// </summary>
    private const int GwlStyle = -16;
    private const int WsMaximizeBox = 0x00010000;
    private const int WsMinimizeBox = 0x00020000;

    [DllImport("user32.dll")]
    private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll")]
    private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

    /// <summary>
    /// Reads the window's style, clears both the maximize and minimize bits, and writes it back.
    /// For a style with both bits set, 0x00030000 is removed. It needs an existing native handle.
    /// </summary>
    private static void RemoveMaximizeBox(Window window)
    {
        var windowHandle = new WindowInteropHelper(window).Handle;

        var value = GetWindowLong(windowHandle, GwlStyle);
        SetWindowLong(windowHandle, GwlStyle, value & ~WsMaximizeBox & ~WsMinimizeBox);
    }

    /// <summary>
    /// SourceInitialized fires once the native handle exists and before the window is shown, so the
    /// buttons are already gone on first display.
    /// </summary>
    private void Window_SourceInitialized(object sender, EventArgs e)
    {
        RemoveMaximizeBox((Window)sender);
    }

    #endregion Fields, Constants
}
