/*
 * Builds step 2, which only adds indexes: for a device's command assignments, for assignments per
 * object, and for objects by GUID.
 */
namespace IntercomLib.Data.Repository.Sql.Schema
{
    public static class IclUpdateScript0002
    {
        public static string UpdateScript => BuildUpdateScript();

        private static string BuildUpdateScript()
        {
            SqliteBatchSqlBuilder sb = new SqliteBatchSqlBuilder();

            sb.AddSqlStatement(
                @"CREATE INDEX IF NOT EXISTS IX_RegisteredDeviceOutputCommands_RegisteredDeviceId_Id ON RegisteredDeviceOutputCommands (RegisteredDeviceId, Id);");

            // A partial index that holds only rows with SentDate NULL, the assignments not yet
            // sent; IF NOT EXISTS lets the statement run again without error.
            sb.AddSqlStatement(
                @"CREATE INDEX IF NOT EXISTS IX_RegisteredDeviceOutputCommands_RegisteredDeviceId_Id_Unsent ON RegisteredDeviceOutputCommands (RegisteredDeviceId, Id) WHERE SentDate IS NULL;");

            sb.AddSqlStatement(
                @"CREATE INDEX IF NOT EXISTS IX_RegisteredDeviceOutputCommands_OutputCommandObjectId ON RegisteredDeviceOutputCommands (OutputCommandObjectId);");

            sb.AddSqlStatement(
                @"CREATE INDEX IF NOT EXISTS IX_OutputCommandObjects_ObjectGuid ON OutputCommandObjects (ObjectGuid);");



            return sb.ToString();
        }
    }
}
