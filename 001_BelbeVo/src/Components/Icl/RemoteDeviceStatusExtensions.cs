/*
 * Finds the SIM subscription that the device options mark as default. It returns null when
 * multi-SIM is unsupported, when no default is set, or when no slot matches.
 */
using System.Linq;
using BelbeVo.Components.Telephony;

namespace BelbeVo.Components.Icl
{
    public static class RemoteDeviceStatusExtensions
    {
        public static ActiveSubscriptionInfo GetDefaultSubscription(this RemoteDeviceStatus remoteDeviceStatus)
        {
            if (!remoteDeviceStatus.ActiveSubscriptionsSupported)
            {
                return null;
            }

            // The index counts from 1. With DefaultSimCardIndex 2, the first subscription whose
            // SimSlotIndex is 2 is returned. RegisteredDeviceOptions must be non-null to reach
            // this check.
            if (remoteDeviceStatus.RegisteredDeviceOptions.DefaultSimCardIndex < 1)
            {
                return null;
            }

            return remoteDeviceStatus.ActiveSubscriptions
                .FirstOrDefault(x => x.SimSlotIndex == remoteDeviceStatus.RegisteredDeviceOptions.DefaultSimCardIndex);
        }
    }
}
