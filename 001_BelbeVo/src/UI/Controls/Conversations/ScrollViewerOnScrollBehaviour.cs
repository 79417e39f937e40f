/*
 * Scroll actions: do nothing, follow a change in extent height, or jump to the bottom.
 */
namespace BelbeVo.UI.Controls.Conversations
{
	public enum ScrollViewerOnScrollBehaviour
	{
		DoNothing = 0,
		ScrollToExtentHeightChange = 1,
		ScrollToBottom = 2
	}
}
