/*
 * Sample contact row for the designer; its constructor fills in the initials colour and a
 * recipient address and marks the row selected and focused. Instance lazily creates one shared
 * copy on first read.
 */
using BelbeVo.Components.Data.Messaging;

namespace BelbeVo.UI.Controls.Contacts.ViewModel.Design
{
    public class ContactListItemDesignModel : ContactListItemViewModel
    {
        private static ContactListItemDesignModel _instance;

        public static ContactListItemDesignModel Instance
        {
            get { return _instance ?? (_instance = new ContactListItemDesignModel()); }
        }

        public ContactListItemDesignModel()
        {
            InitialsRgb = "FFA100";
            Recipient = new RecipientAddress { DisplayName = "John Doe", Address = "+420 800 123 456", AddressType = "Mobil" };
            IsSelected = true;
            IsFocused = true;
        }
    }
}
