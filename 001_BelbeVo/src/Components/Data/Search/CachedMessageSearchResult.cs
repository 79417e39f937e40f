/*
 * Flat record for one hit from the local cached message search. The Android ids, message
 * repository id and message type are nullable, so a hit may carry none of them. Device id,
 * conversation repository id and Date are non-nullable value types.
 */
using System;

namespace BelbeVo.Components.Data.Search
{
    public class CachedMessageSearchResult
    {
        public SearchResultType ResultType { get; set; }

        public uint RegisteredDeviceId { get; set; }

        public uint ConversationRepositoryId { get; set; }

        public long? AndroidConversationId { get; set; }

        public long? MessageRepositoryId { get; set; }

        public long? AndroidMessageId { get; set; }

        public DateTime Date { get; set; }

        public string ConversationDisplayName { get; set; }

        public string ConversationAddressText { get; set; }

        public string MatchText { get; set; }

        public string Snippet { get; set; }

        public string MatchedField { get; set; }

        public int? MessageType { get; set; }
    }
}
