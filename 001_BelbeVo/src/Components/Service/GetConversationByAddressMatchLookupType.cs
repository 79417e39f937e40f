namespace BelbeVo.Components.Service
{
	/// <summary>
	/// In case we need to look up a conversation by address/phone number in multiple
	/// ways, use this enum to control the search type
	/// </summary>
	public enum GetConversationByAddressMatchLookupType
	{
		/// <summary>
		/// Search for conversations across all available conversations in the db
		/// </summary>
		AllConversations,
		/// <summary>
		/// Search for conversations that haven't been given an Android backed conversation/thread id yet
		/// </summary>
		WithAndroidConversationIdIsNull,
		/// <summary>
		/// Search for conversations with a single address, with or without an Android conversation id
		/// </summary>
		SingleAddressConversations
	}
}
