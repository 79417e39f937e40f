/*
 * Registered device repository adding a count, a capped list of recent devices, and lookups by
 * device GUID or by connection type code plus address.
 */
using System.Collections.Generic;
using IntercomLib.Data.Entity;

namespace IntercomLib.Data.Repository.Interfaces
{
    public interface IRegisteredDevicesRepository : IRepository<RegisteredDeviceEntity>
    {
        IEnumerable<RegisteredDeviceEntity> GetRecentlyConnectedDevices(int maxCount);
        long GetCount();
        RegisteredDeviceEntity GetRegisteredDeviceByGuid(string deviceGuid);

        RegisteredDeviceEntity GetRegisteredDeviceByDeviceAddress(string connectionTypeCode,
            string deviceAddress);
    }
}
