using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace BelbeVo.UI.Controls.Messaging
{
    public partial class NotificationPanelControl : UserControl
    {
        /// <summary>
        /// Items is untyped, so any sequence can be bound, and it defaults to null.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register(nameof(Items), typeof(IEnumerable), typeof(NotificationPanelControl));

        public NotificationPanelControl()
        {
            InitializeComponent();
        }

        public IEnumerable Items
        {
            get { return (IEnumerable)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }
    }
}
