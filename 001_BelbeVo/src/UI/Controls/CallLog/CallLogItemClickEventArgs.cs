/*
 * Routed event arguments carrying the call log item control that was clicked, for handlers further
 * up the tree.
 */
using System.Windows;

namespace BelbeVo.UI.Controls.CallLog;

public class CallLogItemClickEventArgs : RoutedEventArgs
{
    public CallLogItemControl CallLogItemControl { get; }

    public CallLogItemClickEventArgs(RoutedEvent routedEvent, CallLogItemControl callLogItemControl)
        : base(routedEvent)
    {
        CallLogItemControl = callLogItemControl;
    }
}
