namespace BelbeVo.Components.Data.Search
{
	/// <summary>
	/// State of the remote search search policy banner.
	/// Used by the conversation window and search page to control which message/instructions
	/// are shown to the user when the remote search search-policy gate is applicable
	/// </summary>
	public enum SearchPolicyGateBannerState
	{
		/// <summary>
		/// Banner is hidden (no remote search results via the search policy gate scenario, or no search in progress for a defaulting case)
		/// </summary>
		Hidden,
		/// <summary>
		/// Show a loading/waiting indicator while we wait for remote search results that included policy provider results
		/// </summary>
		WaitingForResults,
		/// <summary>
		/// Display a message that new conversations are pending and will be shown/revealed when the search completes
		/// </summary>
		NewMessagesPending,
		/// <summary>
		/// Display a message that new conversations were shown and the user should probable re-run the search, since those new conversations
		/// were not included in the search results.
		/// </summary>
		NewMessagesFinished
	}
}
