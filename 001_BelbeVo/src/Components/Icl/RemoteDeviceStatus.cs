using System.Collections.Generic;
using BelbeVo.Components.Licensing;
using BelbeVo.Components.Telephony;

namespace BelbeVo.Components.Icl
{
    /// <summary>
    /// Snapshot of the paired phone's state as reported over the link.
    /// </summary>
    public class RemoteDeviceStatus
    {
        public BeldeRixLicenseType LicenseType { get; set; }

        /// <summary>
        /// If the remote device supports active subscriptions (multi-SIM)
        /// </summary>
        public bool ActiveSubscriptionsSupported { get; set; }

        /// <summary>
        /// Collection of active subscriptions (multi-SIM)
        /// </summary>
        public IEnumerable<ActiveSubscriptionInfo> ActiveSubscriptions { get; set; }

        /// <summary>
        /// GetDefaultSubscription reads this without a null check once ActiveSubscriptionsSupported
        /// is true.
        /// </summary>
        public RegisteredDeviceOptions RegisteredDeviceOptions { get; set; }

        public string DeviceManufacturer { get; set; }
        public string DeviceModel { get; set; }
    }
}
