/*
 * Persisted record of a registered device. It links the device to its connection type by id and by
 * navigation property and stores the app version the device last reported. LastUsedDate is
 * nullable.
 */
using System;

namespace IntercomLib.Data.Entity
{
    public class RegisteredDeviceEntity : EntityBase
    {
        public string DeviceGuid { get; set; }
        public DateTime RegisteredDate { get; set; }
        public DateTime? LastUsedDate { get; set; }
        public string DeviceName { get; set; }
        public string DeviceAddress { get; set; }
        public bool Enabled { get; set; }
        public uint ConnectionTypeId { get; set; }
        public ConnectionTypeEntity ConnectionType { get; set; }
        public int VersionReportedMajor { get; set; }
        public int VersionReportedMinor { get; set; }
    }
}
