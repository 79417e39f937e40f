using System.Collections.Concurrent;

namespace IntercomLib.Communication
{
    /// <summary>
    /// Gives command handlers the connected device's info alongside the shared delivery queue.
    /// </summary>
    public class CommandExecutionContext
    {
        private readonly BlockingCollection<OutputCommandObjectDelivery> _outputCommandObjectDeliveryQueue;
        public ConnectedRemoteDeviceInfo ConnectedRemoteDeviceInfo { get; }

        public CommandExecutionContext(BlockingCollection<OutputCommandObjectDelivery> outputCommandObjectDeliveryQueue, ConnectedRemoteDeviceInfo connectedRemoteDeviceInfo)
        {
            this._outputCommandObjectDeliveryQueue = outputCommandObjectDeliveryQueue;
            this.ConnectedRemoteDeviceInfo = connectedRemoteDeviceInfo;
        }
}
    
}
