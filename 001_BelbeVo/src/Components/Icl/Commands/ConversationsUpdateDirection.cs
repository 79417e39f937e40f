namespace BelbeVo.Components.Icl.Commands
{
	/// <summary>
	/// Direction relative to the range of conversations already synced.
	/// </summary>
	public enum ConversationsUpdateDirection
	{
		/// <summary>
		/// Sync all conversations that are newer than the last incremental sync id
		/// </summary>
		Newer = 0,
		/// <summary>
		/// Sync all conversations that are older than the first sync id
		/// </summary>
		Older,
		/// <summary>
		/// Any direction value the phone sends that is not defined above
		/// </summary>
		Reset
	}
}
