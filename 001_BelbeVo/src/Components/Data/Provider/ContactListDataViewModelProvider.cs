/*
 * Keeps one contact list view model and fills it from contact data, skipping rows already present.
 * Add, which runs under a lock shared by every instance, turns each contact item into a list row
 * and marks the search as showing results. DisposeContactsList empties the list and sets the state
 * back to no search started.
 */
using System;
using System.Linq;
using BelbeVo.Components.Data.Contacts;
using BelbeVo.Components.Data.Messaging;
using BelbeVo.Components.Util;
using BelbeVo.Extensions;
using BelbeVo.UI.Controls;
using BelbeVo.UI.Controls.Contacts.ViewModel;
using LogLib;

namespace BelbeVo.Components.Data.Provider;

public class ContactListDataViewModelProvider {
    private const string Tag = "ContLstDataModelProvider";

    public ContactListDataViewModelProvider() {
        ViewModel = new ContactListViewModel {
            Items = [],
            RemoteSearchServiceState = SearchServiceState.NoSearchStarted
        };
    }

    public void UnselectContact() {
        ViewModel.SelectedItem = null;
    }

    public void DisposeContactsList() {
        ViewModel.Items.ClearOnUiThread();
        ViewModel.RemoteSearchServiceState = SearchServiceState.NoSearchStarted;
    }

    /// <summary>
    /// Adds one row per contact item unless a matching row already exists. A contact with no items
    /// changes nothing, not even the search state. Errors are logged and swallowed, so rows added
    /// before a failure stay in the list.
    /// </summary>
    public void Add(ContactData contactData, bool isLastInBatch) {
        try {
            lock (AddItemLock) {
                foreach (var contactItem in contactData.ContactItems) {
                    // A row counts as a duplicate only when its display name equals the contact's
                    // under current-culture comparison and its address is an exact or NSN match;
                    // the same number under another name is added again.
                    if (!ViewModel.Items.Where(x => string.Equals(x.Recipient.DisplayName, contactData.DisplayName,
                                StringComparison.CurrentCulture))
                            .ToArray()
                            .Any(x =>
                                PhoneNumberHelpers.IsPhoneNumberExactOrNsnMatch(x.Recipient.Address,
                                    contactItem.GetItemAddress))) {
                        // The badge colour comes from the display name, or from the address when
                        // the name is null.
                        var rcpModel = new ContactListItemViewModel {
                            InitialsRgb =
                                RecipientsHelpers.GenerateBadgeColorHexString(contactData.DisplayName ??
                                                                              contactItem.GetItemAddress),
                            Recipient = new RecipientAddress {
                                DisplayName = contactData.DisplayName,
                                Address = contactItem.GetItemAddress,
                                AddressType = contactItem.GetItemAddressType
                            },
                            IsSelected = false
                        };
                        ViewModel.Items.AddOnUiThread(rcpModel);
                    }

                    ViewModel.RemoteSearchServiceState = SearchServiceState.ShowingResults;
                }
            }
        } catch (Exception ex) {
            Log.E(Tag, "Failed to add ContactData item.", ex);
        }
    }

    public ContactListViewModel ViewModel { get; }

    /// <summary>
    /// Static, so Add calls on different provider instances are serialized too.
    /// </summary>
    private static readonly object AddItemLock = new();
}
