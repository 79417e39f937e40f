/*
 * Opens a URL through the shell. It does nothing for null or empty input and logs, without
 * rethrowing, any failure to start.
 */
using System.Diagnostics;
using LogLib;

namespace BelbeVo.Components.Util
{
    public static class UrlHelpers
    {
        private const string Tag = nameof(UrlHelpers);
    
        public static void OpenUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
        
            try
            {
                // UseShellExecute hands the URL to its registered handler.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (global::System.Exception exception)
            {
                Log.E(Tag, $"Failed to open URL '{url}'.", exception);
            }
        }
    }
}
