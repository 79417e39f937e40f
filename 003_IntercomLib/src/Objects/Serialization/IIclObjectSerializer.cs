/*
 * Writes an IclObject to a stream and reads a DeserializedIclObject back.
 */
using System.IO;

namespace IntercomLib.Objects.Serialization
{
    public interface IIclObjectSerializer
    {
        void Serialize(IclObject iclObject, Stream outputStream);
        DeserializedIclObject Deserialize(Stream inputStream);
    }
}
