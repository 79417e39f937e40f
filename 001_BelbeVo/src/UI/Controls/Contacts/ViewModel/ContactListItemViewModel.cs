using BelbeVo.Components.Data.Messaging;

namespace BelbeVo.UI.Controls.Contacts.ViewModel
{
    using BelbeVo.Components.Data.Collections;
    /// <summary>
    /// View model záznamu kontaktu v seznamu.
    /// </summary>
    public class ContactListItemViewModel : InitialsSelectableListItemViewModel<ContactListItemViewModel>
    {
        /// <summary>
        /// Does nothing itself. Initials colour and recipient are assigned through inherited
        /// members, as the design models do.
        /// </summary>
        public ContactListItemViewModel()
        {
        }
    }
}
