/*
 * Carries one registered device's stored fields as settable properties. LastUsedDate may be null.
 */
using System;

namespace IntercomLib.Communication.Dto
{
    public class RegisteredDeviceDto
    {
        public string DeviceGuid { get; set; }
        public string DeviceAddress { get; set; }
        public string ConnectionTypeCode { get; set; }
        public string ConnectionType { get; set; }
        public string DeviceName { get; set; }
        public DateTime RegisteredDate { get; set; }
        public DateTime? LastUsedDate { get; set; }
        public bool Enabled { get; set; }

        /// <summary>
        /// Builds a new DeviceAddressGuid on every read, converting the ConnectionTypeCode string
        /// back to the enum through ConnectionTypes.
        /// </summary>
        public DeviceAddressGuid DeviceAddressGuid =>
            new DeviceAddressGuid(ConnectionTypes.ConnectionTypeCodeToEnum(ConnectionTypeCode), DeviceAddress);
    }
}
