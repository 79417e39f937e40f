/*
 * Stores output command objects in the OutputCommandObjects table, mapping DateCreated,
 * ObjectType, ObjectGuid, Priority and Data to columns for the base class.
 */
using System.Data.Common;
using IntercomLib.Data.Entity;
using IntercomLib.Data.Repository.Interfaces;
using Dapper;

namespace IntercomLib.Data.Repository.Sql
{
    public class OutputCommandObjectsSqlRepository : SqlRepositoryBase<OutputCommandObjectEntity>, IOutputCommandObjectsRepository
    {
        public OutputCommandObjectsSqlRepository(DbConnection databaseConnection) : base(databaseConnection)
        {
        }

        /// <summary>
        /// Public and static so other repositories can name this table in joins, as the
        /// registered-device command queries do.
        /// </summary>
        public static string TableNameString => "OutputCommandObjects";

        protected override ContentValues GetContentValues(OutputCommandObjectEntity entity)
        {
            var contentValues = new ContentValues();

            contentValues.Put("DateCreated", entity.DateCreated);
            contentValues.Put("ObjectType", entity.ObjectType);
            contentValues.Put("ObjectGuid", entity.ObjectGuid);
            contentValues.Put("Priority", entity.Priority);
            contentValues.Put("Data", entity.Data);

            return contentValues;
        }

        protected override string TableName => TableNameString;
    }
}
