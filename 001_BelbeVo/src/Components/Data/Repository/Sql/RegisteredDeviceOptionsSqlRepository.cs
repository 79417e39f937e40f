/*
 * Dapper-backed repository for per-device options rows in the RegisteredDeviceOptions table. A row
 * can be looked up by the device's numeric id, or by its device GUID through a join with the
 * registered devices table.
 */
using Dapper;
using BelbeVo.Components.Data.Entities;
using BelbeVo.Components.Data.Repository.Interfaces;
using IntercomLib.Data.Repository;
using IntercomLib.Data.Repository.Sql;
using System.Data.Common;

namespace BelbeVo.Components.Data.Repository.Sql
{
    public class RegisteredDeviceOptionsSqlRepository : SqlRepositoryBase<RegisteredDeviceOptionsEntity>, IRegisteredDeviceOptionsRepository
    {
        public static string TableNameString => "RegisteredDeviceOptions";

        protected override string TableName => TableNameString;

        public RegisteredDeviceOptionsSqlRepository(DbConnection databaseConnection) : base(databaseConnection)
        {
        }

        /// <summary>
        /// Column/value pairs for this entity. The keys must match the table's column names, and no
        /// Id is put.
        /// </summary>
        protected override ContentValues GetContentValues(RegisteredDeviceOptionsEntity entity)
        {
            var contentValues = new ContentValues();

            contentValues.Put("RegisteredDeviceId", entity.RegisteredDeviceId);
            contentValues.Put("OptionsConfigData", entity.OptionsConfigData);

            return contentValues;
        }

        /// <summary>
        /// QuerySingleOrDefault yields null when no row matches and throws if more than one row
        /// does, so at most one options row per device is expected.
        /// </summary>
        public RegisteredDeviceOptionsEntity GetByRegisteredDeviceId(long registeredDeviceId)
        {
            var sql = "SELECT * FROM " + TableName + " WHERE RegisteredDeviceId = @RegisteredDeviceId";

            return Connection.QuerySingleOrDefault<RegisteredDeviceOptionsEntity>(sql, new { RegisteredDeviceId = registeredDeviceId });
        }

        /// <summary>
        /// Joins options to registered devices on RDO.RegisteredDeviceId = RD.Id and filters on
        /// DeviceGuid. The same single-row rule as the id lookup applies.
        /// </summary>
        public RegisteredDeviceOptionsEntity GetByRegisteredDeviceGuid(string registeredDeviceGuid)
        {
            var sql = "SELECT RDO.* FROM " + TableName + " RDO INNER JOIN " + RegisteredDevicesSqlRepository.TableNameString + " RD ON RDO.RegisteredDeviceId=RD.Id " + " WHERE DeviceGuid = @DeviceGuid";

            return Connection.QuerySingleOrDefault<RegisteredDeviceOptionsEntity>(sql, new { DeviceGuid = registeredDeviceGuid });
        }
    }
}
