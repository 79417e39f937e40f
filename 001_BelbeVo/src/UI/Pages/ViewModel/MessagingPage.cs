/*
 * Pages of the messaging view; Unknown is 0, so an unset value reads as Unknown.
 */
namespace BelbeVo.UI.Pages.ViewModel
{
	public enum MessagingPage
	{
		Unknown = 0,
		ConversationList,
		ContactsList,
		CallLog,
		FavoritesList
	}
}
