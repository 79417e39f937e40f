namespace BelbeVo.UI.Controls
{
	/// <summary>
	/// Lifecycle of one remote search, shown in the UI.
	/// </summary>
	public enum SearchServiceState
	{
		/// <summary>
		/// Default state, use it to indicate the search hasn't started 
		/// </summary>
		NoSearchStarted,
		/// <summary>
		/// Indicates that a search has started and no data has been received
		/// </summary>
		WaitingForResults,
		/// <summary>
		/// Indicates that a search has started and the result count of 0 was received
		/// </summary>
		NoResults,
		/// <summary>
		/// Indicates that a search has started and results are being received
		/// </summary>
		ReceivingResults,
		/// <summary>
		/// Indicates that a search has started, results were received, and the search is finished
		/// </summary>
		ShowingResults,
		/// <summary>
		/// Indicates that a search has probably been disposed because the user typed more criteria in the search box,
		/// The new search is already pending but hasn't been started (because of the search throttle) so we use this state to indicate 
		/// that some of the results may be missing (if results have streamed in as the user typed)
		/// </summary>
		PartialResults
	}
}
