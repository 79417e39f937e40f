/*
 * Connection type repository that adds a lookup by connection type code string.
 */
using IntercomLib.Data.Entity;

namespace IntercomLib.Data.Repository.Interfaces
{
    public interface IConnectionTypesRepository : IRepository<ConnectionTypeEntity>
    {
        ConnectionTypeEntity GetConnectionTypeByConnectionTypeCode(string connectionTypeCode);
    }
}
