/*
 * Dapper-backed repository for rows in the SmsMmsCanonicalAddresses table, each keyed by a
 * registered device id plus an Android canonical address id. It looks up one row by that pair and
 * deletes every row of a device. It also maps an entity's four stored columns for the base class.
 */
using Dapper;
using BelbeVo.Components.Data.Entities;
using BelbeVo.Components.Data.Repository.Interfaces;
using IntercomLib.Data.Repository;
using IntercomLib.Data.Repository.Sql;
using System.Data.Common;

namespace BelbeVo.Components.Data.Repository.Sql
{
    public class SmsMmsCanonicalAddressesSqlRepository : SqlRepositoryBase<SmsMmsCanonicalAddressEntity>, ISmsMmsCanonicalAddressesRepository
    {
        public static string TableNameString => "SmsMmsCanonicalAddresses";

        protected override string TableName => TableNameString;

        public SmsMmsCanonicalAddressesSqlRepository(DbConnection databaseConnection) : base(databaseConnection)
        {
        }

        /// <summary>
        /// Both ids together pick the row. The query returns null when none matches and throws if
        /// the pair matches more than one row.
        /// </summary>
        public SmsMmsCanonicalAddressEntity GetByDeviceIdAndAndroidCanonicalAddressId(uint registeredDeviceId, long androidCanonicalAddressId)
        {
            var sql = "SELECT * FROM " + TableName + " WHERE RegisteredDeviceId = @RegisteredDeviceId AND AndroidCanonicalAddressId = @AndroidCanonicalAddressId";

            return Connection.QuerySingleOrDefault<SmsMmsCanonicalAddressEntity>(sql, new { RegisteredDeviceId = registeredDeviceId, AndroidCanonicalAddressId = androidCanonicalAddressId });
        }

        /// <summary>
        /// Deletes all of the device's addresses in one statement; a device with no rows leaves the
        /// table unchanged.
        /// </summary>
        public void RemoveAllForRegisteredDevice(uint registeredDeviceId)
        {
            var sql = "DELETE FROM " + TableName + " WHERE RegisteredDeviceId = @RegisteredDeviceId";

            Connection.Execute(sql, new { RegisteredDeviceId = registeredDeviceId });
        }

        /// <summary>
        /// Address and DisplayName are stored alongside the two key columns, and no Id is put.
        /// </summary>
        protected override ContentValues GetContentValues(SmsMmsCanonicalAddressEntity entity)
        {
            var contentValues = new ContentValues();

            contentValues.Put("RegisteredDeviceId", entity.RegisteredDeviceId);
            contentValues.Put("AndroidCanonicalAddressId", entity.AndroidCanonicalAddressId);
            contentValues.Put("Address", entity.Address);
            contentValues.Put("DisplayName", entity.DisplayName);

            return contentValues;
        }
    }
}
