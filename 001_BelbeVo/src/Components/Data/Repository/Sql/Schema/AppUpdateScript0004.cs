/*
 * Adds two nullable INTEGER columns, LastMessageAndroidId and LastMessageType, to
 * SmsMmsConversations; conversations that already exist hold NULL in both until they are written.
 */
using IntercomLib.Data.Repository.Sql;

namespace BelbeVo.Components.Data.Repository.Sql.Schema
{
  public static class AppUpdateScript0004
  {
    public static string UpdateScript => BuildUpdateScript();

    private static string BuildUpdateScript()
    {
      var batchSqlBuilder = new SqliteBatchSqlBuilder();

      batchSqlBuilder.AddSqlStatement(@"ALTER TABLE SmsMmsConversations ADD COLUMN LastMessageAndroidId INTEGER;");
      batchSqlBuilder.AddSqlStatement(@"ALTER TABLE SmsMmsConversations ADD COLUMN LastMessageType INTEGER;");

      return batchSqlBuilder.ToString();
    }


  }
}
