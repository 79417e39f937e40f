/*
 * Turns messages from the phone into stored rows and into item view models for the open
 * conversation. AddOrUpdateItem writes a row under _messageLock. ShowStoredMessage then decides
 * under ConversationStateSyncRoot whether the row belongs to the view, and the search policy gate
 * may hold back new messages after a conversation was opened at a search match. The InitAs methods
 * first set the view's identity under ConversationStateSyncRoot, then clear and refill the items
 * from storage. CreateItem builds each item from an entity alone, using the provider's colour
 * properties and the view model's conversation colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BelbeVo.Components.Data.Collections;
using BelbeVo.Components.Data.Entities;
using BelbeVo.Components.Data.Messaging;
using BelbeVo.Components.Data.Repository.Interfaces;
using BelbeVo.Components.Data.Search;
using BelbeVo.Components.Service;
using BelbeVo.Components.Wpf;
using BelbeVo.Components.Wpf.Controls.FormattedTextBlock;
using BelbeVo.Extensions;
using BelbeVo.UI.Controls.Conversations;
using BelbeVo.UI.Controls.Conversations.ViewModel;
using LogLib;

namespace BelbeVo.Components.Data.Provider;

/// <summary>
/// Stores the messages the phone sends and keeps the open conversation's view model in step with
/// them. Only messages of the open conversation reach the view; every message is stored.
/// </summary>
public class ConversationMessagesDataViewModelProvider : ViewModelBase {
    private const string Tag = "ConvMsgsDataModelProvider";

    /// <summary>
    /// Messages shown when a conversation is opened without a target message.
    /// </summary>
    private const int InitMessageCount = 25;

    private readonly ISmsMmsConversationsRepository _conversationsRepository;
    private readonly ISmsMmsMessagesRepository _messagesRepository;
    private readonly BeldeRixService _beldeRixService;
    /// <summary>
    /// Its Reset, BeginWithActiveMatch, IsLastInBatch and RegisterPostMatchIncoming calls are all
    /// made inside ConversationStateSyncRoot.
    /// </summary>
    private readonly SearchPolicyGate _searchPolicyGate = new();
    /// <summary>
    /// Used through Comparer.Create to sort the shown items; the first element is taken as the
    /// oldest and the last as the newest.
    /// </summary>
    private readonly ConversationMessageItemByDateAscComparer _itemComparer = new();

    /// <summary>
    /// Makes the lookup and the write of one message a single step, so a message that arrives twice
    /// is stored once.
    /// </summary>
    private readonly object _messageLock = new();

    private SearchPolicyGateBannerState _searchPolicyGateBannerState;
    private int _searchPolicyGatePendingMessageUiCount;

    public ConversationMessagesDataViewModelProvider(ISmsMmsConversationsRepository conversationsRepository,
        ISmsMmsMessagesRepository messagesRepository, BeldeRixService beldeRixService) {
        _conversationsRepository = conversationsRepository;
        _messagesRepository = messagesRepository;
        _beldeRixService = beldeRixService;
    }

    /// <summary>
    /// Created once and never replaced; opening another conversation changes its fields and items.
    /// </summary>
    public ConversationMessagesViewModel ViewModel { get; } = new();

    /// <summary>
    /// Guards the identity of the open conversation (its ids and addresses) while it is read and
    /// changed from several threads.
    /// </summary>
    public object ConversationStateSyncRoot { get; } = new();

    /// <summary>
    /// CreateItem copies these strings into each new item, so changing them later leaves items
    /// already shown as they are.
    /// </summary>
    public string SpeechBubbleReceivedBackgroundRgb { get; set; }
    public string SpeechBubbleReceivedForegroundRgb { get; set; }
    public string SpeechBubbleSentBackgroundRgb { get; set; }
    public string SpeechBubbleSentForegroundRgb { get; set; }
    public string HyperlinkForegroundRgb { get; set; }
    public string BadgeForegroundRgb { get; set; }

    /// <summary>
    /// Received messages take the conversation's colour instead of the received bubble colour.
    /// </summary>
    public bool SpeechBubbleUseConversationBackground { get; set; }

    /// <summary>
    /// Handed to every text part view model that CreateItem builds.
    /// </summary>
    public IFormattedTextBlockParser FormattedTextBlockParser { get; set; }

    /// <summary>
    /// Raises PropertyChanged only on a real change; it is set after the lock is released, once the
    /// decision has been made under it.
    /// </summary>
    public SearchPolicyGateBannerState SearchPolicyGateBannerState {
        get => _searchPolicyGateBannerState;
        private set {
            if (value == _searchPolicyGateBannerState) return;
            _searchPolicyGateBannerState = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Mirrors the gate's PendingMessageUiCount and is refreshed only when ShowStoredMessage holds
    /// a message back.
    /// </summary>
    public int SearchPolicyGatePendingMessageUiCount {
        get => _searchPolicyGatePendingMessageUiCount;
        private set {
            if (value == _searchPolicyGatePendingMessageUiCount) return;
            _searchPolicyGatePendingMessageUiCount = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Read through the current connection on each access; the open and store methods copy it into
    /// a local once, so a whole operation uses one value.
    /// </summary>
    private uint RegisteredDeviceId => _beldeRixService.CommunicationService.ConnectedRemoteDeviceInfo.RegisteredDeviceId;

    /// <summary>
    /// With both ids null, ShowStoredMessage binds no message to the view and shows none, because
    /// RepositoryConversationId never matches a row.
    /// </summary>
    public void InitAsNoConversation() {
        lock (ConversationStateSyncRoot) {
            _searchPolicyGate.Reset();
            ViewModel.AndroidConversationId = null;
            ViewModel.RepositoryConversationId = null;
            ViewModel.Addresses = null;
            ViewModel.TargetMessageRepositoryId = null;
        }

        SearchPolicyGateBannerState = SearchPolicyGateBannerState.Hidden;
        ViewModel.Items.ClearOnUiThread();
    }

    /// <summary>
    /// Opens a stored conversation. With a target message a window of olderCount and newerCount
    /// messages around it is shown, otherwise the newest messages. Reopening the open conversation
    /// without a target keeps what is shown unless forceReload is set.
    /// </summary>
    public async Task InitAsConversationByAndroidConversationId(long androidConversationId, string conversationColorRgb,
        long? targetMessageRepositoryId = null, int olderCount = 0, int newerCount = 0, bool forceReload = false) {
        // Example: reopening conversation 42 from the list with no target returns here and keeps
        // the shown items; a search hit, which has a target, always reloads.
        if (!forceReload && targetMessageRepositoryId == null && ViewModel.AndroidConversationId == androidConversationId) {
            return;
        }

        // Without a connection the view is emptied and nothing is loaded.
        if (!_beldeRixService.IsRemoteDeviceConnected) {
            InitAsNoConversation();
            return;
        }

        uint registeredDeviceId = RegisteredDeviceId;
        // The lookup runs on a worker thread. A null entity means the conversation is not stored,
        // and the view then opens empty with RepositoryConversationId null.
        SmsMmsConversationEntity entity = await Task.Run(() =>
            _conversationsRepository.GetByRegisteredDeviceAndAndroidConversationId(registeredDeviceId, androidConversationId));

        uint? target = null;
        lock (ConversationStateSyncRoot) {
            // A target counts only when the conversation is stored. In that case the gate starts
            // tracking this conversation from the match; otherwise any earlier tracking is
            // dropped.
            if (entity != null && targetMessageRepositoryId != null) {
                target = (uint)targetMessageRepositoryId.Value;
                _searchPolicyGate.BeginWithActiveMatch(androidConversationId, target.Value);
            } else {
                _searchPolicyGate.Reset();
            }

            ViewModel.AndroidConversationId = androidConversationId;
            ViewModel.RepositoryConversationId = entity?.Id;
            // An unknown conversation gets an empty array, not null.
            ViewModel.Addresses = ToRecipientAddresses(entity);
            ViewModel.ConversationColorRgb = conversationColorRgb;
            ViewModel.TargetMessageRepositoryId = target;
        }

        SearchPolicyGateBannerState = SearchPolicyGateBannerState.Hidden;
        // Runs after the lock is released, so arriving messages are not blocked while rows load.
        await ShowMessagesAsync(entity?.Id, target, olderCount, newerCount);
    }

    /// <summary>
    /// Opens the one-number conversation with this number, or starts a new one (Android id -1)
    /// that is stored once its first message is sent.
    /// </summary>
    public async Task InitOrStartNewConversationByPhoneNumber(string phoneNumber, string displayName, string conversationColorRgb) {
        if (!_beldeRixService.IsRemoteDeviceConnected) {
            InitAsNoConversation();
            return;
        }

        // Runs the address match on a worker thread with the SingleAddressConversations lookup
        // type.
        SmsMmsConversationEntity entity = await Task.Run(() => _beldeRixService.GetSmsMmsConversationEntityByAddressMatch(
            new[] { phoneNumber }, GetConversationByAddressMatchLookupType.SingleAddressConversations));

        // A stored conversation that the phone has numbered is opened the normal way; forceReload
        // makes it reload even when it is already open.
        if (entity?.AndroidConversationId != null) {
            await InitAsConversationByAndroidConversationId(entity.AndroidConversationId.Value, conversationColorRgb, forceReload: true);
            return;
        }

        // Otherwise the view shows a conversation the phone does not have yet.
        // RepositoryConversationId is the id of a stored row without an Android id when one
        // matched, or null.
        lock (ConversationStateSyncRoot) {
            _searchPolicyGate.Reset();
            // -1 marks the new conversation; ShowStoredMessage gives it a repository id once the
            // first message sent from here is stored.
            ViewModel.AndroidConversationId = -1;
            ViewModel.RepositoryConversationId = entity?.Id;
            ViewModel.Addresses = new[] { new RecipientAddress { Address = phoneNumber, DisplayName = displayName } };
            ViewModel.ConversationColorRgb = conversationColorRgb;
            ViewModel.TargetMessageRepositoryId = null;
        }

        SearchPolicyGateBannerState = SearchPolicyGateBannerState.Hidden;
        await ShowMessagesAsync(entity?.Id, null, 0, 0);
    }

    /// <summary>
    /// Empties the open conversation and deletes its stored messages, so a refresh from the phone
    /// brings them all again.
    /// </summary>
    public void RemoveAll() {
        // Captured before the items are cleared; with no stored conversation open, only the view
        // is emptied.
        uint? repositoryConversationId = ViewModel.RepositoryConversationId;
        ViewModel.Items.ClearOnUiThread();

        if (repositoryConversationId != null) {
            // Taken under _messageLock so the deletion does not interleave with AddOrUpdateItem
            // storing a message.
            lock (_messageLock) {
                _messagesRepository.RemoveAllForSmsMmsConversationId(repositoryConversationId.Value);
            }
        }
    }

    /// <summary>
    /// Empties the view of the open conversation only; the stored messages stay.
    /// </summary>
    public void DebugClearConversation() {
        ViewModel.Items.ClearOnUiThread();
    }

    /// <summary>
    /// Deletes the message and takes it out of the open conversation. Returns its repository id
    /// when it was shown, otherwise null.
    /// </summary>
    public uint? RemoveItem(long androidConversationId, long androidMessageId) {
        // The row is looked up by the connected device's id, so it is deleted only while
        // connected; the view is updated either way.
        if (_beldeRixService.IsRemoteDeviceConnected) {
            lock (_messageLock) {
                SmsMmsMessageEntity entity = _messagesRepository.GetConversationMessageByRegisteredDeviceIdAndConversationIdAndMessageId(
                    RegisteredDeviceId, androidConversationId, androidMessageId);

                if (entity != null) {
                    _messagesRepository.Remove(entity);
                }
            }
        }

        // A message of another conversation may be deleted, but there is no shown item to remove.
        if (ViewModel.AndroidConversationId != androidConversationId) {
            return null;
        }

        // Matched by Android id, so a message still on its way (null id) is never found here.
        ConversationMessageItemViewModel item = ViewModel.Items.FirstOrDefault(x => x.AndroidMessageId == androidMessageId);

        if (item == null) {
            return null;
        }

        ViewModel.Items.RemoveOnUiThread(item);
        return item.RepositoryId;
    }

    /// <summary>
    /// Stores the message (found again by its Android id, or a message sent from here by its text)
    /// and shows it when it belongs to the open conversation. Returns its repository id, or 0 when
    /// its conversation is not stored.
    /// </summary>
    public uint AddOrUpdateItem(MessageData messageData, DataObjectSyncStyle syncStyle, DataObjectRelativePosition position,
        uint? repositoryConversationId, ConversationMessagesBatchMetadata batchMetadata) {
        uint registeredDeviceId = RegisteredDeviceId;
        SmsMmsMessageEntity entity;
        bool isNew;

        lock (_messageLock) {
            // A given repository conversation id means the message was sent from here, and
            // ShowStoredMessage reads it that way; otherwise the conversation is found by the
            // phone's conversation id.
            uint? conversationId = repositoryConversationId;

            if (conversationId == null && messageData.ConversationId != null) {
                conversationId = _conversationsRepository.GetByRegisteredDeviceAndAndroidConversationId(
                    registeredDeviceId, messageData.ConversationId.Value)?.Id;
            }

            if (conversationId == null) {
                Log.W(Tag, $"AddOrUpdateItem: conversation not stored, message dropped (aConvId={messageData.ConversationId}, aMsgId={messageData.Id})");
                return 0;
            }

            // The existing row is looked up first. An update takes over only its Id and sync flag;
            // every other column comes from messageData.
            SmsMmsMessageEntity existing = FindStoredMessage(registeredDeviceId, messageData);
            entity = ToEntity(messageData, conversationId.Value, syncStyle == DataObjectSyncStyle.IncrementalSync);
            isNew = existing == null;

            if (isNew) {
                // MMS rows are written together with their parts.
                entity.Id = messageData is MmsMessageData
                    ? _messagesRepository.AddMmsWithParts(entity)
                    : _messagesRepository.Add(entity);
            } else {
                entity.Id = existing.Id;
                // Example: a row stored by an incremental sync (flag true) and then updated by a
                // random update (false) stays true; this method never clears the flag.
                entity.IncrementalSyncFlag |= existing.IncrementalSyncFlag;
                _messagesRepository.Update(entity);
            }
        }

        // Runs outside _messageLock; storing and showing are separate steps, and the show step
        // takes ConversationStateSyncRoot instead.
        ShowStoredMessage(entity, messageData.ConversationId, repositoryConversationId != null, isNew, position, batchMetadata);
        return entity.Id;
    }

    /// <summary>
    /// Keeps the newest maxItemsCount messages once more than maxItemsCount + threshold are shown.
    /// A window opened around a target message is left as it is.
    /// </summary>
    public void ConversationItemsCleanup(int maxItemsCount, int threshold) {
        // Example: with maxItemsCount 100 and threshold 20, nothing happens up to 120 items; at
        // 121 items the 21 oldest are removed, leaving 100.
        if (ViewModel.TargetMessageRepositoryId != null || ViewModel.Items.Count <= maxItemsCount + threshold) {
            return;
        }

        // Sorting with the item comparer makes Take pick the oldest items; ToList fixes the set
        // before Items is changed.
        var oldest = ViewModel.Items.OrderBy(x => x, Comparer<ConversationMessageItemViewModel>.Create(_itemComparer.Compare))
            .Take(ViewModel.Items.Count - maxItemsCount).ToList();

        foreach (ConversationMessageItemViewModel item in oldest) {
            ViewModel.Items.RemoveOnUiThread(item);
        }
    }

    /// <summary>
    /// Shows up to count stored messages older than the oldest one shown (scrolling up). Returns
    /// how many were added.
    /// </summary>
    public int LoadOlderMessages(int count) {
        uint? conversationId = ViewModel.RepositoryConversationId;
        // The date and repository id of the oldest shown item are passed to the repository as the
        // point to read back from.
        ConversationMessageItemViewModel oldest = ViewModel.Items.OrderBy(x => x, Comparer<ConversationMessageItemViewModel>.Create(_itemComparer.Compare)).FirstOrDefault();

        if (conversationId == null || oldest == null) {
            return 0;
        }

        var entities = _messagesRepository.GetOlderThanByConversationIdAndCountOrderByDateDesc(
            conversationId.Value, (uint)count, oldest.MessageDateTime, oldest.RepositoryId).ToList();
        // Set before AddItems so the scroll behaviour is in place when the new items arrive.
        ViewModel.ScrollBehaviour = ScrollViewerOnScrollBehaviour.ScrollToExtentHeightChange;
        // AddItems skips rows already shown, so the return counts the rows read, which can be more
        // than the rows added.
        AddItems(entities);
        return entities.Count;
    }

    /// <summary>
    /// Shows up to count stored messages newer than the newest one shown, for a window opened
    /// around a target message (scrolling down). Returns how many were added.
    /// </summary>
    public int LoadNewerMessages(int count) {
        uint? conversationId = ViewModel.RepositoryConversationId;
        // The newest shown item, the last one by the comparer, is the point to read forward from.
        ConversationMessageItemViewModel newest = ViewModel.Items.OrderBy(x => x, Comparer<ConversationMessageItemViewModel>.Create(_itemComparer.Compare)).LastOrDefault();

        if (conversationId == null || newest == null) {
            return 0;
        }

        var entities = _messagesRepository.GetNewerThanByConversationIdAndCountOrderByDateAsc(
            conversationId.Value, (uint)count, newest.MessageDateTime, newest.RepositoryId).ToList();
        ViewModel.ScrollBehaviour = ScrollViewerOnScrollBehaviour.DoNothing;
        AddItems(entities);
        return entities.Count;
    }

    private async Task ShowMessagesAsync(uint? repositoryConversationId, uint? targetMessageRepositoryId, int olderCount, int newerCount) {
        // With no stored conversation the view is just emptied; otherwise the loading runs on a
        // worker thread.
        List<SmsMmsMessageEntity> entities = repositoryConversationId == null
            ? new List<SmsMmsMessageEntity>()
            : await Task.Run(() => LoadMessages(repositoryConversationId.Value, targetMessageRepositoryId, olderCount, newerCount));

        // A normal open scrolls to the newest message; with a target the scroll position is left
        // alone.
        ViewModel.ScrollBehaviour = targetMessageRepositoryId == null
            ? ScrollViewerOnScrollBehaviour.ScrollToBottom
            : ScrollViewerOnScrollBehaviour.DoNothing;
        // The items are cleared only after loading finishes, so the old items stay until the new
        // rows are ready.
        ViewModel.Items.ClearOnUiThread();
        AddItems(entities);
    }

    private List<SmsMmsMessageEntity> LoadMessages(uint repositoryConversationId, uint? targetMessageRepositoryId, int olderCount, int newerCount) {
        SmsMmsMessageEntity target = targetMessageRepositoryId == null
            ? null
            : _messagesRepository.GetByIdWithMmsParts(targetMessageRepositoryId.Value);

        // A target that is missing or belongs to another conversation falls back to the newest
        // InitMessageCount (25) messages.
        if (target == null || target.SmsMmsConversationId != repositoryConversationId) {
            return _messagesRepository.GetLatestMessagesByConversationIdAndCount(repositoryConversationId, InitMessageCount).ToList();
        }

        // Example: olderCount 10 and newerCount 5 give at most 16 rows: up to 10 older ones, the
        // target, then up to 5 newer ones.
        var messages = _messagesRepository.GetOlderThanByConversationIdAndCountOrderByDateDesc(
            repositoryConversationId, (uint)olderCount, target.Date, target.Id).ToList();
        // The target was loaded with its MMS parts, so CreateItem can show it directly.
        messages.Add(target);
        messages.AddRange(_messagesRepository.GetNewerThanByConversationIdAndCountOrderByDateAsc(
            repositoryConversationId, (uint)newerCount, target.Date, target.Id));
        return messages;
    }

    private void AddItems(IEnumerable<SmsMmsMessageEntity> entities) {
        foreach (SmsMmsMessageEntity entity in entities) {
            // Skips rows whose repository id is already shown, so overlapping loads do not add an
            // item twice.
            if (ViewModel.Items.All(x => x.RepositoryId != entity.Id)) {
                ViewModel.Items.AddOnUiThread(CreateItem(entity));
            }
        }
    }

    /// <summary>
    /// Shows a stored message when it belongs to the open conversation. A message sent from here
    /// gives a new conversation (Android id -1) its repository id. Once a search target is matched,
    /// new messages past the grace count are held back and the banner says so.
    /// </summary>
    private void ShowStoredMessage(SmsMmsMessageEntity entity, long? androidConversationId, bool sentFromHere, bool isNew,
        DataObjectRelativePosition position, ConversationMessagesBatchMetadata batchMetadata) {
        bool suspended = false;

        lock (ConversationStateSyncRoot) {
            // Binds a conversation opened without a stored row to the row this message was stored
            // in. That happens for a new conversation (Android id -1) with a message sent from
            // here, or when the Android conversation ids match.
            if (ViewModel.RepositoryConversationId == null &&
                ((sentFromHere && ViewModel.AndroidConversationId == -1) ||
                 (androidConversationId != null && ViewModel.AndroidConversationId == androidConversationId))) {
                // Example: the first SMS typed into a new conversation is stored in repository
                // conversation 12; the view takes 12, and later messages of 12 are shown.
                ViewModel.RepositoryConversationId = entity.SmsMmsConversationId;
            }

            // Messages of any other conversation stay stored but are not shown.
            if (ViewModel.RepositoryConversationId != entity.SmsMmsConversationId) {
                return;
            }

            // Only a new message that arrives as the latest message of a tracked conversation goes
            // through the gate; updates and older pages are shown as usual.
            if (isNew && position == DataObjectRelativePosition.LastMessage && androidConversationId != null &&
                _searchPolicyGate.IsConversationTracked(androidConversationId.Value)) {
                // A missing batchMetadata reaches the gate as -1.
                _searchPolicyGate.IsLastInBatch = batchMetadata?.IsLastInBatch ?? -1;
                // The gate decides whether this message is held back instead of shown.
                suspended = _searchPolicyGate.RegisterPostMatchIncoming();
            }
        }

        if (suspended) {
            SearchPolicyGatePendingMessageUiCount = _searchPolicyGate.PendingMessageUiCount;
            // NewMessagesFinished once the batch has ended and its IsLastInBatch is not 0,
            // otherwise NewMessagesPending.
            SearchPolicyGateBannerState = batchMetadata?.IsBatchEnd == true && batchMetadata.IsLastInBatch != 0
                ? SearchPolicyGateBannerState.NewMessagesFinished
                : SearchPolicyGateBannerState.NewMessagesPending;
            // A held-back message stays in storage only and is not added to the items.
            return;
        }

        ConversationMessageItemViewModel shown = ViewModel.Items.FirstOrDefault(x => x.RepositoryId == entity.Id);

        // An item already shown for this row is removed and added again, so an updated row
        // replaces its old item.
        if (shown != null) {
            ViewModel.Items.RemoveOnUiThread(shown);
        }

        // An entity built from MessageData already has its parts; for an MMS without parts the row
        // is reloaded, and the entity is kept if no row is found.
        if (entity.MessageType == MessageType.Mms && (entity.MmsParts == null || entity.MmsParts.Count == 0)) {
            entity = _messagesRepository.GetByIdWithMmsParts(entity.Id) ?? entity;
        }

        ViewModel.ScrollBehaviour = position == DataObjectRelativePosition.LastMessage
            ? ScrollViewerOnScrollBehaviour.ScrollToBottom
            : ScrollViewerOnScrollBehaviour.ScrollToExtentHeightChange;
        ViewModel.Items.AddOnUiThread(CreateItem(entity));
    }

    /// <summary>
    /// The stored row of a message the phone sends: by its Android id, or for a sent SMS the row
    /// stored here before sending (no Android id yet, same text).
    /// </summary>
    private SmsMmsMessageEntity FindStoredMessage(uint registeredDeviceId, MessageData messageData) {
        // Without both Android ids there is nothing to match on, so the message counts as new.
        if (messageData.Id == null || messageData.ConversationId == null) {
            return null;
        }

        SmsMmsMessageEntity existing = _messagesRepository.GetConversationMessageByRegisteredDeviceIdAndConversationIdAndMessageIdAndMessageType(
            registeredDeviceId, messageData.ConversationId.Value, messageData.MessageType, messageData.Id.Value);

        // The text match applies only to SMS outside the Inbox; a received SMS or any MMS uses the
        // id lookup alone.
        if (existing != null || messageData is not SmsMessageData sms || messageData.MessageFolderType == MessageFolderType.Inbox) {
            return existing;
        }

        // Example: an SMS "ok" stored here before sending has no Android id. When the phone
        // reports it with id 900 in the same conversation, the first such SMS with body "ok" is
        // reused. Two pending SMS with the same text match the first one found.
        return _messagesRepository.GetMessagesWithNullAndroidMessageIdByAndroidConversationId(registeredDeviceId, messageData.ConversationId.Value)
            .FirstOrDefault(x => x.MessageType == MessageType.Sms && x.Body == sms.Body);
    }

    /// <summary>
    /// Id is left unset here; AddOrUpdateItem fills it from the insert or from the existing row.
    /// </summary>
    private static SmsMmsMessageEntity ToEntity(MessageData messageData, uint repositoryConversationId, bool incrementalSync) {
        var entity = new SmsMmsMessageEntity {
            SmsMmsConversationId = repositoryConversationId,
            AndroidMessageId = messageData.Id,
            MessageFolderType = messageData.MessageFolderType,
            MessageType = messageData.MessageType,
            Read = messageData.Read,
            Date = messageData.Date,
            IncrementalSyncFlag = incrementalSync,
            MmsParts = new List<MmsPartEntity>()
        };

        switch (messageData) {
            case SmsMessageData sms:
                entity.Body = sms.Body;
                break;
            case MmsMessageData mms:
                // An MMS row keeps its joined text parts as Body, one per line.
                entity.Body = mms.MmsText;
                foreach (MmsPartData part in mms.MmsParts) {
                    entity.MmsParts.Add(ToEntity(part));
                }
                break;
        }

        return entity;
    }

    private static MmsPartEntity ToEntity(MmsPartData part) {
        var entity = new MmsPartEntity {
            AndroidPartId = part.PartId,
            ContentType = part.ContentType,
            PartName = part.PartName
        };

        switch (part) {
            case MmsSmilPartData smil:
                entity.PartType = MmsPartType.SMIL;
                // SMIL and text are stored as UTF-8 bytes and a null as an empty array; CreateItem
                // decodes text parts back the same way.
                entity.Data = Encoding.UTF8.GetBytes(smil.SmilData ?? "");
                break;
            case MmsTextPartData text:
                entity.PartType = MmsPartType.TEXT;
                entity.Data = Encoding.UTF8.GetBytes(text.Text ?? "");
                break;
            case MmsBinaryPartData binary:
                entity.PartType = MmsPartType.BINARY;
                // A null payload becomes an empty array, so none of the three known part kinds is
                // stored with null Data.
                entity.Data = binary.Data ?? Array.Empty<byte>();
                break;
        }

        return entity;
    }

    private ConversationMessageItemViewModel CreateItem(SmsMmsMessageEntity entity) {
        // Every folder other than Inbox is drawn as sent.
        MessageDirection direction = entity.MessageFolderType == MessageFolderType.Inbox ? MessageDirection.Received : MessageDirection.Sent;
        // When set, the conversation colour replaces the received bubble colour, and the badge
        // foreground becomes the text colour.
        bool useConversationBackground = direction == MessageDirection.Received && SpeechBubbleUseConversationBackground;

        var item = new ConversationMessageItemViewModel {
            RepositoryId = entity.Id,
            AndroidMessageId = entity.AndroidMessageId,
            Direction = direction,
            Status = GetOutgoingMessageStatus(entity, direction),
            MessageDateTime = entity.Date,
            BadgeText = ViewModel.ContactInitials,
            BadgeBackgroundRgb = ViewModel.ConversationColorRgb,
            BadgeForegroundRgb = BadgeForegroundRgb,
            SpeechBubbleBackgroundRgb = direction == MessageDirection.Sent ? SpeechBubbleSentBackgroundRgb
                : useConversationBackground ? ViewModel.ConversationColorRgb : SpeechBubbleReceivedBackgroundRgb,
            SpeechBubbleForegroundRgb = direction == MessageDirection.Sent ? SpeechBubbleSentForegroundRgb
                : useConversationBackground ? BadgeForegroundRgb : SpeechBubbleReceivedForegroundRgb,
            HyperlinkForegroundRgb = HyperlinkForegroundRgb
        };

        if (entity.MessageType == MessageType.Sms) {
            // An SMS becomes a single text part holding its Body.
            item.MmsParts.Add(new ConversationMessageItemTextViewModel(direction, useConversationBackground, FormattedTextBlockParser) { Text = entity.Body });
            return item;
        }

        foreach (MmsPartEntity part in entity.MmsParts ?? new List<MmsPartEntity>()) {
            switch (part.PartType) {
                case MmsPartType.SMIL:
                    // SMIL parts hold the layout only and are not shown.
                    break;
                case MmsPartType.TEXT:
                    item.MmsParts.Add(new ConversationMessageItemTextViewModel(direction, useConversationBackground, FormattedTextBlockParser) {
                        Text = Encoding.UTF8.GetString(part.Data ?? Array.Empty<byte>())
                    });
                    break;
                default:
                    // Example: content type "image/jpeg" in any case gives an image part;
                    // "audio/amr" or a null content type gives a generic binary part.
                    item.MmsParts.Add(part.ContentType?.StartsWith("image/", StringComparison.OrdinalIgnoreCase) == true
                        ? new ConversationMessageItemImageViewModel(direction, useConversationBackground, part.ContentType, part.Data, part.PartName)
                        : new ConversationMessageItemBinaryViewModel(direction, useConversationBackground, part.ContentType, part.Data, part.PartName));
                    break;
            }
        }

        return item;
    }

    /// <summary>
    /// A sent message without an Android id is still on its way to the phone.
    /// </summary>
    private static OutgoingMessageStatus GetOutgoingMessageStatus(SmsMmsMessageEntity entity, MessageDirection direction) {
        if (direction == MessageDirection.Received) {
            return OutgoingMessageStatus.None;
        }

        if (entity.AndroidMessageId == null) {
            return OutgoingMessageStatus.Transferring;
        }

        // Example: a sent row with Android id 55 in the Failed folder gives FailedToSend; in the
        // Sent folder, or any folder not listed, it gives Sent.
        return entity.MessageFolderType switch {
            MessageFolderType.Outgoing or MessageFolderType.Queued => OutgoingMessageStatus.Sending,
            MessageFolderType.Failed => OutgoingMessageStatus.FailedToSend,
            MessageFolderType.Draft => OutgoingMessageStatus.LocalDraft,
            _ => OutgoingMessageStatus.Sent
        };
    }

    private static RecipientAddress[] ToRecipientAddresses(SmsMmsConversationEntity entity) {
        // Never returns null: an unknown conversation, or one without loaded addresses, gives an
        // empty array.
        return entity?.Addresses?.Select(x => new RecipientAddress { Address = x.Address, DisplayName = x.DisplayName }).ToArray()
               ?? Array.Empty<RecipientAddress>();
    }
}
