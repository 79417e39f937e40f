/*
 * Identifies a device by connection type and address and converts to and from "CODE|ADDRESS" text,
 * e.g. "NETW|device-1". Equality compares the type exactly and the address ignoring case. The hash
 * code uses the same case-insensitive comparer, which keeps it consistent with Equals for use as a
 * dictionary key.
 */
using System;

namespace IntercomLib.Communication
{
    public class DeviceAddressGuid
    {
        public DeviceAddressGuid(string deviceAddressGuid)
        {
            try
            {
                // Only the whole string is trimmed here. Spaces around the code part stay and make
                // the lookup fail, so "BLTH |x" is rejected, while the address part is trimmed
                // below.
                string[] deviceAddressGuidParts = deviceAddressGuid.Trim().Split('|');

                if (deviceAddressGuidParts.Length != 2)
                    throw new ArgumentException("Device address guid is not in valid format (CONNECTION|ADDRESS).");
                this.ConnectionType = ConnectionTypes.ConnectionTypeCodeToEnum(deviceAddressGuidParts[0]);
                this.DeviceAddress = deviceAddressGuidParts[1].Trim();
            }
            catch(Exception ex)
            {
                // Each failure is rethrown as ArgumentException with the original as its inner
                // exception: a null input, a part count other than two (such as an address that
                // itself holds '|'), or an unknown code.
                throw new ArgumentException("Device address guid is not in valid format. Value failed to parse: " + deviceAddressGuid, ex);
            }
        }

        public DeviceAddressGuid(ConnectionType connectionType, string deviceAddress)
        {
            this.ConnectionType = connectionType;
            this.DeviceAddress = deviceAddress.Trim();
        }

        public ConnectionType ConnectionType { get; }
        public string DeviceAddress { get; }

        public override string ToString()
        {
            return ConnectionTypes.ToConnectionTypeCode(this.ConnectionType) +
                   "|" + this.DeviceAddress;
        }

        public override bool Equals(object obj)
        {
            var otherDeviceAddressGuid = obj as DeviceAddressGuid;
            if (otherDeviceAddressGuid == null)
                return false;
            return this.ConnectionType == otherDeviceAddressGuid.ConnectionType && 
                DeviceAddress.Equals(otherDeviceAddressGuid.DeviceAddress, StringComparison.InvariantCultureIgnoreCase);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Addresses that differ only in case hash alike here, as Equals requires.
                return ((int) this.ConnectionType * 397) ^ (DeviceAddress != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(DeviceAddress) : 0);
            }
        }
    }
}
