using System.Linq;
using BelbeVo.Components.Data.Messaging;

namespace BelbeVo.Components.Data.Entities
{
    public static class SmsMmsConversationEntityExtensions
    {
        /// <summary>
        /// The phone-side view of a stored conversation: Id is the Android conversation id and
        /// the address ids are the Android canonical address ids. A null entity gives null.
        /// </summary>
        public static ConversationData ToConversationData(this SmsMmsConversationEntity entity)
        {
            if (entity == null)
                return null;

            return new ConversationData
            {
                Id = entity.AndroidConversationId,
                Read = entity.Read,
                Date = entity.Date,
                MessageCount = entity.MessageCount,
                LastMessagePreview = entity.LastMessagePreview,
                LastMessageId = entity.LastMessageAndroidId,
                LastMessageType = entity.LastMessageType,
                Addresses = (entity.Addresses ?? Enumerable.Empty<SmsMmsCanonicalAddressEntity>())
                    .Select(a => new CanonicalAddressData
                    {
                        Id = a.AndroidCanonicalAddressId,
                        ConversationAddress = new RecipientAddress { Address = a.Address, DisplayName = a.DisplayName }
                    }).ToArray()
            };
        }
    }
}
