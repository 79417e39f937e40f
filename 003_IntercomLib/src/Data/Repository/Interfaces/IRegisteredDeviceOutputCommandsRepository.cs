/*
 * Repository of output commands tied to registered devices, read in pages by device id, an id
 * lower bound and a maximum count, or singly by device id and object GUID.
 */
using System.Collections.Generic;
using IntercomLib.Data.Entity;

namespace IntercomLib.Data.Repository.Interfaces
{
    public interface IRegisteredDeviceOutputCommandsRepository : IRepository<RegisteredDeviceOutputCommandEntity>
    {
        IEnumerable<RegisteredDeviceOutputCommandEntity> GetOutputCommandsForRegisteredDeviceId(
            uint registeredDeviceId, uint withIdGreaterThan, int maxCount);

        RegisteredDeviceOutputCommandEntity GetByRegisteredDeviceIdAndObjectGuid(uint registeredDeviceId,
            string objectGuid);
    }
}
