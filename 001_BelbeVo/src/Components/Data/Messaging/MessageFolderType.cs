namespace BelbeVo.Components.Data.Messaging
{
	/// <summary>
	/// Folder type for messages
	/// on jellybean+ <see cref="Inbox"/> and <see cref="Sent"/> and added in to <see cref="All"/> 
	/// </summary>
	public enum MessageFolderType
	{
		/// <summary>
		/// Includes all new and old messages
		/// </summary>
		All = 0,
		/// <summary>
		/// New new messages
		/// </summary>
		Inbox = 1,
		/// <summary>
		/// Message the user sent
		/// </summary>
		Sent = 2,
		/// <summary>
		/// Values from Draft on follow the same numbering as Inbox and Sent, so keep them in order.
		/// </summary>
		Draft = 3,
		Outgoing = 4,
		Failed = 5,
		Queued = 6
	}
}
