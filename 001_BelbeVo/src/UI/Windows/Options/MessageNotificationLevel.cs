/*
 * How much a message notification shows; 0 turns notifications off.
 */
namespace BelbeVo.UI.Windows.Options
{
	public enum MessageNotificationLevel
	{
		Disabled = 0,
		NameContentAction = 1,
		NameOnly = 2,
		NoContent = 3
	}
}
