/*
 * Backs the messaging page by turning the page's commands into calls on the shared BeldeRixService
 * and its data providers. It also mirrors page state as change-raising properties: the current
 * sub-page, compose options, search bars and notifications. The constructor subscribes to service
 * events, registers two remote search services under fixed names and builds the commands, and
 * Dispose undoes exactly that wiring, so the two must list the same handlers. Search runs three
 * ways: remote contact search, a conversation-list search that is either local (cached provider)
 * or remote (device session), and an in-conversation search kept in step with the list query.
 * Remote results arrive through event handlers that check the disposed flag before touching any
 * state.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BelbeVo.Components;
using BelbeVo.Components.Data;
using BelbeVo.Components.Data.Contacts;
using BelbeVo.Components.Data.Entities;
using BelbeVo.Components.Data.Messaging;
using BelbeVo.Components.Data.Search;
using BelbeVo.Components.Icl;
using BelbeVo.Components.Icl.SearchService;
using BelbeVo.Components.Licensing;
using BelbeVo.Components.Service;
using BelbeVo.Components.Telephony;
using BelbeVo.Components.Util;
using BelbeVo.Components.Wpf;
using BelbeVo.Components.Wpf.Commands;
using BelbeVo.Components.Wpf.Resources;
using BelbeVo.UI.Controls;
using BelbeVo.UI.Controls.Messaging.ViewModel;
using BelbeVo.UI.Controls.Messaging.Search.ViewModel;
using BelbeVo.UI.Windows.Options;
using LogLib;
using BelbeVo.Components.Data.Provider;

namespace BelbeVo.UI.Pages.ViewModel
{
    public class MessagingPageViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Log tag passed to every Log call in this class, so all of its entries can be filtered
        /// together.
        /// </summary>
        private const string Tag = "MessagingPage";
        /// <summary>
        /// The constructor passes these names to RegisterRemoteSearchService and Dispose passes
        /// them to UnregisterRemoteSearchService. Both sides read the same constants, so renaming
        /// one keeps registration and removal matched.
        /// </summary>
        private const string SearchContactsServiceName = "MessagingPageSearchContactsService";
        private const string RemoteConversationSearchServiceName = "MessagingPageRemoteConversationSearchService";
        /// <summary>
        /// Notification ids let the sync methods add an item when its condition holds and remove it
        /// with TryRemove by the same id when it does not, so each condition maps to one
        /// identifiable entry.
        /// </summary>
        private const string NewerVersionNotificationId = "RemoteDevice.NewerVersion";
        private const string OutdatedVersionNotificationId = "RemoteDevice.OutdatedVersion";
        private const string UpdateAvailableNotificationId = "Client.UpdateAvailable";
        private const string FreeVersionNotificationId = "MessagingPage.FreeVersionLimitation";
        private MessagingPage _currentMessagingPage;
        private SendMessageShortcut _sendMessageShortcut;
        private bool _isSpellCheckEnabled;
        private string _spellCheckLanguage;
        /// <summary>
        /// Starts true and is cleared on the first ShowContactsListCommand, so the background
        /// warm-up task runs at most once per instance.
        /// </summary>
        private bool _contactPageFirstTimeShown = true;
        private string _searchContactsText;
        /// <summary>
        /// This value holds only until ApplyComposeOptions, which the constructor calls, overwrites
        /// it with the configured value.
        /// </summary>
        private int _composeMessageMaxLines = 10;
        /// <summary>
        /// Starts as an empty instance. SendMessageCommand clears its data after each successful
        /// send instead of replacing the object, so bindings keep the same instance.
        /// </summary>
        private ComposedMessageData _composedMessage = new ComposedMessageData();
        private ActiveSubscriptionInfo _selectedActiveSubscription;
        private bool _isUpdateAvailable;
        private bool _isSearchContactsInputEnabled;
        private bool _isSendingMessage;
        private RemoteDeviceStatus _remoteDeviceStatus;
        private string _searchConversationListText;
        private bool _isConversationListSearchBarVisible;
        private bool _isConversationListSearchActive;
        private bool _isRemoteConversationSearchActive;
        private string _searchConversationText;
        private bool _isConversationSearchBarVisible;
        private bool _isSearchPolicyGateNotificationVisible;
        private string _searchPolicyGateNotificationText;
        private TipsPanelViewModel _tipsPanel;
        /// <summary>
        /// While true, SearchConversationTextChangedCommand returns at once.
        /// SynchronizeConversationSearchWithListAsync sets it only around its own assignment of
        /// SearchConversationText.
        /// </summary>
        private bool _suppressConversationSearchTextChanged;
        /// <summary>
        /// Set once by Dispose and read by every event handler and dispatcher callback. It is
        /// volatile because those handlers can run on threads other than the one that disposes.
        /// </summary>
        private volatile bool _isDisposed;

        /// <summary>
        /// Each service keeps its own SearchSessionGuid. A search starts a session with
        /// InitSearchSession before the request is sent and ends it with DisposeSearchSession, and
        /// results reach this class through the two events attached in the constructor.
        /// </summary>
        private readonly RemoteSearchService<ContactData> _searchContactsService = new RemoteSearchService<ContactData>();
        private readonly RemoteSearchService<RemoteConversationSearchConversation> _remoteConversationSearchService =
            new RemoteSearchService<RemoteConversationSearchConversation>();

        /// <summary>
        /// Shared free-version limitation notification panel.
        /// </summary>
        public NotificationPanelViewModel FreeVersionNotificationPanel { get; } = new NotificationPanelViewModel();

        /// <summary>
        /// Shared remote conversation search results view model.
        /// </summary>
        public RemoteConversationSearchResultsViewModel RemoteConversationSearchResultsViewModel { get; } =
            new RemoteConversationSearchResultsViewModel();

        /// <summary>
        /// Convenience overload that creates a fresh top notification panel for this page and
        /// forwards to the main constructor.
        /// </summary>
        public MessagingPageViewModel(BeldeRixService beldeRixService, IDialogService dialogService)
         : this(beldeRixService, dialogService, new NotificationPanelViewModel())
        {
        }

        public MessagingPageViewModel(
            BeldeRixService beldeRixService,
            IDialogService dialogService,
            NotificationPanelViewModel topNotificationPanel)
        {
            BeldeRixService = beldeRixService;
            TopNotificationPanel = topNotificationPanel ?? throw new ArgumentNullException(nameof(topNotificationPanel));
            // Every subscription made here is removed in Dispose. A handler added without its
            // matching removal keeps this instance referenced by the service's event after the
            // page is gone.
            BeldeRixService.OnInitConversationByAndroidConversationIdRequested += BeldeRixService_OnInitConversationByAndroidConversationIdRequested;
            BeldeRixService.ConversationMessagesChanged += BeldeRixService_OnConversationMessagesChanged;
            ConversationMessagesDataViewModelProvider.PropertyChanged += ProviderBannerState_OnPropertyChanged;

            _searchContactsService.OnRemoteSearchServiceDataReceived += SearchContactsService_OnDataReceived;
            _searchContactsService.OnRemoteSearchServiceResultReceived += SearchContactsService_OnResultReceived;
            // Handlers are attached before registration, so the service has a listening instance
            // from the moment the name is registered.
            beldeRixService.RegisterRemoteSearchService(SearchContactsServiceName, _searchContactsService);

            _remoteConversationSearchService.OnRemoteSearchServiceDataReceived += RemoteConversationSearchService_OnDataReceived;
            _remoteConversationSearchService.OnRemoteSearchServiceResultReceived += RemoteConversationSearchService_OnResultReceived;
            beldeRixService.RegisterRemoteSearchService(RemoteConversationSearchServiceName, _remoteConversationSearchService);

            // Compose options are read from the options config here once; later option changes
            // take effect only through another ApplyComposeOptions call.
            IsSearchContactsInputEnabled = true;
            ApplyComposeOptions();

            ShowConversationsListCommand = new RelayCommand(() =>
            {
                Log.D(Tag, () => $"ShowConversationsListCommand command executed");

                CurrentMessagingPage = MessagingPage.ConversationList;
            });

            DisconnectCommand = new RelayCommand(() =>
            {
                Log.I(Tag, "Disconnect remote device");

                BeldeRixService.DisconnectRemoteDevice();
            });

            // Only the conversation list and the call log are refreshed. Other pages fall through
            // the switch and do nothing, which matches RefreshIconEnabled being false for them.
            // Failures, including a failed list refresh, are caught and logged here and never
            // reach the caller.
            RefreshCommand = new RelayCommand(async () =>
            {
                try
                {
                    Log.D(Tag, () => $"RefreshCommand command executed");

                    switch (CurrentMessagingPage)
                    {
                        case MessagingPage.ConversationList:

                            if (!dialogService.ShowConfirmation(
                                StringResources.Get("MessagingPage-TopMenuBarControl-RefreshConversations-Confirm"),
                                StringResources.Get("Global-Confirmation")))
                            {
                                return;
                            }

                            // Both searches are closed before the list is reloaded and only after
                            // the user confirms, so cancelling the dialog leaves any open search
                            // untouched.
                            CloseConversationListSearch();
                            CloseConversationSearch();
                            await BeldeRixService.RefreshConversationListAsync();
                            break;

                        case MessagingPage.CallLog:
                            BeldeRixService.RefreshCallLog();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Log.E(Tag, "RefreshCommand failed.", ex);
                }
            });

            ShowContactsListCommand = new RelayCommand(() =>
            {
                Log.D(Tag, () => $"ShowContactsListCommand command executed");

                CurrentMessagingPage = MessagingPage.ContactsList;

                if (_contactPageFirstTimeShown)
                {
                    // The flag is cleared before the task starts, so repeated clicks never queue a
                    // second warm-up. The task is not awaited, so switching the page does not wait
                    // for it.
                    _contactPageFirstTimeShown = false;
                    
                    Task.Run(() =>
                    {
                        // NOTE: this is a hack to get libphonenumber to do some lazy initialization
                        // ahead of time, so the performance impact on the search service method is not noticeable.

                        BelbeVo.Components.Util.PhoneNumberHelpers.IsPossibleMobileNumber("123456789");
                    });
                }
            });

            ShowCallLogCommand = new RelayCommand(() =>
            {
                Log.D(Tag, () => $"ShowCallLogCommand command executed");

                CurrentMessagingPage = MessagingPage.CallLog;

            });

            StartConversationCommand = new RelayCommand(() =>
            {
                Log.D(Tag, () => $"StartConversationCommand command executed");

            });

            // Sending needs a composed message and an active Android conversation id. If either is
            // missing, the code throws into the catch below, which only logs; the typed text stays
            // in the box.
            SendMessageCommand = new RelayCommand(async () =>
            {
                try
                {
                    Log.D(Tag, () => $"SendMessageCommand command executed");

                    if (ComposedMessage == null)
                    {
                        throw new Exception("Failed to send message: ComposedMessage is NULL");
                    }

                    if (!BeldeRixService.ConversationMessagesDataViewModelProvider.ViewModel.AndroidConversationId.HasValue)
                    {
                        throw new Exception("Failed to send message: ConversationId is NULL (no conversation)");
                    }

                    // The IsSendingMessage setter also raises IsComposeMessageInputEnabled, so
                    // input is disabled during the await. The finally block re-enables it whether
                    // the send succeeds or throws.
                    IsSendingMessage = true;

                    // Capture the target subscription ID before sending
                    int? expectedSubId = (SelectedActiveSubscription != null && SelectedActiveSubscription.SubscriptionId != -1)
                        ? SelectedActiveSubscription.SubscriptionId
                        : (int?)null;

                    // A selected subscription id of -1 counts as no selection. For example, id 2
                    // sends with subscriptionId 2, while id -1 or no subscription sends null. The
                    // message data is cleared only when the await returns without throwing.
                    await beldeRixService.SendActiveConversationMessageAsync(ComposedMessage, customThrottlingDelay: null, scAddress: null, subscriptionId: expectedSubId);
                    ComposedMessage.ClearMessageData();
                }
                catch (Exception ex)
                {
                    Log.E(Tag, "SendMessageCommand failed.", ex);
                }
                finally
                {
                    IsSendingMessage = false;
                }             
            });

            // A null or empty search text does nothing, but whitespace-only text is still sent.
            // Each search replaces the previous one in order. The old session is disposed and the
            // list emptied. A new session is initialised so SearchSessionGuid refers to it, and
            // the state is set to waiting. Only then is the request sent with that GUID.
            SearchContactsCommand = new RelayCommand(() =>
            {
                Log.D(Tag, () => $"SearchContactsCommand command executed");

                if (string.IsNullOrEmpty(SearchContactsText))
                {
                    return;
                }

                IsSearchContactsInputEnabled = false;

                _searchContactsService.DisposeSearchSession();

                BeldeRixService.ContactListDataViewModelProvider.DisposeContactsList();

                _searchContactsService.InitSearchSession();

                ContactListDataViewModelProvider.ViewModel.RemoteSearchServiceState = SearchServiceState.WaitingForResults;

                BeldeRixService.RequestContactsSearch(SearchContactsText, _searchContactsService.SearchSessionGuid);

                // Input is disabled and re-enabled within the same synchronous call, so it is not
                // held disabled while results are awaited.
                IsSearchContactsInputEnabled = true;

            });

            // Follows the same sequence as SearchContactsCommand but sends an empty query string
            // under a fresh session, with no check on the current search text.
            GetAllContactsCommand = new RelayCommand(() =>
            {
                Log.D(Tag, () => $"GetAllContactsCommand command executed");

                IsSearchContactsInputEnabled = false;

                _searchContactsService.DisposeSearchSession();

                BeldeRixService.ContactListDataViewModelProvider.DisposeContactsList();

                _searchContactsService.InitSearchSession();

                ContactListDataViewModelProvider.ViewModel.RemoteSearchServiceState = SearchServiceState.WaitingForResults;

                BeldeRixService.RequestContactsSearch(string.Empty, _searchContactsService.SearchSessionGuid);

                IsSearchContactsInputEnabled = true;
            });

            // Asks the call log provider for another batch of 25 items each time the command runs.
            GetMoreCallLogItems = new RelayCommand(() =>
            {
                CallLogDataViewModelProvider.GetMoreCallLogItems(25);
            });

            // Editing the text after a search ends that search. With a live session (non-null
            // GUID), the session is disposed and the contact list emptied, so the list does not
            // keep results for text that has changed. Without a session, typing does nothing; a
            // new search starts only through SearchContactsCommand or GetAllContactsCommand.
            SearchTextChangedCommand = new RelayCommand(() =>
            {
                if (_searchContactsService.SearchSessionGuid == null)
                {
                    return;
                }

                Log.D(Tag, () => $"Contact search text changed, disposing previous session...");

                _searchContactsService.DisposeSearchSession();

                BeldeRixService.ContactListDataViewModelProvider.DisposeContactsList();
            });

            // A call needs exactly one recipient; no addresses or more than one logs a warning and
            // stops. The single address is inserted into the confirmation text through
            // string.Format, using the resource string as the format. The number is dialed only
            // after the user confirms.
            CallContactCommand = new RelayCommand(() =>
            {
                Log.D(Tag, () => $"CallContactCommand command executed");

                if (ConversationMessagesDataViewModelProvider.ViewModel.Addresses == null
                    || ConversationMessagesDataViewModelProvider.ViewModel.Addresses.Length == 0)
                {
                    Log.W(Tag, "CallContactCommand: conversation has no recipients, exiting");
                    return;
                }

                if (ConversationMessagesDataViewModelProvider.ViewModel.Addresses.Length > 1)
                {
                    Log.W(Tag, "CallContactCommand: cannot call group conversation, exiting");
                    return;
                }

                var phoneNumber = ConversationMessagesDataViewModelProvider.ViewModel.Addresses.First().Address;

                if (!dialogService.ShowConfirmation(
                    string.Format(StringResources.Get("MessagingPage-CallContactCommand-ConfirmationText"), phoneNumber),
                    StringResources.Get("Global-Confirmation")))
                {
                    Log.D(Tag, () => $"CallContactCommand: user aborted on confirmation, exiting");
                    return;
                }

                BeldeRixService.CallNumber(phoneNumber);
            });

            RefreshConversationMessagesCommand = new RelayCommand(() =>
            {
                BeldeRixService.RefreshConversationMessages();
            });

            // Starts the reload without awaiting it. ReloadConversationViewAsync itself returns
            // early when no conversation is open.
            ReloadConversationMessagesCommand = new RelayCommand(() =>
            {
                ReloadConversationViewAsync();
            });

            // With one recipient, the clipboard gets the address alone when the display name
            // equals it, else the name and the address on two lines. For example, name "Home" and
            // address "5550100" copy as "Home", a line break, then "5550100". With several
            // recipients only the addresses are copied, each followed by a line break.
            CopyContactToClipboardCommand = new RelayCommand(() =>
            {
                Log.D(Tag, () => $"CopyContactToClipboardCommand command executed.");

                if (ConversationMessagesDataViewModelProvider.ViewModel.Addresses == null 
                    || ConversationMessagesDataViewModelProvider.ViewModel.Addresses.Length == 0)
                {
                    Log.D(Tag, () => $"CopyContactToClipboardCommand: conversation has no recipients.");
                    return;
                }

                if (ConversationMessagesDataViewModelProvider.ViewModel.Addresses.Length == 1)
                {
                    string address = ConversationMessagesDataViewModelProvider.ViewModel.Addresses.AsAddressString();
                    string conversationDisplayName = ConversationMessagesDataViewModelProvider.ViewModel.Addresses.AsDisplayNameOrAddress();
                    Clipboard.SetText(address.Equals(conversationDisplayName) ? address : conversationDisplayName + Environment.NewLine + address);
                    return;
                }
               
                var stringBuilder = new StringBuilder();

                foreach (var address in ConversationMessagesDataViewModelProvider.ViewModel.Addresses)
                {
                    stringBuilder.AppendLine(address.Address);
                }

                Clipboard.SetText(stringBuilder.ToString());
            });

            // Clears the current conversation through the provider's debug method and closes the
            // in-conversation search along with it.
            DebugClearConversationCommand = new RelayCommand(() =>
            {
                Log.D(Tag, () => $"DebugClearConversationCommand executed");

                ConversationMessagesDataViewModelProvider.DebugClearConversation();
                CloseConversationSearch();
            });

            // The search task is discarded. ExecuteConversationListSearchAsync catches and logs
            // its own exceptions, so none escape the command.
            SearchConversationListCommand = new RelayCommand(() =>
            {
                Log.D(Tag, () => $"SearchConversationListCommand command executed");

                _ = ExecuteConversationListSearchAsync();
            });

            // Leaving remote mode clears the flag, the remote session and its results first. As a
            // result, ExecuteConversationListSearchAsync takes its local branch for the current
            // text.
            SwitchToLocalSearchCommand = new RelayCommand(() =>
            {
                IsRemoteConversationSearchActive = false;
                _remoteConversationSearchService?.DisposeSearchSession();
                RemoteConversationSearchResultsViewModel.ClearResults();
                _ = ExecuteConversationListSearchAsync();
            });

            // Clearing the box resets local and remote search state and the cached global search.
            // In remote mode edits are ignored, and existing results stay. Otherwise remote
            // leftovers are dropped and the cached global search is only invalidated, not run;
            // running it waits for SearchConversationListCommand.
            SearchConversationListTextChangedCommand = new RelayCommand(() =>
            {
                if (string.IsNullOrWhiteSpace(SearchConversationListText))
                {
                    IsConversationListSearchActive = false;
                    IsRemoteConversationSearchActive = false;
                    _remoteConversationSearchService?.DisposeSearchSession();
                    RemoteConversationSearchResultsViewModel.ClearResults();
                    BeldeRixService.CachedMessageSearchDataViewModelProvider.ClearGlobalSearch();
                    return;
                }

                if (IsRemoteConversationSearchActive)
                {
                    // In remote mode the existing results stay visible until the user searches again.
                    return;
                }

                IsRemoteConversationSearchActive = false;
                _remoteConversationSearchService?.DisposeSearchSession();
                RemoteConversationSearchResultsViewModel.ClearResults();

                BeldeRixService.CachedMessageSearchDataViewModelProvider.InvalidateGlobalSearch();
            });

            // The compatibility check applies only while a device is connected; an incompatible
            // device shows the error and stops. The query is trimmed and must hold at least three
            // characters. For example, "  ab " becomes "ab" and is ignored, while " abc" becomes
            // "abc" and starts a remote search.
            RemoteConversationSearchCommand = new RelayCommand(() =>
            {
                if (BeldeRixService.IsRemoteDeviceConnected &&
                    !BeldeRixService.GetIsConnectedDeviceCompatible(BeldeRixCompatibility.CompatibilityFeature.RemoteConversationSearch))
                {
                    BeldeRixCompatibility.ShowCompatibilityError();
                    return;
                }

                string query = SearchConversationListText?.Trim();
                if (string.IsNullOrWhiteSpace(query) || query.Length < 3)
                {
                    return;
                }

                StartRemoteConversationSearch(query);
            });

            ToggleConversationListSearchCommand = new RelayCommand(() =>
            {
                // When not on the conversation list, navigate there and open search bar
                if (CurrentMessagingPage != MessagingPage.ConversationList)
                {
                    CurrentMessagingPage = MessagingPage.ConversationList;
                    IsConversationListSearchBarVisible = true;
                    return;
                }

                // On the list page the bar toggles. Closing it goes through
                // CloseConversationListSearch, which also empties the text and ends both search
                // modes rather than only hiding the bar.
                if (IsConversationListSearchBarVisible)
                {
                    CloseConversationListSearch();
                }
                else
                {
                    IsConversationListSearchBarVisible = true;
                }
            });

            SearchConversationCommand = new RelayCommand(() =>
            {
                Log.D(Tag, () => $"SearchConversationCommand command executed");

                _ = ExecuteConversationSearchAsync();
            });

            // The suppress flag skips the programmatic assignment made by
            // SynchronizeConversationSearchWithListAsync. Emptying the text clears the
            // in-conversation search; any other edit only invalidates it until
            // SearchConversationCommand runs it again.
            SearchConversationTextChangedCommand = new RelayCommand(() =>
            {
                if (_suppressConversationSearchTextChanged)
                {
                    return;
                }

                if (string.IsNullOrWhiteSpace(SearchConversationText))
                {
                    BeldeRixService.CachedMessageSearchDataViewModelProvider.ClearConversationSearch();
                }
                else
                {
                    BeldeRixService.CachedMessageSearchDataViewModelProvider.InvalidateConversationSearch();
                }
            });

            // Next and previous move through the hits held by the cached provider's conversation
            // search view model; neither starts a new search.
            SearchConversationNextCommand = new RelayCommand(() =>
            {
                BeldeRixService.CachedMessageSearchDataViewModelProvider.ConversationSearchViewModel.MoveNext();
            });

            SearchConversationPrevCommand = new RelayCommand(() =>
            {
                BeldeRixService.CachedMessageSearchDataViewModelProvider.ConversationSearchViewModel.MovePrevious();
            });

            // Opening only shows the bar. Closing goes through CloseConversationSearch, which also
            // empties the text and clears the cached hits.
            ToggleConversationSearchCommand = new RelayCommand(() =>
            {
                if (IsConversationSearchBarVisible)
                {
                    CloseConversationSearch();
                }
                else
                {
                    IsConversationSearchBarVisible = true;
                }
            });

            // Tips are shown last because ShowTipsFromStart passes
            // ToggleConversationListSearchCommand to the tips panel. That command is assigned
            // earlier in this constructor, so showing tips before that point would hand the panel
            // null.
            if (IsTipsEnabled)
            {
                ShowTipsFromStart();
            }
        }

        /// <summary>
        /// Resets every part of the list search. It hides the bar, turns off both mode flags,
        /// empties the text, drops the remote session and its results, and clears the cached global
        /// search.
        /// </summary>
        private void CloseConversationListSearch()
        {
            IsConversationListSearchBarVisible = false;
            IsConversationListSearchActive = false;
            IsRemoteConversationSearchActive = false;
            SearchConversationListText = string.Empty;
            _remoteConversationSearchService?.DisposeSearchSession();
            RemoteConversationSearchResultsViewModel.ClearResults();
            BeldeRixService.CachedMessageSearchDataViewModelProvider.ClearGlobalSearch();
        }

        /// <summary>
        /// Hides the in-conversation bar, empties its text and clears the cached conversation hits.
        /// The conversation-opening, clearing and refresh paths in this class call it.
        /// </summary>
        internal void CloseConversationSearch()
        {
            IsConversationSearchBarVisible = false;
            SearchConversationText = string.Empty;
            BeldeRixService.CachedMessageSearchDataViewModelProvider.ClearConversationSearch();
        }

        /// <summary>
        /// Runs the list search in the mode currently chosen. Blank text resets both modes and all
        /// results. In remote mode, the remote search is started again with the current text.
        /// Otherwise local mode is marked active, and the cached global search is invalidated and
        /// then executed for the connected device's registered id. Exceptions are logged and
        /// swallowed because every caller discards the task.
        /// </summary>
        private async Task ExecuteConversationListSearchAsync()
        {
            try
            {
                string query = SearchConversationListText;
                if (string.IsNullOrWhiteSpace(query))
                {
                    IsConversationListSearchActive = false;
                    IsRemoteConversationSearchActive = false;
                    _remoteConversationSearchService?.DisposeSearchSession();
                    RemoteConversationSearchResultsViewModel.ClearResults();
                    BeldeRixService.CachedMessageSearchDataViewModelProvider.ClearGlobalSearch();
                    return;
                }

                if (IsRemoteConversationSearchActive)
                {
                    StartRemoteConversationSearch(query);
                    return;
                }

                IsConversationListSearchActive = true;
                BeldeRixService.CachedMessageSearchDataViewModelProvider.InvalidateGlobalSearch();

                await BeldeRixService.CachedMessageSearchDataViewModelProvider.ExecuteGlobalSearchAsync(
                    BeldeRixService.CommunicationService.ConnectedRemoteDeviceInfo.RegisteredDeviceId,
                    query);
            }
            catch (Exception exception)
            {
                Log.E(Tag, "ExecuteConversationListSearchAsync failed.", exception);
            }
        }

        /// <summary>
        /// Searches inside the open conversation, which needs a repository conversation id; without
        /// one it returns and leaves earlier hits in place. Blank text clears the search. Failures
        /// are logged and swallowed.
        /// </summary>
        private async Task ExecuteConversationSearchAsync()
        {
            try
            {
                uint? repositoryId = ConversationMessagesDataViewModelProvider.ViewModel.RepositoryConversationId;
                if (!repositoryId.HasValue)
                {
                    return;
                }

                string query = SearchConversationText;
                if (string.IsNullOrWhiteSpace(query))
                {
                    BeldeRixService.CachedMessageSearchDataViewModelProvider.ClearConversationSearch();
                    return;
                }

                Log.D(Tag, () => $"ExecuteConversationSearchAsync: registeredDeviceId={BeldeRixService.CommunicationService.ConnectedRemoteDeviceInfo.RegisteredDeviceId}, repositoryConversationId={repositoryId.Value}, androidConversationId={ConversationMessagesDataViewModelProvider.ViewModel.AndroidConversationId?.ToString() ?? "{NULL}"}, query={query}");

                await BeldeRixService.CachedMessageSearchDataViewModelProvider.ExecuteConversationSearchAsync(
                    BeldeRixService.CommunicationService.ConnectedRemoteDeviceInfo.RegisteredDeviceId,
                    repositoryId.Value,
                    query);
            }
            catch (Exception exception)
            {
                Log.E(Tag, "ExecuteConversationSearchAsync failed.", exception);
            }
        }

        /// <summary>
        /// A running session is ended and its results cleared before a new one starts, so results
        /// are collected for one query at a time. SearchQuery is stored before the request because
        /// the data handler passes it to AddResultBatch for every batch. The MMS, metadata and
        /// snippet-count settings are read from the options config on each call.
        /// </summary>
        private void StartRemoteConversationSearch(string query)
        {
            if (_remoteConversationSearchService.SearchSessionGuid != null)
            {
                _remoteConversationSearchService.DisposeSearchSession();
                RemoteConversationSearchResultsViewModel.ClearResults();
            }

            IsRemoteConversationSearchActive = true;
            _remoteConversationSearchService.InitSearchSession();
            RemoteConversationSearchResultsViewModel.RemoteSearchServiceState = SearchServiceState.WaitingForResults;
            RemoteConversationSearchResultsViewModel.SearchQuery = query;

            var searchCfg = BeldeRixService.GetOptionsConfig();
            Log.D(Tag, () => $"StartRemoteConversationSearch: session={_remoteConversationSearchService.SearchSessionGuid}, query={query}, includeMms={searchCfg.IncludeMmsSearch}, includeMetadata={searchCfg.IncludeMetadataSearch}, maxSnippetCount={searchCfg.MaxSnippetCount}");

            BeldeRixService.RequestConversationSearch(
                query,
                _remoteConversationSearchService.SearchSessionGuid,
                includeMms: searchCfg.IncludeMmsSearch,
                includeMetadata: searchCfg.IncludeMetadataSearch,
                maxSnippetCount: searchCfg.MaxSnippetCount);
        }

        public BeldeRixService BeldeRixService { get; }

        /// <summary>
        /// Repeated calls return early because the flag is set first, and any event handler that
        /// reads it afterwards also returns early. The tips panel is closed and every handler
        /// attached in the constructor is removed. Both search sessions end, and both services are
        /// unregistered under the names used to register them.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;

            if (_tipsPanel != null)
            {
                TopNotificationPanel.Close(_tipsPanel);
            }

            BeldeRixService.OnInitConversationByAndroidConversationIdRequested -= BeldeRixService_OnInitConversationByAndroidConversationIdRequested;
            BeldeRixService.ConversationMessagesChanged -= BeldeRixService_OnConversationMessagesChanged;
            ConversationMessagesDataViewModelProvider.PropertyChanged -= ProviderBannerState_OnPropertyChanged;

            _searchContactsService.OnRemoteSearchServiceDataReceived -= SearchContactsService_OnDataReceived;
            _searchContactsService.OnRemoteSearchServiceResultReceived -= SearchContactsService_OnResultReceived;

            _remoteConversationSearchService.OnRemoteSearchServiceDataReceived -= RemoteConversationSearchService_OnDataReceived;
            _remoteConversationSearchService.OnRemoteSearchServiceResultReceived -= RemoteConversationSearchService_OnResultReceived;

            _searchContactsService.DisposeSearchSession();
            _remoteConversationSearchService.DisposeSearchSession();
            BeldeRixService.UnregisterRemoteSearchService(SearchContactsServiceName);
            BeldeRixService.UnregisterRemoteSearchService(RemoteConversationSearchServiceName);
        }

        public ComposedMessageData ComposedMessage
        {
            get { return _composedMessage; }
            set
            {
                if (_composedMessage == value)
                {
                    return;
                }

                _composedMessage = value;
                OnPropertyChanged(nameof(ComposedMessage));
            }
        }

        public bool IsSearchContactsInputEnabled
        {
            get { return _isSearchContactsInputEnabled; }
            set
            {
                if (_isSearchContactsInputEnabled == value)
                {
                    return;
                }

                _isSearchContactsInputEnabled = value;
                OnPropertyChanged(nameof(IsSearchContactsInputEnabled));
            }
        }

        public bool IsSendingMessage
        {
            get { return _isSendingMessage; }
            set
            {
                if (_isSendingMessage == value)
                {
                    return;
                }

                _isSendingMessage = value;
                OnPropertyChanged(nameof(IsSendingMessage));
                // IsComposeMessageInputEnabled is computed from this flag, so its change is raised
                // here too.
                OnPropertyChanged(nameof(IsComposeMessageInputEnabled));
            }
        }

        public bool IsDebugMode { get; set; }

        /// <summary>
        /// A new status resets the SIM choice: the first active subscription becomes selected, or
        /// none when the list is null or empty. The field is written directly, so its change is
        /// raised once below together with the other dependents. The version and free-version
        /// notifications are then resynced.
        /// </summary>
        public RemoteDeviceStatus RemoteDeviceStatus
        {
            get { return _remoteDeviceStatus; }
            set
            {
                if (_remoteDeviceStatus == value)
                {
                    return;
                }

                _remoteDeviceStatus = value;

                // Initialize default subscription
                if (_remoteDeviceStatus.ActiveSubscriptions == null || !_remoteDeviceStatus.ActiveSubscriptions.Any())
                {
                    _selectedActiveSubscription = null;
                }
                else
                {
                    _selectedActiveSubscription = _remoteDeviceStatus.ActiveSubscriptions.First();
                }

                OnPropertyChanged(nameof(RemoteDeviceStatus));
                OnPropertyChanged(nameof(IsFreeVersionConnected));
                OnPropertyChanged(nameof(MaxComposeMessageTextLength));
                OnPropertyChanged(nameof(SelectedActiveSubscription));
                OnPropertyChanged(nameof(IsOutdatedVersionConnected));
                OnPropertyChanged(nameof(IsNewerVersionConnected));
                SyncVersionNotifications();
                UpdateFreeVersionNotification();
            }
        }

        public ActiveSubscriptionInfo SelectedActiveSubscription
        {
            get { return _selectedActiveSubscription; }
            set
            {
                if (_selectedActiveSubscription == value)
                {
                    return;
                }

                _selectedActiveSubscription = value;
                OnPropertyChanged(nameof(SelectedActiveSubscription));
            }
        }

        /// <summary>
        /// Derived from the last RemoteDeviceStatus. The RemoteDeviceStatus setter raises it
        /// together with MaxComposeMessageTextLength, which depends on it.
        /// </summary>
        public bool IsFreeVersionConnected => RemoteDeviceStatus.LicenseType == BeldeRixLicenseType.Free;

        public NotificationPanelViewModel TopNotificationPanel { get; }

        public string RemoteDeviceVersionString
        {
            get
            {
                // With no connected device the result is "0.0"; otherwise it is major.minor from
                // the device info. For example, 3 and 12 give "3.12".
                if (BeldeRixService?.CommunicationService?.ConnectedRemoteDevice != null)
                {
                    return $"{BeldeRixService.CommunicationService.ConnectedRemoteDeviceInfo.AppMajorVersion}.{BeldeRixService.CommunicationService.ConnectedRemoteDeviceInfo.AppMinorVersion}";
                }

                return "0.0";
            }
        }

        /// <summary>
        /// Without a connected device the raw version is -1 and the result is false. The required
        /// version is the lower of the client version and a positive metadata version; a
        /// non-positive metadata value leaves the client version alone. For example, client 500,
        /// metadata 480 and device 470 require 480 and give true, while device 490 gives false.
        /// </summary>
        public bool IsOutdatedVersionConnected
        {
            get
            {
                long clientVersion = BeldeRixConstants.AppVersion.MajorMinorVersionValue;
                long rawRemoteVersion = BeldeRixService?.CommunicationService?.ConnectedRemoteDevice == null
                    ? -1
                    : BeldeRixVersion.From(BeldeRixService.CommunicationService.ConnectedRemoteDeviceInfo)
                        .MajorMinorVersionValue;
                long metadataLatestVersion = BeldeRixVersion
                    .From(BeldeRixService?.BeldeRixMetadataValues.UpdateCheckMostRecentVersionAndroid)
                    .MajorMinorVersionValue;
                long requiredRemoteVersion = metadataLatestVersion > 0
                    ? Math.Min(clientVersion, metadataLatestVersion)
                    : clientVersion;
                return rawRemoteVersion >= 0 && requiredRemoteVersion > rawRemoteVersion;
            }
        }

        /// <summary>
        /// Without a connected device the result is false. A positive metadata version caps the
        /// device version before it is compared with the client. For example, client 500, device
        /// 520 and metadata 510 compare 510 &gt; 500 and give true, while metadata 500 gives min
        /// 500 and false.
        /// </summary>
        public bool IsNewerVersionConnected
        {
            get
            {
                long clientVersion = BeldeRixConstants.AppVersion.MajorMinorVersionValue;
                long rawRemoteVersion = BeldeRixService?.CommunicationService?.ConnectedRemoteDevice == null
                    ? -1
                    : BeldeRixVersion.From(BeldeRixService.CommunicationService.ConnectedRemoteDeviceInfo)
                        .MajorMinorVersionValue;
                long metadataLatestVersion = BeldeRixVersion
                    .From(BeldeRixService?.BeldeRixMetadataValues.UpdateCheckMostRecentVersion)
                    .MajorMinorVersionValue;
                long remoteVersion = metadataLatestVersion > 0
                    ? Math.Min(rawRemoteVersion, metadataLatestVersion)
                    : rawRemoteVersion;
                return rawRemoteVersion >= 0 && clientVersion < remoteVersion;
            }
        }

        /// <summary>
        /// The setter has no equality check, so every assignment raises the change and resyncs the
        /// notification, even when the value is unchanged.
        /// </summary>
        public bool IsUpdateAvailable
        {
            get { return _isUpdateAvailable; }
            set
            {
                _isUpdateAvailable = value;
                OnPropertyChanged(nameof(IsUpdateAvailable));
                SyncUpdateAvailableNotification();
            }
        }

        /// <summary>
        /// The two checks are independent: a true condition adds its item and a false one removes
        /// it by id. The newer-version item offers an update check and a dismiss action with no
        /// command, which only closes it. The outdated item offers dismiss only.
        /// </summary>
        private void SyncVersionNotifications()
        {
            string newerVersionText = StringResources.Get("Notifications-NewerVersionRemoteConnected");
            if (IsNewerVersionConnected)
            {
                var beldeRixService = BeldeRixService;
                TopNotificationPanel.Add(new NotificationItemViewModel(
                    NewerVersionNotificationId,
                    newerVersionText,
                    new[]
                    {
                        new NotificationActionViewModel(
                            StringResources.Get("Global-CheckForUpdates"),
                            new RelayCommand(() => UpdateCheckHelpers.PerformUpdateCheckWithResultDialog(beldeRixService)),
                            closeOnExecute: true),
                        new NotificationActionViewModel(
                            StringResources.Get("Global-Dismiss"),
                            command: null,
                            closeOnExecute: true)
                    }));
            }
            else
            {
                TopNotificationPanel.TryRemove(NewerVersionNotificationId);
            }

            string outdatedVersionText = StringResources.Get("Notifications-OutdatedVersionRemoteConnected");

            if (IsOutdatedVersionConnected)
            {
                TopNotificationPanel.Add(new NotificationItemViewModel(
                    OutdatedVersionNotificationId,
                    outdatedVersionText,
                    new[]
                    {
                        new NotificationActionViewModel(
                            StringResources.Get("Global-Dismiss"),
                            command: null,
                            closeOnExecute: true)
                    }));
            }
            else
            {
                TopNotificationPanel.TryRemove(OutdatedVersionNotificationId);
            }
        }

        /// <summary>
        /// The item is removed when no update is flagged. Otherwise it is added with a
        /// download-page action that leaves the item open (closeOnExecute false) and a dismiss
        /// action that closes it.
        /// </summary>
        private void SyncUpdateAvailableNotification()
        {
            if (!IsUpdateAvailable)
            {
                TopNotificationPanel.TryRemove(UpdateAvailableNotificationId);
                return;
            }

            string updateAvailableText = StringResources.Get("Notifications-UpdateAvailable");

            TopNotificationPanel.Add(new NotificationItemViewModel(
                UpdateAvailableNotificationId,
                updateAvailableText,
                new[]
                {
                    new NotificationActionViewModel(
                        StringResources.Get("Global-VisitDownloadPage"),
                        new RelayCommand(() => UrlHelpers.OpenUrl("https://www.vendor.example/fw?id=download")),
                        closeOnExecute: false),
                    new NotificationActionViewModel(
                        StringResources.Get("Global-Dismiss"),
                        command: null,
                        closeOnExecute: true)
                }));
        }

        /// <summary>
        /// Returns 80 on a free-licensed device, otherwise int.MaxValue, which puts no practical
        /// cap on the compose box.
        /// </summary>
        public int MaxComposeMessageTextLength
        {
            get
            {
                if (IsFreeVersionConnected)
                {
                    return 80;
                }

                return int.MaxValue;
            }
        }

        /// <summary>
        /// Mirrors IsFreeVersionConnected into the separate free-version panel. It adds the
        /// limitation text with a learn-more action that keeps the item open, or removes the item
        /// by id.
        /// </summary>
        private void UpdateFreeVersionNotification()
        {
            if (IsFreeVersionConnected)
            {
                FreeVersionNotificationPanel.Add(new NotificationItemViewModel(
                    FreeVersionNotificationId,
                    BeldeRixConstants.FreeVersionLimitationText,
                    new[]
                    {
                        new NotificationActionViewModel(
                            StringResources.Get("Notifications-FreeVersionLimitationLearnMore"),
                            new RelayCommand(() => UrlHelpers.OpenUrl(
                                "https://www.vendor.example/fw?id=free-version-upgrade")),
                            closeOnExecute: false)
                    }));
            }
            else
            {
                FreeVersionNotificationPanel.TryRemove(FreeVersionNotificationId);
            }
        }

        /// <summary>
        /// True only with an open Android conversation, no send in progress and a valid recipient
        /// number. Being computed, it is refreshed only where this class raises it: in the
        /// IsSendingMessage setter and after InitAsNoConversation and the two conversation-opening
        /// methods.
        /// </summary>
        public bool IsComposeMessageInputEnabled
        {
            get 
            {
                return 
                    BeldeRixService.ConversationMessagesDataViewModelProvider.ViewModel.AndroidConversationId.HasValue && 
                    !IsSendingMessage &&
                    BeldeRixService.ConversationMessagesDataViewModelProvider.ViewModel.HasValidRecipientPhoneNumber; 
            }
        }

        /// <summary>
        /// Text appears only for an open conversation whose recipient number is invalid; with no
        /// conversation or a valid recipient the result is null. A send in progress disables input
        /// but gives no text.
        /// </summary>
        public string ComposeMessageDisabledText
        {
            get
            {
                if (!BeldeRixService.ConversationMessagesDataViewModelProvider.ViewModel.AndroidConversationId.HasValue ||
                    BeldeRixService.ConversationMessagesDataViewModelProvider.ViewModel.HasValidRecipientPhoneNumber)
                {
                    return null;
                }

                return StringResources.Get("ComposeMessageControl-Disabled-InvalidRecipient");
            }
        }

        /// <summary>
        /// The refresh icon's tooltip and enabled state depend on the page, so both are raised with
        /// it.
        /// </summary>
        public MessagingPage CurrentMessagingPage
        {
            get { return _currentMessagingPage; }
            set
            {
                if (_currentMessagingPage == value)
                {
                    return;
                }

                _currentMessagingPage = value;
                OnPropertyChanged(nameof(CurrentMessagingPage));
                OnPropertyChanged(nameof(RefreshIconTooltip));
                OnPropertyChanged(nameof(RefreshIconEnabled));
            }
        }

        /// <summary>
        /// The call log has its own tooltip, and the other four listed pages share the conversation
        /// refresh text. A value outside the five listed makes the getter throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string RefreshIconTooltip
        {
            get => CurrentMessagingPage switch
            {
                MessagingPage.Unknown            => StringResources.Get("MessagingPage-TopMenuBarControl-RefreshConversations"),
                MessagingPage.ConversationList   => StringResources.Get("MessagingPage-TopMenuBarControl-RefreshConversations"),
                MessagingPage.ContactsList       => StringResources.Get("MessagingPage-TopMenuBarControl-RefreshConversations"),
                MessagingPage.FavoritesList      => StringResources.Get("MessagingPage-TopMenuBarControl-RefreshConversations"),
                MessagingPage.CallLog            => StringResources.Get("MessagingPage-TopMenuBarControl-RefreshCallLog"),
                _                                => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Matches RefreshCommand: only the two pages it handles are enabled, and unlisted values
        /// throw like the tooltip.
        /// </summary>
        public bool RefreshIconEnabled => CurrentMessagingPage switch
        {
            MessagingPage.ConversationList   => true,
            MessagingPage.CallLog            => true,
            MessagingPage.Unknown            => false,
            MessagingPage.ContactsList       => false,
            MessagingPage.FavoritesList      => false,
            _                                => throw new ArgumentOutOfRangeException()
        };

        /// <summary>
        /// The compose box follows the user's options: send shortcut, spell check and height. The
        /// main window calls this again when the options window closes with OK.
        /// </summary>
        public void ApplyComposeOptions()
        {
            // The config is read once and its four values copied. Each setter raises a change only
            // when the value differs, so re-applying unchanged options raises nothing.
            var options = BeldeRixService.GetOptionsConfig();
            SendMessageShortcut = options.SendMessageShortcut;
            IsSpellCheckEnabled = options.IsSpellCheckEnabled;
            SpellCheckLanguage = options.SpellCheckLanguage;
            ComposeMessageMaxLines = options.ComposeMessageMaxLines;
        }

        public int ComposeMessageMaxLines
        {
            get { return _composeMessageMaxLines; }
            set
            {
                if (_composeMessageMaxLines == value)
                {
                    return;
                }

                _composeMessageMaxLines = value;
                OnPropertyChanged(nameof(ComposeMessageMaxLines));
            }
        }

        public SendMessageShortcut SendMessageShortcut
        {
            get { return _sendMessageShortcut; }
            set
            {
                if (_sendMessageShortcut == value)
                {
                    return;
                }

                _sendMessageShortcut = value;
                OnPropertyChanged(nameof(SendMessageShortcut));
            }
        }

        public bool IsSpellCheckEnabled
        {
            get { return _isSpellCheckEnabled; }
            set
            {
                if (_isSpellCheckEnabled == value)
                {
                    return;
                }

                _isSpellCheckEnabled = value;
                OnPropertyChanged(nameof(IsSpellCheckEnabled));
            }
        }

        public string SpellCheckLanguage
        {
            get { return _spellCheckLanguage; }
            set
            {
                if (_spellCheckLanguage == value)
                {
                    return;
                }

                _spellCheckLanguage = value;
                OnPropertyChanged(nameof(SpellCheckLanguage));
            }
        }

        public string SearchContactsText
        {
            get { return _searchContactsText; }
            set
            {
                if (_searchContactsText == value)
                {
                    return;
                }

                _searchContactsText = value;
                OnPropertyChanged(nameof(SearchContactsText));
            }
        }

        /// <summary>
        /// These properties read through to BeldeRixService on every access and keep no copy here,
        /// so they follow whatever providers the service holds.
        /// </summary>
        public ConversationListDataViewModelProvider ConversationListDataViewModelProvider => BeldeRixService.ConversationListDataViewModelProvider;
        public ConversationMessagesDataViewModelProvider ConversationMessagesDataViewModelProvider => BeldeRixService.ConversationMessagesDataViewModelProvider;
        public ContactListDataViewModelProvider ContactListDataViewModelProvider => BeldeRixService.ContactListDataViewModelProvider;
        public CallLogDataViewModelProvider CallLogDataViewModelProvider => BeldeRixService.CallLogDataViewModelProvider;
        public CachedMessageSearchDataViewModelProvider CachedMessageSearchDataViewModelProvider => BeldeRixService.CachedMessageSearchDataViewModelProvider;

        public string SearchConversationListText
        {
            get { return _searchConversationListText; }
            set
            {
                if (_searchConversationListText == value) return;
                _searchConversationListText = value;
                OnPropertyChanged(nameof(SearchConversationListText));
            }
        }

        public bool IsConversationListSearchBarVisible
        {
            get { return _isConversationListSearchBarVisible; }
            set
            {
                if (_isConversationListSearchBarVisible == value)
                {
                    return;
                }

                _isConversationListSearchBarVisible = value;
                OnPropertyChanged(nameof(IsConversationListSearchBarVisible));
            }
        }

        /// <summary>
        /// Both mode flags feed IsLocalConversationSearchActive, so each of their setters raises it
        /// as well.
        /// </summary>
        public bool IsConversationListSearchActive
        {
            get { return _isConversationListSearchActive; }
            set
            {
                if (_isConversationListSearchActive == value) return;
                _isConversationListSearchActive = value;
                OnPropertyChanged(nameof(IsConversationListSearchActive));
                OnPropertyChanged(nameof(IsLocalConversationSearchActive));
            }
        }

        public bool IsRemoteConversationSearchActive
        {
            get { return _isRemoteConversationSearchActive; }
            set
            {
                if (_isRemoteConversationSearchActive == value) return;
                _isRemoteConversationSearchActive = value;
                OnPropertyChanged(nameof(IsRemoteConversationSearchActive));
                OnPropertyChanged(nameof(IsLocalConversationSearchActive));
            }
        }

        /// <summary>
        /// Local results count only while a list search is active outside remote mode. For example,
        /// active with remote set gives false, and active without remote gives true.
        /// </summary>
        public bool IsLocalConversationSearchActive => IsConversationListSearchActive && !IsRemoteConversationSearchActive;

        public string SearchConversationText
        {
            get { return _searchConversationText; }
            set
            {
                if (_searchConversationText == value) return;
                _searchConversationText = value;
                OnPropertyChanged(nameof(SearchConversationText));
            }
        }

        public bool IsConversationSearchBarVisible
        {
            get { return _isConversationSearchBarVisible; }
            set
            {
                if (_isConversationSearchBarVisible == value)
                {
                    return;
                }

                _isConversationSearchBarVisible = value;
                OnPropertyChanged(nameof(IsConversationSearchBarVisible));
            }
        }

        /// <summary>
        /// ApplyBannerState sets the banner text and this flag together from the provider's banner
        /// state.
        /// </summary>
        public bool IsSearchPolicyGateNotificationVisible
        {
            get { return _isSearchPolicyGateNotificationVisible; }
            set
            {
                if (_isSearchPolicyGateNotificationVisible == value) return;
                _isSearchPolicyGateNotificationVisible = value;
                OnPropertyChanged(nameof(IsSearchPolicyGateNotificationVisible));
            }
        }

        public string SearchPolicyGateNotificationText
        {
            get { return _searchPolicyGateNotificationText; }
            set
            {
                if (_searchPolicyGateNotificationText == value) return;
                _searchPolicyGateNotificationText = value;
                OnPropertyChanged(nameof(SearchPolicyGateNotificationText));
            }
        }

        /// <summary>
        /// Closes the in-conversation search first, then empties the conversation view. It clears
        /// the selection in the conversation list, contacts and call log, and raises the compose
        /// properties that depend on an open conversation.
        /// </summary>
        public void InitAsNoConversation()
        {
            CloseConversationSearch();
            BeldeRixService.ConversationMessagesDataViewModelProvider.InitAsNoConversation();
            ConversationListDataViewModelProvider.UnselectConversation();
            ContactListDataViewModelProvider.UnselectContact();
            CallLogDataViewModelProvider.UnselectCallLogItem();

            OnPropertyChanged(nameof(IsComposeMessageInputEnabled));
            OnPropertyChanged(nameof(ComposeMessageDisabledText));
        }

        /// <summary>
        /// Loads the given conversation and syncs the other lists to it. After loading, the contact
        /// and call log selections are cleared and the compose properties are raised. The
        /// conversation list selection then follows the loaded view model, and the device is asked
        /// for newer messages.
        /// </summary>
        public async Task InitConversationByAndroidConversationId(
            long androidConversationId,
            string conversationColorRgb,
            long? targetMessageRepositoryId = null,
            int targetMessageWindowOlderCount = 0,
            int targetMessageWindowNewerCount = 0,
            bool forceReload = false)
        {
            var provider = BeldeRixService.ConversationMessagesDataViewModelProvider;
            // The search is closed only on a switch or forced reload, so reopening the same
            // conversation keeps its search. For example, open id 7 and request 7 gives false;
            // open 7 and request 9, or nothing open, gives true.
            bool wasClosed = provider.ViewModel.AndroidConversationId == null
                || provider.ViewModel.AndroidConversationId != androidConversationId;
            if (forceReload || wasClosed)
            {
                CloseConversationSearch();
            }

            await provider.InitAsConversationByAndroidConversationId(
                androidConversationId, conversationColorRgb,
                targetMessageRepositoryId, targetMessageWindowOlderCount, targetMessageWindowNewerCount,
                forceReload: forceReload);

            ContactListDataViewModelProvider.UnselectContact();
            CallLogDataViewModelProvider.UnselectCallLogItem();

            OnPropertyChanged(nameof(IsComposeMessageInputEnabled));
            OnPropertyChanged(nameof(ComposeMessageDisabledText));

            // Selection prefers the repository id. Without it, a null or -1 Android id unselects
            // the list, and any other Android id is selected directly.
            if (ConversationMessagesDataViewModelProvider.ViewModel.RepositoryConversationId.HasValue)
            {
                ConversationListDataViewModelProvider.SelectConversationByRepositoryConversationId(ConversationMessagesDataViewModelProvider.ViewModel.RepositoryConversationId.Value);
            }
            else if (ConversationMessagesDataViewModelProvider.ViewModel.AndroidConversationId == null || ConversationMessagesDataViewModelProvider.ViewModel.AndroidConversationId == -1)
            {
                ConversationListDataViewModelProvider.UnselectConversation();
            }
            else
            {
                ConversationListDataViewModelProvider.SelectConversationByAndroidConversationId(ConversationMessagesDataViewModelProvider.ViewModel.AndroidConversationId.Value);
            }

            RequestActiveConversationMessagesUpdate();
        }

        /// <summary>
        /// Gives the same selection follow-up as InitConversationByAndroidConversationId, but does
        /// not close the in-conversation search before loading.
        /// </summary>
        public async Task InitOrStartNewConversationByPhoneNumber(
            string phoneNumber,
            string displayName,
            string conversationColorRgb)
        {
            await BeldeRixService.ConversationMessagesDataViewModelProvider.InitOrStartNewConversationByPhoneNumber(phoneNumber, displayName, conversationColorRgb);

            ContactListDataViewModelProvider.UnselectContact();
            CallLogDataViewModelProvider.UnselectCallLogItem();

            OnPropertyChanged(nameof(IsComposeMessageInputEnabled));
            OnPropertyChanged(nameof(ComposeMessageDisabledText));

            if (ConversationMessagesDataViewModelProvider.ViewModel.RepositoryConversationId.HasValue)
            {
                ConversationListDataViewModelProvider.SelectConversationByRepositoryConversationId(ConversationMessagesDataViewModelProvider.ViewModel.RepositoryConversationId.Value);
            }
            else if (ConversationMessagesDataViewModelProvider.ViewModel.AndroidConversationId == null || ConversationMessagesDataViewModelProvider.ViewModel.AndroidConversationId == -1)
            {
                ConversationListDataViewModelProvider.UnselectConversation();
            }
            else
            {
                ConversationListDataViewModelProvider.SelectConversationByAndroidConversationId(ConversationMessagesDataViewModelProvider.ViewModel.AndroidConversationId.Value);
            }

            RequestActiveConversationMessagesUpdate();
        }

        /// <summary>
        /// Copies the list query into the in-conversation search of the open conversation. Blank
        /// list text hides the bar and clears the search. Otherwise the bar opens with the same
        /// text. When the conversation has a repository id, the search runs with
        /// preferredMessageRepositoryId passed to the provider; without one the search is cleared
        /// while the bar stays shown.
        /// </summary>
        public async Task SynchronizeConversationSearchWithListAsync(long? preferredMessageRepositoryId = null)
        {
            string query = SearchConversationListText;
            Log.D(Tag, () => $"SynchronizeConversationSearchWithListAsync: query={query ?? "{null}"}, preferredMessageRepositoryId={preferredMessageRepositoryId?.ToString() ?? "{null}"}, activeAndroidConversationId={ConversationMessagesDataViewModelProvider.ViewModel.AndroidConversationId?.ToString() ?? "{NULL}"}, repositoryConversationId={ConversationMessagesDataViewModelProvider.ViewModel.RepositoryConversationId?.ToString() ?? "{NULL}"}");

            if (string.IsNullOrWhiteSpace(query))
            {
                IsConversationSearchBarVisible = false;
                SearchConversationText = string.Empty;
                BeldeRixService.CachedMessageSearchDataViewModelProvider.ClearConversationSearch();
                return;
            }

            IsConversationSearchBarVisible = true;
            // The flag wraps only this assignment, so SearchConversationTextChangedCommand, if run
            // during it, does not invalidate the search that is executed next.
            _suppressConversationSearchTextChanged = true;
            SearchConversationText = query;
            _suppressConversationSearchTextChanged = false;

            uint? repositoryId = ConversationMessagesDataViewModelProvider.ViewModel.RepositoryConversationId;
            if (!repositoryId.HasValue)
            {
                BeldeRixService.CachedMessageSearchDataViewModelProvider.ClearConversationSearch();
                return;
            }

            await BeldeRixService.CachedMessageSearchDataViewModelProvider.ExecuteConversationSearchAsync(
                BeldeRixService.CommunicationService.ConnectedRemoteDeviceInfo.RegisteredDeviceId,
                repositoryId.Value,
                query,
                preferredMessageRepositoryId);
        }

        /// <summary>
        /// Re-opens the current conversation with forceReload, which also closes the
        /// in-conversation search. Nothing happens when no conversation is open or its id is -1.
        /// </summary>
        public async Task ReloadConversationViewAsync()
        {
            var provider = BeldeRixService.ConversationMessagesDataViewModelProvider;
            long? androidConversationId = provider.ViewModel.AndroidConversationId;

            if (androidConversationId == null || androidConversationId == -1)
            {
                return;
            }

            await InitConversationByAndroidConversationId(
                androidConversationId.Value,
                provider.ViewModel.ConversationColorRgb,
                forceReload: true);
        }

        /// <summary>
        /// The service passes the conversation id and its color as a tuple. Loading starts without
        /// being awaited, and the disposed check stops any start after Dispose.
        /// </summary>
        private void BeldeRixService_OnInitConversationByAndroidConversationIdRequested(object sender, (long Item1, string Item2) args)
        {
            if (_isDisposed)
            {
                return;
            }

            _ = InitConversationByAndroidConversationId(args.Item1, args.Item2);
        }

        /// <summary>
        /// Changed messages of the conversation that the in-conversation search runs on are
        /// searched again, so its hits follow them.
        /// </summary>
        private void BeldeRixService_OnConversationMessagesChanged(object sender, ConversationMessagesChangedEventArgs args)
        {
            if (_isDisposed || args.ConversationRepositoryId != ConversationMessagesDataViewModelProvider.ViewModel.RepositoryConversationId)
            {
                return;
            }

            var searchProvider = BeldeRixService.CachedMessageSearchDataViewModelProvider;
            // Only the changed message ids are rechecked, using the search text the conversation
            // search view model holds at this moment. The returned task is discarded.
            _ = searchProvider.RefreshConversationSearchForMessages(
                BeldeRixService.CommunicationService.ConnectedRemoteDeviceInfo.RegisteredDeviceId,
                args.ConversationRepositoryId,
                searchProvider.ConversationSearchViewModel.SearchText,
                args.MessageRepositoryIds);
        }

        private void SearchContactsService_OnDataReceived(object sender, RemoteSearchServiceDataEventArgs<ContactData> args)
        {
            if (_isDisposed)
            {
                return;
            }

            BeldeRixService.ContactListDataViewModelProvider.Add(args.Data, args.IsLastInBatch);
        }

        /// <summary>
        /// A cancelled search marks NoResults only when no contacts were received. A completed
        /// search marks NoResults for a zero count, and any other count leaves the state as the
        /// list provider set it.
        /// </summary>
        private void SearchContactsService_OnResultReceived(object sender, RemoteSearchServiceResultEventArgs args)
        {
            if (_isDisposed)
            {
                return;
            }

            // Null session means the search was cancelled.
            if (string.IsNullOrEmpty(args.SearchSessionGuid))
            {
                if (ContactListDataViewModelProvider.ViewModel.Items.Count == 0)
                {
                    ContactListDataViewModelProvider.ViewModel.RemoteSearchServiceState = SearchServiceState.NoResults;
                }
                return;
            }

            if (args.SearchResultCount == 0)
            {
                ContactListDataViewModelProvider.ViewModel.RemoteSearchServiceState = SearchServiceState.NoResults;
            }
        }

        /// <summary>
        /// Work runs through the UI dispatcher because it changes bound results. When
        /// Application.Current is null the batch is dropped. The disposed flag is checked again
        /// inside because disposal can happen before the dispatcher runs the callback.
        /// </summary>
        private void RemoteConversationSearchService_OnDataReceived(object sender, RemoteSearchServiceDataEventArgs<RemoteConversationSearchConversation> args)
        {
            if (_isDisposed)
            {
                return;
            }

            Application.Current?.Dispatcher.Invoke(() =>
            {
                if (_isDisposed || args.Data == null)
                {
                    return;
                }

                RemoteConversationSearchResultsViewModel.AddResultBatch(
                    args.Data, RemoteConversationSearchResultsViewModel.SearchQuery);

                // The comparison uses enum order, so any state at or before WaitingForResults
                // becomes ReceivingResults on the first batch.
                if (RemoteConversationSearchResultsViewModel.RemoteSearchServiceState <= SearchServiceState.WaitingForResults)
                {
                    RemoteConversationSearchResultsViewModel.RemoteSearchServiceState = SearchServiceState.ReceivingResults;
                }

                // At a batch end a final state is set unless the result handler already chose
                // PartialResults or ShowingResults. For example, 4 collected items give
                // ShowingResults and none gives NoResults.
                if (args.IsLastInBatch && RemoteConversationSearchResultsViewModel.RemoteSearchServiceState
                    != SearchServiceState.PartialResults &&
                    RemoteConversationSearchResultsViewModel.RemoteSearchServiceState
                    != SearchServiceState.ShowingResults)
                {
                    RemoteConversationSearchResultsViewModel.RemoteSearchServiceState =
                        RemoteConversationSearchResultsViewModel.Items.Count > 0
                            ? SearchServiceState.ShowingResults
                            : SearchServiceState.NoResults;
                }
            });
        }

        /// <summary>
        /// The result event decides the final state. Zero collected items give NoResults whatever
        /// count was reported. Otherwise HasMoreResults picks PartialResults over ShowingResults;
        /// for example, 12 items with more available give PartialResults.
        /// </summary>
        private void RemoteConversationSearchService_OnResultReceived(object sender, RemoteSearchServiceResultEventArgs args)
        {
            if (_isDisposed)
            {
                return;
            }

            Application.Current?.Dispatcher.Invoke(() =>
            {
                if (_isDisposed)
                {
                    return;
                }

                if (args.SearchResultCount == 0 && RemoteConversationSearchResultsViewModel.Items.Count == 0)
                {
                    RemoteConversationSearchResultsViewModel.RemoteSearchServiceState = SearchServiceState.NoResults;
                }
                else if (RemoteConversationSearchResultsViewModel.Items.Count == 0)
                {
                    RemoteConversationSearchResultsViewModel.RemoteSearchServiceState = SearchServiceState.NoResults;
                }
                else
                {
                    RemoteConversationSearchResultsViewModel.RemoteSearchServiceState = args.HasMoreResults
                        ? SearchServiceState.PartialResults
                        : SearchServiceState.ShowingResults;
                }
            });
        }

        /// <summary>
        /// Only the two banner properties trigger an update. The sender is cast to the provider
        /// type, matching the provider whose PropertyChanged the constructor subscribes to.
        /// </summary>
        private void ProviderBannerState_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_isDisposed)
            {
                return;
            }

            if (e.PropertyName != nameof(ConversationMessagesDataViewModelProvider.SearchPolicyGateBannerState)
                && e.PropertyName != nameof(ConversationMessagesDataViewModelProvider.SearchPolicyGatePendingMessageUiCount))
            {
                return;
            }

            ApplyBannerState((ConversationMessagesDataViewModelProvider)sender);
        }

        /// <summary>
        /// A null provider or any state besides the three listed hides the banner and empties its
        /// text. Waiting text includes the pending count, and the two new-message states use fixed
        /// resource strings.
        /// </summary>
        private void ApplyBannerState(ConversationMessagesDataViewModelProvider provider)
        {
            if (provider == null)
            {
                IsSearchPolicyGateNotificationVisible = false;
                SearchPolicyGateNotificationText = string.Empty;
                return;
            }

            switch (provider.SearchPolicyGateBannerState)
            {
                case SearchPolicyGateBannerState.WaitingForResults:
                    IsSearchPolicyGateNotificationVisible = true;
                    SearchPolicyGateNotificationText = BuildSearchPolicyGateWaitingText(provider.SearchPolicyGatePendingMessageUiCount);
                    break;
                case SearchPolicyGateBannerState.NewMessagesPending:
                    IsSearchPolicyGateNotificationVisible = true;
                    SearchPolicyGateNotificationText = StringResources.Get("MessagingPage-SearchContext-NewMessages");
                    break;
                case SearchPolicyGateBannerState.NewMessagesFinished:
                    IsSearchPolicyGateNotificationVisible = true;
                    SearchPolicyGateNotificationText = StringResources.Get("MessagingPage-SearchContext-NewMessagesFinished");
                    break;
                default:
                    IsSearchPolicyGateNotificationVisible = false;
                    SearchPolicyGateNotificationText = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// A zero or negative count returns the base text alone. Otherwise the singular or plural
        /// phrase is formatted with the count and appended with a space and "...". For example, 1
        /// uses the singular key and 3 uses the plural key.
        /// </summary>
        private static string BuildSearchPolicyGateWaitingText(int pendingMessageCount)
        {
            var baseText = StringResources.Get("MessagingPage-SearchContext-WaitingForResults");
            if (pendingMessageCount <= 0)
            {
                return baseText;
            }

            string countKey = pendingMessageCount == 1
                ? "MessagingPage-SearchContext-MessageCountSingular"
                : "MessagingPage-SearchContext-MessageCountPlural";
            var countPhrase = string.Format(StringResources.Get(countKey), pendingMessageCount);
            return baseText + " " + countPhrase + "...";
        }

        /// <summary>
        /// A null or -1 id means no device conversation is open, so no update is requested.
        /// </summary>
        private void RequestActiveConversationMessagesUpdate()
        {
            long? conversationId = ConversationMessagesDataViewModelProvider.ViewModel.AndroidConversationId;
            if (conversationId == null || conversationId == -1)
            {
                return;
            }

            BeldeRixService.RequestConversationMessagesUpdate(conversationId.Value);
        }

        /// <summary>
        /// Every command is assigned once in the constructor. The properties are get-only, so
        /// bindings always see the same instance.
        /// </summary>
        public ICommand RefreshCommand { get; }

        public ICommand DisconnectCommand { get; }

        public ICommand ShowConversationsListCommand { get; }

        public ICommand StartConversationCommand { get; }

        public ICommand SendMessageCommand { get; }

        public ICommand SearchContactsCommand { get; }

        public ICommand GetAllContactsCommand { get; }

        public ICommand GetMoreCallLogItems { get; }

        public ICommand ShowContactsListCommand { get; }

        public ICommand ShowCallLogCommand { get; }

        public ICommand SearchTextChangedCommand { get; }

        public ICommand RemoteConversationSearchCommand { get; }

        public ICommand SwitchToLocalSearchCommand { get; }

        public ICommand CallContactCommand { get; }

        public ICommand RefreshConversationMessagesCommand { get; }

        public ICommand ReloadConversationMessagesCommand { get; }

        public ICommand CopyContactToClipboardCommand { get; }

        public ICommand SearchConversationListCommand { get; }

        public ICommand SearchConversationListTextChangedCommand { get; }

        public ICommand ToggleConversationListSearchCommand { get; }

        public ICommand SearchConversationCommand { get; }

        public ICommand SearchConversationTextChangedCommand { get; }

        public ICommand SearchConversationNextCommand { get; }

        public ICommand SearchConversationPrevCommand { get; }

        public ICommand ToggleConversationSearchCommand { get; }

        public ICommand DebugClearConversationCommand { get; }

        /// <summary>
        /// The value lives on BeldeRixService, not on this class. Enabling goes through
        /// EnableTipsAndPersist. Disabling with a tips panel open is handed to the panel's
        /// DisableAndPersist; without a panel, the service flag is cleared here and the change
        /// raised. Assignments after Dispose, or of the current value, do nothing.
        /// </summary>
        public bool IsTipsEnabled
        {
            get => BeldeRixService.IsTipsEnabled;
            set
            {
                if (_isDisposed || IsTipsEnabled == value)
                {
                    return;
                }

                if (value)
                {
                    EnableTipsAndPersist();
                }
                else if (_tipsPanel != null)
                {
                    _tipsPanel.DisableAndPersist();
                }
                else
                {
                    BeldeRixService.IsTipsEnabled = false;
                    RaiseTipsPreferenceChanged();
                }
            }
        }

        /// <summary>
        /// The menu offers the opposite of the current state: show while tips are off, disable
        /// while they are on.
        /// </summary>
        public string TipsMenuText
        {
            get
            {
                if (!IsTipsEnabled) return StringResources.Get("Tips-Menu-Show");
                return StringResources.Get("Tips-Menu-Disable");
            }
        }

        /// <summary>
        /// Persists the enabled flag on the service before showing the panel, because
        /// ShowTipsFromStart returns early while IsTipsEnabled is false.
        /// </summary>
        public void EnableTipsAndPersist()
        {
            if (_isDisposed)
            {
                return;
            }

            BeldeRixService.IsTipsEnabled = true;
            ShowTipsFromStart();
            RaiseTipsPreferenceChanged();
        }

        /// <summary>
        /// Any item under the tips id is removed first so the new panel takes its place. The panel
        /// is stored and its Closed event hooked before it is added at the top (index 0). When Add
        /// returns false, the new panel is closed right away.
        /// </summary>
        private void ShowTipsFromStart()
        {
            if (_isDisposed || !IsTipsEnabled)
            {
                return;
            }

            TopNotificationPanel.TryRemove("MessagingPage.Tips");
            var panel = new TipsPanelViewModel(
                BeldeRixService,
                ToggleConversationListSearchCommand);
            _tipsPanel = panel;
            panel.Closed += TipsPanel_OnClosed;

            if (!TopNotificationPanel.Add(panel, index: 0))
            {
                panel.Close();
            }
        }

        /// <summary>
        /// The handler is removed from every closing panel, but _tipsPanel is cleared only when the
        /// closing panel is the current one.
        /// </summary>
        private void TipsPanel_OnClosed(object sender, EventArgs args)
        {
            if (sender is not TipsPanelViewModel panel)
            {
                return;
            }

            panel.Closed -= TipsPanel_OnClosed;

            // A panel replaced by a newer one may close later; this check keeps it from clearing
            // the reference to its replacement.
            if (!ReferenceEquals(_tipsPanel, panel))
            {
                return;
            }

            _tipsPanel = null;
            RaiseTipsPreferenceChanged();
        }

        /// <summary>
        /// Raises IsTipsEnabled together with TipsMenuText, whose text is derived from it.
        /// </summary>
        private void RaiseTipsPreferenceChanged()
        {
            OnPropertyChanged(nameof(IsTipsEnabled));
            OnPropertyChanged(nameof(TipsMenuText));
        }
    }
}
