/*
 * One conversation returned by a remote search, with its Android id, name, address, date and
 * matching snippets. Snippets starts as an empty list.
 */
using System.Collections.Generic;

namespace BelbeVo.Components.Data.Search
{
    public class RemoteConversationSearchConversation
    {
        public long AndroidConversationId { get; set; }

        public string DisplayName { get; set; }

        public string Address { get; set; }

        public long ConversationDate { get; set; }

        public List<RemoteConversationSearchSnippet> Snippets { get; set; } = new List<RemoteConversationSearchSnippet>();
    }
}
