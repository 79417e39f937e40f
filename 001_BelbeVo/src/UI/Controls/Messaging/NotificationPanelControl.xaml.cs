/*
 * Shows the notifications supplied through Items and turns the button clicks raised by item
 * controls into command calls. One handler serves all three item buttons, telling them apart by
 * the routed event that arrived and running the matching action of the item's view model.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using BelbeVo.UI.Controls.Messaging.ViewModel;

namespace BelbeVo.UI.Controls.Messaging
{
    public partial class NotificationPanelControl : UserControl
    {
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

        /// <summary>
        /// Runs the notification's action that sits behind the pressed button (button 1 is the
        /// first action).
        /// </summary>
        private void NotificationItem_OnButtonClick(object sender, RoutedEventArgs e)
        {
            if (!(sender is FrameworkElement { DataContext: NotificationItemViewModel item }))
            {
                return;
            }

            // Button1ClickEvent maps to 0, Button2ClickEvent to 1, and any other event to 2.
            int index = e.RoutedEvent == NotificationPanelItemControl.Button1ClickEvent ? 0
                : e.RoutedEvent == NotificationPanelItemControl.Button2ClickEvent ? 1 : 2;

            // With two actions, a third-button click gives index 2, and 2 < 2 fails, so nothing
            // runs.
            if (index < item.Actions.Count)
            {
                item.Actions[index].ExecuteCommand?.Execute(null);
            }
        }
    }
}
