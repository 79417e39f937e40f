/*
 * Builds the step 1 library schema as one semicolon-separated batch: the MetaData table,
 * registered devices, connection types with three seeded codes, output command objects, and the
 * table that assigns those objects to devices. The text is rebuilt on every read of UpdateScript,
 * and UpgradeIclLibDbSchema runs it inside the transaction for step 1.
 */
namespace IntercomLib.Data.Repository.Sql.Schema
{
    public static class IclUpdateScript0001
    {
        public static string UpdateScript => BuildUpdateScript();

        private static string BuildUpdateScript()
        {
            SqliteBatchSqlBuilder sb = new SqliteBatchSqlBuilder();

            sb.AddSqlStatement("CREATE TABLE MetaData (Id integer PRIMARY KEY," +
                                   "Key varchar UNIQUE NOT NULL," +
                                   "Value varchar)");

            // RegisteredDevices references ConnectionTypes before that table exists; SQLite
            // accepts this because foreign keys are checked when rows change, not when tables are
            // created. With no ON DELETE action set, deleting a connection type still in use fails
            // while foreign keys are enforced.
            sb.AddSqlStatement(
                "CREATE TABLE RegisteredDevices (Id integer PRIMARY KEY AUTOINCREMENT," +
                "DeviceGuid varchar UNIQUE NOT NULL," +
                "DeviceName nvarchar NOT NULL," +
                "DeviceAddress varchar NOT NULL," +
                "RegisteredDate datetime NOT NULL," +
                "LastUsedDate datetime," +
                "ConnectionTypeId integer NOT NULL," +
                "Enabled integer NOT NULL," +
                "VersionReportedMajor int NOT NULL," +
                $"VersionReportedMinor int NOT NULL,FOREIGN KEY(ConnectionTypeId) REFERENCES {ConnectionTypesSqlRepository.TableNameString}(Id))");

            sb.AddSqlStatement("CREATE TABLE ConnectionTypes (Id integer PRIMARY KEY AUTOINCREMENT," +
                               "Code varchar UNIQUE NOT NULL," +
                               "Description nvarchar)");

            // These seeded codes are the values GetRegisteredDeviceByDeviceAddress compares with
            // ConnectionTypes.Code.
            sb.AddSqlStatement("INSERT INTO ConnectionTypes (Code, Description) VALUES ('BLTH', 'Bluetooth')");
            sb.AddSqlStatement("INSERT INTO ConnectionTypes (Code, Description) VALUES ('NETW', 'Network')");
            sb.AddSqlStatement("INSERT INTO ConnectionTypes (Code, Description) VALUES ('CABL', 'USB (adb)')");

            sb.AddSqlStatement("CREATE TABLE OutputCommandObjects (" +
                               "Id integer PRIMARY KEY AUTOINCREMENT, " +
                               "ObjectType integer NOT NULL, " +
                               "ObjectGuid varchar NOT NULL, " +
                               "DateCreated datetime NOT NULL, " +
                               "Priority integer NOT NULL, " +
                               "Data blob NOT NULL);");

            // Each row links one device to one output command object. Both foreign keys cascade,
            // so deleting either parent also deletes its rows here, given foreign_keys=true on the
            // connection.
            sb.AddSqlStatement("CREATE TABLE RegisteredDeviceOutputCommands (" +
                               "Id integer primary key autoincrement, " +
                               "RegisteredDeviceId integer, " +
                               "OutputCommandObjectId integer, " +
                               "State integer, " +
                               "AssignedDate datetime NOT NULL, " +
                               "SentDate datetime, " +
                               "ConfirmedDate datetime, " +
                               "ConfirmationStatusCode integer, " +
                               "ConfirmationStatusMessage varchar, " +
                               "FOREIGN KEY(RegisteredDeviceId) REFERENCES RegisteredDevices(Id) ON DELETE CASCADE," +
                               "FOREIGN KEY(OutputCommandObjectId) REFERENCES OutputCommandObjects(Id) ON DELETE CASCADE);");

            return sb.ToString();
        }
    }
}
