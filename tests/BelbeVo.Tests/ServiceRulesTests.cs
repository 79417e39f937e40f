using System;
using System.Collections.Generic;
using BelbeVo.Components.Data.Collections;
using BelbeVo.Components.Data.Messaging;
using BelbeVo.Components.Data.Provider;
using BelbeVo.Components.Service;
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
            var v1_10 = BeldeRixVersion.From("1.10.4");
            Assert.True(BeldeRixCompatibility.IsCompatible(v1_10, BeldeRixCompatibility.CompatibilityFeature.ScheduleMessages));
            Assert.False(BeldeRixCompatibility.IsCompatible(v1_10, BeldeRixCompatibility.CompatibilityFeature.RemoteConversationSearch));
            Assert.False(BeldeRixCompatibility.IsCompatible(BeldeRixVersion.From(1, 6), BeldeRixCompatibility.CompatibilityFeature.PhoneContactsAndGroups));
            // A major version of 3 or more must not wrap around and look older than 1.11.
            Assert.True(BeldeRixCompatibility.IsCompatible(BeldeRixVersion.From(3, 2), BeldeRixCompatibility.CompatibilityFeature.RemoteConversationSearch));
        }

        [Fact]
        public void RefreshNonceCountsPerConversationAndRestartsAfterRemove()
        {
            var tracker = new ConversationRefreshNonceTracker();
            Assert.Null(tracker.GetCurrent(7));
            Assert.Equal(1, tracker.GetNext(7));
            Assert.Equal(2, tracker.GetNext(7));
            Assert.Equal(1, tracker.GetNext(8));
            Assert.Equal(2, tracker.GetCurrent(7));
            Assert.True(tracker.Remove(7));
            Assert.Null(tracker.GetCurrent(7));
            Assert.Equal(1, tracker.GetNext(7));
        }

        [Fact]
        public void SearchPolicyGateSuspendsAfterTheGraceMessagesUntilConsumed()
        {
            var gate = new SearchPolicyGate();
            gate.BeginWithActiveMatch(5, 42);
            for (int i = 0; i < 5; i++)
            {
                Assert.False(gate.RegisterPostMatchIncoming());
            }
            Assert.True(gate.RegisterPostMatchIncoming());
            Assert.True(gate.IsNotificationVisible);
            Assert.True(gate.TryConsumeNotification());
            Assert.False(gate.IsActive);
            Assert.False(gate.IsConversationTracked(5));
        }

        [Fact]
        public void SearchPolicyGatePendingCountShowsEveryTenthAndKeepsFirstMatch()
        {
            var gate = new SearchPolicyGate();
            gate.BeginSearch(5, MessageType.Sms, 900);
            for (int i = 0; i < 9; i++)
            {
                gate.RegisterPendingIncoming();
            }
            Assert.Equal(1, gate.PendingMessageUiCount);
            gate.RegisterPendingIncoming();
            Assert.Equal(10, gate.PendingMessageUiCount);

            Assert.True(gate.IsTargetMessage(5, MessageType.Sms, 900));
            Assert.False(gate.IsTargetMessage(5, MessageType.Mms, 900));
            gate.IsLastInBatch = 0;
            gate.OnTargetMatched(11);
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
            var sameTimeLocal = new ConversationMessageItemViewModel { MessageDateTime = now, RepositoryId = null };
            var messages = new List<ConversationMessageItemViewModel> { later, sameTimeId9, sameTimeId7, sameTimeLocal };
            var messageComparer = new ConversationMessageItemByDateAscComparer();
            messages.Sort(messageComparer.Compare);
            Assert.Equal(new[] { sameTimeLocal, sameTimeId7, sameTimeId9, later }, messages);
            Assert.Throws<ArgumentNullException>(() => messageComparer.Compare(later, "not a message"));

            var older = new ConversationListItemViewModel { LastMessageDateTime = now };
            var newer = new ConversationListItemViewModel { LastMessageDateTime = now.AddDays(1) };
            var conversations = new List<ConversationListItemViewModel> { older, newer };
            conversations.Sort(new ConversationListItemByDateDescComparer().Compare);
            Assert.Equal(new[] { newer, older }, conversations);
        }
    }
}
