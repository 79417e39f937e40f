/*
 * Shows toasts built from an IToastNotification's content and, when enabled, marks the taskbar
 * button with a paused, full progress state and an overlay badge. Dismissing or activating a toast
 * trims the notification history down to the configured limit. A static handler, added through
 * RegisterNotificationActivator, reads the toast's query-string argument on the WPF dispatcher,
 * brings the main window forward and can ask its service to open a conversation.
 * SetTaskBarItemInfo must be called before any badge can appear, and badge bitmaps are drawn on
 * first use and then cached.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using BelbeVo.UI.Windows.Main;
using LogLib;
using Microsoft.QueryStringDotNET;
using Microsoft.Toolkit.Uwp.Notifications;
using Windows.UI.Notifications;

namespace BelbeVo.Components.System.Notifications
{
    /// <summary>
    /// Handler for toast notifications.
    /// </summary>
    public class ToastNotificationHandler : IToastNotificationHandler
    {
        private const string Tag = "ToastNotifications";


        /// <summary>
        /// Checked only by Notify; SetTaskbarBadge and the history methods ignore it.
        /// </summary>
        private bool _notificationsEnabled;
        /// <summary>
        /// Stays null until SetTaskBarItemInfo is called, and while null both Notify and
        /// SetTaskbarBadge skip the badge.
        /// </summary>
        private TaskbarItemInfo _taskBarItemInfo;
        /// <summary>
        /// Starts at 0, so until SetMaxHistoryCount changes it, every dismissal or activation
        /// empties the history completely.
        /// </summary>
        private int _maxHistoryCount = 0;
        /// <summary>
        /// Filled on first use by GetNewMessagesBadge and reused after that.
        /// </summary>
        private RenderTargetBitmap _newMessagesBadge;
        private RenderTargetBitmap _disconnectedBadge;


        /// <summary>
        /// Creates a new toast notification handler.
        /// </summary>
        /// <param name="notificationsEnabled">A value indicating whether notifications should initially be enabled.</param>
        public ToastNotificationHandler(bool notificationsEnabled)
        {
            _notificationsEnabled = notificationsEnabled;
        }

        /// <summary>
        /// Gets or sets a value indicating whether notifications are enabled on the taskbar icon.
        /// </summary>
        public bool TaskBarIconNotificationEnabled { get; set; }


        /// <summary>
        /// Sets the <see cref="TaskbarItemInfo"/> of the main taskbar item of this application.
        /// </summary>
        public void SetTaskBarItemInfo(TaskbarItemInfo taskBarItemInfo)
        {
            _taskBarItemInfo = taskBarItemInfo;
        }

        /// <summary>
        /// Shows a notification.
        /// </summary>
        public void Notify(IToastNotification notification, TaskbarBadgeType badgeType)
        {
            if(!_notificationsEnabled)
            {
                Log.D(Tag, () => "Notifications suppressed, ignoring notification.");
                return;
            }

            var guid = Guid.NewGuid();
            // The ToastContent is converted to its XML document, which is what the platform
            // ToastNotification takes.
            var toastNotification = new ToastNotification(notification.GetToast().GetXml())
            {
                Tag = guid.ToString()
            };

            // Handle events
            toastNotification.Dismissed +=
                (sender, _) =>
                {
                    Log.D(Tag, () => $"Toast ({sender.Tag}) dismissed.");
                    // Both dismissal and activation trim the history, so the limit applies
                    // whichever way the user handles the toast.
                    ToastDismissedOrActivated(sender);
                };

            toastNotification.Activated +=
                (sender, _) =>
                {
                    Log.D(Tag, () => $"Toast ({sender.Tag}) activated.");
                    ToastDismissedOrActivated(sender);
                };

            // Only log failures
            toastNotification.Failed +=
                (_, args) =>
                {
                    try
                    {
                        // Exceptions thrown while logging the error code are swallowed inside this
                        // event callback.
                        Log.E(Tag, args.ErrorCode);
                    }
                    catch (Exception)
                    {
                        //ignore
                    }
                };

            // Notification tag and group are used to uniquely identify the notification for Dismissed, Activated and Failed events.
            toastNotification.Tag = Guid.NewGuid().ToString("N");
            toastNotification.Group = Guid.NewGuid().ToString("N");

            // Get the toast notifier and notify
            try
            {
                Log.D(Tag, () => $"Showing toast notification ({toastNotification.Tag}).");
                // If Show throws, the taskbar update below is skipped and the exception is only
                // logged as a warning.
                ToastNotificationManagerCompat.CreateToastNotifier()
                    .Show(toastNotification);

                if (_taskBarItemInfo != null && TaskBarIconNotificationEnabled)
                {
                    // Invoke blocks the calling thread until the UI thread has applied the change,
                    // because TaskbarItemInfo belongs to that thread. When Application.Current is
                    // null, nothing is updated.
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        _taskBarItemInfo.ProgressState = TaskbarItemProgressState.Paused;
                        // With the Paused state and a value of 1, the taskbar button shows a
                        // completely filled progress bar along with the overlay.
                        _taskBarItemInfo.ProgressValue = 1;
                        // A badge type other than NewMessages or Disconnected gives null, which
                        // removes the current overlay.
                        _taskBarItemInfo.Overlay = GetOverlayBadge(badgeType);
                    });
                }
            }
            catch (Exception e)
            {
                Log.W(Tag, e);
            }
        }

        /// <summary>
        /// Sets the taskbar badge.
        /// </summary>
        /// <param name="badgeType">The type of badge.</param>
        public void SetTaskbarBadge(TaskbarBadgeType badgeType)
        {
            // Uses the same guards as Notify but not _notificationsEnabled, so a badge can still
            // be set while toasts are suppressed.
            if(_taskBarItemInfo == null || !TaskBarIconNotificationEnabled)
            {
                return;
            }

            Application.Current?.Dispatcher.Invoke(() =>
            {
                var bitmap = GetOverlayBadge(badgeType);

                _taskBarItemInfo.ProgressState = TaskbarItemProgressState.Paused;
                _taskBarItemInfo.ProgressValue = 1;
                _taskBarItemInfo.Overlay = bitmap;
            });
        }

        public void EnableNotifications()
        {
            Log.D(Tag, () => "Toast notifications enabled");
            _notificationsEnabled = true;
        }

        public void SuppressNotifications()
        {
            Log.D(Tag, () => "Toast notifications suppressed");
            _notificationsEnabled = false;
        }

        public void ClearNotificationHistory()
        {
            try
            {
                ToastNotificationManagerCompat.History.Clear();
            }
            catch (Exception)
            {
                // No special handling needed if the history can not be cleared.
            }
        }

        public void SetMaxHistoryCount(int maxHistoryCount)
        {
            _maxHistoryCount = maxHistoryCount;
            // Zero empties the history at once. Any other value takes effect at the next dismissal
            // or activation.
            if(_maxHistoryCount == 0)
            {
                // Just clear the history if it is suddenly turned off.
                ClearNotificationHistory();
            }
        }


        /// <summary>
        /// Registers for the <see cref="ToastNotificationManagerCompat.OnActivated"/> event.
        /// </summary>
        public static void RegisterNotificationActivator()
        {
            // The handler is static and every call adds one more subscription, so activations are
            // handled once per call made.
            ToastNotificationManagerCompat.OnActivated += ToastNotificationManagerOnActivated();
        }

        private static OnActivated ToastNotificationManagerOnActivated()
        {
            return compat =>
            {
                // The work runs on the WPF dispatcher because it finds, creates and shows windows.
                // If no Application exists, the activation is dropped.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    Log.D(Tag, () => $"Activated with args: {compat.Argument}");
                    var query = QueryString.Parse(compat.Argument);

                    // Show the main window first
                    var window = Application.Current?.Windows.OfType<MainWindow>().FirstOrDefault() ?? new MainWindow();

                    // Restore main window if it was hidden
                    window.Show();
                    window.Activate();
                    // Setting the state to Normal after Show and Activate restores a minimized
                    // window.
                    window.WindowState = WindowState.Normal;

                    var service = window.BeldeRixService;

                    // Parse arguments
                    if (service == null || !query.Any())
                    {
                        // The main window is already shown at this point, so a toast without
                        // arguments or a window without a service still brings the app forward.
                        return;
                    }

                    if (!query.TryGetValue(ToastNotificationParameterCodes.Action, out var action))
                    {
                        return;
                    }

                    // Only "show-conversation" is acted on; any other action value is ignored.
                    switch(action)
                    {
                        case "show-conversation":
                            var rdId = query.GetValueAsUint(ToastNotificationParameterCodes.RegisteredDeviceId);
                            var id = query.GetValueAsLong(ToastNotificationParameterCodes.Id);
                            // Both values must be present and must parse. For example,
                            // "action=show-conversation;rdId=2;id=15" gives rdId 2 and id 15,
                            // which leads to RequestInitConversationByAndroidConversationId(2,
                            // 15).
                            if(id != null && rdId != null)
                            {
                                service.RequestInitConversationByAndroidConversationId(rdId.Value, id.Value);
                            }

                            break;
                        default:
                            break;
                    }
                });
            };
        }

        private RenderTargetBitmap GetOverlayBadge(TaskbarBadgeType badgeType)
        {
            RenderTargetBitmap bitmap;
            switch(badgeType)
            {
                case TaskbarBadgeType.NewMessages:
                    bitmap = GetNewMessagesBadge();
                    break;

                case TaskbarBadgeType.Disconnected:
                    bitmap = GetDisconnectedBadge();
                    break;

                default:
                    bitmap = null;
                    break;
            }

            return bitmap;
        }

        private RenderTargetBitmap GetNewMessagesBadge()
        {
            // Each handler instance draws this bitmap only once.
            if(_newMessagesBadge != null)
            {
                return _newMessagesBadge;
            }

            var dv = new DrawingVisual();
            using(var dc = dv.RenderOpen())
            {
                // Draw the circle.
                var ellipsePoint = new Point(44, 44);
                // The radius-44 circle centered at (44,44) fills the whole 88 by 88 bitmap.
                dc.DrawEllipse(Brushes.Red, null, ellipsePoint, 44, 44);

                // Draw the envelope rectangle.
                var pen = new Pen(Brushes.Black, 4);
                // Freezing makes the pen unchangeable, so WPF does not track it for changes while
                // drawing.
                pen.Freeze();
                // The envelope spans x 19 to 69 and y 27 to 61, so it is centered at x 44 and
                // matches the circle's center column.
                var rect = new Rect(19, 27, 50, 34);
                dc.DrawRectangle(Brushes.White, pen, rect);

                // Draw the flap lines.
                var geometry = new PathGeometry(new PathFigure[]
                {
                    new()
                    {
                        // The flap runs from the envelope's top-left corner down to the circle
                        // center (44,44) and back up to the top-right corner (69,27).
                        StartPoint = new Point(19, 27),
                        Segments = {
                            new LineSegment(new Point(44, 44), true),
                            new LineSegment(new Point(69, 27), true)
                        }
                    }
                });

                dc.DrawGeometry(Brushes.White, pen, geometry);
            }

            // Convert drawing into bitmap.
            var bitmap = new RenderTargetBitmap(88, 88, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(dv);

            _newMessagesBadge = bitmap;

            return bitmap;
        }

        private RenderTargetBitmap GetDisconnectedBadge()
        {
            if(_disconnectedBadge != null)
            {
                return _disconnectedBadge;
            }

            var dv = new DrawingVisual();
            using(var dc = dv.RenderOpen())
            {
                // Draw the circle.
                var ellipsePoint = new Point(24, 24);
                // A radius-24 circle centered at (24,24) fills the 48 by 48 bitmap drawn below.
                dc.DrawEllipse(Brushes.Red, null, ellipsePoint, 24, 24);

                // Draw the X.
                var pen = new Pen(Brushes.White, 4)
                {
                    StartLineCap = PenLineCap.Round,
                    EndLineCap = PenLineCap.Round
                };

                pen.Freeze();
                // The two strokes run from 14 to 34 on each axis, so the X sits centered at
                // (24,24) with a 10-pixel margin.
                dc.DrawLine(pen, new Point(14, 14), new Point(34, 34));
                dc.DrawLine(pen, new Point(34, 14), new Point(14, 34));
            }

            // Convert drawing into bitmap.
            var bitmap = new RenderTargetBitmap(48, 48, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(dv);
            _disconnectedBadge = bitmap;

            return bitmap;
        }

        private void ToastDismissedOrActivated(ToastNotification toast)
        {
            try
            {
                // Remove notifications from history until only _maxHistoryCount remain.
                while(ToastNotificationManagerCompat.History.GetHistory().Count > _maxHistoryCount)
                {
                    var oldestNotification = ToastNotificationManagerCompat.History.GetHistory().Last();
                    // Entries are removed by Tag and Group, which Notify sets to fresh values for
                    // each toast.
                    ToastNotificationManagerCompat.History.Remove(oldestNotification.Tag, oldestNotification.Group);
                }
            }
            catch(Exception)
            {
                // No special handling needed if the history can not be cleared.
            }
        }
    }
}
