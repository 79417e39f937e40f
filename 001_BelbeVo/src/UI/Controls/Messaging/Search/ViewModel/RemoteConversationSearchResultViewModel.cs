/*
 * Wraps one remote conversation search result for display in a list. The constructor copies each
 * field from the result and runs text values through SafeNormalize. It also keeps the query, which
 * is later used to highlight the snippet. Dates stay as Unix millisecond values and are turned
 * into local DateTime values on each read. The name shown falls back to the address when the name
 * is blank. The highlight parser is built on first use and kept. IsSelected is the only property
 * that raises change notifications; the list view model sets it.
 */
using BelbeVo.Components.Data.Search;
using BelbeVo.Components.Wpf;
using BelbeVo.Extensions;
using System;
using System.Windows;
using BelbeVo.Components.Wpf.Controls.FormattedTextBlock;

namespace BelbeVo.UI.Controls.Messaging.Search.ViewModel
{
    public class RemoteConversationSearchResultViewModel : ViewModelBase
    {
        public RemoteConversationSearchResultViewModel(RemoteConversationSearchResult result, string searchQuery)
        {
            AndroidConversationId = result.AndroidConversationId;
            ConversationDisplayName = result.ConversationDisplayName.SafeNormalize();
            ConversationAddressText = result.ConversationAddressText.SafeNormalize();
            ConversationDate = result.ConversationDate;

            ResultIndex = result.ResultIndex;
            ResultType = result.ResultType;
            MessageType = result.MessageType;
            AndroidMessageId = result.AndroidMessageId;
            MessageDate = result.MessageDate;
            SortTimestamp = result.SortTimestamp;

            MatchedField = result.MatchedField;
            Snippet = result.Snippet.SafeNormalize();

            SearchQuery = searchQuery.SafeNormalize();
        }

        /// <summary>
        /// Treats the value as milliseconds since the Unix epoch in UTC and shifts it to the
        /// machine's local time zone. For example, 0 becomes midnight 1970-01-01 UTC, shown as
        /// local time. Values outside the DateTimeOffset range throw ArgumentOutOfRangeException.
        /// </summary>
        private static DateTime FromUnixMillis(long millis)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(millis).LocalDateTime;
        }

        /// <summary>
        /// Leaves every getter at its default: ids and dates are 0, so the date displays show the
        /// epoch, and strings are null.
        /// </summary>
        public RemoteConversationSearchResultViewModel()
        {
        }

        public long AndroidConversationId { get; }

        public string ConversationDisplayName { get; }

        public string ConversationAddressText { get; }

        public long ConversationDate { get; }

        public long ResultIndex { get; }

        public SearchResultType ResultType { get; }

        public int MessageType { get; }

        public long AndroidMessageId { get; }

        public long MessageDate { get; }

        /// <summary>
        /// Converted again on every read rather than stored.
        /// </summary>
        public DateTime MessageDateDisplay => FromUnixMillis(MessageDate);

        public DateTime ConversationDateDisplay => FromUnixMillis(ConversationDate);

        public long SortTimestamp { get; }

        public string MatchedField { get; }

        public string Snippet { get; }

        public string SearchQuery { get; }

        public string DisplayName
        {
            get
            {
                // A name made only of whitespace counts as missing, so the address is returned
                // even if it too is empty or null.
                if (!string.IsNullOrWhiteSpace(ConversationDisplayName))
                    return ConversationDisplayName;

                return ConversationAddressText;
            }
        }

        public string DisplayNameWithNumber
        {
            get
            {
                var displayName = DisplayName;
                var address = ConversationAddressText;

                // Example: name "Ann" and address "+123" give "Ann (+123)". When there is no name,
                // DisplayName already equals the address, so the case-insensitive check below
                // returns "+123" once rather than "+123 (+123)".
                if (string.IsNullOrWhiteSpace(address))
                    return displayName;

                if (string.IsNullOrWhiteSpace(displayName))
                    return address;

                if (string.Equals(displayName, address, StringComparison.OrdinalIgnoreCase))
                    return displayName;

                return $"{displayName} ({address})";
            }
        }

        public bool IsConversationResult => ResultType == SearchResultType.Conversation;

        public bool IsMessageResult => ResultType == SearchResultType.Message;

        public SnippetHighlightParser SnippetHighlightParser
        {
            get
            {
                // Built once from SearchQuery, which is get-only, so the cached parser cannot go
                // stale.
                return _snippetParser ??= new SnippetHighlightParser(SearchQuery);
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;

                _isSelected = value;
                OnPropertyChanged();
            }
        }
        private bool _isSelected;
        SnippetHighlightParser _snippetParser = null;
    }
}
