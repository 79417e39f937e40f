/*
 * Creates the BeldeRixService, listens to its connection events and shows the page that fits the
 * current connection state in PageFrame. Events from the communication threads are queued to the
 * dispatcher, so page changes always run on the UI thread. The messaging page's view model is kept
 * in a field for as long as that page is shown: the update flag and the device status are
 * forwarded to it, and it is disposed when another page replaces it or the window closes. The
 * Loaded handler starts the service and then runs the update checks. OnClosing saves the window
 * layout, and OnClosed stops the service.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Shell;
using BelbeVo.Components.Config;
using BelbeVo.Components.Icl;
using BelbeVo.Components.Icl.Commands;
using BelbeVo.Components.Service;
using BelbeVo.Components.System.Notifications;
using BelbeVo.Components.Util;
using BelbeVo.UI.Controls.RecentDevices.ViewModel;
using BelbeVo.UI.Pages;
using BelbeVo.UI.Pages.ViewModel;
using BelbeVo.UI.Windows.DeviceManager;
using BelbeVo.UI.Windows.Main.ViewModel;
using BelbeVo.UI.Windows.Options;
using BelbeVo.UI.Windows.SendNewMessage;
using IntercomLib.Communication;
using IntercomLib.Objects.Data;
using LogLib;

namespace BelbeVo.UI.Windows.Main
{
    /// <summary>
    /// The main window: owns the BeldeRixService, shows the page for the connection state and
    /// opens the other windows.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Source name for this window's own log entries.
        /// </summary>
        private const string Tag = "MainWindow";

        /// <summary>
        /// The toast activation handler is static, so it is registered once per process.
        /// </summary>
        private static bool _notificationActivatorRegistered;

        /// <summary>
        /// Window-level state, namely the current page, device status and debug and update flags; a
        /// messaging page view model is seeded from it when it is created.
        /// </summary>
        private readonly MainWindowViewModel _viewModel = new MainWindowViewModel();
        /// <summary>
        /// Read in the constructor to place the window, and written back in OnClosing.
        /// </summary>
        private readonly MainWindowConfigSection _configSection;
        /// <summary>
        /// Non-null only while the messaging page is shown; SetIsUpdateAvailable and
        /// SetRemoteDeviceStatus forward their values to it.
        /// </summary>
        private MessagingPageViewModel _messagingPageViewModel;
        private ToastNotificationHandler _toastNotificationHandler;
        /// <summary>
        /// Last known device name, used by the connecting and disconnecting pages; it keeps its old
        /// value when an event carries no device.
        /// </summary>
        private string _deviceName;
        /// <summary>
        /// Once set, ShowPage ignores calls, including page changes that were queued before the
        /// window closed.
        /// </summary>
        private bool _isClosed;

        public MainWindow()
        {
            InitializeComponent();
            // App sets the debug log level for "-log-debug", which also shows the debug menu.
            _viewModel.IsDebugMode = Log.CurrentLogLevel == Log.LogLevel.Debug;
            DataContext = _viewModel;

            // The stored window placement is applied in the constructor, before the window is
            // first shown.
            _configSection = App.BeldeRixConfig.GetConfigSection<MainWindowConfigSection>(MainWindowConfigSection.SectionName);
            _configSection.Window.ApplyConfigToWindow(this);

            // The service is only created here; it is started in MainWindow_OnLoaded.
            BeldeRixService = new BeldeRixService(CreateHelloParameters());

            // Connection events come from the communication threads; pages change on the UI
            // thread.
            var communicationService = BeldeRixService.CommunicationService;
            // InvokeAsync only queues the handler, so the communication thread does not wait for
            // the UI.
            communicationService.RemoteDeviceConnectionStateChanged += (_, e) => Dispatcher.InvokeAsync(() => OnRemoteDeviceConnectionStateChanged(e));
            communicationService.DeviceRegistered += (_, _) => Dispatcher.InvokeAsync(ShowPageForConnectionState);
            communicationService.DeviceUnregistered += (_, _) => Dispatcher.InvokeAsync(ShowPageForConnectionState);
            BeldeRixService.RemoteDeviceStatusChanged += status => Dispatcher.InvokeAsync(() => SetRemoteDeviceStatus(status));
            // Not dispatched, because LogRemoteMessage writes only to the log and never touches
            // the UI.
            BeldeRixService.OnLogMessageReceived += (_, e) => LogRemoteMessage(e);

            SetUpNotifications();
            // The first page follows the connection state at construction, which comes before
            // StartAsync runs.
            ShowPageForConnectionState();
        }

        public BeldeRixService BeldeRixService { get; }

        /// <summary>
        /// Opens the device manager; the page is refreshed when it changes the registered devices.
        /// </summary>
        public void ShowDeviceManager()
        {
            var window = new DeviceManagerWindow(BeldeRixService) { Owner = this };
            window.RegisteredDevicesDatastoreChanged += (_, _) => ShowPageForConnectionState();
            // ShowDialog blocks until the device manager closes; any registry change it made has
            // already re-evaluated the page by then.
            window.ShowDialog();
        }

        /// <summary>
        /// The hello tells the phone what this client asks for. IsUnlocked is left to the phone,
        /// which reports its own licence under it; the client holds no licence to report.
        /// </summary>
        private static HelloParameters CreateHelloParameters()
        {
            // Remote logging from the phone is requested only when this client itself logs at
            // debug level.
            bool logDebug = Log.CurrentLogLevel == Log.LogLevel.Debug;
            var helloParameters = new HelloParameters();
            // Each hello flag is sent as the string "1" or "0".
            helloParameters.Add(new HelloParameter(BeldeRixConstants.HelloParameterLogRemote, logDebug ? "1" : "0"));
            helloParameters.Add(new HelloParameter(BeldeRixConstants.HelloParameterDeviceInfo, "1"));
            helloParameters.Add(new HelloParameter(BeldeRixConstants.HelloParameterActiveSubscriptionsSupported, "1"));
            return helloParameters;
        }

        private async void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The update checks wait for the service start; this handler is async void, so any
                // exception from either step is logged here and not rethrown.
                await BeldeRixService.StartAsync(true);
                await RunStartupChecksAsync();
            }
            catch (Exception exception)
            {
                Log.E(Tag, "Start failed.", exception);
            }
        }

        /// <summary>
        /// Runs the app update handlers, then the online update check unless it is deferred.
        /// </summary>
        private async Task RunStartupChecksAsync()
        {
            AppUpdateHelpers.CheckForAppUpdate(BeldeRixService);

            // The deferral time is compared in UTC; while it lies in the future, no network check
            // runs.
            if (BeldeRixService.BeldeRixMetadataValues.UpdateCheckDeferredTo > DateTime.UtcNow)
            {
                // While deferred, the notice follows the version the last check stored.
                SetIsUpdateAvailable(UpdateCheckHelpers.GetIsClientUpdateAvailable(
                    BeldeRixVersion.From(BeldeRixService.BeldeRixMetadataValues.UpdateCheckMostRecentVersion)));
                return;
            }

            // On failure the flag keeps its previous value and only a warning is logged.
            var result = await UpdateCheckHelpers.CheckForUpdateAsync(BeldeRixService);
            if (!result.IsSuccess)
            {
                Log.W(Tag, "Update check failed: " + result.Message);
                return;
            }

            SetIsUpdateAvailable(result.IsUpdateAvailable);
        }

        private void SetIsUpdateAvailable(bool isUpdateAvailable)
        {
            // Stored on the window's view model as well, so a messaging page created later starts
            // with the same flag.
            _viewModel.IsUpdateAvailable = isUpdateAvailable;
            if (_messagingPageViewModel != null)
            {
                _messagingPageViewModel.IsUpdateAvailable = isUpdateAvailable;
            }
        }

        private void OnRemoteDeviceConnectionStateChanged(RemoteDeviceConnectionStateChangedEventArgs e)
        {
            // An event without a device keeps the earlier name for the pages that display it.
            _deviceName = e.RemoteDevice?.DeviceName ?? _deviceName;

            // Only Connected and ConnectionInterrupted change the taskbar badge; every other state
            // leaves it as it is.
            switch (e.RemoteDeviceConnectionState)
            {
                case RemoteDeviceConnectionState.Connected:
                    ClearTaskbarBadge();
                    break;
                case RemoteDeviceConnectionState.ConnectionInterrupted:
                    // The handler is null when toast registration failed, and then no badge is
                    // set.
                    _toastNotificationHandler?.SetTaskbarBadge(TaskbarBadgeType.Disconnected);
                    break;
            }

            // The page follows the state carried by the event rather than the service's state at
            // the time the handler runs.
            ShowPage(GetPageForConnectionState(e.RemoteDeviceConnectionState));
        }

        private void ShowPageForConnectionState()
        {
            ShowPage(GetPageForConnectionState(BeldeRixService.CommunicationService.ConnectionState));
        }

        private ViewModel.MainWindowPage GetPageForConnectionState(RemoteDeviceConnectionState state)
        {
            switch (state)
            {
                case RemoteDeviceConnectionState.Connecting:
                case RemoteDeviceConnectionState.ConnectionEstablished:
                    return ViewModel.MainWindowPage.ConnectingDevice;
                case RemoteDeviceConnectionState.Connected:
                    return ViewModel.MainWindowPage.Messaging;
                case RemoteDeviceConnectionState.Disconnecting:
                    return ViewModel.MainWindowPage.DisconnectingDevice;
                // Every state not listed above, for example ConnectionInterrupted, lands here:
                // zero registered devices gives NoDeviceRegistered, and one or more gives
                // NoDeviceConnected.
                default:
                    return BeldeRixService.CommunicationService.GetRegisteredDevicesCount() == 0
                        ? ViewModel.MainWindowPage.NoDeviceRegistered
                        : ViewModel.MainWindowPage.NoDeviceConnected;
            }
        }

        /// <summary>
        /// Builds the page with its view model. The messaging page keeps its view model for the
        /// whole connection; it is disposed when another page replaces it.
        /// </summary>
        private void ShowPage(ViewModel.MainWindowPage page)
        {
            // A messaging page that is already shown is kept, so repeated Connected or
            // registration events do not reset the open conversation; every other page is rebuilt
            // on each call.
            if (_isClosed || (page == ViewModel.MainWindowPage.Messaging && _viewModel.CurrentWindowPage == page))
            {
                return;
            }

            // The old messaging view model is disposed before the new page is built, which also
            // covers a switch from another page to Messaging.
            DisposeMessagingPageViewModel();
            _viewModel.CurrentWindowPage = page;

            Page content;
            switch (page)
            {
                case ViewModel.MainWindowPage.NoDeviceRegistered:
                    content = new NoDeviceRegisteredPage();
                    break;
                case ViewModel.MainWindowPage.NoDeviceConnected:
                    content = new DevicesRecentlyConnectedPage { DataContext = CreateRecentDevicesViewModel() };
                    break;
                case ViewModel.MainWindowPage.ConnectingDevice:
                    content = new ConnectingDevicePage
                    {
                        DataContext = new ConnectingDevicePageViewModel(BeldeRixService) { DeviceName = _deviceName }
                    };
                    break;
                case ViewModel.MainWindowPage.DisconnectingDevice:
                    content = new DisconnectingDevicePage
                    {
                        DataContext = new DisconnectingDevicePageViewModel { DeviceName = _deviceName }
                    };
                    break;
                // Reached for MainWindowPage.Messaging; the new view model takes the window's
                // debug and update flags.
                default:
                    _messagingPageViewModel = new MessagingPageViewModel(BeldeRixService, new DialogService())
                    {
                        IsDebugMode = _viewModel.IsDebugMode,
                        IsUpdateAvailable = _viewModel.IsUpdateAvailable
                    };
                    // A null status is not copied, which matches SetRemoteDeviceStatus, since that
                    // method also never forwards null.
                    if (_viewModel.RemoteDeviceStatus != null)
                    {
                        _messagingPageViewModel.RemoteDeviceStatus = _viewModel.RemoteDeviceStatus;
                    }
                    content = new Pages.MessagingPage { DataContext = _messagingPageViewModel };
                    break;
            }

            // PageFrame_OnNavigated then removes the journal entry of the page that was left.
            PageFrame.Navigate(content);
        }

        private RecentDevicesViewModel CreateRecentDevicesViewModel()
        {
            // A device that was never used after registration shows its registration date as its
            // last connection.
            return new RecentDevicesViewModel
            {
                Items = new ObservableCollection<RecentDeviceItemViewModel>(
                    BeldeRixService.CommunicationService.GetRecentlyConnectedDevices()
                        .Select(x => new RecentDeviceItemViewModel(BeldeRixService)
                        {
                            DeviceName = x.DeviceName,
                            ConnectionType = x.ConnectionType,
                            LastConnectedDateTime = x.LastUsedDate ?? x.RegisteredDate,
                            DeviceAddressGuid = x.DeviceAddressGuid
                        }))
            };
        }

        private void DisposeMessagingPageViewModel()
        {
            // Calling this a second time does nothing, because the field is already null.
            _messagingPageViewModel?.Dispose();
            _messagingPageViewModel = null;
        }

        private void SetRemoteDeviceStatus(RemoteDeviceStatus remoteDeviceStatus)
        {
            _viewModel.RemoteDeviceStatus = remoteDeviceStatus;
            // The messaging page keeps its last status when the service reports null.
            if (remoteDeviceStatus != null && _messagingPageViewModel != null)
            {
                _messagingPageViewModel.RemoteDeviceStatus = remoteDeviceStatus;
            }
        }

        /// <summary>
        /// Writes the phone's log lines into the local log.
        /// </summary>
        private static void LogRemoteMessage(LogMessageReceivedEventArgs e)
        {
            // Any level other than error, warning or information, including debug, is logged at
            // debug level.
            switch (e.LogLevel)
            {
                case Log.LogLevel.Error:
                    Log.E(e.Source, e.Message, e.Data);
                    break;
                case Log.LogLevel.Warning:
                    Log.W(e.Source, e.Message, e.Data);
                    break;
                case Log.LogLevel.Information:
                    Log.I(e.Source, e.Message, e.Data);
                    break;
                default:
                    Log.D(e.Source, e.Message, e.Data);
                    break;
            }
        }

        /// <summary>
        /// Toasts for new messages at the level chosen in the options, with the taskbar badge on
        /// this window's taskbar button.
        /// </summary>
        private void SetUpNotifications()
        {
            // When registration fails, _toastNotificationHandler stays null and no message
            // notifications are set up.
            if (!Win10ToastNotificationsManager.RegisterNotifications())
            {
                return;
            }

            if (!_notificationActivatorRegistered)
            {
                // Registering the activator a second time is avoided by the static flag, even for
                // a second MainWindow in the same process.
                ToastNotificationHandler.RegisterNotificationActivator();
                _notificationActivatorRegistered = true;
            }

            var options = BeldeRixService.GetOptionsConfig();
            _toastNotificationHandler = new ToastNotificationHandler(true)
            {
                TaskBarIconNotificationEnabled = options.ActivateTaskBarIconOnNotification
            };
            // Zero history count when the option to keep notifications in history is off.
            _toastNotificationHandler.SetMaxHistoryCount(options.KeepNotificationsInHistory ? BeldeRixConstants.MaxNotificationsInHistory : 0);
            _toastNotificationHandler.SetTaskBarItemInfo(TaskbarItemInfo);
            BeldeRixService.SetMessageNotifications(_toastNotificationHandler, options.MessagesNotificationsLevel);
        }

        private void ClearTaskbarBadge()
        {
            // Both the overlay icon and the progress state are cleared, which removes any badge.
            TaskbarItemInfo.Overlay = null;
            TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
        }

        private void MainWindow_OnActivated(object sender, EventArgs e)
        {
            // The user has seen the window, so the new messages badge goes away.
            if (BeldeRixService.IsRemoteDeviceConnected)
            {
                // While no device is connected, the disconnected badge stays even when the window
                // is activated.
                ClearTaskbarBadge();
            }
        }

        private void PageFrame_OnNavigated(object sender, NavigationEventArgs e)
        {
            // Pages are not navigated back to, so the journal is emptied after each navigation.
            while (PageFrame.CanGoBack)
            {
                // All back entries are removed, not just the newest one.
                PageFrame.RemoveBackEntry();
            }
        }

        private void NewMessageMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            // The status may still be null when no device has reported one.
            new SendNewMessageWindow(BeldeRixService, _viewModel.RemoteDeviceStatus) { Owner = this }.ShowDialog();
        }

        private void DeviceManagerMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            ShowDeviceManager();
        }

        private void OptionsMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            // Compose options are applied again to the open messaging page only when the options
            // dialog is confirmed.
            if (new OptionsWindow(BeldeRixService) { Owner = this }.ShowDialog() == true)
            {
                _messagingPageViewModel?.ApplyComposeOptions();
            }
        }

        private async void CheckForUpdatesMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            await UpdateCheckHelpers.PerformUpdateCheckWithResultDialog(BeldeRixService);
        }

        private void LogWindowMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            // App owns the single log window; this handler only asks App to show it.
            App.ShowLogWindow();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The placement is read while the window is still open, before the base closing logic
            // runs.
            _configSection.Window.GetConfigFromWindow(this);
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            // The flag is set first, so ShowPage calls still queued on the dispatcher build no
            // page after the view model is disposed and the service stopped.
            _isClosed = true;
            DisposeMessagingPageViewModel();
            BeldeRixService.Stop();
            base.OnClosed(e);
        }
    }
}
