using System.Windows;

namespace BelbeVo.UI.Controls
{
    /// <summary>
    /// Raised by ListUserControl when its list is scrolled to the top or to the bottom; the routed
    /// event tells the two apart.
    /// </summary>
    public class ScrolledToTopEventArgs : RoutedEventArgs
    {
        public ScrolledToTopEventArgs(RoutedEvent routedEvent) : base(routedEvent)
        {
        }
    }
}
