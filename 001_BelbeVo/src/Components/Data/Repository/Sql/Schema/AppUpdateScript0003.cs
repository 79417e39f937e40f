/*
 * Adds a nullable PartName column to MmsParts and leaves existing rows NULL; the repository's part
 * insert writes this column.
 */
using IntercomLib.Data.Repository.Sql;

namespace BelbeVo.Components.Data.Repository.Sql.Schema
{
  public static class AppUpdateScript0003
  {
    public static string UpdateScript => BuildUpdateScript();

    private static string BuildUpdateScript()
    {
      var batchSqlBuilder = new SqliteBatchSqlBuilder();

      batchSqlBuilder.AddSqlStatement(@"ALTER TABLE MmsParts ADD PartName text;");

      return batchSqlBuilder.ToString();
    }


  }
}
