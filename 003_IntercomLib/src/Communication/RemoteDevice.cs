/*
 * A remote device named by its DeviceAddressGuid, with a settable display name. The two-argument
 * constructor builds the guid, which trims the address and throws on null.
 */
namespace IntercomLib.Communication
{
    public class RemoteDevice
    {
        public RemoteDevice(ConnectionType connectionType, string deviceAddress):this(new DeviceAddressGuid(connectionType, deviceAddress)){}

        public RemoteDevice(DeviceAddressGuid deviceAddressGuid)
        {
            DeviceAddressGuid = deviceAddressGuid;
        }

        public DeviceAddressGuid DeviceAddressGuid { get; }
        public string DeviceName { get; set; }

    }
}
