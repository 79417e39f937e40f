/*
 * Supplies a two-row conversation list for the designer. The constructor fills a local collection
 * with two ConversationListItemDesignModel entries, each with initials, one recipient address, a
 * preview line and a timestamp, and then assigns that collection to Items. Instance builds one
 * shared model on first read and returns it afterwards.
 */
using BelbeVo.Components.Data.Messaging;
using System;
using System.Collections.ObjectModel;

namespace BelbeVo.UI.Controls.Conversations.ViewModel.Design
{
    public class ConversationListDesignModel : ConversationListViewModel
    {
        private static ConversationListDesignModel _instance;

        public static ConversationListDesignModel Instance
        {
            get { return _instance ?? (_instance = new ConversationListDesignModel()); }
        }

        public ConversationListDesignModel()
        {
            ObservableCollection<ConversationListItemViewModel> conversations = new ObservableCollection<ConversationListItemViewModel>();

            // DateTime.Now is read when the model is built, so the shown time is the moment of
            // construction rather than a fixed value.
            conversations.Add(new ConversationListItemDesignModel
            {
                ContactInitials = "PH",
                ContactInitialsRgb = "FFA100",
                Addresses = new RecipientAddress[]
                {
                    new RecipientAddress
                    {
                        Address = "800123456",
                        DisplayName = "John Doe"
                    }
                },
                LastMessagePreview = "First conversation preview line.",
                LastMessageDateTime = DateTime.Now
            });

            // Only this entry sets IsSelected and IsFocused, so the second row is the one that
            // appears selected and focused.
            conversations.Add(new ConversationListItemDesignModel
            {
                ContactInitials = "MS",
                ContactInitialsRgb = "44A100",
                Addresses = new RecipientAddress[]
                {
                    new RecipientAddress
                    {
                        Address = "800400500",
                        DisplayName = "Jane Doe"
                    }
                },
                LastMessagePreview = "Second conversation preview line.",
                LastMessageDateTime = DateTime.Now,
                IsSelected = true,
                IsFocused = true
            });

            Items = conversations;
        }
    }
}
