/*
 * One key and value pair, matching a row of the MetaData table.
 */
namespace IntercomLib.Data.Entity
{
    public class MetaDataEntity : EntityBase
    {

        public string Key { get; set; }

        public string Value { get; set; }

    }
}
