/*
 * Adds indexes to the SMS/MMS tables. IF NOT EXISTS lets the batch run again without failing on
 * indexes that are already present.
 */
using IntercomLib.Data.Repository.Sql;

namespace BelbeVo.Components.Data.Repository.Sql.Schema
{
  public static class AppUpdateScript0005
  {
    public static string UpdateScript => BuildUpdateScript();

    private static string BuildUpdateScript()
    {
      var batchSqlBuilder = new SqliteBatchSqlBuilder();

      batchSqlBuilder.AddSqlStatement(@"CREATE INDEX IF NOT EXISTS IX_SmsMmsMessages_SmsMmsConversationId_Read ON SmsMmsMessages (SmsMmsConversationId, Read);");
      // Matches the repository's lookup of a message by conversation, MessageType and
      // AndroidMessageId.
      batchSqlBuilder.AddSqlStatement(@"CREATE INDEX IF NOT EXISTS IX_SmsMmsMessages_SmsMmsConversationId_AndroidMessageId_MessageType ON SmsMmsMessages (SmsMmsConversationId, AndroidMessageId, MessageType);");

      // Serves the per-conversation paging queries that filter and order by Date.
      batchSqlBuilder.AddSqlStatement(@"CREATE INDEX IF NOT EXISTS IX_SmsMmsMessages_SmsMmsConversationId_Date ON SmsMmsMessages (SmsMmsConversationId, Date);");

      // Lets the per-message part lookup find its rows without scanning all of MmsParts.
      batchSqlBuilder.AddSqlStatement(@"CREATE INDEX IF NOT EXISTS IX_MmsParts_SmsMmsMessageId ON MmsParts (SmsMmsMessageId);");

      // Supports finding an address, and with the next index a conversation, by device and Android
      // id.
      batchSqlBuilder.AddSqlStatement(@"CREATE INDEX IF NOT EXISTS IX_SmsMmsCanonicalAddresses_RegisteredDeviceId_AndroidCanonicalAddressId ON SmsMmsCanonicalAddresses (RegisteredDeviceId, AndroidCanonicalAddressId);");

      batchSqlBuilder.AddSqlStatement(@"CREATE INDEX IF NOT EXISTS IX_SmsMmsConversations_RegisteredDeviceId_AndroidConversationId ON SmsMmsConversations (RegisteredDeviceId, AndroidConversationId);");

      // Backs listing a device's conversations by Date.
      batchSqlBuilder.AddSqlStatement(@"CREATE INDEX IF NOT EXISTS IX_SmsMmsConversations_RegisteredDeviceId_Date ON SmsMmsConversations (RegisteredDeviceId, Date);");

      return batchSqlBuilder.ToString();
    }


  }
}
