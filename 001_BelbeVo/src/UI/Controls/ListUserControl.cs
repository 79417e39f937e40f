/*
 * Base user control for scrolling lists. It registers three bubbling routed events (item selected,
 * scrolled to top and scrolled to bottom), so handlers on any ancestor element receive them. It
 * turns ScrollViewer scroll changes into the last two, and it exposes ItemSelectedCommand as a
 * bindable dependency property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelbeVo.UI.Controls.Conversations;

namespace BelbeVo.UI.Controls
{
    public class ListUserControl : UserControl
    {
        protected static readonly RoutedEvent ItemSelectedRoutedEvent = EventManager.RegisterRoutedEvent(
            "ItemSelectedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
            typeof(ConversationListControl));

        protected static readonly RoutedEvent ScrolledToTopRoutedEvent = EventManager.RegisterRoutedEvent(
            "ScrolledToTopEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
            typeof(ConversationListControl));
        protected static readonly RoutedEvent ScrolledToBottomRoutedEvent = EventManager.RegisterRoutedEvent(
            "ScrolledToBottom", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
            typeof(ConversationListControl));

        private static readonly DependencyProperty ItemSelectedCommandProperty =
            DependencyProperty.Register("ItemSelectedCommand", typeof(ICommand), typeof(ListUserControl));

        public event RoutedEventHandler ItemSelectedEvent
        {
            add { AddHandler(ItemSelectedRoutedEvent, value); }
            remove { RemoveHandler(ItemSelectedRoutedEvent, value); }
        }

        public event RoutedEventHandler ScrolledToTopEvent
        {
            add { AddHandler(ScrolledToTopRoutedEvent, value); }
            remove { RemoveHandler(ScrolledToTopRoutedEvent, value); }
        }

        public event RoutedEventHandler ScrolledToBottomEvent
        {
            add { AddHandler(ScrolledToBottomRoutedEvent, value); }
            remove { RemoveHandler(ScrolledToBottomRoutedEvent, value); }
        }

        /// <summary>
        /// Meant to be attached to a ScrollViewer's ScrollChanged event; senders that are not
        /// ScrollViewers are ignored.
        /// </summary>
        protected void ScrollViewer_OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (!(sender is ScrollViewer scrollViewer))
                return;

            // Only vertical movement counts: a change with zero vertical delta, such as a purely
            // horizontal scroll, raises nothing.
            var delta = e.VerticalChange;
            if (delta < 0)
            {
                // Top is an offset under one unit while scrolling up, and only when content is
                // taller than the viewport; e.g. moving from 40 to 0.5 with ScrollableHeight 500
                // fires it.
                if (e.VerticalOffset < 1 && scrollViewer.ScrollableHeight > 0)
                {
                    RaiseEvent(new ScrolledToTopEventArgs(ScrolledToTopRoutedEvent));
                }
            }
            else if (delta > 0)
            {
                // Bottom allows one unit of slack: with ScrollableHeight 500, any downward move
                // ending at 499 or more fires it.
                if (e.VerticalOffset >= (scrollViewer.ScrollableHeight - 1))
                {
                    // The bottom event reuses the ScrolledToTopEventArgs class; handlers tell the
                    // two apart by the RoutedEvent it carries.
                    RaiseEvent(new ScrolledToTopEventArgs(ScrolledToBottomRoutedEvent));
                }
            }
        }

        public ICommand ItemSelectedCommand
        {
            get { return (ICommand) GetValue(ItemSelectedCommandProperty); }
            set { SetValue(ItemSelectedCommandProperty, value); }
        }
    }
}
