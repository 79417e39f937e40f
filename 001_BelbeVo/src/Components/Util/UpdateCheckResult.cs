/*
 * Holds the outcome of an update check, set only through Failed, which keeps a message and no
 * versions, or Success, which keeps both version strings and no message.
 */
using System;

namespace BelbeVo.Components.Util
{
    public class UpdateCheckResult
    {
        public static UpdateCheckResult Failed(string message)
        {
            return new UpdateCheckResult
            {
                IsSuccess = false,
                MostRecentVersion = null,
                MostRecentVersionAndroid = null,
                Message = message
            };
        }


        public static UpdateCheckResult Success(string mostRecentVersion, string mostRecentVersionAndroid)
        {
            return new UpdateCheckResult
            {
                IsSuccess = true,
                MostRecentVersion = mostRecentVersion,
                MostRecentVersionAndroid = mostRecentVersionAndroid,
                Message = null
            };
        }


        public bool IsSuccess { get; private set; }

        public string MostRecentVersion { get; private set; }

        public string MostRecentVersionAndroid { get; private set; }

        public string Message { get; private set; }

        /// <summary>
        /// Parses MostRecentVersion with BeldeRixVersion.From and asks UpdateCheckHelpers whether
        /// it is newer. Any exception from parsing or comparing gives false, and
        /// MostRecentVersionAndroid plays no part.
        /// </summary>
        public bool IsUpdateAvailable
        {
            get
            {
                try
                {
                    return UpdateCheckHelpers.GetIsClientUpdateAvailable(Service.BeldeRixVersion.From(MostRecentVersion));
                }
                catch (Exception)
                {
                    // Invalid version string.
                    return false;
                }
            }
        }
    }
}
