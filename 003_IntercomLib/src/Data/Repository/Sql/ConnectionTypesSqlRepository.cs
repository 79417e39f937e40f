/*
 * Stores connection types in the ConnectionTypes table, adding a lookup by Code and mapping each
 * entity's Code and Description to columns for the shared SQL base class.
 */
using System.Data.Common;
using Dapper;
using IntercomLib.Data.Entity;
using IntercomLib.Data.Repository.Interfaces;

namespace IntercomLib.Data.Repository.Sql
{
    public class ConnectionTypesSqlRepository : SqlRepositoryBase<ConnectionTypeEntity>, IConnectionTypesRepository
    {
        public ConnectionTypesSqlRepository(DbConnection databaseConnection) : base(databaseConnection)
        {
        }

        public static string TableNameString => "ConnectionTypes";

        public ConnectionTypeEntity GetConnectionTypeByConnectionTypeCode(string connectionTypeCode)
        {
            // Dapper's QuerySingleOrDefault returns null when no row has the code and throws if
            // more than one does.
            return Connection.QuerySingleOrDefault<ConnectionTypeEntity>("SELECT * FROM " + TableName + " WHERE Code = @Code", new {Code = connectionTypeCode});
        }

        protected override ContentValues GetContentValues(ConnectionTypeEntity entity)
        {
            var contentValues = new ContentValues();

            contentValues.Put("Code", entity.Code);
            contentValues.Put("Description", entity.Description);

            return contentValues;
        }

        protected override string TableName => TableNameString;
    }
}
