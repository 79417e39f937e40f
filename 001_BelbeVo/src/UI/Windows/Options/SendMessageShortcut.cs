/*
 * The key that sends a message: Ctrl+Enter (0, the default value) or Enter.
 */
namespace BelbeVo.UI.Windows.Options
{
	public enum SendMessageShortcut
	{
		CtrlEnter = 0,
		Enter = 1
	}
}
