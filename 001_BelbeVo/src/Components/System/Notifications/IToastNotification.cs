using Microsoft.Toolkit.Uwp.Notifications;

namespace BelbeVo.Components.System.Notifications
{
	/// <summary>
	/// Toast notification methods used to build <see cref="ToastContent"/>
	/// </summary>
	public interface IToastNotification
	{
		/// <summary>
		/// Builds the content for one toast.
		/// </summary>
		ToastContent GetToast();
	}
}
