/*
 * Tracks one search for a target message through its states. BeginSearch records the target, and
 * incoming messages are counted while the match is pending. OnTargetMatched stores the repository
 * id, and later messages count toward a grace period that ends in suspension. A suspended gate
 * reports a visible notification, which TryConsumeNotification clears by resetting the whole
 * session; Reactivate and DeactivateSuspension resume a matched session instead.
 */
using System;
using BelbeVo.Components.Data.Messaging;
using LogLib;

namespace BelbeVo.Components.Data.Provider;

public sealed class SearchPolicyGate {
    private const int PostMatchGraceMessageCount = 5;

    private const int PendingMessageUiUpdateInterval = 10;

    private const string LogTag = "SearchPolicyGate";

    private long _androidConversationId;

    private MessageType _messageType;

    private long _androidMessageId;

    private int _pendingMessageCount;

    private int _pendingMessageUiCount;

    public bool IsActive { get; private set; }

    public bool IsMatched { get; private set; }

    public bool IsPendingMatch => IsActive && !IsMatched;

    public bool IsSuspended { get; private set; }

    public bool IsNotificationVisible => IsSuspended;

    public int GraceMessageCount { get; private set; }

    /// <summary>
    /// Holds one of three values: Reset sets it to -1, and only the value 0 holds back
    /// ShouldFireMatchEvent, so -1 and any other value let it fire at once.
    /// </summary>
    public int IsLastInBatch { get; set; } = -1;

    public int PendingMessageCount => _pendingMessageCount;

    public int PendingMessageUiCount => _pendingMessageUiCount;

    public uint? MatchedMessageRepositoryId { get; private set; }

    /// <summary>
    /// Fires only for an active, matched search, and then either when IsLastInBatch is not 0 or
    /// after five post-match messages. With IsLastInBatch at 0, a GraceMessageCount of 4 returns
    /// false and a count of 5 returns true.
    /// </summary>
    public bool ShouldFireMatchEvent() {
        return IsActive && IsMatched &&
               (IsLastInBatch != 0 || GraceMessageCount >= PostMatchGraceMessageCount);
    }

    public void BeginSearch(long androidConversationId, MessageType messageType, long androidMessageId) {
        LogLib.Log.D(LogTag,
            () => $"BeginSearch: convId={androidConversationId}, msgType={messageType}, msgId={androidMessageId}");
        Reset();
        IsActive = true;
        _androidConversationId = androidConversationId;
        _messageType = messageType;
        _androidMessageId = androidMessageId;
    }

    /// <summary>
    /// Starts already matched for an SMS conversation with -1 as the target message id, so the
    /// pending-count phase is skipped.
    /// </summary>
    public void BeginWithActiveMatch(long androidConversationId, uint messageRepositoryId) {
        LogLib.Log.D(LogTag,
            () => $"BeginWithActiveMatch: convId={androidConversationId}, repoId={messageRepositoryId}");
        Reset();
        IsActive = true;
        IsMatched = true;
        MatchedMessageRepositoryId = messageRepositoryId;
        _androidConversationId = androidConversationId;
        _messageType = MessageType.Sms;
        _androidMessageId = -1;
        GraceMessageCount = 0;
        IsSuspended = false;
    }

    public bool IsTargetMessage(long androidConversationId, MessageType messageType, long androidMessageId) {
        return IsActive && _androidConversationId == androidConversationId && _messageType == messageType &&
               _androidMessageId == androidMessageId;
    }

    public bool IsConversationTracked(long androidConversationId) {
        return IsActive && _androidConversationId == androidConversationId;
    }

    public bool TryGetSearchTarget(out long androidConversationId, out MessageType messageType,
        out long androidMessageId) {
        if (!IsActive) {
            androidConversationId = 0;
            messageType = MessageType.Sms;
            androidMessageId = 0;
            return false;
        }

        androidConversationId = _androidConversationId;
        messageType = _messageType;
        androidMessageId = _androidMessageId;
        return true;
    }

