namespace BelbeVo.Components.Data
{
	/// <summary>
	/// How a data set is synced from the phone: in primary key order or in date order.
	/// </summary>
	public enum DataObjectSyncStyle
	{
		/// <summary>
		/// Sorted by db primary key
		/// </summary>
		IncrementalSync = 0,
		/// <summary>
		/// Sorted by date
		/// </summary>
		RandomSync
	}

	/// <summary>
	/// Change kind reported for a synced object; Unknown is -1 so it stays apart from the real
	/// states.
	/// </summary>
	public enum DataObjectState
	{
		Unknown = -1,
		Added = 0,
		Updated = 1,
		Removed = 2,
	}
}
