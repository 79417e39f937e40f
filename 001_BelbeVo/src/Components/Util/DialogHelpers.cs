using BelbeVo.Components.Wpf;
using BelbeVo.Components.Wpf.Resources;

namespace BelbeVo.Components.Util
{
	public static class DialogHelpers
	{
        public static void ShowRemoteDeviceHasDisconnected()
        {
	        System.Windows.MessageBox.Show(
	            StringResources.Get("Global-RemoteDeviceHasDisconnected"),
	            StringResources.Get("Global-Error"),
	            System.Windows.MessageBoxButton.OK,
	            System.Windows.MessageBoxImage.Error);
        }
	}
}
