using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using BelbeVo.Components.Service;
using BelbeVo.UI.Windows.Main;
using LogLib;
using Microsoft.QueryStringDotNET;
using Microsoft.Toolkit.Uwp.Notifications;


namespace BelbeVo.Components.System.Notifications
{
    // ReSharper disable once ClassNeverInstantiated.Global
    /// <summary>
    /// <para>
    /// COM class that implements INotificationActivationCallback
    /// </para>
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(NotificationActivator.INotificationActivationCallback))]
    [Guid("8c214ea1-0d3f-4be8-bd3f-41cd6625304e")]
    [ComVisible(true)]
    public class BeldeRixNotificationActivator : NotificationActivator
    {
        /// <summary>
        /// Log tag for activation messages.
        /// </summary>
        private const string Tag = "NotificationActivator";

        /// <summary>
        /// <para>
        /// Is called by COM layer (notification to the Windows system!), when a notification is clicked to activate our BeldeRix App.
        /// </para>
        /// </summary>
        /// <param name="arguments">Activation arguments.</param>
        /// <param name="userInput"><see cref="NotificationUserInput"/>.</param>
        /// <param name="appUserModelId">Our App ID is used here.</param>
        public override void OnActivated(string arguments, NotificationUserInput userInput, string appUserModelId)
        {
            Log.D(Tag, "Activated with args: " + arguments);
            var launchArgs = QueryString.Parse(arguments);
            // When there is no current Application, nothing is shown or selected.
            var dispatcher = Application.Current?.Dispatcher;
            // Window access has to run on the UI thread. Invoke blocks until that work finishes.
            dispatcher?.Invoke(() =>
            {
                // Process arguments relative to the UI
                // Get main windows, re-open or get current instance
                var mainWindow = GetMainWindowInstanceOrCreateNew();
                // Show window if hidden
                mainWindow.Show();
                mainWindow.Activate();
                // Restores a minimized window to normal size.
                mainWindow.WindowState = WindowState.Normal;

                var beldeRixService = mainWindow.BeldeRixService;
                // Without a service the window is still brought forward, but no conversation can
                // be selected.
                if (beldeRixService == null)
                {
                    return;
                }

                // Empty arguments only bring the window forward.
                if (launchArgs.Count() == 0)
                {
                    return;
                }

                // Select conversation
                if (!launchArgs.TryGetValue(ToastNotificationParameterCodes.Action, out var action))
                {
                    return;
                }

                // Only "show-conversation" is handled. Any other action is ignored.
                if (action == "show-conversation")
                {
                    // rdId is the BeldeRix database device id, and id is the Android
                    // conversation id. Both must parse, otherwise nothing is selected.
                    var registeredDeviceId = launchArgs.GetValueAsUint(ToastNotificationParameterCodes.RegisteredDeviceId);
                    var conversationId = launchArgs.GetValueAsLong(ToastNotificationParameterCodes.Id);
                    if (conversationId == null)
                    {
                        return;
                    }

                    if (registeredDeviceId == null)
                    {
                        return;
                    }

                    SelectConversationById(beldeRixService, registeredDeviceId.Value, conversationId.Value);
                }
            });
        }

        /// <summary>
        /// Reuses the first open MainWindow, or creates a new one when none is open.
        /// </summary>
        private static MainWindow GetMainWindowInstanceOrCreateNew()
        {
            return Application.Current?.Windows.OfType<MainWindow>().FirstOrDefault() ?? new MainWindow();
        }

        /// <summary>
        /// <para>
        /// Initializes conversation by Android conversation id. Note that this is the conversation ID from the Android device (So sender) and should not be mixed up with BeldeRix DB DataLayer.
        /// </para>
        /// </summary>
        /// <param name="beldeRixService">BeldeRixService.</param>
        /// <param name="registeredDeviceId">ID of device which is current registered in BeldeRix (The ID device in BeldeRix database!).</param>
        /// <param name="conversationId">Conversation ID (The ID from Android device!).</param>
        private static void SelectConversationById(BeldeRixService beldeRixService, uint registeredDeviceId, long conversationId)
        {
            beldeRixService.RequestInitConversationByAndroidConversationId(registeredDeviceId, conversationId);
        }
    }
}
