/*
 * Code-behind for the call log list. A left mouse press on any item is re-raised as a routed
 * item-click event carrying that item control, and scrolling to the bottom runs the bindable
 * command that fetches further entries.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelbeVo.UI.Controls.CallLog.ViewModel;

namespace BelbeVo.UI.Controls.CallLog;

public partial class CallLogControl : ListUserControl
{
    public CallLogControl()
    {
        InitializeComponent();
    }

    public ICommand GetMoreCallLogItemsCommand
    {
        get => (ICommand)GetValue(GetMoreCallLogItemsCommandProperty);
        set => SetValue(GetMoreCallLogItemsCommandProperty, value);
    }

    /// <summary>
    /// Registered without a default value, so the command stays null until bound; the scroll
    /// handler tolerates that.
    /// </summary>
    private static readonly DependencyProperty GetMoreCallLogItemsCommandProperty =
        DependencyProperty.Register(nameof(GetMoreCallLogItemsCommand), typeof(ICommand), typeof(CallLogControl));

    private void ItemTemplateControl_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        var callLogItemControl = sender as CallLogItemControl;
        // Throws when the handler is attached to anything other than a call log item control.
        if (callLogItemControl is null)
            throw new Exception("Invalid CallLogItemControl object (sender cast is NULL).");

        RaiseEvent(new CallLogItemClickEventArgs(ItemSelectedRoutedEvent, callLogItemControl));
    }

    /// <summary>
    /// Reaching the end of the list asks for the next page of the call log.
    /// </summary>
    private void CallLogControl_OnScrolledToBottom(object sender, RoutedEventArgs e)
    {
        GetMoreCallLogItemsCommand?.Execute(null);
    }
}
