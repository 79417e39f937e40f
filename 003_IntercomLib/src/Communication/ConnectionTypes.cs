/*
 * Maps each ConnectionType to a four-letter code and back; DeviceAddressGuid uses these codes in
 * its text form. The two switches must stay in step, because a case added in only one direction
 * makes round-trips fail with ArgumentException.
 */
using System;

namespace IntercomLib.Communication
{
    public static class ConnectionTypes
    {
        public const string BluetoothConnectionCode = "BLTH";
        public const string NetworkConnectionCode = "NETW";
        public const string UsbAdbConnectionCode    = "CABL";

        public static string ToConnectionTypeCode(this ConnectionType connectionType)
        {
            switch (connectionType)
            {
                case ConnectionType.Bluetooth:
                    return BluetoothConnectionCode;
                case ConnectionType.UsbAdb:
                    return UsbAdbConnectionCode;
                case ConnectionType.Network:
                    return NetworkConnectionCode;
                default:
                    // Any other value lands here, including an undefined integer cast to the enum.
                    throw new ArgumentException("Unknown connection type enum.");
            }
        }

        public static ConnectionType ConnectionTypeCodeToEnum(string connectionTypeCode)
        {
            // Matching is exact and case-sensitive, so "blth" or "BLTH " with a trailing space
            // throws.
            switch (connectionTypeCode)
            {
                case BluetoothConnectionCode:
                    return ConnectionType.Bluetooth;
                case UsbAdbConnectionCode:
                    return ConnectionType.UsbAdb;
                case NetworkConnectionCode:
                    return ConnectionType.Network;
                default:
                    throw new ArgumentException("Unknown connection type code.");
            }
        }
    }
}
