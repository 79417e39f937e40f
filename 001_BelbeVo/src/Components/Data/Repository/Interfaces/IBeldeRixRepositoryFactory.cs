/*
 * Gives one repository per data area: canonical addresses, conversations, messages, registered
 * device options and cached message search, each as a read-only property.
 */
namespace BelbeVo.Components.Data.Repository.Interfaces
{
	public interface IBeldeRixRepositoryFactory
	{
		ISmsMmsCanonicalAddressesRepository CanonicalAddressesRepository { get; }
		ISmsMmsConversationsRepository SmsMmsConversationsRepository { get; }
		ISmsMmsMessagesRepository SmsMmsMessagesRepository { get; }
		IRegisteredDeviceOptionsRepository RegisteredDeviceOptionsRepository { get; }
		ICachedMessageSearchRepository CachedMessageSearchRepository { get; }
	}
}
