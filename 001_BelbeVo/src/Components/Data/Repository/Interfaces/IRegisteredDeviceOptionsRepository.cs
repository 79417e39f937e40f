/*
 * Stores option entities for registered devices, with lookups by the device's numeric id or by its
 * guid string.
 */
using BelbeVo.Components.Data.Entities;

namespace BelbeVo.Components.Data.Repository.Interfaces
{
	public interface IRegisteredDeviceOptionsRepository : IntercomLib.Data.Repository.Interfaces.IRepository<RegisteredDeviceOptionsEntity>
	{
		RegisteredDeviceOptionsEntity GetByRegisteredDeviceId(long registeredDeviceId);
		RegisteredDeviceOptionsEntity GetByRegisteredDeviceGuid(string guid);
	}
}
