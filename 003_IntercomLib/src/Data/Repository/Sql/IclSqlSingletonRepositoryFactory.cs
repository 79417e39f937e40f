/*
 * Hands out the ICL SQL repositories through a single SingletonRepositoryFactory built over the
 * connection given to the constructor. Each property names both the entity type and the concrete
 * SQL repository class, and returns the result as its interface.
 */
using System.Data.Common;
using IntercomLib.Data.Entity;
using IntercomLib.Data.Repository.Interfaces;

namespace IntercomLib.Data.Repository.Sql
{
    public class IclSqlSingletonRepositoryFactory : IIclRepositoryFactory
    {
        /// <summary>
        /// Protected so that subclasses can request further repositories from the same factory.
        /// </summary>
        protected readonly IRepositoryFactory RepositoryFactory;

        public IclSqlSingletonRepositoryFactory(DbConnection databaseConnection)
        {
            RepositoryFactory = new SingletonRepositoryFactory(databaseConnection);
        }

        /// <summary>
        /// Virtual, so a subclass can substitute any repository; each read asks the wrapped factory
        /// again.
        /// </summary>
        public virtual IConnectionTypesRepository ConnectionTypesRepository =>
            RepositoryFactory.GetRepository<ConnectionTypeEntity, ConnectionTypesSqlRepository>();

        public virtual IRegisteredDevicesRepository RegisteredDevicesRepository =>
            RepositoryFactory.GetRepository<RegisteredDeviceEntity, RegisteredDevicesSqlRepository>();

        public virtual IOutputCommandObjectsRepository OutputCommandObjectsRepository =>
            RepositoryFactory.GetRepository<OutputCommandObjectEntity, OutputCommandObjectsSqlRepository>();

        public virtual IRegisteredDeviceOutputCommandsRepository RegisteredDeviceOutputCommandsRepository =>
            RepositoryFactory.GetRepository<RegisteredDeviceOutputCommandEntity, RegisteredDeviceOutputCommandsSqlRepository>();

        public virtual IMetadataRepository MetadataRepository =>
            RepositoryFactory.GetRepository<MetaDataEntity, MetadataSqlRepository>();

    }
}
