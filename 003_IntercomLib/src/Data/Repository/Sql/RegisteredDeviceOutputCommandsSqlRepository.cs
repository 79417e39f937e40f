/*
 * Tracks which output command object is assigned to which registered device, with a state,
 * assigned, sent and confirmed dates and confirmation details for each row. Both queries join to
 * OutputCommandObjects through OutputCommandObjectId: one pages through a device's unsent commands
 * in Id order, the other finds a device's row by the command object's ObjectGuid.
 */
using System.Collections.Generic;
using System.Data.Common;
using IntercomLib.Data.Entity;
using IntercomLib.Data.Repository.Interfaces;
using Dapper;

namespace IntercomLib.Data.Repository.Sql
{
    public class RegisteredDeviceOutputCommandsSqlRepository : SqlRepositoryBase<RegisteredDeviceOutputCommandEntity>, IRegisteredDeviceOutputCommandsRepository
    {
        public RegisteredDeviceOutputCommandsSqlRepository(DbConnection databaseConnection) : base(databaseConnection)
        {
        }

        public static string TableNameString => "RegisteredDeviceOutputCommands";

        protected override ContentValues GetContentValues(RegisteredDeviceOutputCommandEntity entity)
        {
            var contentValues = new ContentValues();

            contentValues.Put("RegisteredDeviceId", entity.RegisteredDeviceId);
            contentValues.Put("OutputCommandObjectId", entity.OutputCommandObjectId);
            // The enum is stored as its integer value.
            contentValues.Put("State", (int) entity.State);

            contentValues.Put("AssignedDate", entity.AssignedDate);
            contentValues.Put("SentDate", entity.SentDate);
            contentValues.Put("ConfirmedDate", entity.ConfirmedDate);

            contentValues.Put("ConfirmationStatusCode", entity.ConfirmationStatusCode);
            contentValues.Put("ConfirmationStatusMessage", entity.ConfirmationStatusMessage);

            return contentValues;
        }

        /// <summary>
        /// Pages by Id: passing the last returned Id as withIdGreaterThan fetches the next page.
        /// For example, with unsent rows 3, 5 and 9 for the device, withIdGreaterThan 3 and
        /// maxCount 1 return only row 5; rows with a SentDate are skipped.
        /// </summary>
        public IEnumerable<RegisteredDeviceOutputCommandEntity> GetOutputCommandsForRegisteredDeviceId(uint registeredDeviceId, uint withIdGreaterThan, int maxCount)
        {
            string sql =
                "SELECT * FROM " + TableName
                + " RDOC INNER JOIN " + OutputCommandObjectsSqlRepository.TableNameString + " OC ON RDOC.OutputCommandObjectId = OC.Id"
                + " WHERE  RDOC.RegisteredDeviceId  = @RegisteredDeviceId "
                + " AND RDOC.Id > @WithIdGreaterThan "
                + " AND RDOC.SentDate is null"
                + " ORDER BY RDOC.Id ASC LIMIT @MaxCount";

            // Dapper's multi-mapping splits each row at a column named Id by default, so the
            // columns from OC.Id onward become the OutputCommandObjectEntity that the lambda
            // attaches to the row entity.
            return Connection.Query<RegisteredDeviceOutputCommandEntity, OutputCommandObjectEntity, RegisteredDeviceOutputCommandEntity>(sql,
                (registeredDeviceOutputCommandEntity, outputCommandObjectEntity) =>
                {
                    registeredDeviceOutputCommandEntity.OutputCommandEntity = outputCommandObjectEntity;
                    return registeredDeviceOutputCommandEntity;
                }, new { RegisteredDeviceId = registeredDeviceId, WithIdGreaterThan = withIdGreaterThan, MaxCount = maxCount});
        }

        public RegisteredDeviceOutputCommandEntity GetByRegisteredDeviceIdAndObjectGuid(uint registeredDeviceId, string objectGuid)
        {
            // Only RDOC columns are selected, so OutputCommandEntity stays unset on the result;
            // QuerySingleOrDefault returns null on no match and throws if the device has more than
            // one row for that ObjectGuid.
            string sql =
                "SELECT  RDOC.* FROM " + TableName
                + " RDOC INNER JOIN " + OutputCommandObjectsSqlRepository.TableNameString + " OC ON RDOC.OutputCommandObjectId = OC.Id"
                + " WHERE  RDOC.RegisteredDeviceId = @RegisteredDeviceId "
                + " AND OC.ObjectGuid = @ObjectGuid";

            return Connection.QuerySingleOrDefault<RegisteredDeviceOutputCommandEntity>(sql,new { RegisteredDeviceId = registeredDeviceId, ObjectGuid = objectGuid});
        }

        protected override string TableName => TableNameString;
    }
}
