using BelbeVo.Components.Data.Messaging;
using IntercomLib.Data.Entity;

namespace BelbeVo.Components.Data.Entities
{
    /// <summary>
    /// A row of MmsParts. Text and SMIL parts keep their text as UTF-8 in Data.
    /// </summary>
    public class MmsPartEntity : EntityBase
    {
        public uint SmsMmsMessageId { get; set; }
        public long? AndroidPartId { get; set; }
        public MmsPartType PartType { get; set; }
        public string ContentType { get; set; }
        public string PartName { get; set; }
        public byte[] Data { get; set; }
    }
}
