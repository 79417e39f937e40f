using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using BelbeVo.Components.Util;
using BelbeVo.UI.Controls.CallLog;
using BelbeVo.UI.Controls.CallLog.ViewModel;
using BelbeVo.UI.Controls.Contacts;
using BelbeVo.UI.Controls.Contacts.ViewModel;
using BelbeVo.UI.Controls.Conversations;
using BelbeVo.UI.Controls.Conversations.ViewModel;
using BelbeVo.UI.Controls.Messaging.Search.ViewModel;
using BelbeVo.UI.Pages.ViewModel;
using LogLib;
using MessagingPageKind = BelbeVo.UI.Pages.ViewModel.MessagingPage;

namespace BelbeVo.UI.Pages
{
    /// <summary>
    /// The messaging screen shown while a phone is connected. Its data context is the
    /// MessagingPageViewModel of the connection; the window that shows the page creates and
    /// disposes that view model. The handlers here turn clicks in the lists into the view model's
    /// calls.
    /// </summary>
    public partial class MessagingPage : Page
    {
        /// <summary>
        /// Messages loaded on each side of a search hit when a conversation opens on it, and on
        /// each scroll to an end of the messages list.
        /// </summary>
        private const int TargetMessageWindowCount = 25;

        private const string Tag = "MessagingPage";

        private ConversationSearchViewModel _conversationSearchViewModel;

        public MessagingPage()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
            // A replaced page lets go of the shared search view model; a page loaded again takes
            // it back.
            Loaded += (_, _) => SetConversationSearchViewModel(ViewModel);
            Unloaded += (_, _) => SetConversationSearchViewModel(null);

            // The conversation list keeps the width the user gave it last time.
            var layout = App.BeldeRixConfig?.GetConfigSection<MessagingPageConfigSection>(MessagingPageConfigSection.SectionName);
            if (layout != null)
            {
                ConversationListColumn.Width = new GridLength(layout.ConversationListWidth);
            }
        }

        private MessagingPageViewModel ViewModel => DataContext as MessagingPageViewModel;

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = ViewModel;
            SetConversationSearchViewModel(viewModel);

