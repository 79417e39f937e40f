using System.Windows;
using System.Windows.Controls;

namespace BelbeVo.UI.Controls.Contacts
{
    /// <summary>
    /// Ovládací prvek zobrazující záznam s detailem kontaktu.
    /// </summary>
    public partial class ContactListItemControl : ListItemUserControl
    {
        /// <summary>
        /// Clicks on this item are reported by the parent list's preview mouse handler.
        /// </summary>
        public ContactListItemControl()
        {
            InitializeComponent();
        }
    }
}
