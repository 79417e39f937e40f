/*
 * String key names for stored metadata: device identity, the last connected device, and schema
 * versions of the library and application databases.
 */
namespace IntercomLib.Data
{
    public static class MetaDataKeys
    {
        public const string DeviceGuidKey = "DeviceGuid";
        public const string DeviceNameKey = "DeviceName";
        public const string LastConnectedDeviceAddressKey = "LastConnectedDeviceAddress";
        public const string LastConnectedDeviceNameKey = "LastConnectedDeviceName";
        public const string IclLibDbSchemaVersionKey = "IclLibDbSchemaVersion";
        public const string ApplicationDbSchemaVersionKey = "ApplicationDbSchemaVersion";
    }
}
