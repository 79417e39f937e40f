using IntercomLib.Data.Entity;

namespace BelbeVo.Components.Data.Entities
{
    /// <summary>
    /// A row of MmsParts. PartType holds an MmsPartType value; text and SMIL parts keep their
    /// text as UTF-8 in Data.
    /// </summary>
    public class MmsPartEntity : EntityBase
    {
        public uint SmsMmsMessageId { get; set; }
        public long? AndroidPartId { get; set; }
        public int PartType { get; set; }
        public string ContentType { get; set; }
        public string PartName { get; set; }
        public byte[] Data { get; set; }
    }
}
