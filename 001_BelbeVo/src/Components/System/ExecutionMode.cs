/*
 * Tells from the reported OS version whether Windows is major version 10 at build 14393 or later,
 * or any higher major version.
 */
using System;

namespace BelbeVo.Components.System
{
    public static class ExecutionMode
    {
        public static bool IsWindows10Version1607Up()
        {
            switch (Environment.OSVersion.Version.Major)
            {
                case < 10:
                    return false;
                case > 10:
                    return true;
                default:
                    // Only major version 10 reaches here, so build 10586 returns false and build
                    // 14393 returns true.
                    return Environment.OSVersion.Version.Build >= 14393;
            }
        }
    }
}
