/*
 * Searches cached messages for one registered device, either across all conversations or within
 * one conversation. Each search comes in two forms: a plain sequence and a SearchResultsPage. The
 * first four searches take a limit and an offset that defaults to 0. The last two narrow a
 * conversation search to the given message repository ids and take no paging arguments.
 */
using System.Collections.Generic;
using BelbeVo.Components.Data.Search;

namespace BelbeVo.Components.Data.Repository.Interfaces
{
	public interface ICachedMessageSearchRepository
	{
		IEnumerable<CachedMessageSearchResult> SearchAllCached(uint registeredDeviceId, string query, int limit, int offset = 0);
		SearchResultsPage<CachedMessageSearchResult> SearchAllCachedPage(uint registeredDeviceId, string query, int limit, int offset = 0);
		IEnumerable<CachedMessageSearchResult> SearchConversation(uint registeredDeviceId, uint conversationRepositoryId, string query, int limit, int offset = 0);
		SearchResultsPage<CachedMessageSearchResult> SearchConversationPage(uint registeredDeviceId, uint conversationRepositoryId, string query, int limit, int offset = 0);
		IEnumerable<CachedMessageSearchResult> SearchConversationMessages(uint registeredDeviceId, uint conversationRepositoryId, string query, IReadOnlyCollection<uint> messageRepositoryIds);
		SearchResultsPage<CachedMessageSearchResult> SearchConversationMessagesPage(uint registeredDeviceId, uint conversationRepositoryId, string query, IReadOnlyCollection<uint> messageRepositoryIds);
	}
}
