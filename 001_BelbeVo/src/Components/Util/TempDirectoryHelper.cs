using System;
using System.IO;
using LogLib;

namespace BelbeVo.Components.Util
{
    /// <summary>
    /// Provides a uniquely named folder in the system Temp path for temporary MMS files
    /// and removes that folder on clean-up.
    /// </summary>
    public static class TempDirectoryHelper
    {
        private const string Tag = "TempDirectoryHelper";
        private static readonly object LockObject = new object();

        private static string _tempDir;
	    /// <summary>
        /// Returns the path of a directory intended for temporary storage.
        /// Lazy-creates the directory on first call.
        /// </summary>
        public static string GetTempDirectory()
		{
		    // The lock makes concurrent first callers share a single directory, and it keeps
		    // cleanup from racing creation.
		    lock (LockObject)
		    {
		        // The cached path is returned without checking that the directory still exists.
		        if (_tempDir != null)
		            return _tempDir;

                try
                {
                    // The GUID gives each creation a fresh folder under the user's Temp path, e.g.
                    // "belderix.<32 hex digits>".
                    var tempDir = Path.Combine(Path.GetTempPath(),
                        $@"belderix.{Guid.NewGuid():N}");
                    Directory.CreateDirectory(tempDir);
                    _tempDir = tempDir;
					return _tempDir;
                }
                catch (Exception e)
                {
                    Log.W(Tag, "Failed to create temp dir: " + e.Message);
                    // Failure is not cached, so the next call tries again.
                    return null;
                }
            }
		}

	    /// <summary>
        /// Recursive remove of temp directory.
        /// </summary>
        public static void TempDirectoryCleanUp()
		{
		    lock (LockObject)
		    {
		        if (_tempDir == null)
		            return;

                try
                {
                    // Recursive delete fails while any file inside is still open, for example one
                    // opened by another application.
                    Directory.Delete(_tempDir, true);
                }
                catch (Exception e)
                {
                    Log.W(Tag, "Failed to remove temp dir: " + e.Message);
                }

                // The path is cleared even when deletion failed. The next GetTempDirectory then
                // creates a new folder, and the old one stays on disk.
                _tempDir = null;
            }
		}
	}
}