    /// <summary>
    /// Only the first match of an active search is recorded; later calls keep the original
    /// repository id.
    /// </summary>
    public void OnTargetMatched(uint messageRepositoryId) {
        if (!IsActive || IsMatched)
            return;

        LogLib.Log.D(LogTag, () => $"OnTargetMatched: repoId={messageRepositoryId}, pendingCount={_pendingMessageCount}");
        IsMatched = true;
        MatchedMessageRepositoryId = messageRepositoryId;
        GraceMessageCount = 0;
    }

    /// <summary>
    /// GraceMessageCount is left unchanged, so a count already above five re-suspends on the next
    /// RegisterPostMatchIncoming: 6 becomes 7 and the gate suspends again.
    /// </summary>
    public void DeactivateSuspension() {
        if (!IsSuspended) {
            return;
        }

        LogLib.Log.D(LogTag,
            () => $"DeactivateSuspension: graceCount={GraceMessageCount}");
        IsSuspended = false;
    }

    /// <summary>
    /// Counts only while a search waits for its match. The UI count follows on the first message
    /// and then on every tenth, so it reads 1 for counts 1 to 9, then 10, 20 and so on.
    /// </summary>
    public void RegisterPendingIncoming() {
        if (!IsActive || !IsPendingMatch)
            return;
        _pendingMessageCount++;
        if (_pendingMessageCount == 1 || _pendingMessageCount % PendingMessageUiUpdateInterval == 0)
            _pendingMessageUiCount = _pendingMessageCount;
    }

    /// <summary>
    /// Returns whether the gate is suspended. The sixth message after a match is the first to
    /// exceed the five-message grace period, and it sets IsSuspended.
    /// </summary>
    public bool RegisterPostMatchIncoming() {
        if (!IsActive || !IsMatched)
            return IsSuspended;

        GraceMessageCount++;
        if (IsSuspended || GraceMessageCount <= PostMatchGraceMessageCount)
            return IsSuspended;

        IsSuspended = true;
        return IsSuspended;
    }

    /// <summary>
    /// Unlike BeginSearch, this does not call Reset, so the message type, target id and matched
    /// repository id stay as they were.
    /// </summary>
    public void Reactivate(long androidConversationId) {
        LogLib.Log.D(LogTag,
            () => $"Reactivate: convId={androidConversationId}, graceCount={GraceMessageCount}");
        _androidConversationId = androidConversationId;
        IsActive = true;
        IsMatched = true;
        GraceMessageCount = 0;
        IsSuspended = false;
    }

    /// <summary>
    /// Leaves the session untouched and returns false unless the gate is suspended.
    /// </summary>
    public bool TryConsumeNotification() {
        if (!IsNotificationVisible)
            return false;

        LogLib.Log.D(LogTag, () => "TryConsumeNotification: banner consumed, resetting session.");
        Reset();
        return true;
    }

    public void SyncPendingUiCount() {
        if (!IsActive || !IsPendingMatch) {
            return;
        }

        _pendingMessageUiCount = _pendingMessageCount;
    }

    public void Reset() {
        LogLib.Log.D(LogTag,
            () => $"Reset: active={IsActive}, matched={IsMatched}, suspended={IsSuspended}");
        IsActive = false;
        IsMatched = false;
        IsSuspended = false;
        GraceMessageCount = 0;
        _pendingMessageCount = 0;
        _pendingMessageUiCount = 0;
        IsLastInBatch = -1;
        MatchedMessageRepositoryId = null;
        _androidConversationId = 0;
        _messageType = MessageType.Sms;
        _androidMessageId = 0;
    }
}

public sealed class SearchPolicyGateEventArgs : EventArgs {
    public SearchPolicyGateEventArgs(uint messageRepositoryId, bool closeOnFire = false) {
        MessageRepositoryId = messageRepositoryId;
        CloseOnFire = closeOnFire;
    }

    public uint MessageRepositoryId { get; }
    public bool CloseOnFire { get; }
}
