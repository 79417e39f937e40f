/*
 * Hands out the SMS/MMS, canonical address, device options and cached search repositories over one
 * database connection. The four entity repositories come from an IntercomLib
 * SingletonRepositoryFactory built in the constructor. The cached message search repository is
 * built directly on the same connection and kept in a field.
 */
using BelbeVo.Components.Data.Entities;
using BelbeVo.Components.Data.Repository.Interfaces;
using IntercomLib.Data.Repository;
using IntercomLib.Data.Repository.Interfaces;
using System.Data.Common;

namespace BelbeVo.Components.Data.Repository.Sql
{
    public class BeldeRixSqlSingletonRepositoryFactory : IBeldeRixRepositoryFactory
    {
        private readonly IRepositoryFactory _repositoryFactory;

        private ICachedMessageSearchRepository _cachedMessageSearchRepository;

        /// <summary>
        /// Kept so the search repository can be built later on the same connection the other
        /// repositories use.
        /// </summary>
        private readonly DbConnection _databaseConnection;

        public BeldeRixSqlSingletonRepositoryFactory(DbConnection databaseConnection)
        {
            _databaseConnection = databaseConnection;
            _repositoryFactory = new SingletonRepositoryFactory(databaseConnection);
        }

        public ISmsMmsCanonicalAddressesRepository CanonicalAddressesRepository => _repositoryFactory.GetRepository<SmsMmsCanonicalAddressEntity, SmsMmsCanonicalAddressesSqlRepository>();

        public ISmsMmsConversationsRepository SmsMmsConversationsRepository => _repositoryFactory.GetRepository<SmsMmsConversationEntity, SmsMmsConversationsSqlRepository>();

        public ISmsMmsMessagesRepository SmsMmsMessagesRepository => _repositoryFactory.GetRepository<SmsMmsMessageEntity, SmsMmsMessagesSqlRepository>();

        public IRegisteredDeviceOptionsRepository RegisteredDeviceOptionsRepository => _repositoryFactory.GetRepository<RegisteredDeviceOptionsEntity, RegisteredDeviceOptionsSqlRepository>();

        /// <summary>
        /// Created on first access, then the same instance is returned for as long as this factory
        /// lives.
        /// </summary>
        public ICachedMessageSearchRepository CachedMessageSearchRepository => _cachedMessageSearchRepository ?? (_cachedMessageSearchRepository = new CachedMessageSearchSqlRepository(_databaseConnection));
    }
}
