namespace BelbeVo.Components.Data.Messaging
{
    /// <summary>
    /// The PartType values of MMS parts on the link and in MmsParts (the cached search reads
    /// PartType 1 as text). -1 on the link means no valid type.
    /// </summary>
    public enum MmsPartType
    {
        SMIL = 0,
        TEXT = 1,
        BINARY = 2
    }
}
