/*
 * Key names for the parameters a toast notification carries: action, id and registered device id.
 */
namespace BelbeVo.Components.System.Notifications
{
	public static class ToastNotificationParameterCodes
	{
		public const string Action = "action";
		public const string Id = "id";
		public const string RegisteredDeviceId = "rdId";
	}
}
