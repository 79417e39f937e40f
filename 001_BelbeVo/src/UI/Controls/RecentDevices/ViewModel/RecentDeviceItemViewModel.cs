/*
 * View model for one recently used device. It holds the name, connection type, last connection
 * time and address shown for the device. Its ConnectDeviceCommand builds a RemoteDevice from the
 * address and name and asks the given service to connect to it.
 */
using System;
using System.Windows.Input;
using BelbeVo.Components.Service;
using BelbeVo.Components.Wpf;
using BelbeVo.Components.Wpf.Commands;
using IntercomLib.Communication;

namespace BelbeVo.UI.Controls.RecentDevices.ViewModel
{
    public class RecentDeviceItemViewModel : ViewModelBase
    {
        private readonly BeldeRixService _beldeRixService;

        private string _deviceName;

        private DateTime _lastConnectedDateTime;

        private string _connectionType;

        private DeviceAddressGuid _deviceAddressGuid;

        public RecentDeviceItemViewModel(BeldeRixService beldeRixService)
        {
            _beldeRixService = beldeRixService;
            ConnectDeviceCommand = new RelayCommand(ConnectDevice);
        }

        public ICommand ConnectDeviceCommand { get; }

        private void ConnectDevice()
        {
            // Both the address and the service are required; items built with a null service, or
            // without an address, make the command a no-op.
            if (DeviceAddressGuid == null || _beldeRixService == null) return;
            // Only the address and display name are carried into the RemoteDevice; connection type
            // and time stay in this view model.
            var connectionInformation = new RemoteDevice(DeviceAddressGuid) {DeviceName = DeviceName};
            _beldeRixService?.ConnectRemoteDeviceAsync(connectionInformation, false);
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                if (_deviceName == value) return;
                _deviceName = value;
                OnPropertyChanged();
            }
        }

        public DateTime LastConnectedDateTime
        {
            get { return _lastConnectedDateTime; }
            set
            {
                if (_lastConnectedDateTime == value) return;
                _lastConnectedDateTime = value;
                OnPropertyChanged();
            }
        }

        public string ConnectionType
        {
            get { return _connectionType; }
            set
            {
                if (_connectionType == value) return;
                _connectionType = value;
                OnPropertyChanged();
            }
        }

        public DeviceAddressGuid DeviceAddressGuid
        {
            get { return _deviceAddressGuid; }
            set
            {
                // Unlike the other setters, this one raises PropertyChanged on every assignment,
                // even of the same address.
                _deviceAddressGuid = value;
                OnPropertyChanged();
            }
        }
    }
}
