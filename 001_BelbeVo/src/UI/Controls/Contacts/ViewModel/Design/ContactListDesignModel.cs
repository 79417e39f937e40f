/*
 * Provides a fixed contact list for the designer. The constructor replaces Items with four sample
 * rows, and Instance creates one shared model on first read and returns that object afterwards.
 */
using System.Collections.ObjectModel;

namespace BelbeVo.UI.Controls.Contacts.ViewModel.Design
{
    /// <summary>
    /// Návrhový seznam kontaktů.
    /// </summary>
    public class ContactListDesignModel : ContactListViewModel
    {
        private static ContactListDesignModel _instance;

        public static ContactListDesignModel Instance
        {
            get { return _instance ?? (_instance = new ContactListDesignModel()); }
        }

        public ContactListDesignModel()
        {
            // Each ContactListItemDesignModel constructor first sets IsSelected and IsFocused to
            // true. The initializers then reset IsSelected to false on the first and third rows,
            // so selection alternates while IsFocused stays true on all four.
            Items = new ObservableCollection<ContactListItemViewModel>
            {
                new ContactListItemDesignModel { InitialsRgb = "FFA100", Recipient = new Components.Data.Messaging.RecipientAddress() { DisplayName = "John Doe", Address = "+420 800 123 456", AddressType = "Mobil" }, IsSelected = false },
                new ContactListItemDesignModel { InitialsRgb = "44A100", Recipient = new Components.Data.Messaging.RecipientAddress() { DisplayName = "Jane Doe", Address = "+420 800 123 456", AddressType = "Mobil" }, IsSelected = true },
                new ContactListItemDesignModel { InitialsRgb = "FFA100", Recipient = new Components.Data.Messaging.RecipientAddress() { DisplayName = "John Doe", Address = "+420 800 123 456", AddressType = "Mobil" }, IsSelected = false },
                new ContactListItemDesignModel { InitialsRgb = "44A100", Recipient = new Components.Data.Messaging.RecipientAddress() { DisplayName = "Jane Doe", Address = "+420 800 123 456", AddressType = "Mobil" }, IsSelected = true }
            };
        }
    }
}
