/*
 * Code-behind for a plain text message item; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelbeVo.UI.Controls.Conversations
{
    public partial class ConversationMessageItemTextControl : UserControl
    {
        public ConversationMessageItemTextControl()
        {
            InitializeComponent();
        }
    }
}
