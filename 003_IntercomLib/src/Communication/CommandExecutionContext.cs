/*
 * Lets command handling send objects back to a connected device. It pairs that device's info with
 * a blocking queue of outbound deliveries, which the constructor's caller shares. Each enqueue
 * wraps the command object with its delivery method and priority.
 */
using System.Collections.Concurrent;
using IntercomLib.Objects.Commands;

namespace IntercomLib.Communication
{
    public class CommandExecutionContext
    {
        private readonly BlockingCollection<OutputCommandObjectDelivery> _outputCommandObjectDeliveryQueue;
        public ConnectedRemoteDeviceInfo ConnectedRemoteDeviceInfo { get; }

        public CommandExecutionContext(BlockingCollection<OutputCommandObjectDelivery> outputCommandObjectDeliveryQueue, ConnectedRemoteDeviceInfo connectedRemoteDeviceInfo)
        {
            this._outputCommandObjectDeliveryQueue = outputCommandObjectDeliveryQueue;
            this.ConnectedRemoteDeviceInfo = connectedRemoteDeviceInfo;
        }

        /// <summary>
        /// Queues an object for the connection's writer, which sends it to the device.
        /// </summary>
        public void EnqueueOutputCommandObject(IclCommandObject commandObject,
            OutputCommandDeliveryMethod deliveryMethod = OutputCommandDeliveryMethod.ConnectedDeviceOnlineDelivery, int deliveryPriority = 100)
        {
            // BlockingCollection.Add blocks while a bounded queue is full, and it throws once
            // adding has been marked complete.
            _outputCommandObjectDeliveryQueue.Add(new OutputCommandObjectDelivery(commandObject, deliveryMethod, deliveryPriority));
        }
}
    
}
