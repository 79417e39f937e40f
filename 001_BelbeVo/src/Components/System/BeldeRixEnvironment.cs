using System;

namespace BelbeVo.Components.System
{
    public static class BeldeRixEnvironment
    {
        /// <summary>
        /// Per-user folder "BeldeRix" under the local application data folder; it is only built
        /// here, not created.
        /// </summary>
        public static string GetAppLocalAppDataFolder()
        {
            return global::System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "BeldeRix"
            );
        }
    }
}
