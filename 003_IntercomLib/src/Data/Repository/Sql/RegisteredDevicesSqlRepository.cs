/*
 * Reads and writes registered devices, joining each device row to its connection type. The read
 * methods build an inner join of RegisteredDevices and ConnectionTypes, Dapper multi-mapping fills
 * a device and a connection type from each row, and the lambda attaches the type to the device.
 * Writes come from SqlRepositoryBase, which takes its columns from GetContentValues and its table
 * from TableName.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Dapper;
using IntercomLib.Data.Entity;
using IntercomLib.Data.Repository.Interfaces;

namespace IntercomLib.Data.Repository.Sql
{
    public class RegisteredDevicesSqlRepository : SqlRepositoryBase<RegisteredDeviceEntity>, IRegisteredDevicesRepository
    {
        public RegisteredDevicesSqlRepository(DbConnection databaseConnection) : base(databaseConnection)
        {
        }

        /// <summary>
        /// Unlike the base GetAll, fills ConnectionType on each device; the inner join leaves out
        /// any device whose ConnectionTypeId has no matching type row.
        /// </summary>
        public IEnumerable<RegisteredDeviceEntity> GetAll()
        {

            string sql = "SELECT * FROM " + TableName + " RD INNER JOIN " + ConnectionTypesSqlRepository.TableNameString + " CT ON " +
                "RD.ConnectionTypeId = CT.Id";

            // Dapper splits each row at the Id column by default, so the columns from the
            // ConnectionTypes Id onward fill the second object.
            return Connection.Query<RegisteredDeviceEntity, ConnectionTypeEntity, RegisteredDeviceEntity>(sql, (registeredDevice, connectionType) =>
            {
                registeredDevice.ConnectionType = connectionType;
                return registeredDevice;
            }
            );
        }

        /// <summary>
        /// Newest LastUsedDate first. SQLite sorts NULL dates last in descending order, so devices
        /// never used come only after all dated ones. maxCount goes into LIMIT: 0 returns nothing,
        /// and a negative value means no limit in SQLite.
        /// </summary>
        public IEnumerable<RegisteredDeviceEntity> GetRecentlyConnectedDevices(int maxCount)
        {
            string sql = "SELECT * FROM " + TableName +
                         " RD " +
                         "  INNER JOIN " + ConnectionTypesSqlRepository.TableNameString +
                         " CT ON " +
                         "RD.ConnectionTypeId = CT.Id " +
                         " ORDER BY LastUsedDate DESC" +
                         $"  LIMIT {maxCount} ";

            return Connection.Query<RegisteredDeviceEntity, ConnectionTypeEntity, RegisteredDeviceEntity>(sql, (registeredDevice, connectionType) =>
            {
                registeredDevice.ConnectionType = connectionType;
                return registeredDevice;
            }
            );
        }

        /// <summary>
        /// SQLite returns COUNT(*) as a 64-bit integer, hence long.
        /// </summary>
        public long GetCount()
        {
            string sql = $"SELECT COUNT(*) FROM {TableName}";
            return Connection.QuerySingle<long>(sql);
        }

        /// <summary>
        /// Returns null when no device has this Id, or when the device's connection type row is
        /// missing; Id is the primary key, so at most one row matches.
        /// </summary>
        public RegisteredDeviceEntity GetById(long id)
        {
            string sql = "SELECT * FROM " + TableName +
                        " RD " +
                        "  INNER JOIN " + ConnectionTypesSqlRepository.TableNameString +
                        " CT ON " +
                        "RD.ConnectionTypeId = CT.Id " +
                        "  WHERE RD.Id = @Id";

            var registeredDevices = Connection.Query<RegisteredDeviceEntity, ConnectionTypeEntity, RegisteredDeviceEntity>(sql,
                (registeredDevice, connectionType) =>
                {
                    registeredDevice.ConnectionType = connectionType;
                    return registeredDevice;
                },
                new
                {
                    Id = id
                }
            );

            return registeredDevices.FirstOrDefault();
        }

        /// <summary>
        /// DeviceGuid is UNIQUE in the schema, so at most one row matches; null when none does.
        /// </summary>
        public RegisteredDeviceEntity GetRegisteredDeviceByGuid(string deviceGuid)
        {

            string sql = "SELECT * FROM " + TableName +
                         " RD " +
                         "  INNER JOIN " + ConnectionTypesSqlRepository.TableNameString +
                         " CT ON " +
                         "RD.ConnectionTypeId = CT.Id " +
                         "  WHERE RD.DeviceGuid = @DeviceGuid";

            var registeredDevices = Connection.Query<RegisteredDeviceEntity, ConnectionTypeEntity, RegisteredDeviceEntity>(sql,
                (registeredDevice, connectionType) =>
                {
                    registeredDevice.ConnectionType = connectionType;
                    return registeredDevice;
                },
                new
                {
                    DeviceGuid = deviceGuid
                }
            );

            return registeredDevices.FirstOrDefault();
        }

        /// <summary>
        /// Both the address and the type code must match. The same address may be stored under two
        /// connection types, and only the row whose type has this Code is returned; if several rows
        /// still match, the first one is taken.
        /// </summary>
        public RegisteredDeviceEntity GetRegisteredDeviceByDeviceAddress(string connectionTypeCode, string deviceAddress)
        {
            string sql = "SELECT * FROM " + TableName +
                         " A INNER JOIN " + ConnectionTypesSqlRepository.TableNameString +
                         " B ON " +
                         "A.ConnectionTypeId = B.Id " +
                         "  WHERE A.DeviceAddress = @DeviceAddress AND B.Code = @ConnectionTypeCode";

            var registeredDevices = Connection.Query<RegisteredDeviceEntity, ConnectionTypeEntity, RegisteredDeviceEntity>(sql,
                (registeredDevice, connectionType) =>
                {
                    registeredDevice.ConnectionType = connectionType;
                    return registeredDevice;
                },
                new
                {
                    DeviceAddress = deviceAddress,
                    ConnectionTypeCode = connectionTypeCode
                }
            );


            return registeredDevices.FirstOrDefault();
        }


        /// <summary>
        /// Lists every stored column except Id, which the database assigns on insert and Update
        /// uses only in its WHERE clause; the keys must match the RegisteredDevices column names.
        /// Only ConnectionTypeId is written, not the ConnectionType object that the reads fill.
        /// </summary>
        protected override ContentValues GetContentValues(RegisteredDeviceEntity entity)
        {
            var contentValues = new ContentValues();

            contentValues.Put(nameof(entity.DeviceGuid), entity.DeviceGuid);
            contentValues.Put(nameof(entity.RegisteredDate), entity.RegisteredDate);
            contentValues.Put(nameof(entity.LastUsedDate), entity.LastUsedDate);
            contentValues.Put(nameof(entity.DeviceName), entity.DeviceName);
            contentValues.Put(nameof(entity.DeviceAddress), entity.DeviceAddress);
            contentValues.Put(nameof(entity.Enabled), entity.Enabled);
            contentValues.Put(nameof(entity.ConnectionTypeId), entity.ConnectionTypeId);
            contentValues.Put(nameof(entity.VersionReportedMajor), entity.VersionReportedMajor);
            contentValues.Put(nameof(entity.VersionReportedMinor), entity.VersionReportedMinor);

            return contentValues;
        }

        protected override string TableName => TableNameString;

        /// <summary>
        /// Static so that SQL built outside an instance can name the table; TableName returns the
        /// same string.
        /// </summary>
        public static string TableNameString => "RegisteredDevices";
    }
}
