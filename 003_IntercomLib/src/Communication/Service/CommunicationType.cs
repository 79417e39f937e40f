/*
 * Raw or envelope communication, and no compression or Deflate.
 */
using LogLib;

namespace IntercomLib.Communication.Service
{
    public enum CommunicationType
    {
        Raw = 0, Envelope = 1
    }

    public enum CompressionType
    {
        None = 0, Deflate = 1
    }
}
