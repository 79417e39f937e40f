using IntercomLib.Data.Entity;

namespace BelbeVo.Components.Data.Entities
{
    /// <summary>
    /// A row of SmsMmsCanonicalAddresses: one address of the phone, shared by its conversations.
    /// </summary>
    public class SmsMmsCanonicalAddressEntity : EntityBase
    {
        public uint RegisteredDeviceId { get; set; }
        public long? AndroidCanonicalAddressId { get; set; }
        public string Address { get; set; }
        public string DisplayName { get; set; }
    }
}
