/*
 * Row of the connection types table: a short code and its description.
 */
namespace IntercomLib.Data.Entity
{
    public class ConnectionTypeEntity : EntityBase
    {

        public string Code { get; set; }

        public string Description { get; set; }

    }
}
