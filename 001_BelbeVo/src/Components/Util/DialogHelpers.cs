/*
 * Shows a modal error message box saying the remote device has disconnected, with its title and
 * text looked up from string resources.
 */
using BelbeVo.Components.Wpf;
using BelbeVo.Components.Wpf.Resources;

namespace BelbeVo.Components.Util
{
	public static class DialogHelpers
	{
        public static void ShowRemoteDeviceHasDisconnected()
        {
	        global::System.Windows.MessageBox.Show(
	            StringResources.Get("Global-RemoteDeviceHasDisconnected"),
	            StringResources.Get("Global-Error"),
	            global::System.Windows.MessageBoxButton.OK,
	            global::System.Windows.MessageBoxImage.Error);
        }
	}
}
