/*
 * Shows the phone numbers of the members of the picked contact groups by running a remote search
 * that is registered in the shared service under a fixed name. The constructor wires the search's
 * two events: each data event adds one member's numbers and marks results as arriving, switching
 * to showing at the end of a batch, and the final result event settles on showing or no results.
 * ShowGroupMembers resets the session, the list and the state before each new request.
 */
using System;
using System.Collections;
using BelbeVo.Components.Data.Contacts;
using BelbeVo.Components.Icl.SearchService;
using BelbeVo.Components.Service;
using BelbeVo.Components.Util;
using BelbeVo.Extensions;
using BelbeVo.UI.Controls;
using LogLib;

#nullable enable
namespace BelbeVo.UI.Windows.SendNewMessage.ViewModel
{
    /// <summary>
    /// Lists the members of the picked phone contact groups, one item per phone number. Dispose
    /// must be called so the search service name is freed in the shared service.
    /// </summary>
    public class PhoneGroupMembersViewModel : SearchItemsViewModelProvider<ContactGroupMemberViewModel>, IDisposable
    {
        private const string Tag = nameof(PhoneGroupMembersViewModel);

        /// <summary>
        /// The registration key in the shared service; Dispose unregisters the same name, so only
        /// one instance should be registered at a time.
        /// </summary>
        private const string SearchServiceName = "PhoneGroupMembersWindowContactGroupMembersSearchService";

        private readonly BeldeRixService _beldeRixService;
        private readonly RemoteSearchService<ContactGroupMemberData> _remoteSearchService;

        public PhoneGroupMembersViewModel(BeldeRixService beldeRixService, IComparer itemsComparer)
            : base(itemsComparer ?? throw new ArgumentNullException(nameof(itemsComparer)))
        {
            _beldeRixService = beldeRixService ?? throw new ArgumentNullException(nameof(beldeRixService));
            _remoteSearchService = new RemoteSearchService<ContactGroupMemberData>();
            _remoteSearchService.OnRemoteSearchServiceDataReceived += (_, args) =>
            {
                // Set on every data event, so the first member of a batch moves the state out of
                // waiting.
                RemoteSearchServiceState = SearchServiceState.ReceivingResults;
                AddGroupMember(args.Data);
                if (args.IsLastInBatch)
                    RemoteSearchServiceState = SearchServiceState.ShowingResults;
            };
            _remoteSearchService.OnRemoteSearchServiceResultReceived += (_, _) =>
            {
                // Decided by the list's count when the search ends, so a search that returned only
                // members without phone numbers also ends as no results.
                RemoteSearchServiceState = Items.Count == 0 ? SearchServiceState.NoResults : SearchServiceState.ShowingResults;
            };
            _beldeRixService.RegisterRemoteSearchService(SearchServiceName, _remoteSearchService);
        }

        /// <summary>
        /// Drops the members shown so far and asks the phone for the members of the given groups;
        /// no groups leaves the list empty.
        /// </summary>
        public void ShowGroupMembers(long[] groupIds)
        {
            // Closing the old session before clearing means members of an earlier request are not
            // added to the new list.
            _remoteSearchService.DisposeSearchSession();
            Items.ClearOnUiThread();
            RemoteSearchServiceState = SearchServiceState.NoSearchStarted;
            // An empty array stops here with the state left at no search started, and no request
            // is sent.
            if (groupIds.Length == 0) return;
            if (!_beldeRixService.IsRemoteDeviceConnected)
            {
                DialogHelpers.ShowRemoteDeviceHasDisconnected();
                return;
            }

            // The session is opened before the request so that the request can carry its guid.
            _remoteSearchService.InitSearchSession();
            RemoteSearchServiceState = SearchServiceState.WaitingForResults;
            _beldeRixService.RequestContactGroupMembersSearch(groupIds, _remoteSearchService.SearchSessionGuid);
        }

        private void AddGroupMember(ContactGroupMemberData member)
        {
            // A member with no contact data or no phone items adds nothing; one with three numbers
            // adds three items sharing one display name.
            if (member.ContactData?.ContactItems == null) return;
            foreach (var contactItem in member.ContactData.ContactItems)
            {
                Items.AddOnUiThread(new ContactGroupMemberViewModel
                {
                    DisplayName = member.ContactData.DisplayName,
                    Address = contactItem.GetItemAddress,
                    AddressType = contactItem.GetItemAddressType
                });
            }
        }

        public void Dispose()
        {
            // Failures are only logged, so Dispose does not throw.
            try
            {
                _beldeRixService.UnregisterRemoteSearchService(SearchServiceName);
            }
            catch (Exception e)
            {
                Log.D(Tag, () => e.Message);
            }
        }
    }
}
