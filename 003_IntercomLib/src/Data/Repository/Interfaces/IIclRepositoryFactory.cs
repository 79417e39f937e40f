/*
 * Exposes one repository for each data area, from connection types and registered devices to
 * output commands and metadata, through read-only properties.
 */
namespace IntercomLib.Data.Repository.Interfaces
{
    public interface IIclRepositoryFactory
    {
        IConnectionTypesRepository ConnectionTypesRepository { get; }
        IRegisteredDevicesRepository RegisteredDevicesRepository { get; }
        IOutputCommandObjectsRepository OutputCommandObjectsRepository { get; }
        IRegisteredDeviceOutputCommandsRepository RegisteredDeviceOutputCommandsRepository { get; }
        IMetadataRepository MetadataRepository { get; }
    }
}
