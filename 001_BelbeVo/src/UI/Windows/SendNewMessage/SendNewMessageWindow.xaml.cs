/*
 * Builds the window's view models in the constructor and binds them to its panels once the XAML
 * components exist. It then follows the service's device status until the window closes. Loaded
 * restores window placement and picker width from the SendNewMessage config section, Closing
 * writes them back, and Closed unsubscribes and disposes the three phone view models. Contacts and
 * group members picked in the pickers are added to a recipients collection, whose change handler
 * appends each one to the RecipientsInput text. Sending parses that text, checks validity, the
 * free-version limit, an empty message and the connection, then calls SendMessage and closes.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BelbeVo.Components.Data.Collections;
using BelbeVo.Components.Data.Contacts;
using BelbeVo.Components.Icl;
using BelbeVo.Components.Service;
using BelbeVo.Components.Util;
using BelbeVo.Components.Wpf.Resources;
using BelbeVo.UI.Windows.SendNewMessage.ViewModel;

namespace BelbeVo.UI.Windows.SendNewMessage
{
    /// <summary>
    /// Composes a message to several recipients: typed, or picked from the phone's contacts and
    /// group members; optionally scheduled; sent through BeldeRixService.SendMessage.
    /// </summary>
    public partial class SendNewMessageWindow
    {
        private readonly BeldeRixService _beldeRixService;
        private readonly SendNewMessageViewModel _sendNewMessageViewModel = new SendNewMessageViewModel();
        private readonly SendNewMessageRecipientsViewModel _recipientsViewModel = new SendNewMessageRecipientsViewModel();
        private readonly PhoneContactsViewModel _phoneContactsViewModel;
        private readonly PhoneGroupsViewModel _phoneGroupsViewModel;
        private readonly PhoneGroupMembersViewModel _phoneGroupMembersViewModel;

        /// <summary>
        /// The status is the connected device's latest RemoteDeviceStatus; without one the window
        /// counts as a free-version device until the service reports a status.
        /// </summary>
        public SendNewMessageWindow(BeldeRixService beldeRixService, RemoteDeviceStatus remoteDeviceStatus)
        {
            // Checked first because every later step in the constructor calls into the service.
            _beldeRixService = beldeRixService ?? throw new ArgumentNullException(nameof(beldeRixService));
            _sendNewMessageViewModel.Initialize(_beldeRixService);
            // A default status stands in until the service reports a real one.
            _sendNewMessageViewModel.RemoteDeviceStatus = remoteDeviceStatus ?? new RemoteDeviceStatus();
            _recipientsViewModel.Recipients = new ObservableCollection<RecipientViewModel>();
            // Subscribed before anything can be added, so every addition reaches the recipients
            // text.
            _recipientsViewModel.Recipients.CollectionChanged += Recipients_OnCollectionChanged;
            _phoneContactsViewModel = new PhoneContactsViewModel(_beldeRixService, new RecipientByDisplayNameComparer());
            _phoneGroupsViewModel = new PhoneGroupsViewModel(_beldeRixService, new ContactGroupByTitleComparer());
            _phoneGroupMembersViewModel = new PhoneGroupMembersViewModel(_beldeRixService, new ContactGroupMemberByDisplayNameComparer());
            // Removed again in Closed. Until then, the service's event keeps a reference to this
            // window.
            _beldeRixService.RemoteDeviceStatusChanged += BeldeRixService_OnRemoteDeviceStatusChanged;

            // Named elements such as ContactsTab are only created by InitializeComponent, so the
            // DataContext assignments must follow it.
            InitializeComponent();

            DataContext = _sendNewMessageViewModel;
            ContactsTab.DataContext = _phoneContactsViewModel;
            GroupsTab.DataContext = _phoneGroupsViewModel;
            GroupMembersPanel.DataContext = _phoneGroupMembersViewModel;
            GroupMembersListBox.DataContext = _phoneGroupMembersViewModel;
            RecipientsPanel.DataContext = _recipientsViewModel;
            // The shortcut is read once here. A change made in the options while this window is
            // open does not reach it.
            ComposeMessage.SendMessageShortcut = _beldeRixService.GetOptionsConfig().SendMessageShortcut;
        }

        /// <summary>
        /// Looked up anew on each access. It yields null when App.BeldeRixConfig is null.
        /// </summary>
        private static SendNewMessageConfigSection ConfigSection =>
            App.BeldeRixConfig?.GetConfigSection<SendNewMessageConfigSection>(SendNewMessageConfigSection.SectionName);

        private void SendNewMessageWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (ConfigSection == null) return;
            ConfigSection.Window.ApplyConfigToWindow(this);
            PickersColumn.Width = new GridLength(ConfigSection.PickersPanelWidth);
        }

        private void SendNewMessageWindow_OnClosing(object sender, CancelEventArgs e)
        {
            if (ConfigSection == null) return;
            ConfigSection.Window.GetConfigFromWindow(this);
            // ActualWidth is a double and the cast truncates, e.g. 312.7 is stored as 312.
            ConfigSection.PickersPanelWidth = (int)PickersColumn.ActualWidth;
        }

        /// <summary>
        /// The contacts, groups and members view models register named search services, so they
        /// are disposed here to free the names for the next window.
        /// </summary>
        private void SendNewMessageWindow_OnClosed(object sender, EventArgs e)
        {
            _beldeRixService.RemoteDeviceStatusChanged -= BeldeRixService_OnRemoteDeviceStatusChanged;
            _phoneContactsViewModel.Dispose();
            _phoneGroupsViewModel.Dispose();
            _phoneGroupMembersViewModel.Dispose();
        }

        private void BeldeRixService_OnRemoteDeviceStatusChanged(RemoteDeviceStatus remoteDeviceStatus)
        {
            // Null reports are ignored, so the last real status stays. Invoke runs the assignment
            // on the window's UI thread and blocks the caller until it is done, whatever thread
            // raises the event.
            if (remoteDeviceStatus == null) return;
            Dispatcher.Invoke(() => _sendNewMessageViewModel.RemoteDeviceStatus = remoteDeviceStatus);
        }

        /// <summary>
        /// Every recipient added to the list (typed number, picked contact or group member) is
        /// appended to the recipients text, which is what is validated and sent; clearing the list
        /// clears the text.
        /// </summary>
        private void Recipients_OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset carries no item lists, so clearing the collection is handled by emptying the
            // text.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                _sendNewMessageViewModel.RecipientsInput = string.Empty;
                return;
            }

            // NewItems is null for Remove and Move. Removing a recipient from the list therefore
            // leaves its text in place, while Add and Replace append the new items.
            foreach (var recipient in e.NewItems?.OfType<RecipientViewModel>() ?? Enumerable.Empty<RecipientViewModel>())
            {
                // Trailing separators are trimmed before joining. Example: "555-1; " becomes
                // "555-1", and adding 555-2 yields "555-1; 555-2".
                var input = _sendNewMessageViewModel.RecipientsInput?.TrimEnd(' ', ';', '\r', '\n');
                _sendNewMessageViewModel.RecipientsInput = string.IsNullOrEmpty(input)
                    ? recipient.NormalizedDisplayValue
                    : input + "; " + recipient.NormalizedDisplayValue;
            }
        }

        private void AddRecipients(System.Collections.IEnumerable items)
        {
            // Copied to an array first, so the loop does not enumerate the live selection or Items
            // collection while Add raises change events. Items that are not RecipientViewModel are
            // skipped. Nothing stops the same recipient from being added twice.
            foreach (var item in items.OfType<RecipientViewModel>().ToArray())
            {
                _recipientsViewModel.Recipients.Add(item);
            }
        }

        private void AddSelectedContacts_OnClick(object sender, RoutedEventArgs e) => AddRecipients(ContactsListBox.SelectedItems);

        private void AddSelectedGroupMembers_OnClick(object sender, RoutedEventArgs e) => AddRecipients(GroupMembersListBox.SelectedItems);

        /// <summary>
        /// Adds every member the members view model currently lists, whether or not it is selected.
        /// </summary>
        private void AddAllGroupMembers_OnClick(object sender, RoutedEventArgs e) => AddRecipients(_phoneGroupMembersViewModel.Items);

        private void SearchContactsTextBox_OnTextChanged(object sender, TextChangedEventArgs e) =>
            _phoneContactsViewModel.SearchTextChangedCommand.Execute(null);

        private void SearchGroupsTextBox_OnTextChanged(object sender, TextChangedEventArgs e) =>
            _phoneGroupsViewModel.SearchTextChangedCommand.Execute(null);

        /// <summary>
        /// Passes the ids of all selected groups. An empty selection passes an empty array.
        /// </summary>
        private void GroupsListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e) =>
            _phoneGroupMembersViewModel.ShowGroupMembers(GroupsListBox.SelectedItems.OfType<ContactGroupData>().Select(x => x.Id).ToArray());

        /// <summary>
        /// An empty or invalid recipient list is reported by the view model's validation and
        /// nothing is sent; the free version also stops at its recipients limit.
        /// </summary>
        private void ComposeMessage_OnSendMessageButtonClick(object sender, RoutedEventArgs e)
        {
            var viewModel = _sendNewMessageViewModel;
            // A null text is parsed as empty, which then fails the check below.
            var recipients = RecipientsHelpers.ParseRecipients(viewModel.RecipientsInput ?? string.Empty);
            // Validation is run only to show the errors to the user. The send is abandoned either
            // way.
            if (!recipients.AllRecipients.Any() || recipients.InvalidRecipients.Any())
            {
                viewModel.CommandValidateRecipients.Execute(null);
                return;
            }

            // Duplicates are removed by address, so a number typed once and also picked from
            // contacts counts once toward the limit and is sent once.
            var addresses = recipients.AllRecipients.Select(x => x.Address).Distinct().ToArray();
            if (viewModel.IsFreeVersionConnected && addresses.Length > BeldeRixConstants.FreeVersionMaxRecipientsLimit)
            {
                MessageBox.Show(BeldeRixConstants.FreeVersionLimitationText, StringResources.Get("SendNewMessageWindow-Title"),
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // A blank message returns with no notice to the user.
            if (string.IsNullOrWhiteSpace(viewModel.ComposedMessage?.MessageText))
                return;

            if (!_beldeRixService.IsRemoteDeviceConnected)
            {
                DialogHelpers.ShowRemoteDeviceHasDisconnected();
                return;
            }

            var subscription = viewModel.SelectedActiveSubscription;
            // A subscription id of -1 is passed on as null, as is a missing subscription. The
            // throttling delay is null when the status has no registered device options.
            _beldeRixService.SendMessage(addresses, viewModel.ComposedMessage, null, viewModel.GetScheduledToDateTime(),
                viewModel.RemoteDeviceStatus?.RegisteredDeviceOptions?.ThrottlingDelay, null,
                subscription != null && subscription.SubscriptionId != -1 ? subscription.SubscriptionId : null);
            // Closing here also runs the Closing and Closed handlers, which save the layout and
            // release the view models.
            Close();
        }
    }
}
