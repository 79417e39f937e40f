using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BelbeVo.Components.Data.Entities;
using BelbeVo.Components.Data.Messaging;
using BelbeVo.Components.Data.Repository.Interfaces;
using BelbeVo.Components.Service;
using BelbeVo.Extensions;
using BelbeVo.UI.Controls.Conversations.ViewModel;
using LogLib;

namespace BelbeVo.Components.Data.Provider;

/// <summary>
/// Keeps the stored conversations of the connected device and the on-screen conversation list in
/// step. The list holds the newest conversations; older pages the phone sends are stored only and
/// shown when the list asks for them.
/// </summary>
public class ConversationListDataViewModelProvider {
    private const string Tag = "ConvLstDataModelProvider";

    private readonly ISmsMmsConversationsRepository _conversationsRepository;
    private readonly ISmsMmsCanonicalAddressesRepository _canonicalAddressesRepository;
    private readonly BeldeRixService _beldeRixService;

    /// <summary>
    /// Makes the database lookup and the write of one conversation a single step, so two updates of
    /// the same conversation cannot both insert it.
    /// </summary>
    private readonly object _itemLock = new();

    public ConversationListDataViewModelProvider(ISmsMmsConversationsRepository conversationsRepository,
        ISmsMmsCanonicalAddressesRepository canonicalAddressesRepository, BeldeRixService beldeRixService) {
        _conversationsRepository = conversationsRepository;
        _canonicalAddressesRepository = canonicalAddressesRepository;
        _beldeRixService = beldeRixService;

        ViewModel = new ConversationListViewModel { Items = new ObservableCollection<ConversationListItemViewModel>() };
    }

    public ConversationListViewModel ViewModel { get; }

    private uint RegisteredDeviceId => _beldeRixService.CommunicationService.ConnectedRemoteDeviceInfo.RegisteredDeviceId;

    /// <summary>
    /// Shows the newest stored conversations, then asks the phone for what changed since the
    /// stored range.
    /// </summary>
    public void InitConversationList() {
        uint registeredDeviceId = RegisteredDeviceId;

        ViewModel.Items.ClearOnUiThread();

        foreach (SmsMmsConversationEntity entity in _conversationsRepository.GetByRegisteredDeviceIdAndCountOrderByDateDesc(
                     registeredDeviceId, BeldeRixConstants.ConversationListInitMaxMessages)) {
            ViewModel.Items.AddOnUiThread(new ConversationListItemViewModel(entity.ToConversationData(), entity.Id));
        }

        _beldeRixService.RequestConversationListUpdate(
            _conversationsRepository.GetRegisteredDeviceLastIncrementalSyncConversationId(registeredDeviceId),
            _conversationsRepository.GetRegisteredDeviceLastIncrementalSyncConversationDate(registeredDeviceId),
            _conversationsRepository.GetRegisteredDeviceIncrementalSyncConversationCount(registeredDeviceId),
            _conversationsRepository.GetRegisteredDeviceFirstIncrementalSyncConversationId(registeredDeviceId),
            _conversationsRepository.GetRegisteredDeviceFirstIncrementalSyncConversationDate(registeredDeviceId));
    }

    /// <summary>
    /// Adds up to count stored conversations older than the oldest one in the list, e.g. when the
    /// list is scrolled to its end. Returns how many were added.
    /// </summary>
    public int LoadOlderItems(int count) {
        ConversationListItemViewModel oldest = ViewModel.Items.OrderBy(x => x.LastMessageDateTime).FirstOrDefault();

        if (oldest == null || _beldeRixService.IsRemoteDeviceConnected == false) {
            return 0;
        }

        var entities = _conversationsRepository.GetOlderThanByRegisteredDeviceIdAndCountOrderByDateDesc(
            RegisteredDeviceId, count, oldest.LastMessageDateTime).ToArray();

        foreach (SmsMmsConversationEntity entity in entities) {
            if (FindItem(entity.Id) == null) {
                ViewModel.Items.AddOnUiThread(new ConversationListItemViewModel(entity.ToConversationData(), entity.Id));
            }
        }

        return entities.Length;
    }

    public async Task DisposeConversationListAsync() {
        await Task.Run(() => {
            ViewModel.SelectedItem = null;
            ViewModel.Items.ClearOnUiThread();
        });
    }

    /// <summary>
    /// Empties the list and deletes the connected device's conversations and addresses.
    /// </summary>
    public async Task RemoveAllAsync() {
        await DisposeConversationListAsync();

        if (_beldeRixService.IsRemoteDeviceConnected == false) {
            return;
        }

        uint registeredDeviceId = RegisteredDeviceId;
        await Task.Run(() => {
            lock (_itemLock) {
                _conversationsRepository.RemoveAllForRegisteredDevice(registeredDeviceId);
                _canonicalAddressesRepository.RemoveAllForRegisteredDevice(registeredDeviceId);
            }
        });
    }

