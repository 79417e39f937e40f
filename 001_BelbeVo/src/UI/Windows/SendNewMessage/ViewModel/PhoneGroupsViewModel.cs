/*
 * Drives a window that searches contact groups held on a connected remote device. Each search
 * opens a new session in a RemoteSearchService registered with BeldeRixService and sends the
 * request with that session's SearchSessionGuid. The service's handlers add the groups they
 * receive to ContactGroupItemsViewModelProvider and set its RemoteSearchServiceState. Before any
 * new search, and on every text change, the previous session is disposed, the list is emptied and
 * the state is reset to NoSearchStarted. Dispose unregisters the service by the name used at
 * registration.
 */
using System;
using System.Collections;
using System.Windows.Input;
using BelbeVo.Components.Data.Contacts;
using BelbeVo.Components.Icl.SearchService;
using BelbeVo.UI.Controls;
using BelbeVo.Components.Service;
using BelbeVo.Components.Util;
using BelbeVo.Components.Wpf;
using BelbeVo.Components.Wpf.Commands;
using BelbeVo.Extensions;
using LogLib;

#nullable enable
namespace BelbeVo.UI.Windows.SendNewMessage.ViewModel
{
    public class PhoneGroupsViewModel : ViewModelBase, IDisposable
    {
        private const string Tag = nameof(PhoneGroupsViewModel);

        /// <summary>
        /// The same name must be used to register the service in the constructor and to unregister
        /// it in Dispose.
        /// </summary>
        private const string ContactGroupsSearchServiceName = "PhoneGroupsWindowContactGroupsSearchService";
        #region members
        private readonly BeldeRixService _beldeRixService;
        private readonly IRemoteSearchService<ContactGroupData> _remoteGroupsSearchService;
        private string? _searchPhoneGroupsInputText;
        #endregion
        #region init
        /// <summary>
        /// A null for either argument throws ArgumentNullException before the search service is
        /// registered.
        /// </summary>
        public PhoneGroupsViewModel(BeldeRixService beldeRixService, IComparer itemsComparer)
        {
            _beldeRixService = beldeRixService ?? throw new ArgumentNullException(nameof(beldeRixService));
            ContactGroupItemsViewModelProvider = new ContactGroupItemsViewModelProvider(itemsComparer ?? throw new ArgumentNullException(nameof(itemsComparer)));
            var remoteGroupsSearchService = new RemoteSearchService<ContactGroupData>();
            // Final outcome of a search. With a session id, a result count of 0 gives NoResults
            // and any other count gives ShowingResults. With a null or empty session id, the state
            // depends instead on whether the list already holds groups.
            remoteGroupsSearchService.OnRemoteSearchServiceResultReceived += (_, args) =>
            {
                if (string.IsNullOrEmpty(args.SearchSessionGuid))
                {
                    ContactGroupItemsViewModelProvider.RemoteSearchServiceState = ContactGroupItemsViewModelProvider.Items.Count == 0 ? SearchServiceState.NoResults : SearchServiceState.ShowingResults;
                    return;
                }
                ContactGroupItemsViewModelProvider.RemoteSearchServiceState = args.SearchResultCount == 0 ? SearchServiceState.NoResults : SearchServiceState.ShowingResults;
            };
            // Unlike the contacts window, every received group sets ShowingResults at once; there
            // is no ReceivingResults stage and no end-of-batch check.
            remoteGroupsSearchService.OnRemoteSearchServiceDataReceived += (_, args) =>
            {
                ContactGroupItemsViewModelProvider.RemoteSearchServiceState = SearchServiceState.ShowingResults;
                ContactGroupItemsViewModelProvider.AddContactGroup(args.Data);
            };

            // Handlers are attached before registration, and the commands are built after it, so
            // no request can be sent before the handlers exist.
            _beldeRixService.RegisterRemoteSearchService(ContactGroupsSearchServiceName, remoteGroupsSearchService);

            _remoteGroupsSearchService = remoteGroupsSearchService;

            // Both search commands require a connected device; otherwise a dialog is shown and the
            // current list and session stay as they are.
            SearchPhoneGroupsCommand = new RelayCommand(() =>
            {
                if (!_beldeRixService.IsRemoteDeviceConnected)
                {
                    DialogHelpers.ShowRemoteDeviceHasDisconnected();
                    return;
                }
                SearchPhoneGroups();
            });

            GetAllGroupsCommand = new RelayCommand(() =>
            {
                if (!_beldeRixService.IsRemoteDeviceConnected)
                {
                    DialogHelpers.ShowRemoteDeviceHasDisconnected();
                    return;
                }
                GetAllPhoneGroups();
            });

            // Changing the search text clears the current results and session but does not start a
            // new search.
            SearchTextChangedCommand = new RelayCommand(DisposePhoneSearch);
        }
        #endregion
        #region private methods
        /// <summary>
        /// The old session is disposed before InitSearchSession so that SearchSessionGuid read in
        /// the request refers to the new session. WaitingForResults is set before sending, so the
        /// handlers' later states override it.
        /// </summary>
        private void SearchPhoneGroups()
        {
            DisposePhoneSearch();

            _remoteGroupsSearchService.InitSearchSession();
            ContactGroupItemsViewModelProvider.RemoteSearchServiceState = SearchServiceState.WaitingForResults;
            _beldeRixService.RequestContactGroupsSearch(_searchPhoneGroupsInputText, _remoteGroupsSearchService.SearchSessionGuid);
        }

        private void GetAllPhoneGroups()
        {
            DisposePhoneSearch();

            _remoteGroupsSearchService.InitSearchSession();
            ContactGroupItemsViewModelProvider.RemoteSearchServiceState = SearchServiceState.WaitingForResults;
            // Only the search string differs from SearchPhoneGroups: string.Empty is sent instead
            // of the typed text.
            _beldeRixService.RequestContactGroupsSearch(string.Empty, _remoteGroupsSearchService.SearchSessionGuid);
        }

        /// <summary>
        /// Leaves the provider empty and in NoSearchStarted; it is called by both search methods
        /// and by SearchTextChangedCommand.
        /// </summary>
        private void DisposePhoneSearch()
        {
            _remoteGroupsSearchService.DisposeSearchSession();
            ContactGroupItemsViewModelProvider.Items.ClearOnUiThread();
            ContactGroupItemsViewModelProvider.RemoteSearchServiceState = SearchServiceState.NoSearchStarted;
        }
        #endregion
        #region public properties
        public ContactGroupItemsViewModelProvider ContactGroupItemsViewModelProvider { get; }

        public string? SearchPhoneGroupsInputText
        {
            get => _searchPhoneGroupsInputText;
            set
            {
                if (value == _searchPhoneGroupsInputText) return;
                _searchPhoneGroupsInputText = value;
                OnPropertyChanged(nameof(SearchPhoneGroupsInputText));
            }
        }

        public ICommand SearchPhoneGroupsCommand { get; }

        public ICommand GetAllGroupsCommand { get; }

        public ICommand SearchTextChangedCommand { get; }
        #endregion

        #region IDisposable Support
        /// <summary>
        /// Exceptions from unregistering are caught and their message passed to Log.D, so Dispose
        /// does not rethrow them.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _beldeRixService.UnregisterRemoteSearchService(ContactGroupsSearchServiceName);
            }
            catch (Exception e)
            {
                Log.D(Tag, () => e.Message);
            }
        }
        #endregion
    }
}
