/*
 * Keeps an ordered, observable list of notification panels with at most one hosted panel per
 * string id. A panel leaves the list only when it raises Closed: Close and TryRemove ask the panel
 * to close, and the Closed handler drops it from both the dictionary and the list. Dismissed ids
 * are a separate set that only grows. A panel added with keepDismissedStatus is recorded as
 * dismissed if it closes through its own Close, but not when closed through this class, and once
 * dismissed its id can no longer be added with that flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using BelbeVo.Components.Wpf;
using BelbeVo.Components.Wpf.Commands;
using LogLib;

namespace BelbeVo.UI.Controls.Messaging.ViewModel;

public sealed class NotificationPanelViewModel
{
    private readonly ObservableCollection<HostedNotificationPanelViewModel> _items = new();
    /// <summary>
    /// Hosted panels by id with ordinal comparison; kept in step with _items and used for
    /// visibility and duplicate checks.
    /// </summary>
    private readonly Dictionary<string, HostedNotificationPanelViewModel> _notificationsById =
        new Dictionary<string, HostedNotificationPanelViewModel>(StringComparer.Ordinal);
    /// <summary>
    /// Nothing here removes ids from this set, so a dismissal lasts for the lifetime of this
    /// object.
    /// </summary>
    private readonly HashSet<string> _dismissedNotificationIds = new HashSet<string>(StringComparer.Ordinal);
    /// <summary>
    /// Ids of hosted panels added with keepDismissedStatus; an id still listed when its panel
    /// closes is moved into the dismissed set.
    /// </summary>
    private readonly HashSet<string> _persistentDismissalIds = new HashSet<string>(StringComparer.Ordinal);

    public NotificationPanelViewModel()
    {
        // The read-only wrapper exposes the live list, so consumers see each change but cannot
        // edit it.
        Items = new ReadOnlyObservableCollection<HostedNotificationPanelViewModel>(_items);
    }

    public ReadOnlyObservableCollection<HostedNotificationPanelViewModel> Items { get; }

    public bool IsVisible(string id) => id != null && _notificationsById.ContainsKey(id);

    public bool IsDismissed(string id) => _dismissedNotificationIds.Contains(id);

    public void SetDismissed(string id)
    {
        _dismissedNotificationIds.Add(id);
    }

    public bool Add(
        HostedNotificationPanelViewModel item,
        bool keepDismissedStatus = false,
        int? index = null)
    {
        if (item == null)
            throw new ArgumentNullException(nameof(item));
        // An index equal to Count is allowed and appends at the end.
        if (index.HasValue && (index.Value < 0 || index.Value > _items.Count))
            throw new ArgumentOutOfRangeException(nameof(index));
        // A second panel with an id already hosted is refused rather than replacing the first;
        // AddOrReplace does the replacing.
        if (_notificationsById.ContainsKey(item.Id))
            return false;
        // The dismissed check applies only with the flag; without it a dismissed id can still be
        // shown.
        if (keepDismissedStatus && IsDismissed(item.Id))
            return false;

        if (keepDismissedStatus)
            _persistentDismissalIds.Add(item.Id);

        // This subscription is the only path by which the panel is later removed;
        // RemoveClosedPanel undoes it.
        item.Closed += OnPanelClosed;
        _notificationsById.Add(item.Id, item);
        if (index.HasValue)
            _items.Insert(index.Value, item);
        else
            _items.Add(item);
        return true;
    }

    public bool AddOrReplace(HostedNotificationPanelViewModel item)
    {
        if (item == null)
            throw new ArgumentNullException(nameof(item));

        // Re-adding the same instance is a no-op returning false; a different instance with the
        // same id closes the old one first.
        if (_notificationsById.TryGetValue(item.Id, out var existing) && ReferenceEquals(existing, item))
            return false;

        // Closing through TryRemove drops the old panel's persistent flag, so replacing it never
        // marks the id dismissed; the new panel is added without the flag.
        TryRemove(item.Id);
        return Add(item);
    }

    public bool TryRemove(string id)
    {
        if (id == null || !_notificationsById.TryGetValue(id, out var item))
            return false;
        Close(item);
        return true;
    }

    public void Close(HostedNotificationPanelViewModel item)
    {
        // Ignores panels not hosted here and a different instance that happens to share a hosted
        // id.
        if (item == null || !_notificationsById.TryGetValue(item.Id, out var current) ||
            !ReferenceEquals(current, item))
            return;
        // Removed before closing so that a close requested through this class never counts as a
        // dismissal.
        _persistentDismissalIds.Remove(item.Id);
        item.Close();
    }

    private void OnPanelClosed(object sender, EventArgs args)
    {
        if (sender is HostedNotificationPanelViewModel item)
            RemoveClosedPanel(item);
    }

    private void RemoveClosedPanel(HostedNotificationPanelViewModel item)
    {
        // A stale instance that closes after being replaced must not remove its successor with the
        // same id.
        if (!_notificationsById.TryGetValue(item.Id, out var current) || !ReferenceEquals(current, item))
            return;

        // For example, a panel added with keepDismissedStatus that closes itself has its id moved
        // here into the dismissed set, and later flagged adds of that id are refused.
        if (_persistentDismissalIds.Remove(item.Id))
            SetDismissed(item.Id);

        // Unsubscribing means a later Close on the same instance no longer reaches this handler.
        item.Closed -= OnPanelClosed;
        _notificationsById.Remove(item.Id);
        _items.Remove(item);
    }
}

/// <summary>
/// Base for a hosted panel: it requires a non-blank id, and its Close runs subclass cleanup, logs
/// and swallows any exception from it, and then raises Closed, which a host listens to for removal.
/// </summary>
public abstract class HostedNotificationPanelViewModel : ViewModelBase
{
    protected HostedNotificationPanelViewModel(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
            throw new ArgumentException("Notification ID is required.", nameof(id));
        Id = id;
    }

    public string Id { get; }

    public event EventHandler Closed;

    public void Close()
    {
        try
        {
            Cleanup();
        }
        finally
        {
            // In a finally block, so Closed is still raised if cleanup throws.
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }

    private void Cleanup()
    {
        try
        {
            OnClosing();
        }
        catch (Exception ex)
        {
            Log.E(nameof(HostedNotificationPanelViewModel), $"Failed to clean up notification '{Id}'.", ex);
        }
    }

    protected virtual void OnClosing()
    {
    }
}

/// <summary>
/// Notification with text, an optional title and zero to three actions, each given a wrapper
/// command bound to this notification.
/// </summary>
public class NotificationItemViewModel : HostedNotificationPanelViewModel
{
    private const int MaxActionCount = 3;

    /// <summary>
    /// Passes a null title, which becomes empty, so IsTitleVisible is false.
    /// </summary>
    public NotificationItemViewModel(string id, string text, params NotificationActionViewModel[] actions)
        : this(id, null, text, actions)
    {
    }

    private NotificationItemViewModel(string id, string title, string text, params NotificationActionViewModel[] actions)
        : base(id)
    {
        if (actions == null)
            throw new ArgumentNullException(nameof(actions));
        if (actions.Length > MaxActionCount)
            throw new ArgumentException($"A notification can have at most {MaxActionCount} actions.", nameof(actions));
        if (actions.Any(action => action == null))
            throw new ArgumentException("Notification actions cannot contain null.", nameof(actions));

        Title = title ?? string.Empty;
        Text = text ?? string.Empty;
        Actions = Array.AsReadOnly(actions);

        foreach (var action in Actions)
        {
            // The wrapper's CanExecute turns false once the action is released; before that it
            // follows the action's own command, or, for an action without one, its close flag,
            // which the action constructor guarantees is true.
            action.ExecuteCommand = new RelayCommand(
                parameter => ExecuteAction(action, parameter),
                parameter => action.ExecuteCommand != null && (action.Command?.CanExecute(parameter) ?? action.CloseOnExecute));
        }
    }

    public string Title { get; }

    public string Text { get; }

    public IReadOnlyList<NotificationActionViewModel> Actions { get; }

    public bool IsTitleVisible => !string.IsNullOrWhiteSpace(Title);

    public bool HasActions => Actions.Count > 0;

    public NotificationSeverity Severity { get; set; }

    /// <summary>
    /// Releasing every action drops its commands, so the wrappers cannot run after the notification
    /// has closed.
    /// </summary>
    protected override void OnClosing()
    {
        foreach (var action in Actions)
            action.Release();
    }

    private void ExecuteAction(NotificationActionViewModel action, object parameter)
    {
        // Checked again at run time because the wrapper can be invoked without a prior CanExecute
        // call, or after release.
        if (action.ExecuteCommand == null || (action.Command != null && !action.Command.CanExecute(parameter)))
            return;

        action.Command?.Execute(parameter);
        // Close runs after the command, so a command that throws leaves the notification open.
        if (action.CloseOnExecute)
            Close();
    }
}

/// <summary>
/// A labelled action; construction requires either a command or closeOnExecute, so it always does
/// something when run.
/// </summary>
public sealed class NotificationActionViewModel
{
    public NotificationActionViewModel(string text, ICommand command, bool closeOnExecute = false)
    {
        if (string.IsNullOrWhiteSpace(text))
            throw new ArgumentException("Action text is required.", nameof(text));
        if (command == null && !closeOnExecute)
            throw new ArgumentNullException(nameof(command));

        Text = text;
        Command = command;
        CloseOnExecute = closeOnExecute;
    }

    public string Text { get; }

    public ICommand Command { get; private set; }

    public bool CloseOnExecute { get; }

    /// <summary>
    /// Assigned by the owning notification; null until then and again after Release.
    /// </summary>
    public ICommand ExecuteCommand { get; internal set; }

    /// <summary>
    /// Dropping both commands releases whatever they captured and makes the wrapper's CanExecute
    /// false.
    /// </summary>
    internal void Release()
    {
        Command = null;
        ExecuteCommand = null;
    }
}
