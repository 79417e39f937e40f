using System;
using System.Windows;
using BelbeVo.Components.Service;
using LogLib;

namespace BelbeVo.Components.Util
{
    /// <summary>
    /// Detects client version changes compared to the version the client was last seen running,
    /// independently of the online update check.
    /// </summary>
    public static class AppUpdateHelpers
    {
        private const string LogTag = "AppUpdateHelpers";

        public static event AppUpdateOccurredHandler OnAppUpdateOccurred;

        /// <summary>
        /// Compares the version the client was last seen running with the current client version. When
        /// no version was stored yet or the current version is newer, all <see cref="OnAppUpdateOccurred"/>
        /// handlers run one after another and the current version is stored once they have all completed.
        /// </summary>
        public static void CheckForAppUpdate(BeldeRixService beldeRixService)
        {
            var metadataValues = beldeRixService.BeldeRixMetadataValues;
            var currentVersion = BeldeRixConstants.AppVersion;
            var lastSeenVersionValue = metadataValues.LastSeenVersion;

            // Only the major/minor value is stored and compared, so a change in step or build
            // alone never counts as an update. A missing stored value always counts as one.
            if (lastSeenVersionValue.HasValue && lastSeenVersionValue.Value >= currentVersion.MajorMinorVersionValue)
            {
                Log.D(LogTag, () => $"No app update: last seen version {lastSeenVersionValue.Value}, current version value {currentVersion.MajorMinorVersionValue}.");
                return;
            }

            var lastSeenVersion = lastSeenVersionValue.HasValue
                ? BeldeRixVersion.FromMajorMinorVersionValue(lastSeenVersionValue.Value)
                : (BeldeRixVersion?)null;
            Log.I(LogTag, $"App update: last seen version {lastSeenVersion?.ToMajorMinor() ?? "{null}"}, current version {currentVersion.ToMajorMinor()}.");

            // The invocation list is a snapshot. Handlers subscribed after this point do not run
            // in this pass.
            var handlers = OnAppUpdateOccurred?.GetInvocationList();
            if (handlers == null || handlers.Length == 0)
            {
                // No subscribers: store the current version immediately.
                StoreCurrentVersion(metadataValues, currentVersion);
                return;
            }

            // The version is stored only once the last handler signals completion. If a handler
            // never calls its callback, nothing is stored, and every handler runs again on the
            // next check.
            RunHandlers(handlers, 0, lastSeenVersion, () =>
            {
                // All handlers completed, now store the current version.
                StoreCurrentVersion(metadataValues, currentVersion);
            });
        }

        /// <summary>
        /// Runs handlers strictly one at a time. The next handler starts only after the current
        /// one signals completion, and a handler's completion is idempotent.
        /// </summary>
        private static void RunHandlers(
            Delegate[] handlers,
            int index,
            BeldeRixVersion? lastSeenVersion,
            Action onCompleted)
        {
            if (index >= handlers.Length)
            {
                onCompleted();
                return;
            }

            var handler = (AppUpdateOccurredHandler)handlers[index];
            // This flag is per handler. It makes a second completion call a no-op, and it stops a
            // handler that calls back and then throws from advancing the chain twice.
            var completed = false;

            try
            {
                // A handler that calls back synchronously starts the next handler inside this
                // call, so the stack grows with the number of handlers. An exception from a later
                // stage then surfaces in this catch.
                handler(lastSeenVersion, () =>
                {
                    if (completed) return;
                    completed = true;

                    RunHandlers(handlers, index + 1, lastSeenVersion, onCompleted);
                });
            }
            catch (Exception e)
            {
                // Whether or not it signalled completion first, a failing handler is only logged.
                // Its exception is never rethrown to the caller.
                Log.E(LogTag, $"App update handler {handler.Method.Name} failed.", e);

                // A handler that failed before it signalled completion does not hold up the rest.
                if (!completed)
                {
                    // The chain continues exactly once. This happens here or in the callback,
                    // never in both.
                    completed = true;
                    RunHandlers(handlers, index + 1, lastSeenVersion, onCompleted);
                }
            }
        }

        private static void StoreCurrentVersion(
            BelbeVo.Components.Icl.Data.BeldeRixMetadataValues metadataValues,
            BeldeRixVersion currentVersion)
        {
            // The same major/minor value that CheckForAppUpdate compares against.
            metadataValues.LastSeenVersion = currentVersion.MajorMinorVersionValue;
            Log.D(LogTag, () => $"App update: stored version value {currentVersion.MajorMinorVersionValue}.");
        }
    }
}
