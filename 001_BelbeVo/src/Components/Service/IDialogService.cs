/*
 * Asks the user to confirm a message and returns the answer as a bool.
 */
namespace BelbeVo.Components.Service
{
	public interface IDialogService
	{
		bool ShowConfirmation(string message, string caption);
	}
}
