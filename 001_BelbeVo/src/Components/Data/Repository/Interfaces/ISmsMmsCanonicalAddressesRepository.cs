using BelbeVo.Components.Data.Entities;
using IntercomLib.Data.Repository.Interfaces;

namespace BelbeVo.Components.Data.Repository.Interfaces
{
	/// <summary>
	/// Addresses are keyed by local device id as well as the Android id, since Android ids alone
	/// are not unique across devices.
	/// </summary>
	public interface ISmsMmsCanonicalAddressesRepository : IRepository<SmsMmsCanonicalAddressEntity>
	{
		/// <summary>
		/// Gets a canonical address entry given a <see cref="registeredDeviceId"/> and <see cref="androidCanonicalAddressId"/>
		/// This method is used because canonical address id values from android have the potental to collide across registered devices
		/// </summary>
		/// <param name="registeredDeviceId">local database registered device id</param>
		/// <param name="androidCanonicalAddressId">Android canonical address id associated with <see cref="registeredDeviceId"/></param>
		/// <returns>The canonical address entity if found, otherwise null</returns>
		SmsMmsCanonicalAddressEntity GetByDeviceIdAndAndroidCanonicalAddressId(uint registeredDeviceId, long androidCanonicalAddressId);
		/// <summary>
		/// Removes cached addresses for one device only.
		/// </summary>
		void RemoveAllForRegisteredDevice(uint registeredDeviceId);
	}
}
