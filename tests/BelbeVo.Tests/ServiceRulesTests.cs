/*
 * Unit checks of client rules that need no phone: version compatibility per feature,
 * per-conversation refresh counters, the search policy gate's grace count and pending-count
 * display, and the ordering comparers for messages and conversations. It also covers attachment
 * file naming, SMIL source extraction and paging in the cached message search provider. The search
 * test uses a nested repository stub. The stub records each page offset and holds any page after
 * the first until its Release event is set, so two overlapping load-more calls can be observed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BelbeVo.Components.Data.Collections;
using BelbeVo.Components.Data.Messaging;
using BelbeVo.Components.Data.Provider;
using BelbeVo.Components.Data.Repository.Interfaces;
using BelbeVo.Components.Data.Search;
using BelbeVo.Components.Service;
using BelbeVo.Components.Util;
using BelbeVo.UI.Controls.Conversations.ViewModel;
using Xunit;

namespace BelbeVo.Tests
{
    // SearchPolicyGate logs through LogLib's static Log, so it runs with the other Log users.
    [Collection("Log")]
    public class ServiceRulesTests
    {
        [Fact]
        public void CompatibilityFollowsThePhoneVersion()
        {
            // The string form also takes a patch part; 1.10 allows scheduled messages but is below
            // the version that remote conversation search needs.
            var v1_10 = BeldeRixVersion.From("1.10.4");
            Assert.True(BeldeRixCompatibility.IsCompatible(v1_10, BeldeRixCompatibility.CompatibilityFeature.ScheduleMessages));
            Assert.False(BeldeRixCompatibility.IsCompatible(v1_10, BeldeRixCompatibility.CompatibilityFeature.RemoteConversationSearch));
            // The numeric form takes major and minor; 1.6 is too old for phone contacts and
            // groups.
            Assert.False(BeldeRixCompatibility.IsCompatible(BeldeRixVersion.From(1, 6), BeldeRixCompatibility.CompatibilityFeature.PhoneContactsAndGroups));
            // A major version of 3 or more must not wrap around and look older than 1.11.
            Assert.True(BeldeRixCompatibility.IsCompatible(BeldeRixVersion.From(3, 2), BeldeRixCompatibility.CompatibilityFeature.RemoteConversationSearch));
            // The combined value must order by major first, so 3.2 compares above 1.11.
            Assert.True(BeldeRixVersion.From("3.2").MajorMinorVersionValue > BeldeRixVersions.V1_11.MajorMinorVersionValue);
            // Converting the value back and formatting it gives "3.2" again, so neither part is
            // lost.
            Assert.Equal("3.2", BeldeRixVersion.FromMajorMinorVersionValue(BeldeRixVersion.From(3, 2).MajorMinorVersionValue).ToMajorMinor());
        }

        [Fact]
        public void RefreshNonceCountsPerConversationAndRestartsAfterRemove()
        {
            // GetCurrent is null until GetNext is first called; GetNext starts at 1 and counts
            // separately for each conversation id (7 reaches 2 while 8 is at 1).
            var tracker = new ConversationRefreshNonceTracker();
            Assert.Null(tracker.GetCurrent(7));
            Assert.Equal(1, tracker.GetNext(7));
            Assert.Equal(2, tracker.GetNext(7));
            Assert.Equal(1, tracker.GetNext(8));
            Assert.Equal(2, tracker.GetCurrent(7));
            // Remove returns true for a tracked id, and afterwards that id's count starts over at
            // 1.
            Assert.True(tracker.Remove(7));
            Assert.Null(tracker.GetCurrent(7));
            Assert.Equal(1, tracker.GetNext(7));
        }

        [Fact]
        public void SearchPolicyGateSuspendsAfterTheGraceMessagesUntilConsumed()
        {
            var gate = new SearchPolicyGate();
            // Starting with an active match for conversation 5, the first five incoming messages
            // after the match return false; the sixth returns true and shows the notification.
            gate.BeginWithActiveMatch(5, 42);
            for (int i = 0; i < 5; i++)
            {
                Assert.False(gate.RegisterPostMatchIncoming());
            }
            Assert.True(gate.RegisterPostMatchIncoming());
            Assert.True(gate.IsNotificationVisible);
            // Consuming the notification ends the gate, so it is no longer active and conversation
            // 5 is no longer tracked.
            Assert.True(gate.TryConsumeNotification());
            Assert.False(gate.IsActive);
            Assert.False(gate.IsConversationTracked(5));
        }

        [Fact]
        public void SearchPolicyGatePendingCountShowsEveryTenthAndKeepsFirstMatch()
        {
            var gate = new SearchPolicyGate();
            gate.BeginSearch(5, MessageType.Sms, 900);
            // After nine pending messages the UI count still reads 1, and the tenth message lifts
            // it to 10.
            for (int i = 0; i < 9; i++)
            {
                gate.RegisterPendingIncoming();
            }
            Assert.Equal(1, gate.PendingMessageUiCount);
            gate.RegisterPendingIncoming();
            Assert.Equal(10, gate.PendingMessageUiCount);

            // A target must match conversation, message type and id together, so the same id as
            // MMS is not the target.
            Assert.True(gate.IsTargetMessage(5, MessageType.Sms, 900));
            Assert.False(gate.IsTargetMessage(5, MessageType.Mms, 900));
            // With IsLastInBatch at 0, ShouldFireMatchEvent stays false even after a match;
            // setting it to 1 makes it true.
            gate.IsLastInBatch = 0;
            gate.OnTargetMatched(11);
            // A second match does not replace the first repository id, 11.
            gate.OnTargetMatched(12);
            Assert.Equal(11u, gate.MatchedMessageRepositoryId);
            Assert.False(gate.ShouldFireMatchEvent());
            gate.IsLastInBatch = 1;
            Assert.True(gate.ShouldFireMatchEvent());
        }

        [Fact]
        public void ComparersOrderMessagesOldestFirstAndConversationsNewestFirst()
        {
            var now = new DateTime(2026, 1, 2, 3, 4, 5);
            var later = new ConversationMessageItemViewModel { MessageDateTime = now.AddMinutes(1), RepositoryId = 1 };
            var sameTimeId9 = new ConversationMessageItemViewModel { MessageDateTime = now, RepositoryId = 9 };
            var sameTimeId7 = new ConversationMessageItemViewModel { MessageDateTime = now, RepositoryId = 7 };
            // In the ascending comparer, equal times are ordered by RepositoryId, a null id before
            // any id and 7 before 9, with the later time last.
            var sameTimeLocal = new ConversationMessageItemViewModel { MessageDateTime = now, RepositoryId = null };
            var messages = new List<ConversationMessageItemViewModel> { later, sameTimeId9, sameTimeId7, sameTimeLocal };
            var messageComparer = new ConversationMessageItemByDateAscComparer();
            messages.Sort(messageComparer.Compare);
            Assert.Equal(new[] { sameTimeLocal, sameTimeId7, sameTimeId9, later }, messages);
            messages.Sort(new ConversationMessageItemByDateDescComparer().Compare);
            Assert.Same(later, messages[0]);
            // Compare takes objects, and a second argument that is not a message makes it throw
            // ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => messageComparer.Compare(later, "not a message"));

            var older = new ConversationListItemViewModel { LastMessageDateTime = now };
            var newer = new ConversationListItemViewModel { LastMessageDateTime = now.AddDays(1) };
            var conversations = new List<ConversationListItemViewModel> { older, newer };
            // Conversations sort by last message time, newest first.
            conversations.Sort(new ConversationListItemByDateDescComparer().Compare);
            Assert.Equal(new[] { newer, older }, conversations);
        }

        [Fact]
        public void AttachmentsOpenUnderTheirTypesExtensionAndSmilSourcesAreReadInAnyCase()
        {
            // A received video/mp4 part can be opened by the shell, and its file name takes the
            // .mp4 extension from the MIME type.
            var video = new ConversationMessageItemBinaryViewModel(MessageDirection.Received, false, "video/mp4", new byte[1]);
            Assert.True(video.OpenByShellEnabled);
            Assert.EndsWith(".mp4", video.FileName);
            // Sources come back in document order from both img and text elements, whether the
            // attribute is written SRC or src.
            Assert.Equal(new[] { "a.jpg", "b.txt" }, SmilParser.GetSmilFiles("<smil><body><par><img SRC=\"a.jpg\"/><text src=\"b.txt\"/></par></body></smil>"));
        }

        [Fact]
        public async Task SearchLoadsEachPageOnceAndARefreshKeepsMoreResults()
        {
            var repository = new PagedSearchRepository();
            var provider = new CachedMessageSearchDataViewModelProvider(repository);
            // The first search reads offset 0. The first load-more asks for offset 50, not 1, so
            // paging advances by 50 rather than by the one row returned, and it then blocks in the
            // stub.
            await provider.ExecuteGlobalSearchAsync(1, "harbour");
            var loading = provider.LoadMoreGlobalSearchAsync(1, "harbour");
            // This second load-more is issued while the first is still waiting, and it must
            // neither fetch another page nor wait, so only offsets 0 and 50 are recorded.
            await provider.LoadMoreGlobalSearchAsync(1, "harbour");
            // Release is set only after the second call has returned, which shows that it did not
            // wait for the pending page.
            repository.Release.Set();
            await loading;
            Assert.Equal(new[] { 0, 50 }, repository.Offsets);
            Assert.Equal(2, provider.GlobalSearchViewModel.Items.Count);

            // The conversation search gets two rows with more to come.
            await provider.ExecuteConversationSearchAsync(1, 5, "harbour");
            // Message 1 no longer matches after it changed; the unseen matches are still there.
            await provider.RefreshConversationSearchForMessages(1, 5, "harbour", new uint[] { 1 });
            Assert.Single(provider.ConversationSearchViewModel.Results);
            Assert.True(provider.ConversationSearchViewModel.HasMoreResults);
        }

        // Every page has one row and more to come; a page after the first waits for Release (at most 5 s).
        private class PagedSearchRepository : ICachedMessageSearchRepository
        {
            /// <summary>
            /// Each add to Offsets takes a lock because pages can be requested while another
            /// request is still blocked.
            /// </summary>
            public readonly List<int> Offsets = new List<int>();
            public readonly ManualResetEventSlim Release = new ManualResetEventSlim();

            /// <summary>
            /// Row reuses the message id as the conversation id and dates each row one day later
            /// per id, so rows have distinct dates.
            /// </summary>
            private static CachedMessageSearchResult Row(long messageId) => new CachedMessageSearchResult
                { ResultType = SearchResultType.Message, ConversationRepositoryId = (uint)messageId, MessageRepositoryId = messageId, Date = new DateTime(2026, 1, 1).AddDays(messageId) };

            public SearchResultsPage<CachedMessageSearchResult> SearchAllCachedPage(uint registeredDeviceId, string query, int limit, int offset = 0)
            {
                lock (Offsets) Offsets.Add(offset);
                // The five-second bound keeps a never-released page from hanging the run.
                if (offset > 0) Release.Wait(TimeSpan.FromSeconds(5));
                return new SearchResultsPage<CachedMessageSearchResult> { Results = new[] { Row(offset + 1) }, HasMoreResults = true };
            }

            public SearchResultsPage<CachedMessageSearchResult> SearchConversationPage(uint registeredDeviceId, uint conversationRepositoryId, string query, int limit, int offset = 0) =>
                new SearchResultsPage<CachedMessageSearchResult> { Results = new[] { Row(1), Row(2) }, HasMoreResults = true };

            public IEnumerable<CachedMessageSearchResult> SearchConversationMessages(uint registeredDeviceId, uint conversationRepositoryId, string query, IReadOnlyCollection<uint> messageRepositoryIds) =>
                Array.Empty<CachedMessageSearchResult>();

            /// <summary>
            /// Calls the provider is not expected to make here throw NotSupportedException, so any
            /// use of them fails the test.
            /// </summary>
            public IEnumerable<CachedMessageSearchResult> SearchAllCached(uint registeredDeviceId, string query, int limit, int offset = 0) => throw new NotSupportedException();
            public IEnumerable<CachedMessageSearchResult> SearchConversation(uint registeredDeviceId, uint conversationRepositoryId, string query, int limit, int offset = 0) => throw new NotSupportedException();
            public SearchResultsPage<CachedMessageSearchResult> SearchConversationMessagesPage(uint registeredDeviceId, uint conversationRepositoryId, string query, IReadOnlyCollection<uint> messageRepositoryIds) => throw new NotSupportedException();
        }
    }
}
