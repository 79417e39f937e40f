/*
 * Stores SMS and MMS message entities for each conversation. Messages are found by repository
 * conversation id, or by registered device plus Android conversation and message ids. Beyond the
 * base repository, it adds paged reads that go newest first or oldest first from a date,
 * incremental sync counters, adding and reading MMS messages with their parts, and removing all
 * messages of a conversation.
 */
using System;
using System.Data;
using System.Collections.Generic;
using BelbeVo.Components.Data.Entities;
using BelbeVo.Components.Data.Messaging;
using IntercomLib.Data.Repository.Interfaces;

namespace BelbeVo.Components.Data.Repository.Interfaces
{
	public interface ISmsMmsMessagesRepository : IRepository<SmsMmsMessageEntity>
	{
		// we need a bulk insert for a single mms so that we don't have to start a database transaction for every mms part
		uint AddMmsWithParts(SmsMmsMessageEntity smsMmsMessage, IDbTransaction transaction = null);
		IEnumerable<SmsMmsMessageEntity> GetLatestMessagesByConversationIdAndCount(uint repositoryConversationId, uint count);
		/// <summary>
		/// Returns up to count messages older than olderThan, newest first; the optional repository
		/// id sits beside the date as part of the boundary.
		/// </summary>
		IEnumerable<SmsMmsMessageEntity> GetOlderThanByConversationIdAndCountOrderByDateDesc(uint repositoryConversationId, uint count, DateTime olderThan, long? olderThanMessageRepositoryId = null);
		/// <summary>
		/// This is the reverse of the older-than read: up to count messages newer than newerThan,
		/// oldest first.
		/// </summary>
		IEnumerable<SmsMmsMessageEntity> GetNewerThanByConversationIdAndCountOrderByDateAsc(uint repositoryConversationId, uint count, DateTime newerThan, long? newerThanMessageRepositoryId = null);
		long GetConversationLastIncrementalSyncSmsId(uint repositoryConversationId);
		long GetConversationLastIncrementalSyncMmsId(uint repositoryConversationId);
		long GetConversationIncrementalSyncMessageCount(uint repositoryConversationId);
		SmsMmsMessageEntity GetConversationMessageByRegisteredDeviceIdAndConversationIdAndMessageId(uint registeredDeviceId, long androidConversationId, long androidMessageId);
		/// <summary>
		/// Same lookup as the previous overload, also filtered by MessageType, so an SMS and an MMS
		/// with the same Android id are kept apart.
		/// </summary>
		SmsMmsMessageEntity GetConversationMessageByRegisteredDeviceIdAndConversationIdAndMessageIdAndMessageType(uint registeredDeviceId, long androidConversationId, MessageType messageType, long androidMessageId);
		SmsMmsMessageEntity GetByIdWithMmsParts(long messageRepositoryId);
		IEnumerable<SmsMmsMessageEntity> GetMessagesWithNullAndroidMessageIdByAndroidConversationId(uint registeredDeviceId, long androidConversationId);
		void RemoveAllForSmsMmsConversationId(long repositoryConversationId);
	}
}