            // The page opens on the conversation list.
            if (viewModel?.CurrentMessagingPage == MessagingPageKind.Unknown)
            {
                viewModel.ShowConversationsListCommand.Execute(null);
            }
        }

        private void SetConversationSearchViewModel(MessagingPageViewModel viewModel)
        {
            if (_conversationSearchViewModel != null)
            {
                _conversationSearchViewModel.PropertyChanged -= ConversationSearch_OnPropertyChanged;
            }

            _conversationSearchViewModel = viewModel?.CachedMessageSearchDataViewModelProvider.ConversationSearchViewModel;

            if (_conversationSearchViewModel != null)
            {
                _conversationSearchViewModel.PropertyChanged += ConversationSearch_OnPropertyChanged;
            }
        }

        /// <summary>
        /// The new width is stored in the config, which App writes on exit.
        /// </summary>
        private void ConversationListSplitter_OnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            var layout = App.BeldeRixConfig?.GetConfigSection<MessagingPageConfigSection>(MessagingPageConfigSection.SectionName);
            if (layout != null)
            {
                layout.ConversationListWidth = (int)ConversationListColumn.ActualWidth;
            }
        }

        private void ConversationList_OnItemSelected(object sender, RoutedEventArgs e)
        {
            if (e is ConversationListItemClickEventArgs { ConversationListItemControl.DataContext: ConversationListItemViewModel item }
                && item.AndroidConversationId.HasValue)
            {
                _ = ViewModel?.InitConversationByAndroidConversationId(item.AndroidConversationId.Value, item.ContactInitialsRgb);
            }
        }

        private void ContactList_OnItemSelected(object sender, RoutedEventArgs e)
        {
            if (e is ContactListItemClickEventArgs { ContactListItemControl.DataContext: ContactListItemViewModel item })
            {
                _ = ViewModel?.InitOrStartNewConversationByPhoneNumber(item.Recipient.Address, item.Recipient.DisplayName, item.InitialsRgb);
            }
        }

        private void CallLog_OnItemSelected(object sender, RoutedEventArgs e)
        {
            if (e is CallLogItemClickEventArgs { CallLogItemControl.DataContext: CallLogItemViewModel item })
            {
                _ = ViewModel?.InitOrStartNewConversationByPhoneNumber(item.Recipient.Address, item.Recipient.DisplayName, item.InitialsRgb);
            }
        }

        private void ConversationList_OnScrolledToBottom(object sender, RoutedEventArgs e)
        {
            ViewModel?.ConversationListDataViewModelProvider.LoadOlderItems(BeldeRixConstants.ConversationListInitMaxMessages);
        }

        private void ConversationMessages_OnScrolledToTop(object sender, RoutedEventArgs e)
        {
            ViewModel?.ConversationMessagesDataViewModelProvider.LoadOlderMessages(TargetMessageWindowCount);
        }

        /// <summary>
        /// A conversation opened around a search hit shows a window of messages; scrolling down
        /// brings the newer ones.
        /// </summary>
        private void ConversationMessages_OnScrolledToBottom(object sender, RoutedEventArgs e)
        {
            var provider = ViewModel?.ConversationMessagesDataViewModelProvider;
            if (provider?.ViewModel.TargetMessageRepositoryId != null)
            {
                provider.LoadNewerMessages(TargetMessageWindowCount);
            }
        }

        private void SearchConversationListTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            ViewModel?.SearchConversationListTextChangedCommand.Execute(null);
        }

        private void SearchContactsTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            ViewModel?.SearchTextChangedCommand.Execute(null);
        }

        private void SearchConversationTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            ViewModel?.SearchConversationTextChangedCommand.Execute(null);
        }

        /// <summary>
        /// A local hit opens its conversation at the matching message and carries the query into
        /// the in-conversation search.
        /// </summary>
        private async void LocalSearchResults_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = ViewModel;
            if (viewModel == null || !(((ListBox)sender).SelectedItem is CachedMessageSearchResultViewModel { AndroidConversationId: long androidConversationId } item))
            {
                return;
            }

            try
            {
                await viewModel.InitConversationByAndroidConversationId(
                    androidConversationId,
                    RecipientsHelpers.GenerateBadgeColorHexString(item.DisplayName),
                    item.MessageRepositoryId,
                    TargetMessageWindowCount,
                    TargetMessageWindowCount);
                await viewModel.SynchronizeConversationSearchWithListAsync(item.MessageRepositoryId);
            }
            catch (Exception exception)
            {
                Log.E(Tag, "Failed to open the search hit.", exception);
            }
        }

        private void RemoteSearchResults_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ListBox)sender).SelectedItem is RemoteConversationSearchResultViewModel item)
            {
                _ = ViewModel?.InitConversationByAndroidConversationId(
                    item.AndroidConversationId, RecipientsHelpers.GenerateBadgeColorHexString(item.DisplayName));
            }
        }

        private void LocalSearchMoreResults_OnClick(object sender, RoutedEventArgs e)
        {
            var viewModel = ViewModel;
            if (viewModel?.BeldeRixService.CommunicationService.ConnectedRemoteDeviceInfo == null)
            {
                return;
            }

            viewModel.CachedMessageSearchDataViewModelProvider.LoadMoreGlobalSearch(
                viewModel.BeldeRixService.CommunicationService.ConnectedRemoteDeviceInfo.RegisteredDeviceId,
                viewModel.CachedMessageSearchDataViewModelProvider.GlobalSearchViewModel.SearchQuery);
        }

        /// <summary>
        /// Next and previous move the current hit; the messages list then shows that message, and
        /// a message that is not loaded yet is loaded around it.
        /// </summary>
        private void ConversationSearch_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var viewModel = ViewModel;
            if (e.PropertyName != nameof(ConversationSearchViewModel.CurrentResult) ||
                viewModel == null ||
                !(_conversationSearchViewModel.CurrentResult?.MessageRepositoryId is long messageRepositoryId) ||
                ConversationMessages.ScrollToMessage(messageRepositoryId))
            {
                return;
            }

            var conversation = viewModel.ConversationMessagesDataViewModelProvider.ViewModel;
            if (conversation.AndroidConversationId is long androidConversationId && androidConversationId != -1)
            {
                _ = viewModel.InitConversationByAndroidConversationId(
                    androidConversationId, conversation.ConversationColorRgb, messageRepositoryId,
                    TargetMessageWindowCount, TargetMessageWindowCount);
            }
        }
    }
}
