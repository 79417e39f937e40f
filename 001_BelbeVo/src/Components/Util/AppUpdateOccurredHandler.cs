using BelbeVo.Components.Service;

namespace BelbeVo.Components.Util
{
	/// <summary>
	/// Signals an application update, if an update has occurred then the <see cref="LastSeenVersion"/> is not null
	/// </summary>
	public delegate void AppUpdateOccurredHandler(BeldeRixVersion? lastSeenVersion, global::System.Action onCompleted);
}