    /// <summary>
    /// Removes the conversation from the list and the database; a selected one is unselected.
    /// </summary>
    public void RemoveItem(long androidConversationId) {
        ConversationListItemViewModel item = ViewModel.Items.FirstOrDefault(x => x.AndroidConversationId == androidConversationId);

        if (item != null) {
            if (ReferenceEquals(ViewModel.SelectedItem, item)) {
                ViewModel.SelectedItem = null;
            }

            ViewModel.Items.RemoveOnUiThread(item);
        }

        if (_beldeRixService.IsRemoteDeviceConnected == false) {
            return;
        }

        lock (_itemLock) {
            SmsMmsConversationEntity entity = _conversationsRepository.GetByRegisteredDeviceAndAndroidConversationId(RegisteredDeviceId, androidConversationId);

            if (entity != null) {
                _conversationsRepository.Remove(entity);
            }
        }
    }

    /// <summary>
    /// Stores the conversation and puts it, re-sorted, in the list. Returns its repository id.
    /// </summary>
    public uint AddOrUpdateItem(ConversationData conversationData, DataObjectSyncStyle syncStyle) {
        uint repositoryId = AddOrUpdateItemDbOnly(conversationData, syncStyle);

        ConversationListItemViewModel item = FindItem(repositoryId);

        if (item == null) {
            ViewModel.Items.AddOnUiThread(new ConversationListItemViewModel(conversationData, repositoryId));
        } else {
            item.Update(conversationData);
            // Taken out and put back so the sorted view places it by its new date; the item keeps
            // its selection flags.
            ViewModel.Items.RemoveOnUiThread(item);
            ViewModel.Items.AddOnUiThread(item);
        }

        return repositoryId;
    }

    public Task<uint> AddOrUpdateItemAsync(ConversationData conversationData, DataObjectSyncStyle syncStyle) {
        return Task.Run(() => AddOrUpdateItem(conversationData, syncStyle));
    }

    /// <summary>
    /// Stores the conversation without touching the list. A conversation is found by its Android
    /// id or, for a one-address conversation started here that the phone has not numbered yet, by
    /// its address. Returns its repository id.
    /// </summary>
    public uint AddOrUpdateItemDbOnly(ConversationData conversationData, DataObjectSyncStyle syncStyle) {
        uint registeredDeviceId = RegisteredDeviceId;

        lock (_itemLock) {
            SmsMmsConversationEntity entity = conversationData.Id == null
                ? null
                : _conversationsRepository.GetByRegisteredDeviceAndAndroidConversationId(registeredDeviceId, conversationData.Id.Value);

            if (entity == null && conversationData.Addresses?.Length == 1) {
                entity = _beldeRixService.GetSmsMmsConversationEntityByAddressMatch(
                    new[] { conversationData.Addresses[0].ConversationAddress.Address },
                    GetConversationByAddressMatchLookupType.AllConversations);
            }

            bool incrementalSync = syncStyle == DataObjectSyncStyle.IncrementalSync;

            if (entity == null) {
                entity = new SmsMmsConversationEntity {
                    RegisteredDeviceId = registeredDeviceId,
                    Addresses = (conversationData.Addresses ?? Array.Empty<CanonicalAddressData>())
                        .Select(x => new SmsMmsCanonicalAddressEntity {
                            RegisteredDeviceId = registeredDeviceId,
                            AndroidCanonicalAddressId = x.Id,
                            Address = x.ConversationAddress.Address,
                            DisplayName = x.ConversationAddress.DisplayName
                        }).ToList()
                };
                CopyConversationData(conversationData, entity, incrementalSync);

                Log.D(Tag, () => $"AddOrUpdateItem: adding aId={conversationData.Id}");
                return _conversationsRepository.AddWithAddresses(entity, _canonicalAddressesRepository);
            }

            // A row once flagged as incrementally synced keeps the flag, so a random update does
            // not drop it out of the synced range.
            CopyConversationData(conversationData, entity, incrementalSync || entity.IncrementalSyncFlag);
            _conversationsRepository.Update(entity);
            return entity.Id;
        }
    }

    public void SelectConversationByAndroidConversationId(long androidConversationId) {
        ViewModel.SelectedItem = ViewModel.Items.FirstOrDefault(x => x.AndroidConversationId == androidConversationId);
    }

    public void SelectConversationByRepositoryConversationId(uint repositoryConversationId) {
        ViewModel.SelectedItem = FindItem(repositoryConversationId);
    }

    public void UnselectConversation() {
        ViewModel.SelectedItem = null;
    }

    private ConversationListItemViewModel FindItem(uint repositoryConversationId) {
        return ViewModel.Items.FirstOrDefault(x => x.RepositoryConversationId == repositoryConversationId);
    }

    private static void CopyConversationData(ConversationData conversationData, SmsMmsConversationEntity entity, bool incrementalSyncFlag) {
        // A conversation the phone does not number yet keeps the id it may already have.
        entity.AndroidConversationId = conversationData.Id ?? entity.AndroidConversationId;
        entity.Read = conversationData.Read;
        entity.Date = conversationData.Date;
        entity.MessageCount = conversationData.MessageCount;
        entity.LastMessagePreview = conversationData.LastMessagePreview;
        entity.LastMessageAndroidId = conversationData.LastMessageId;
        entity.LastMessageType = conversationData.LastMessageType;
        entity.IncrementalSyncFlag = incrementalSyncFlag;
    }
}
