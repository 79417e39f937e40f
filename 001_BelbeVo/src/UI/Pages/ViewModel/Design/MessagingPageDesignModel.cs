/*
 * Sample messaging page model built with null arguments. It starts on the conversation list with
 * Ctrl+Enter as the send shortcut and exposes sample child models for the conversation list,
 * messages and contact list controls.
 */
using BelbeVo.UI.Controls.Conversations.ViewModel;
using BelbeVo.UI.Controls.Conversations.ViewModel.Design;
using BelbeVo.UI.Controls.Contacts.ViewModel;
using BelbeVo.UI.Controls.Contacts.ViewModel.Design;
using BelbeVo.UI.Windows.Options;

namespace BelbeVo.UI.Pages.ViewModel.Design
{
    public class MessagingPageDesignModel : MessagingPageViewModel
    {
        private static MessagingPageDesignModel _instance;

        public static MessagingPageDesignModel Instance
        {
            get { return _instance ?? (_instance = new MessagingPageDesignModel()); }
        }

        /// <summary>
        /// Plain auto-properties without change notification; they are filled in the constructor,
        /// so bindings see them from the start.
        /// </summary>
        public ConversationListViewModel ConversationListControlDataContext { get; set; }
        public ConversationMessagesViewModel ConversationMessagesControlDataContext { get; set; }
        public ContactListItemViewModel ContactListControlDataContext { get; set; }

        public MessagingPageDesignModel() : base(null, null)
        {
            CurrentMessagingPage = MessagingPage.ConversationList;
            SendMessageShortcut = SendMessageShortcut.CtrlEnter;

            ConversationListControlDataContext = new ConversationListDesignModel();

            ConversationMessagesControlDataContext = new ConversationMessagesDesignModel();

            ContactListControlDataContext = new ContactListItemDesignModel();
        }
    }
}
