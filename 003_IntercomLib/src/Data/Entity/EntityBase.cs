/*
 * Common base for entities, carrying the unsigned row Id that repositories update and delete by.
 */
namespace IntercomLib.Data.Entity
{
    public abstract class EntityBase
    {
        protected EntityBase()
        {
        }

        protected EntityBase(uint id)
        {
            Id = id;
        }


        public uint Id { get; set; }

    }
}
