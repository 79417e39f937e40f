/*
 * Models MMS parts as read-only records. The base holds the Android part id, content type and
 * name. Each subclass adds its payload and reports a fixed PartType. When a message is stored, the
 * provider turns SMIL and text payloads into UTF-8 bytes and keeps binary payloads as they are.
 */
namespace BelbeVo.Components.Data.Messaging
{
    /// <summary>
    /// One part of an MMS message; PartId is the Android part id.
    /// </summary>
    public abstract class MmsPartData
    {
        /// <summary>
        /// Protected, so a part is always made as one of the three kinds below.
        /// </summary>
        protected MmsPartData(long? partId, string contentType, string partName)
        {
            PartId = partId;
            ContentType = contentType;
            PartName = partName;
        }

        public long? PartId { get; }
        public string ContentType { get; }
        public string PartName { get; }
        public abstract MmsPartType PartType { get; }
    }

    /// <summary>
    /// The SMIL layout of the message.
    /// </summary>
    public class MmsSmilPartData : MmsPartData
    {
        public MmsSmilPartData(long? partId, string contentType, string partName, string smilData)
            : base(partId, contentType, partName)
        {
            SmilData = smilData;
        }

        public string SmilData { get; }
        public override MmsPartType PartType => MmsPartType.SMIL;
    }

    /// <summary>
    /// A text part; MmsMessageData.MmsText joins the non-empty texts of these parts, one per line.
    /// </summary>
    public class MmsTextPartData : MmsPartData
    {
        public MmsTextPartData(long? partId, string contentType, string partName, string text)
            : base(partId, contentType, partName)
        {
            Text = text;
        }

        /// <summary>
        /// May be null or empty: MmsText skips such parts, and storage writes a null as an empty
        /// byte array.
        /// </summary>
        public string Text { get; }
        public override MmsPartType PartType => MmsPartType.TEXT;
    }

    /// <summary>
    /// Any other content (images, audio, files) as raw bytes.
    /// </summary>
    public class MmsBinaryPartData : MmsPartData
    {
        public MmsBinaryPartData(long? partId, string contentType, string partName, byte[] data)
            : base(partId, contentType, partName)
        {
            Data = data;
        }

        /// <summary>
        /// The array passed to the constructor is kept as it is; a null is stored as an empty
        /// array.
        /// </summary>
        public byte[] Data { get; }
        public override MmsPartType PartType => MmsPartType.BINARY;
    }
}
