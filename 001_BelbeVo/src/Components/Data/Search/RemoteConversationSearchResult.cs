/*
 * Flattened remote search hit that joins one conversation's details with the fields of one
 * matching snippet.
 */
namespace BelbeVo.Components.Data.Search
{
    public class RemoteConversationSearchResult
    {
        public long AndroidConversationId { get; set; }

        public string ConversationDisplayName { get; set; }

        public string ConversationAddressText { get; set; }

        public long ConversationDate { get; set; }

        public long ResultIndex { get; set; }

        public SearchResultType ResultType { get; set; }

        public int MessageType { get; set; }

        public long AndroidMessageId { get; set; }

        public long MessageDate { get; set; }

        public long SortTimestamp { get; set; }

        public string MatchedField { get; set; }

        public string Snippet { get; set; }

        /// <summary>
        /// Falls back to the address text when the display name is null, empty or whitespace. For
        /// example, a name of "  " with address "A" yields "A".
        /// </summary>
        public string DisplayName => string.IsNullOrWhiteSpace(ConversationDisplayName) ? ConversationAddressText : ConversationDisplayName;
    }
}
