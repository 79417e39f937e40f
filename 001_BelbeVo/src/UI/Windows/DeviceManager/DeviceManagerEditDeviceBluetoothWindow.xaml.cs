/*
 * Edits the name and address of a Bluetooth device in a dialog. The caller sets DeviceName and
 * Address before showing it, and Loaded copies them into the text boxes. OK trims both, writes
 * them back and closes with DialogResult true.
 */
using System;
using System.Windows;

namespace BelbeVo.UI.Windows.DeviceManager;

/// <summary>
///     Interaction logic for DeviceManagerEditDeviceBluetoothWindow.xaml
/// </summary>
public partial class DeviceManagerEditDeviceBluetoothWindow : Window
{
    #region Constructor(s)

    public DeviceManagerEditDeviceBluetoothWindow()
    {
        InitializeComponent();
    }

    #endregion Constructor(s)

    #region Private Methods

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        TbDeviceAddress.Text = Address;
        TbDeviceName.Text = DeviceName;
    }

    private void BtnOk_OnClick(object sender, RoutedEventArgs e)
    {
        // No check follows the trimming, so an empty name or address is accepted.
        TbDeviceAddress.Text = TbDeviceAddress.Text.Trim();
        TbDeviceName.Text = TbDeviceName.Text.Trim();
        Address = TbDeviceAddress.Text;
        DeviceName = TbDeviceName.Text;
        DialogResult = true;
    }

    #endregion Private Methods

    #region Public Properties

    public string DeviceName { get; set; }

    public string Address { get; set; }

    #endregion Public Properties
}
