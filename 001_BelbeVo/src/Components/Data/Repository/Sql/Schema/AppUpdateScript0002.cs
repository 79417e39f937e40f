/*
 * Builds the script that adds a RegisteredDeviceOptions table, which holds one OptionsConfigData
 * text value per registered device.
 */
using IntercomLib.Data.Repository.Sql;

namespace BelbeVo.Components.Data.Repository.Sql.Schema
{
  public static class AppUpdateScript0002
  {
    public static string UpdateScript => BuildUpdateScript();

    private static string BuildUpdateScript()
    {
      #region SqlFactoryAppUpdate0002
      var batchSqlBuilder = new SqliteBatchSqlBuilder();

      // UNIQUE on RegisteredDeviceId limits each device to one options row, and the row is deleted
      // along with its device.
      batchSqlBuilder.AddSqlStatement(
        @"CREATE TABLE RegisteredDeviceOptions (
  Id INTEGER PRIMARY KEY,
  RegisteredDeviceId int UNIQUE NOT NULL,
  OptionsConfigData text,
FOREIGN KEY(RegisteredDeviceId) REFERENCES RegisteredDevices(Id) ON DELETE CASCADE);");

      return batchSqlBuilder.ToString();
      #endregion // SqlFactoryAppUpdate0002
    }


  }
}
