namespace BelbeVo.Components.Telephony
{
    /// <summary>
    /// An active SIM subscription of the phone. SubscriptionId -1 means none; SimSlotIndex counts
    /// from 1, as RegisteredDeviceOptions.DefaultSimCardIndex does.
    /// </summary>
    public class ActiveSubscriptionInfo
    {
        public int SubscriptionId { get; set; }
        public int SimSlotIndex { get; set; }
        public string SimSlotDescription { get; set; }
    }
}
