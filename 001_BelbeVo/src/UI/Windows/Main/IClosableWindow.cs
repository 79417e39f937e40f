/*
 * Lets callers close a window through this interface without holding a concrete Window.
 */
namespace BelbeVo.UI.Windows.Main
{
	public interface IClosableWindow
	{
		void CloseWindow();
	}
}
