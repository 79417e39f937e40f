/*
 * One matching snippet inside a remote search conversation: the result index and type, the matched
 * message's id, type and timestamps, and the matched field with its text.
 */
namespace BelbeVo.Components.Data.Search
{
    public class RemoteConversationSearchSnippet
    {
        public long ResultIndex { get; set; }

        public SearchResultType ResultType { get; set; }

        public int MessageType { get; set; }

        public long AndroidMessageId { get; set; }

        public long MessageDate { get; set; }

        public long SortTimestamp { get; set; }

        public string MatchedField { get; set; }

        public string Snippet { get; set; }
    }
}
