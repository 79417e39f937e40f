/*
 * Drives a window that searches contacts held on a connected remote device. The search commands
 * open a new search session and send a request tagged with its SearchSessionGuid. Results come
 * back through a RemoteSearchService that is registered by name with BeldeRixService, and its
 * handlers add contacts to the provider and move the provider's RemoteSearchServiceState. A new
 * search or a text change first ends the previous session, empties the list and resets the state
 * to NoSearchStarted. Dispose unregisters the service under the same name it was registered with.
 */
using System;
using System.Collections;
using System.Windows.Input;
using BelbeVo.Components.Data.Contacts;
using BelbeVo.Components.Icl.SearchService;
using BelbeVo.Components.Wpf;
using BelbeVo.Components.Wpf.Commands;
using BelbeVo.UI.Controls;
using BelbeVo.Components.Service;
using BelbeVo.Components.Util;
using BelbeVo.Extensions;
using LogLib;

#nullable enable
namespace BelbeVo.UI.Windows.SendNewMessage.ViewModel
{
    public class PhoneContactsViewModel : ViewModelBase, IDisposable
    {
        private const string Tag = nameof(PhoneContactsViewModel);

        /// <summary>
        /// Key used both to register the search service in the constructor and to unregister it in
        /// Dispose, so the two calls must use the same name.
        /// </summary>
        private const string SearchServiceName = "PhoneContactsWindowContactsSearchService";
        #region members
        private readonly BeldeRixService _beldeRixService;
        private readonly IRemoteSearchService<ContactData> _remoteSearchService;
        private string? _searchPhoneContactsInputText;

        #endregion
        #region init
        /// <summary>
        /// Both arguments are required; a null for either throws ArgumentNullException before the
        /// search service is registered.
        /// </summary>
        public PhoneContactsViewModel(BeldeRixService beldeRixService, IComparer itemsComparer)
        {
            _beldeRixService = beldeRixService ?? throw new ArgumentNullException(nameof(beldeRixService));
            PhoneContactItemsViewModelProvider =
                new ContactItemsViewModelProvider(itemsComparer ?? throw new ArgumentNullException(nameof(itemsComparer)));
            var remoteSearchService = new RemoteSearchService<ContactData>();
            // Each received contact is added as it arrives, and the state stays at
            // ReceivingResults until the item flagged IsLastInBatch switches it to ShowingResults.
            remoteSearchService.OnRemoteSearchServiceDataReceived += (_, args) =>
            {
                PhoneContactItemsViewModelProvider.RemoteSearchServiceState = SearchServiceState.ReceivingResults;
                PhoneContactItemsViewModelProvider.AddContact(args.Data);
                if (args.IsLastInBatch)
                {
                    PhoneContactItemsViewModelProvider.RemoteSearchServiceState =
                        SearchServiceState.ShowingResults;
                }
            };
            // Final outcome of a search. When a session id is present, the reported count decides
            // the state, and 0 gives NoResults. When the session id is null or empty, the count is
            // ignored and the state depends on whether the list already holds items.
            remoteSearchService.OnRemoteSearchServiceResultReceived += (_, args) =>
            {
                if (string.IsNullOrEmpty(args.SearchSessionGuid))
                {
                    PhoneContactItemsViewModelProvider.RemoteSearchServiceState =
                        PhoneContactItemsViewModelProvider.Items.Count == 0
                            ? SearchServiceState.NoResults
                            : SearchServiceState.ShowingResults;
                    return;
                }
                PhoneContactItemsViewModelProvider.RemoteSearchServiceState = args.SearchResultCount == 0
                    ? SearchServiceState.NoResults
                    : SearchServiceState.ShowingResults;
            };
            // The handlers are attached before registration, and the commands are created after
            // it, so no search can be requested before results can be received.
            _beldeRixService.RegisterRemoteSearchService(SearchServiceName, remoteSearchService);
            _remoteSearchService = remoteSearchService;

            // Both search commands check the device connection first. When it is disconnected, a
            // dialog is shown and the current session and list are left untouched.
            SearchPhoneContactsCommand = new RelayCommand(() =>
            {
                if (!_beldeRixService.IsRemoteDeviceConnected)
                {
                    DialogHelpers.ShowRemoteDeviceHasDisconnected();
                    return;
                }
                SearchPhoneContacts();
            });

            GetAllContactsCommand = new RelayCommand(() =>
            {
                if (!_beldeRixService.IsRemoteDeviceConnected)
                {
                    DialogHelpers.ShowRemoteDeviceHasDisconnected();
                    return;
                }
                GetAllPhoneContacts();
            });

            // Editing the search text discards the current session and its results without
            // starting a new search.
            SearchTextChangedCommand = new RelayCommand(DisposePhoneSearch);
        }
        #endregion
        #region private methods
        /// <summary>
        /// Order matters: the old session is disposed and the list cleared first. A new session is
        /// then created so that the SearchSessionGuid read for the request belongs to it.
        /// WaitingForResults is set before the request is sent, so the handlers can replace it when
        /// results arrive.
        /// </summary>
        private void SearchPhoneContacts() 
        {
            DisposePhoneSearch();

            _remoteSearchService.InitSearchSession();
            PhoneContactItemsViewModelProvider.RemoteSearchServiceState = SearchServiceState.WaitingForResults;
            // The input text is null if the user has never typed anything.
            _beldeRixService.RequestContactsSearch(_searchPhoneContactsInputText, _remoteSearchService.SearchSessionGuid);
        }

        private void GetAllPhoneContacts()
        {
            DisposePhoneSearch();

            _remoteSearchService.InitSearchSession();
            PhoneContactItemsViewModelProvider.RemoteSearchServiceState = SearchServiceState.WaitingForResults;
            // Differs from SearchPhoneContacts only by sending string.Empty instead of the input
            // text.
            _beldeRixService.RequestContactsSearch(string.Empty, _remoteSearchService.SearchSessionGuid);
        }

        /// <summary>
        /// Shared reset used before every search and on each text change. It leaves the provider
        /// with no items and the state at NoSearchStarted.
        /// </summary>
        private void DisposePhoneSearch() 
        {
            _remoteSearchService.DisposeSearchSession();
            PhoneContactItemsViewModelProvider.Items.ClearOnUiThread();
            PhoneContactItemsViewModelProvider.RemoteSearchServiceState = SearchServiceState.NoSearchStarted;
        }
        #endregion
        #region public properties
        public ContactItemsViewModelProvider PhoneContactItemsViewModelProvider { get; }

        public string? SearchPhoneContactsInputText
        {
            get => _searchPhoneContactsInputText;
            set
            {
                // PropertyChanged is raised only when the value actually changes.
                if (value == _searchPhoneContactsInputText) return;
                _searchPhoneContactsInputText = value;
                OnPropertyChanged(nameof(SearchPhoneContactsInputText));
            }
        }

        public ICommand SearchPhoneContactsCommand { get; }

        public ICommand GetAllContactsCommand { get; }

        public ICommand SearchTextChangedCommand { get; }
        #endregion

        #region IDisposable Support
        /// <summary>
        /// Any exception from unregistering is caught and its message passed to Log.D, so Dispose
        /// does not throw from this call.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _beldeRixService.UnregisterRemoteSearchService(SearchServiceName);
            }
            catch (Exception e)
            {
                Log.D(Tag, ()=>e.Message);
            }
        }
        #endregion
    }
}
