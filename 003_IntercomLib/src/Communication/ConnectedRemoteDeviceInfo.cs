/*
 * Immutable record of a connected device's registered id, app version, protocol version and hello
 * parameters. The parameter sequence is kept by reference, so a lazily evaluated enumerable passed
 * in is evaluated again each time it is enumerated.
 */
using System.Collections.Generic;
using IntercomLib.Objects.Data;

namespace IntercomLib.Communication
{
    public class ConnectedRemoteDeviceInfo
    {
        public ConnectedRemoteDeviceInfo(uint registeredDeviceId, int appMajorVersion, int appMinorVersion, int protocolVersion, IEnumerable<HelloParameter> helloParameters)
        {
            this.RegisteredDeviceId = registeredDeviceId;
            this.AppMajorVersion = appMajorVersion;
            this.AppMinorVersion = appMinorVersion;
            this.HelloParameters = helloParameters;
            this.ProtocolVersion = protocolVersion;
        }

        public uint RegisteredDeviceId { get; }
        public int AppMajorVersion { get; }
        public int AppMinorVersion { get; }
        public int ProtocolVersion { get; }
        public IEnumerable<HelloParameter> HelloParameters { get; }
    }
}
