/*
 * Facade over CommunicationService that adds memory of the last connected device and access to the
 * registered-devices repository. It builds its CommunicationService from the constructor arguments
 * and re-raises that service's registration and connection-state events as its own. Connection
 * calls update the last-connected address and name kept in MetadataValues: a successful connect
 * stores the device, and a disconnect or a failed reconnect clears it. Registered devices are read
 * and updated through the repository factory and handed out as RegisteredDeviceDto objects.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IntercomLib.Communication.Dto;
using IntercomLib.Data;
using IntercomLib.Data.Repository.Interfaces;
using IntercomLib.Objects.Commands;
using IntercomLib.Objects.Data;
using IntercomLib.Objects.Serialization;

namespace IntercomLib.Communication.Service
{
    public class IclCommunicationService
    {
        private readonly CommunicationService _communicationService;
        private readonly IIclRepositoryFactory _iclRepositoryFactory;
        private readonly MetadataValues _metadataValues;

        public event EventHandler<DeviceRegistrationChangedEventArgs> DeviceRegistered;
        public event EventHandler<DeviceRegistrationChangedEventArgs> DeviceUnregistered;
        public event EventHandler<RemoteDeviceConnectionStateChangedEventArgs> RemoteDeviceConnectionStateChanged;

        public const OutputCommandDeliveryMethod OutputCommandEnqueueTypeDefault =
            OutputCommandDeliveryMethod.ConnectedDeviceOnlineDelivery;

        public IclCommunicationService(string signatureApplicationName, int appMajorVersion, int appMinorVersion, string deviceGuid, string deviceName, string bluetoothServiceClassId, HelloParameters helloParameters, IIclObjectSerializer iclObjectSerializer, IIclRepositoryFactory iclRepositoryFactory)
        {
            _communicationService = new CommunicationService(signatureApplicationName, appMajorVersion, appMinorVersion, deviceGuid, deviceName, bluetoothServiceClassId, helloParameters, iclObjectSerializer, iclRepositoryFactory);
            _iclRepositoryFactory = iclRepositoryFactory;
            _metadataValues = new MetadataValues(_iclRepositoryFactory.MetadataRepository);
            // The handlers pass on the original sender, so subscribers see the inner service as
            // the sender, not this object.
            _communicationService.OnDeviceRegistered += (sender, args) => { DeviceRegistered?.Invoke(sender, args); };
            _communicationService.OnDeviceUnregistered += (sender, args) => { DeviceUnregistered?.Invoke(sender, args); };
            _communicationService.OnRemoteDeviceConnectionStateChanged += (sender, args) =>
            {
                RemoteDeviceConnectionStateChanged?.Invoke(sender, args);
            };
        }

        public void Start() => _communicationService.Start();
        public void Stop() => _communicationService.Stop();

        public RemoteDeviceConnectionState ConnectionState => _communicationService?.ConnectionState ?? RemoteDeviceConnectionState.Disconnected;

        public RemoteDevice ConnectingRemoteDevice => _communicationService?.ConnectingRemoteDevice;

        public RemoteDevice ConnectedRemoteDevice => _communicationService?.ConnectedRemoteDevice;

        public ConnectedRemoteDeviceInfo ConnectedRemoteDeviceInfo => _communicationService?.ConnectedRemoteDeviceInfo;

        /// <summary>
        /// Only a Connected result updates the stored last device. Failures are returned unchanged
        /// and leave the stored device as it was.
        /// </summary>
        public ConnectDeviceResult ConnectDevice(RemoteDevice remoteDevice, bool pairRequest)
        {
            var result = _communicationService.ConnectDevice(remoteDevice, pairRequest);
            if (result.ConnectionStatus != ConnectStatus.Connected)
            {
                return result;
            }
            SetLastConnectedDevice(result.ConnectedRemoteDevice?.RemoteDevice);
            return result;
        }

        /// <summary>
        /// Clears the stored last device after disconnecting, so ConnectToLastConnectedDevice has
        /// nothing to reconnect to until the next successful connect.
        /// </summary>
        public void DisconnectDevice()
        {
            _communicationService.DisconnectDevice();
            SetLastConnectedDevice(null);
        }

        public Task DisconnectDeviceAsync()
        {
            return Task.Run(() => DisconnectDevice());
        }

        /// <summary>
        /// Rebuilds a RemoteDevice from the stored address and name and connects through
        /// ConnectDevice, which stores the device again on success. On failure the stored device is
        /// cleared, so a second call fails with "No last connected device specified."
        /// </summary>
        public ConnectDeviceResult ConnectToLastConnectedDevice(bool pairRequest = false)
        {
            if (!IsAnyLastConnectedDevice)
            {
                return new ConnectDeviceResult(ConnectStatus.FailedToConnect, "No last connected device specified.");
            }
            var connectionAddress = _metadataValues.LastConnectedDeviceAddress;
            var deviceName = _metadataValues.LastConnectedDeviceName;
            var remoteDevice = new RemoteDevice(connectionAddress.ConnectionType, connectionAddress.DeviceAddress)
            {
                DeviceName = deviceName
            };
            var result = ConnectDevice(remoteDevice, pairRequest);
            if (result.ConnectionStatus != ConnectStatus.Connected)
            {
                SetLastConnectedDevice(null);
            }
            return result;
        }

        private void SetLastConnectedDevice(RemoteDevice lastConnectedDevice)
        {
            // Passing null clears both the address and the name, and IsAnyLastConnectedDevice then
            // reports false.
            _metadataValues.LastConnectedDeviceAddress = lastConnectedDevice?.DeviceAddressGuid;
            _metadataValues.LastConnectedDeviceName = lastConnectedDevice?.DeviceName;
        }

        public bool IsAnyLastConnectedDevice => _metadataValues.LastConnectedDeviceAddress != null;

        public async Task UnregisterDeviceAsync(RemoteDevice remoteDevice)
        {
            await Task.Run(() =>
            {
                UnregisterDevice(remoteDevice);
            });
        }

        /// <summary>
        /// If the device being unregistered is the one currently connected, it is disconnected
        /// first, which also clears the last connected device. Devices are matched by the string
        /// form of their DeviceAddressGuid.
        /// </summary>
        public void UnregisterDevice(RemoteDevice remoteDevice)
        {
            if (_communicationService.ConnectionState == RemoteDeviceConnectionState.Connected &&
                _communicationService.ConnectedRemoteDevice.DeviceAddressGuid.ToString().Equals(remoteDevice.DeviceAddressGuid.ToString())
                )
            {
                DisconnectDevice();
            }
            _communicationService.UnregisterDevice(remoteDevice);
        }

        public long GetRegisteredDevicesCount()
        {
            return _iclRepositoryFactory.RegisteredDevicesRepository.GetCount();
        }

        public System.Collections.Generic.IEnumerable<RegisteredDeviceDto> GetRegisteredDevices()
        {
            return _iclRepositoryFactory.RegisteredDevicesRepository.GetAll().Select(RegisteredDeviceEntityToDto);
        }

        /// <summary>
        /// Looks up the entity by DeviceGuid and copies only the address, name and Enabled flag;
        /// the connection type and dates in the DTO are not written. A missing entity throws.
        /// </summary>
        public void UpdateRegisteredDevice(RegisteredDeviceDto registeredDevice)
        {
            var repo = _iclRepositoryFactory.RegisteredDevicesRepository;
            var entity = repo.GetRegisteredDeviceByGuid(registeredDevice.DeviceGuid);
            if (entity == null)
            {
                throw new Exception("Update failed: Registered device " + registeredDevice.DeviceGuid + " not found in the database.");
            }
            entity.DeviceAddress = registeredDevice.DeviceAddress;
            entity.DeviceName = registeredDevice.DeviceName;
            entity.Enabled = registeredDevice.Enabled;
            repo.Update(entity);
        }

        public System.Collections.Generic.IEnumerable<RegisteredDeviceDto> GetRecentlyConnectedDevices()
        {
            return _iclRepositoryFactory.RegisteredDevicesRepository.GetRecentlyConnectedDevices(3).Select(RegisteredDeviceEntityToDto);
        }

        /// <summary>
        /// Copies the entity's ConnectionType Code and Description into separate strings;
        /// RegisteredDeviceDto.DeviceAddressGuid later converts the code back to the enum.
        /// </summary>
        private static RegisteredDeviceDto RegisteredDeviceEntityToDto(Data.Entity.RegisteredDeviceEntity deviceEntity)
        {
            return new RegisteredDeviceDto()
            {
                DeviceGuid = deviceEntity.DeviceGuid,
                DeviceAddress = deviceEntity.DeviceAddress,
                ConnectionType = deviceEntity.ConnectionType.Description,
                ConnectionTypeCode = deviceEntity.ConnectionType.Code,
                DeviceName = deviceEntity.DeviceName,
                Enabled = deviceEntity.Enabled,
                LastUsedDate = deviceEntity.LastUsedDate,
                RegisteredDate = deviceEntity.RegisteredDate
            };
        }

        public void EnqueueOutputCommand(IclCommand command)
        {
            _communicationService.EnqueueOutputCommandObject(command, 100);
        }

        public void SetKeepAliveEnabled(bool isEnabled)
        {
            _communicationService.SetKeepAliveEnabled(isEnabled);
        }
    }
}
