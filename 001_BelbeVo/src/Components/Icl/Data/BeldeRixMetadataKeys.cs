namespace BelbeVo.Components.Icl.Data
{
	/// <summary>
	/// We'll centralize any metadata key name constants here that are common among multiple classes
	/// </summary>
	public static class BeldeRixMetadataKeys
	{
		/// <summary>
		/// Metadata key names are stored values, so renaming one loses the data saved under the old
		/// name.
		/// </summary>
		public const string UpdateCheckDeferredToKey = "BeldeRixUpdateCheckDeferredTo";

		public const string UpdateCheckLastVersionAvailable = "BeldeRixUpdateCheckLastVersionAvailable";

		public const string UpdateCheckLastVersionAndroidAvailable = "BeldeRixUpdateCheckLastVersionAndroidAvailable";

		public const string LastSeenVersionKey = "BeldeRixLastSeenVersion";
	}
}
