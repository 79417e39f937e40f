/*
 * Prepares toast notifications for the process by setting an explicit Application User Model ID,
 * but only on a Windows version that ExecutionMode accepts. It returns false and logs when the
 * version check fails or the call throws, and true otherwise.
 */
using LogLib;
using System;
using System.Runtime.InteropServices;

namespace BelbeVo.Components.System.Notifications
{
    public static class Win10ToastNotificationsManager
    {
        private const string Tag = "NotificationsManager";

        public static bool RegisterNotifications()
        {
            if(!ExecutionMode.IsWindows10Version1607Up())
            {
                Log.W(Tag, "Notifications disabled: not supported Windows version (requires Windows 10 Version 1607 or up)");
                return false;
            }

            try
            {
                // Change the Application User Model ID.
                SetCurrentProcessExplicitAppUserModelID("BeldeRix.Client.41cd6625304e");
                Log.D(Tag, () => "Toast notifications successfully registered");
                return true;
            }
            catch(Exception e)
            {
                Log.E(Tag, $"Notification registration failed: {e.Message}", e);
                return false;
            }
        }

        /// <summary>
        /// CharSet.Unicode passes the ID as a UTF-16 string, and the function's int result is an
        /// HRESULT.
        /// </summary>
        [DllImport("Shell32.dll", EntryPoint = "SetCurrentProcessExplicitAppUserModelID", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int SetCurrentProcessExplicitAppUserModelID(string appId);
    }
}
