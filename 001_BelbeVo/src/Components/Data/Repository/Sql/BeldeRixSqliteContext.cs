/*
 * Supplies the base SQLite context with this program's schema target, version 5, and the upgrade
 * script for each version from 1 to 5.
 */
using IntercomLib.Data.Repository.Sql;
using BelbeVo.Components.Data.Repository;
using BelbeVo.Components.Data.Repository.Sql.Schema;

namespace BelbeVo.Components.Data.Repository.Sql
{
    public class BeldeRixSqliteContext : IclLibSqliteContext
    {
        private const uint BeldeRixDbSchemaVersion = 5;

        public BeldeRixSqliteContext(string dbFileName) : base(dbFileName) { }

        protected override string GetAppDbSchemaUpgradeScript(uint appDbSchemaVersion)
        {
            switch (appDbSchemaVersion)
            {
                case 1: return AppUpdateScript0001.UpdateScript;
                case 2: return AppUpdateScript0002.UpdateScript;
                case 3: return AppUpdateScript0003.UpdateScript;
                case 4: return AppUpdateScript0004.UpdateScript;
                case 5: return AppUpdateScript0005.UpdateScript;
                // Any other version, including 0 or anything above 5, gets an empty script rather
                // than an exception.
                default: return string.Empty;
            }
        }

        protected override uint AppDbSchemaVersion => BeldeRixDbSchemaVersion;
    }
}
