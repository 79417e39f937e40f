/*
 * Generic create, read, update and delete contract for EntityBase entities. Each write takes an
 * optional IDbTransaction, null by default; Add returns uint, other writes int, and GetById takes
 * a long id.
 */
using System.Collections.Generic;
using System.Data;
using IntercomLib.Data.Entity;

namespace IntercomLib.Data.Repository.Interfaces
{
    public interface IRepository<TEntity> where TEntity : EntityBase
    {
        uint Add(TEntity entity, IDbTransaction transaction = null);
        int Update(TEntity entity, IDbTransaction transaction = null);
        int Remove(TEntity entity, IDbTransaction transaction = null);
        int RemoveAll(IDbTransaction transaction = null);
        IEnumerable<TEntity> GetAll();
        TEntity GetById(long id);
    }
}
