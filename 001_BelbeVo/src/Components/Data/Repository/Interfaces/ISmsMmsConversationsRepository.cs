using System;
using System.Collections.Generic;
using BelbeVo.Components.Data.Entities;
using IntercomLib.Data.Repository.Interfaces;

namespace BelbeVo.Components.Data.Repository.Interfaces
{
	/// <summary>
	/// Local conversation cache; Android conversation ids are only meaningful together with a
	/// registered device id.
	/// </summary>
	public interface ISmsMmsConversationsRepository : IRepository<SmsMmsConversationEntity>
	{
		IEnumerable<SmsMmsConversationEntity> GetAllByRegisteredDeviceIdOrderByDateDesc(uint registeredDeviceId);

		/// <summary>
		/// Conversations without an Android id have not yet been matched to a phone thread.
		/// </summary>
		IEnumerable<SmsMmsConversationEntity> GetAllWithAndroidConversationIdNullByRegisteredDeviceIdOrderByDateDesc(uint registeredDeviceId);
		/// <summary>
		/// Get all incremental sync conversations by <see cref="registeredDeviceId"/> ordered by <see cref="SmsMmsConversationEntity.Date"/> most recent to oldest
		/// </summary>
		/// <param name="count">number of entries to return, set to -1 to return all</param>
		/// <param name="offset">number of entries to skip from the beginning</param>
		IEnumerable<SmsMmsConversationEntity> GetByRegisteredDeviceIdAndCountOrderByDateDesc(uint registeredDeviceId, int count, int offset = 0);
		/// <summary>
		/// Returns up to count conversations older than olderThan, newest first, for paging
		/// backwards.
		/// </summary>
		IEnumerable<SmsMmsConversationEntity> GetOlderThanByRegisteredDeviceIdAndCountOrderByDateDesc(uint registeredDeviceId, int count, DateTime olderThan);

		/// <summary>
		/// conversationId is the local repository id; the next method takes the Android id instead.
		/// </summary>
		SmsMmsConversationEntity GetByRegisteredDeviceIdAndConversationId(uint registeredDeviceId, uint conversationId);
		SmsMmsConversationEntity GetByRegisteredDeviceAndAndroidConversationId(uint registeredDeviceId, long androidConversationId);

		/// <summary>
		/// The First and Last values bound the range already synced, which is used to request newer
		/// or older conversations.
		/// </summary>
		long GetRegisteredDeviceLastIncrementalSyncConversationId(uint registeredDeviceId);
		DateTime GetRegisteredDeviceLastIncrementalSyncConversationDate(uint registeredDeviceId);
		long GetRegisteredDeviceFirstIncrementalSyncConversationId(uint registeredDeviceId);
		DateTime GetRegisteredDeviceFirstIncrementalSyncConversationDate(uint registeredDeviceId);
		long GetRegisteredDeviceIncrementalSyncConversationCount(uint registeredDeviceId);
		/// <summary>
		/// Adds the conversation and its addresses through the given address repository and returns
		/// the new local id.
		/// </summary>
		uint AddWithAddresses(SmsMmsConversationEntity smsMmsConversationEntity, ISmsMmsCanonicalAddressesRepository canonicalAddressesRepository);
		/// <summary>
		/// Remove all conversations
		/// </summary>
		/// <param name="registeredDeviceId">RegisteredDeviceEntity.Id</param>
		void RemoveAllForRegisteredDevice(uint registeredDeviceId);
	}
}
