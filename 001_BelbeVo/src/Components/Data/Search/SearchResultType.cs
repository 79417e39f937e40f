namespace BelbeVo.Components.Data.Search
{
	/// <summary>
	/// Discriminator for search results
	/// </summary>
	/// <remarks>
	/// Considered switching to bit flags, but:
	/// - some result types may not be compatible (e.g. callog vs conversation)
	/// - these discriminate the output in different/incompatible ways
	/// - node-side changes would be required for the service to differentiate between a 'conversation+message' result vs 'conversation|message'
	/// </remarks>
	public enum SearchResultType
	{
		/// <summary>
		/// Numeric values are exchanged with the search service, so they must stay stable.
		/// </summary>
		Conversation = 0,
		Message = 1
	}
}
