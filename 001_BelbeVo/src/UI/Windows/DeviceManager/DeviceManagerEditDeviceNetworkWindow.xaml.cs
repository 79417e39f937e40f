/*
 * Edits a network device's name, IPv4 address and port in a dialog. The caller fills DeviceName,
 * IpAddress and Port first, and Loaded shows them. OK trims the inputs and checks the address and
 * port. Only when both pass does it write all three properties back and close with DialogResult
 * true.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Windows;

namespace BelbeVo.UI.Windows.DeviceManager;

/// <summary>
///     Interaction logic for DeviceManagerEditDeviceNetworkWindow.xaml
/// </summary>
public partial class DeviceManagerEditDeviceNetworkWindow : Window
{
    #region Constructor(s)

    public DeviceManagerEditDeviceNetworkWindow()
    {
        InitializeComponent();
    }

    #endregion Constructor(s)

    #region Private Methods

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        TbDeviceAddress.Text = IpAddress;
        TbDeviceName.Text = DeviceName;
        // An unset Port shows as 0, which OK then rejects until a valid port is typed.
        TbDevicePort.Text = Port.ToString();
    }

    private void BtnOk_OnClick(object sender, RoutedEventArgs e)
    {
        TbDeviceAddress.Text = TbDeviceAddress.Text.Trim();
        TbDevicePort.Text = TbDevicePort.Text.Trim();
        TbDeviceName.Text = TbDeviceName.Text.Trim();
        // On either parse failure the dialog stays open and the public properties keep their
        // previous values. Only IPv4 is taken, since the address is stored and connected to as
        // "ip:port".
        if (!IPAddress.TryParse(TbDeviceAddress.Text, out var ipAddress) || ipAddress.AddressFamily != AddressFamily.InterNetwork)
        {
            MessageBox.Show("Invalid IP address.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            return;
        }

        // IPEndPoint.MaxPort is 65535, so 1 to 65535 pass, while 0 or 70000 shows the error.
        if (!int.TryParse(TbDevicePort.Text, out var port) || port < 1 || port > IPEndPoint.MaxPort)
        {
            MessageBox.Show("Invalid port number", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            return;
        }

        // The trimmed text is stored as typed, not the parsed address's own formatting.
        IpAddress = TbDeviceAddress.Text;
        Port = port;
        DeviceName = TbDeviceName.Text;
        DialogResult = true;
    }

    #endregion Private Methods

    #region Public Properties

    public string DeviceName { get; set; }

    public string IpAddress { get; set; }

    public int Port { get; set; }

    #endregion Public Properties
}
