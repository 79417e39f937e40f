/*
 * Checks a remote update service for a newer client version and reports the result.
 * PerformUpdateCheckWithResultDialog awaits CheckForUpdateAsync, which POSTs the current version
 * as JSON, deserializes the returned version strings and stores them in the service metadata with
 * the time of the next deferred check. The dialog method then shows one of three things: an error,
 * an up-to-date notice, or an offer to open the download page. GetIsClientUpdateAvailable compares
 * a given version with the running one using the build number.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using BelbeVo.Components.Service;
using LogLib;
using Newtonsoft.Json;

namespace BelbeVo.Components.Util
{
    public static class UpdateCheckHelpers
    {
        private const string LogTag = nameof(UpdateCheckHelpers);
        
        public static async Task PerformUpdateCheckWithResultDialog(BeldeRixService beldeRixService)
        {
            var updateResult = await CheckForUpdateAsync(beldeRixService);

            // Null if failed and error should not be shown
            if (updateResult == null)
                return;

	        // A failed result carries the exception or HTTP status text in Message, and it is
	        // shown after the fixed prefix.
	        if (!updateResult.IsSuccess)
	        {
	            const string errorMessagePrefix = "Update check failed with message:\r\n\r\n";

	            MessageBox.Show(errorMessagePrefix + updateResult.Message, "Update check failed", MessageBoxButton.OK,
	                MessageBoxImage.Error);
	            return;
	        }

            // Any exception from the dialogs or from opening the browser is logged and reported
            // under the version-decoding message.
            try
            {
                if (updateResult.IsUpdateAvailable)
                {
                    // Answering No returns at once, and only Yes goes on to open the download
                    // page.
                    if (MessageBox.Show("BeldeRix Client update is available!\r\n\r\nCurrent version: " + BeldeRixConstants.AppVersion.ToMajorMinorStepBuild() + ", version available: " +
                                        updateResult.MostRecentVersion +
                                        ".\r\n\r\nWould you like to visit BeldeRix download page to get the most recent version?", "Update check",
                            MessageBoxButton.YesNo, MessageBoxImage.Information) ==
                        MessageBoxResult.No)
                    {
                        return;
                    }

                    // Open browser at download page
                    UrlHelpers.OpenUrl("https://www.vendor.example/fw?id=download");
                }
                else
                {
                    MessageBox.Show(
                        $"Your BeldeRix Client version {BeldeRixConstants.AppVersion.ToMajorMinorStepBuild()} is up to date.",
                        "Update check", MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
            }
            catch (Exception e)
            {
                Log.E(LogTag, "Failed to decode version strings, current version: " + BeldeRixConstants.AppVersion.ToMajorMinorStepBuild() + ", update version: " + updateResult.MostRecentVersion, e);
                MessageBox.Show("Failed to decode version strings.", "Update check failed", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Returns a success result holding both version strings, or a failed result with a
        /// message. Exceptions inside the try become failed results instead of faulting the task.
        /// </summary>
        public static async Task<UpdateCheckResult> CheckForUpdateAsync(BeldeRixService beldeRixService)
        {
            try
            {
                var updateCheckRequest = WebRequest.Create("https://api.vendor.example/v1/updates");
                updateCheckRequest.Method = "POST";
                updateCheckRequest.ContentType = "application/json";

                // Create JSON data with current version
                var updateCheckRequestData = "{\"Version\": \"" + (BeldeRixConstants.AppVersion.ToMajorMinorStepBuild() ?? string.Empty) + "\"}";

                // Write JSON data to request
                var bodyByteArray = global::System.Text.Encoding.UTF8.GetBytes(updateCheckRequestData);
                // The length is set before the request stream is opened, and it counts UTF-8
                // bytes, not characters.
                updateCheckRequest.ContentLength = bodyByteArray.Length;

                using (var dataStream = await updateCheckRequest.GetRequestStreamAsync())
                {
                    await dataStream.WriteAsync(bodyByteArray, 0, bodyByteArray.Length);
                }

                // For HTTP requests, error status codes make GetResponseAsync throw a
                // WebException. Those cases reach the catch and its two-hour deferral.
                using (var webRequestResponse = await updateCheckRequest.GetResponseAsync())
                {
                    var updateCheckHttpResponse = webRequestResponse as HttpWebResponse;
                    if (updateCheckHttpResponse == null)
                        return UpdateCheckResult.Failed("Invalid HTTP response, not HttpWebResponse object.");

                    // A non-HTTP response or a non-OK status returns a failure here without
                    // changing UpdateCheckDeferredTo.
                    if (updateCheckHttpResponse.StatusCode != HttpStatusCode.OK)
                        return UpdateCheckResult.Failed(
                            $"Update check web request was not successful, received HTTP response code: {updateCheckHttpResponse.StatusCode}");

                    using (var responseStream = webRequestResponse.GetResponseStream())
                    {
                        // A null stream is turned into an exception, so it takes the catch path
                        // and defers the next check by two hours.
                        if (responseStream == null)
                            throw new Exception("Invalid HTTP response, data stream is NULL.");

                        using (var reader = new StreamReader(responseStream))
                        {
                            var body = await reader.ReadToEndAsync();

                            // The anonymous object only gives DeserializeAnonymousType the shape
                            // of the expected JSON.
                            var defaultVersionResponseJson = new { MostRecentVersion = "0.0", MostRecentVersionAndroid = "0.0" };
                            var versionResponse = JsonConvert.DeserializeAnonymousType(body, defaultVersionResponseJson);

                            // Save version
                            beldeRixService.BeldeRixMetadataValues.UpdateCheckMostRecentVersion = versionResponse.MostRecentVersion;
                            beldeRixService.BeldeRixMetadataValues.UpdateCheckMostRecentVersionAndroid = versionResponse.MostRecentVersionAndroid;
                            // A successful check pushes the next one a day ahead, while the catch
                            // below defers only two hours.
                            beldeRixService.BeldeRixMetadataValues.UpdateCheckDeferredTo = DateTime.UtcNow.AddDays(1);

                            // Success
                            return UpdateCheckResult.Success(versionResponse.MostRecentVersion, versionResponse.MostRecentVersionAndroid);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // We failed to update-check, so defer for two hours
                beldeRixService.BeldeRixMetadataValues.UpdateCheckDeferredTo = DateTime.UtcNow.AddHours(2);

                // Failure
                return UpdateCheckResult.Failed(e.Message);
            }
        }

        /// <summary>
        /// A VersionValue of zero or less never counts as an update. If the running build number is
        /// above zero, an equal major.minor.step still counts: running 2.3.1 build 5 against 2.3.1
        /// gives true. With build 0 the offered version must be strictly newer.
        /// </summary>
        public static bool GetIsClientUpdateAvailable(BeldeRixVersion updateVersion)
        {
            if (updateVersion.VersionValue <= 0)
                return false;

            return BeldeRixConstants.AppVersion.Build > 0
                ? BeldeRixConstants.AppVersion.MajorMinorStepVersionValue <= updateVersion.MajorMinorStepVersionValue
                : BeldeRixConstants.AppVersion.MajorMinorStepVersionValue < updateVersion.MajorMinorStepVersionValue;
        }
    }
}
