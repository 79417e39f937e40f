/*
 * Holds the state of the new-message window: the composed message, the raw recipients text, a
 * schedule split into a date and three two-digit time strings, the connected device's status and
 * the chosen subscription. The device status drives the free-version rules, an 80-character text
 * limit and a notification panel item that is added or removed as the license type changes.
 * Spell-check and compose line settings are copied from the service's options config in
 * Initialize. Initialize must run before IsScheduleEnabled is assigned, because its setter reads
 * the service. The constructor and the reset command both seed the schedule two minutes ahead,
 * with whole seconds rounded down to a quarter-minute step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using BelbeVo.Components.Data.Messaging;
using BelbeVo.Components.Icl;
using BelbeVo.Components.Licensing;
using BelbeVo.Components.Service;
using BelbeVo.Components.System;
using BelbeVo.Components.Telephony;
using BelbeVo.Components.Util;
using BelbeVo.Components.Wpf;
using BelbeVo.Components.Wpf.Commands;
using BelbeVo.Components.Wpf.Resources;
using BelbeVo.UI.Controls.Messaging.ViewModel;
using BelbeVo.UI.Windows.Options;

namespace BelbeVo.UI.Windows.SendNewMessage.ViewModel
{
    /// <summary>
    ///     Composite VM, for status, recipients and compose parts.
    /// </summary>
    public class SendNewMessageViewModel : ViewModelBase
    {
        /// <summary>
        /// The same id is used to add the free-version item and to remove it, so the panel can find
        /// that item again.
        /// </summary>
        private const string FreeVersionNotificationId = "SendNewMessage.FreeVersionLimitation";

        /// <summary>
        /// This is assigned only by Initialize, and it stays null until that call.
        /// </summary>
        private BeldeRixService _beldeRixService;
        private ComposedMessageData _composedMessage = new ComposedMessageData();
        private string _recipientsInput = string.Empty;

        public List<string> AvailableHours { get; } = Enumerable.Range(0, 24).Select(i => i.ToString("00")).ToList();
        public List<string> AvailableMinutes { get; } = Enumerable.Range(0, 60).Select(i => i.ToString("00")).ToList();

        /// <summary>
        /// The seconds choices are limited to quarter-minute steps: "00", "15", "30" and "45".
        /// </summary>
        public List<string> AvailableSeconds { get; } = Enumerable.Range(0, 60).Where((i) => i % 15 == 0)
            .Select((i) => i.ToString("00")).ToList();

        /// <summary>
        ///     In-message notification used for communicating the limitations of the free version.
        /// </summary>
        public NotificationPanelViewModel FreeVersionNotificationPanel { get; } = new NotificationPanelViewModel();

        /// <summary>
        /// For example, at 10:58:37 the default becomes 11:00:37, then 11:00:00 after the seconds
        /// are subtracted. That gives the fields "11", "00" and "00".
        /// </summary>
        public SendNewMessageViewModel()
        {
            var defaultScheduleToDate = DateTime.Now;
            defaultScheduleToDate = defaultScheduleToDate.AddMinutes(2);
            defaultScheduleToDate = defaultScheduleToDate.AddSeconds(-defaultScheduleToDate.Second);

            SetScheduledToDateTime(defaultScheduleToDate);
        }

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the same object is
        /// assigned again.
        /// </summary>
        public ComposedMessageData ComposedMessage
        {
            get { return _composedMessage; }
            set
            {
                _composedMessage = value;
                OnPropertyChanged(nameof(ComposedMessage));
            }
        }

        public string RecipientsInput
        {
            get { return _recipientsInput; }
            set
            {
                _recipientsInput = value;
                OnPropertyChanged(nameof(RecipientsInput));
            }
        }

        private bool _isScheduleEnabled;
        public bool IsScheduleEnabled
        {
            get { return _isScheduleEnabled; }
            set
            {
                // The change is refused only when a connected device lacks scheduling support;
                // with no device connected any value is accepted. A refused change is still
                // raised, so the bound checkbox goes back to the kept value. This reads
                // _beldeRixService, so Initialize must run before the setter is used.
                if (_beldeRixService.IsRemoteDeviceConnected &&
                    !_beldeRixService.GetIsConnectedDeviceCompatible(BeldeRixCompatibility
                        .CompatibilityFeature.ScheduleMessages))
                {
                    BeldeRixCompatibility.ShowCompatibilityError();
                    OnPropertyChanged(nameof(IsScheduleEnabled));
                    return;
                }

                _isScheduleEnabled = value;
                OnPropertyChanged(nameof(IsScheduleEnabled));
            }
        }

        private DateTime _scheduleToDate;

        public DateTime ScheduleToDate
        {
            get { return _scheduleToDate; }
            set
            {
                // Only the calendar date is kept. The time of day lives in the hour, minute and
                // second strings.
                _scheduleToDate = value.Date;
                OnPropertyChanged(nameof(ScheduleToDate));
            }
        }

        private string _scheduleToHour;

        public string ScheduleToHour
        {
            get { return _scheduleToHour; }
            set
            {
                // Any integer text, such as "07", is stored as-is. Text that does not parse,
                // including null or empty, clears the field to null without raising a change
                // notification.
                if (!int.TryParse(value, out _))
                {
                    _scheduleToHour = null;
                }
                else
                {
                    _scheduleToHour = value;
                    OnPropertyChanged(nameof(ScheduleToHour));
                }
            }
        }

        private string _scheduleToMinute;

        public string ScheduleToMinute
        {
            get { return _scheduleToMinute; }
            set
            {
                if (!int.TryParse(value, out _))
                {
                    _scheduleToMinute = null;
                }
                else
                {
                    _scheduleToMinute = value;
                    OnPropertyChanged(nameof(ScheduleToMinute));
                }
            }
        }

        private string _scheduleToSecond;

        public string ScheduleToSecond
        {
            get { return _scheduleToSecond; }
            set
            {
                if (!int.TryParse(value, out _))
                {
                    _scheduleToSecond = null;
                }
                else
                {
                    _scheduleToSecond = value;
                    OnPropertyChanged(nameof(ScheduleToSecond));
                }
            }
        }

        private ICommand _commandValidateRecipients;

        /// <summary>
        ///     Command which validates the current recipients input.
        /// </summary>
        public ICommand CommandValidateRecipients
        {
            get
            {
                // The command is created on first access and reused afterwards.
                return _commandValidateRecipients ?? (_commandValidateRecipients = new RelayCommand(() =>
                {
                    // The three outcomes are checked in order: nothing entered, some invalid
                    // entries, or all valid.
                    var recipientsResult = RecipientsHelpers.ParseRecipients(RecipientsInput);

                    if (!recipientsResult.AllRecipients.Any())
                    {
                        MessageBox.Show("No recipients specified.",
                            "Phone numbers validation", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else if (recipientsResult.InvalidRecipients.Any())
                    {
                        // At most five invalid addresses are listed, each on its own line. For
                        // example, eight invalid entries show five addresses followed by " (+ 3
                        // more)".
                        var aggregatedInvalid = recipientsResult.InvalidRecipients.Take(5).Aggregate("",
                            (s, model) => s += Environment.NewLine + model.Address);

                        if (recipientsResult.InvalidRecipients.Count() > 5)
                            aggregatedInvalid +=
                                $" (+ {recipientsResult.InvalidRecipients.Count() - 5} more)";

                        MessageBox.Show(
                            "Some of the values failed to validate as possible phone number:" +
                            Environment.NewLine +
                            aggregatedInvalid, "Phone numbers validation", MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                    }
                    else
                    {
                        MessageBox.Show("Phone numbers validation passed OK.",
                            "Phone numbers validation", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }));
            }
        }

        private RemoteDeviceStatus _remoteDeviceStatus;

        public RemoteDeviceStatus RemoteDeviceStatus
        {
            get { return _remoteDeviceStatus; }
            set
            {
                // The check compares references, so assigning the same instance again does
                // nothing, even if its contents have changed.
                if (ReferenceEquals(_remoteDeviceStatus, value))
                    return;

                _remoteDeviceStatus = value;

                // The first subscription is preselected when any exist. The backing field is
                // written directly, and the single notification for it comes a few lines below.
                if (_remoteDeviceStatus.ActiveSubscriptions == null ||
                    !_remoteDeviceStatus.ActiveSubscriptions.Any())
                {
                    _selectedActiveSubscription = null;
                }
                else
                {
                    _selectedActiveSubscription = _remoteDeviceStatus.ActiveSubscriptions.First();
                }

                // Both of these properties depend on the license type in the new status, so
                // bindings have to re-read them.
                OnPropertyChanged(nameof(IsFreeVersionConnected));
                OnPropertyChanged(nameof(MaxComposeMessageTextLength));

                OnPropertyChanged(nameof(SelectedActiveSubscription));

                UpdateFreeVersionNotification();
            }
        }

        private ActiveSubscriptionInfo _selectedActiveSubscription;

        public ActiveSubscriptionInfo SelectedActiveSubscription
        {
            get { return _selectedActiveSubscription; }
            set
            {
                if (ReferenceEquals(_selectedActiveSubscription, value)) return;
                _selectedActiveSubscription = value;
                OnPropertyChanged(nameof(SelectedActiveSubscription));
            }
        }

        /// <summary>
        /// This reads RemoteDeviceStatus directly, so it needs a status to have been assigned.
        /// </summary>
        public bool IsFreeVersionConnected => RemoteDeviceStatus.LicenseType == BeldeRixLicenseType.Free;

        private ICommand _commandResetScheduledTo;

        /// <summary>
        ///     Resets the "Schedule To" to 2 minutes from now, with rounded seconds.
        /// </summary>
        public ICommand CommandResetScheduledTo
        {
            get
            {
                return _commandResetScheduledTo ?? (_commandResetScheduledTo = new RelayCommand(() =>
                {
                    var defaultScheduleToDate = DateTime.Now;
                    defaultScheduleToDate = defaultScheduleToDate.AddMinutes(2);
                    defaultScheduleToDate = defaultScheduleToDate.AddSeconds(-defaultScheduleToDate.Second);

                    SetScheduledToDateTime(defaultScheduleToDate);
                }));
            }
        }

        /// <summary>
        /// The RemoteDeviceStatus setter calls this, so the panel item follows the current license
        /// type.
        /// </summary>
        private void UpdateFreeVersionNotification()
        {
            if (!IsFreeVersionConnected)
            {
                FreeVersionNotificationPanel.TryRemove(FreeVersionNotificationId);
            }
            else
            {
                // The item's action opens an external upgrade web page through UrlHelpers.
                FreeVersionNotificationPanel.Add(new NotificationItemViewModel(
                    FreeVersionNotificationId,
                    BeldeRixConstants.FreeVersionLimitationText,
                    new NotificationActionViewModel(
                        StringResources.Get("Notifications-FreeVersionLimitationLearnMore"),
                        new RelayCommand(() =>
                        {
                            UrlHelpers.OpenUrl("https://www.vendor.example/fw?id=free-version-upgrade");
                        })
                    )));
            }
        }

        /// <summary>
        ///     Gets the max compose message text length. If device is connected,
        ///     it's set to int.MaxValue for pro versions. Free versions come with
        ///     limitatons - in this case 80 chars.
        /// </summary>
        public int MaxComposeMessageTextLength
        {
            get
            {
                // Free-version devices are capped at 80 characters. Otherwise the limit is
                // effectively unbounded.
                if (IsFreeVersionConnected)
                    return 80;

                return int.MaxValue;
            }
        }

        private bool _isSpellCheckEnabled;

        public bool IsSpellCheckEnabled
        {
            get { return _isSpellCheckEnabled; }
            set
            {
                // Equal values are ignored, so no redundant PropertyChanged is raised.
                if (_isSpellCheckEnabled == value) return;
                _isSpellCheckEnabled = value;
                OnPropertyChanged(nameof(IsSpellCheckEnabled));
            }
        }

        private string _spellCheckLanguage;

        public string SpellCheckLanguage
        {
            get { return _spellCheckLanguage; }
            set
            {
                if (_spellCheckLanguage == value) return;
                _spellCheckLanguage = value;
                OnPropertyChanged(nameof(SpellCheckLanguage));
            }
        }

        private int _composeMessageMaxLines;

        public int ComposeMessageMaxLines
        {
            get { return _composeMessageMaxLines; }
            set
            {
                if (_composeMessageMaxLines == value) return;
                _composeMessageMaxLines = value;
                OnPropertyChanged(nameof(ComposeMessageMaxLines));
            }
        }

        /// <summary>
        /// The three option values go straight into their backing fields, so no PropertyChanged is
        /// raised for them here.
        /// </summary>
        public void Initialize(BeldeRixService beldeRixService)
        {
            _beldeRixService = beldeRixService;
            var optionsConfig = _beldeRixService.GetOptionsConfig();

            _composeMessageMaxLines = optionsConfig.ComposeMessageMaxLines;
            _isSpellCheckEnabled = optionsConfig.IsSpellCheckEnabled;
            _spellCheckLanguage = optionsConfig.SpellCheckLanguage;
        }

        /// <summary>
        ///     Resolves the scheduled to date time from the individual Date+Hour+Minute+Second. In case of
        ///     ScheduleMessages=False, returns null
        /// </summary>
        /// <returns></returns>
        public DateTimeOffset? GetScheduledToDateTime()
        {
            if (!IsScheduleEnabled)
                return null;

            // If any of the three fields is null or non-numeric, there is no schedule, just as
            // when scheduling is off.
            if (!int.TryParse(ScheduleToHour,
                out int hour) ||
                !int.TryParse(ScheduleToMinute,
                    out int minute) ||
                !int.TryParse(ScheduleToSecond,
                    out int second))
            {
                return null;
            }

            // For example, a date at midnight with "14", "05" and "30" builds 14:05:30 on that
            // day.
            var scheduleToDateTimeUnresolved = ScheduleToDate;

            scheduleToDateTimeUnresolved = scheduleToDateTimeUnresolved.Date;
            scheduleToDateTimeUnresolved = scheduleToDateTimeUnresolved.AddHours(hour);
            scheduleToDateTimeUnresolved = scheduleToDateTimeUnresolved.AddMinutes(minute);
            scheduleToDateTimeUnresolved = scheduleToDateTimeUnresolved.AddSeconds(second);

            // The DateTime converts implicitly to DateTimeOffset. A Local or Unspecified kind
            // picks up the local time zone offset.
            return scheduleToDateTimeUnresolved;
        }

        /// <summary>
        ///     Sets all the individual Date+Hour+Minute+Second "ScheduledTo" properties.
        /// </summary>
        /// <param name="dateTime"></param>
        private void SetScheduledToDateTime(DateTime dateTime)
        {
            // Each assignment goes through the validating setters above. Integer division rounds
            // the seconds down, so 09:07:52 gives "09", "07" and "45".
            ScheduleToDate = dateTime.Date;
            ScheduleToHour = $"{dateTime.Hour:00}";
            ScheduleToMinute = $"{dateTime.Minute:00}";
            ScheduleToSecond = $"{(dateTime.Second / 15) * 15:00}";
        }
    }
}
