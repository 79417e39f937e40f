/*
 * Immutable pairing of an IclObject with the Version and VersionMin values supplied alongside it;
 * the constructor stores all three without checks.
 */
namespace IntercomLib.Objects.Serialization
{
    public class DeserializedIclObject
    {
        public DeserializedIclObject(IclObject iclObject, int version, int versionMin)
        {
            IclObject = iclObject;
            Version = version;
            VersionMin = versionMin;
        }

        public IclObject IclObject { get; }
        public int Version { get; }
        public int VersionMin { get; }
    }
}
