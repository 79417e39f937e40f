/*
 * Resolves a typed repository for an entity type through one generic method.
 */
using IntercomLib.Data.Entity;

namespace IntercomLib.Data.Repository.Interfaces
{
    public interface IRepositoryFactory
    {
        TRepository GetRepository<TEntity, TRepository>() where TEntity : EntityBase where TRepository : IRepository<TEntity>;
    }
}
