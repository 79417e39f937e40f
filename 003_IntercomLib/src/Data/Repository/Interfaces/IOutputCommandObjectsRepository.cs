/*
 * Repository contract for OutputCommandObjectEntity that adds no members to IRepository.
 */
using IntercomLib.Data.Entity;

namespace IntercomLib.Data.Repository.Interfaces
{
    public interface IOutputCommandObjectsRepository : IRepository<OutputCommandObjectEntity>
    {
    }
}
