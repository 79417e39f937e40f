/*
 * Marks a data object as the first one, the last one, or one in between.
 */
namespace BelbeVo.UI.Controls.Conversations
{
	public enum DataObjectRelativePosition
	{
		FirstMessage = 0,
		RandomMessage = 1,
		LastMessage = 2
	}
}
