/*
 * Holds a protocol version fixed at construction plus settable communication and compression
 * types. ToLogString formats only the two types, as "A/B" from their enum names.
 */
namespace IntercomLib.Communication.Service
{
    public class CommunicationParams
    {
        public CommunicationParams(int protocolVersion)
        {
            ProtocolVersion = protocolVersion;
        }

        public int ProtocolVersion { get; }
        public CommunicationType CommunicationType { get; set; }
        public CompressionType CompressionType { get; set; }

        public string ToLogString()
        {
            return string.Format("{0}/{1}", this.CommunicationType, this.CompressionType);
        }
    }
}
