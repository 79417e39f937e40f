using System;

namespace BelbeVo.UI.Controls.CallLog
{
	/// <summary>
	/// Single bit values, so several states can be tested with one mask.
	/// </summary>
	[Flags]
	public enum CallLogState
	{
		/// <summary>
		/// Default state, use it to indicate the search hasn't started 
		/// </summary>
		NoSearchStarted = 1,
		/// <summary>
		/// Indicates that a search has started and no data has been received
		/// </summary>
		WaitingForResults = 2,
		/// <summary>
		/// Indicates that a search has started and the result count of 0 was received
		/// </summary>
		NoResults = 4,
		/// <summary>
		/// Indicates that a search has started and results are being received
		/// </summary>
		ReceivingResults = 8,
		/// <summary>
		/// Indicates that a search has started, results were received, and the search is finished
		/// </summary>
		ShowingResults = 16,
	}
}
