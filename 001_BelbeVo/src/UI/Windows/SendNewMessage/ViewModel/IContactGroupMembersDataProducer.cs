/*
 * Fills a BlockingCollection passed in by the caller with member items for the given contact group
 * ids; it is also disposable.
 */
using System;
using System.Collections.Concurrent;

namespace BelbeVo.UI.Windows.SendNewMessage.ViewModel
{
	public interface IContactGroupMembersDataProducer : IDisposable
	{
		void ProduceData(BlockingCollection<ContactGroupMemberDataCollectionItem> contactGroupMemberCollection, long[] groupIds);
	}
}
