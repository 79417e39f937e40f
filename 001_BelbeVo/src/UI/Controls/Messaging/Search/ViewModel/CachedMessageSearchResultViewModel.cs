/*
 * Turns one local search hit into fixed display values; every field is set in the constructor and
 * only IsSelected changes afterwards. The text fields and the query pass through SafeNormalize
 * once, and the highlight parser built from that query is created on first use and then reused.
 */
using System;
using BelbeVo.Components.Data.Search;
using BelbeVo.Components.Wpf;
using BelbeVo.Components.Wpf.Controls.FormattedTextBlock;
using BelbeVo.Extensions;

namespace BelbeVo.UI.Controls.Messaging.Search.ViewModel
{
    /// <summary>
    /// One hit of the local (cached) search, either a whole conversation or one of its messages;
    /// text fields are normalized once, at construction.
    /// </summary>
    public class CachedMessageSearchResultViewModel : ViewModelBase
    {
        /// <summary>
        /// Selection state of this hit in the results list; it is the only value that raises change
        /// notifications.
        /// </summary>
        private bool _isSelected;
        /// <summary>
        /// Stays null until SnippetHighlightParser is first read.
        /// </summary>
        private SnippetHighlightParser _snippetParser;

        public CachedMessageSearchResultViewModel(CachedMessageSearchResult result, string searchQuery)
        {
            ResultType = result.ResultType;
            ConversationRepositoryId = result.ConversationRepositoryId;
            AndroidConversationId = result.AndroidConversationId;
            MessageRepositoryId = result.MessageRepositoryId;
            Date = result.Date;
            // The name and the address are kept apart, so DisplayName can fall back from one to
            // the other.
            ConversationDisplayName = result.ConversationDisplayName.SafeNormalize();
            ConversationAddressText = result.ConversationAddressText.SafeNormalize();
            // A result without a snippet shows its match text instead; the normalization is
            // applied to whichever of the two is used.
            Snippet = (result.Snippet ?? result.MatchText).SafeNormalize();
            // The query passes through the same SafeNormalize as the snippet it is used to
            // highlight.
            SearchQuery = searchQuery.SafeNormalize();
        }

        public SearchResultType ResultType { get; }

        public uint ConversationRepositoryId { get; }

        public long? AndroidConversationId { get; }

        public long? MessageRepositoryId { get; }

        public DateTime Date { get; }

        public string ConversationDisplayName { get; }

        public string ConversationAddressText { get; }

        public string Snippet { get; }

        public string SearchQuery { get; }

        /// <summary>
        /// The contact name, or the address when there is none.
        /// </summary>
        public string DisplayName => string.IsNullOrWhiteSpace(ConversationDisplayName)
            ? ConversationAddressText
            : ConversationDisplayName;

        /// <summary>
        /// The parser is built once from SearchQuery, which cannot change after construction, so
        /// reusing it stays correct.
        /// </summary>
        public SnippetHighlightParser SnippetHighlightParser => _snippetParser ??= new SnippetHighlightParser(SearchQuery);

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Setting the same value again raises no notification.
                if (_isSelected == value) return;
                _isSelected = value;
                OnPropertyChanged();
            }
        }
    }
}
