/*
 * A notification panel that steps through four localized tips, showing a "position/total — title"
 * heading and a next button. On the last tip the next button instead switches tips off in the
 * service and closes the panel. Closing clears the tips, the service and both commands, after
 * which CurrentTip and DisplayTitle yield null and the handlers do nothing. Every instance uses
 * the same notification id, so a host keyed by id holds at most one tips panel at a time.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using BelbeVo.Components.Service;
using BelbeVo.Components.Util;
using BelbeVo.Components.Wpf.Commands;
using BelbeVo.Components.Wpf.Resources;

namespace BelbeVo.UI.Controls.Messaging.ViewModel;

/// <summary>
///     View model for the tips information panel.
/// </summary>
public sealed class TipsPanelViewModel : HostedNotificationPanelViewModel
{
    /// <summary>
    /// Shared by every instance.
    /// </summary>
    public const string NotificationId = "MessagingPage.Tips";

    private BeldeRixService _beldeRixService;
    private IReadOnlyList<Tip> _tips;
    /// <summary>
    /// 0-based index into _tips; it only ever increases, one step per Next.
    /// </summary>
    private int _currentTipIndex;

    /// <summary>
    ///     Constructor.
    /// </summary>
    public TipsPanelViewModel(BeldeRixService beldeRixService, ICommand showSearchCommand)
        : base(NotificationId)
    {
        /* Setup vars */
        _beldeRixService = beldeRixService ?? throw new ArgumentNullException(nameof(beldeRixService));
        // Checked up front because the command is used only inside the first tip's action, so a
        // null would otherwise surface only when that button is clicked.
        if (showSearchCommand == null)
            throw new ArgumentNullException(nameof(showSearchCommand));

        // The last tip has no call-to-action text or action, so Cta1Command does nothing while it
        // is shown.
        _tips = new Tip[]
        {
            new Tip(
                title: StringResources.Get("Tips-Search-Title"),
                text: StringResources.Get("Tips-Search-Text"),
                cta1Text: StringResources.Get("Tips-Search-Cta1"),
                cta1Action: () => showSearchCommand.Execute(null)
            ),
            new Tip(
                title: StringResources.Get("Tips-Scheduled-Title"),
                text: StringResources.Get("Tips-Scheduled-Text"),
                cta1Text: StringResources.Get("Tips-Scheduled-Cta1"),
                cta1Action: () => UrlHelpers.OpenUrl("https://www.product-site.example/fw?id=msg-scheduling")
            ),
            new Tip(
                title: StringResources.Get("Tips-Contribute-Title"),
                text: StringResources.Get("Tips-Contribute-Text"),
                cta1Text: StringResources.Get("Tips-Contribute-Cta1"),
                cta1Action: () => UrlHelpers.OpenUrl("https://www.product-site.example/fw?id=feedback")
            ),
            new Tip(StringResources.Get("Tips-Last-Title"), StringResources.Get("Tips-Last-Text"))
        };

        // The null-conditionals make this a no-op after closing, or on a tip without an action.
        Cta1Command = new RelayCommand(() => CurrentTip?.Cta1Action?.Invoke());
        NextCommand = new RelayCommand(OnNextOrClose);
    }

    /// <summary>
    /// Null once closing has cleared the list.
    /// </summary>
    public Tip CurrentTip => _tips?[_currentTipIndex];
    /// <summary>
    /// The 0-based index is shown 1-based: the second tip reads "2/4 — " followed by its title.
    /// </summary>
    public string DisplayTitle => 
        CurrentTip != null ? 
        $"{_currentTipIndex + 1}/{_tips.Count} — {CurrentTip.Title}" : 
        null;
    public bool IsLastTip => _tips != null && _currentTipIndex == _tips.Count - 1;
    /// <summary>
    /// On the last tip the next button becomes the turn-off action, matching OnNextOrClose.
    /// </summary>
    public string NextButtonText => IsLastTip ? StringResources.Get("Tips-DontShowAgain") : StringResources.Get("Tips-Next");

    /// <summary>
    ///     CTA1 user action command (link button)
    /// </summary>
    public ICommand Cta1Command { get; private set; }

    /// <summary>
    ///     Primary user action command (next tip, or disabling tips on the last one)
    /// </summary>
    public ICommand NextCommand { get; private set; }

    /// <summary>
    ///     Disables tips and closes the panel.
    /// </summary>
    public void DisableAndPersist()
    {
        // A second call after closing does nothing, because closing clears the service reference.
        if (_beldeRixService == null)
            return;
        // Set before Close, which clears the service reference.
        _beldeRixService.IsTipsEnabled = false;
        Close();
    }

    protected override void OnClosing()
    {
        _tips = null;
        _beldeRixService = null;

        // Making sure that the command executor won't deref after this object is gone.
        Cta1Command = null;
        NextCommand = null;

        // Lets bound views drop the tip content and the now-null commands.
        OnPropertyChanged(nameof(CurrentTip));
        OnPropertyChanged(nameof(Cta1Command));
        OnPropertyChanged(nameof(NextCommand));
    }

    private void OnNextOrClose()
    {
        // A command instance obtained before closing can still invoke this; the guard stops it
        // once the tips are cleared.
        if (_tips == null)
            return;
        if (IsLastTip)
            DisableAndPersist();
        else
        {
            // Each of these values is computed from the index, so each needs its own notification.
            _currentTipIndex++;
            OnPropertyChanged(nameof(CurrentTip));
            OnPropertyChanged(nameof(IsLastTip));
            OnPropertyChanged(nameof(NextButtonText));
            OnPropertyChanged(nameof(DisplayTitle));
        }
    }

}

/// <summary>
///     A UI information screen called Tip
/// </summary>
public sealed class Tip
{
    /// <summary>
    /// Call-to-action text and action default to null for a tip without a link button.
    /// </summary>
    public Tip(string title, string text, string cta1Text = null, Action cta1Action = null)
    {
        Title = title;
        Text = text;
        Cta1Text = cta1Text;
        Cta1Action = cta1Action;
    }

    public string Title { get; }
    public string Text { get; }

    /// <summary>
    ///     Button text for main action/call-to-action (CTA).
    /// </summary>
    public string Cta1Text { get; }
    /// <summary>
    /// Run by the panel's Cta1Command; when null, clicking does nothing.
    /// </summary>
    public Action Cta1Action { get; }
}
