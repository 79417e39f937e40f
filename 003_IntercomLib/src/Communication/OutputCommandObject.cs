/*
 * Binary payload ready for sending, tagged with an id, plus a private event for reporting its
 * delivery status. Because the event is private, the handler passed to the constructor is its only
 * subscriber. InvokeOutputCommandObjectSendEvent raises it.
 */
namespace IntercomLib.Communication
{
    public class OutputCommandObject
    {
        public delegate void OnOutputCommandObjectSentEventHandler(OutputCommandObject outputCommandObject, OutputCommandObjectDeliveryStatus deliveryStatus);

        public OutputCommandObject(object commandObjectId, byte[] outputCommandBinaryData, OnOutputCommandObjectSentEventHandler outputCommandObjectSentEventHandler)
        {
            this.CommandObjectId = commandObjectId;
            this.OutputCommandBinaryData = outputCommandBinaryData;
            this.OutputCommandObjectSent += outputCommandObjectSentEventHandler;
        }

        private event OnOutputCommandObjectSentEventHandler OutputCommandObjectSent;

        public object CommandObjectId { get; }
        public byte[] OutputCommandBinaryData { get; }

        public void InvokeOutputCommandObjectSendEvent(OutputCommandObject outputCommandObject, OutputCommandObjectDeliveryStatus deliveryStatus)
        {
            // A null handler in the constructor leaves the event unset, so this call then does
            // nothing.
            OutputCommandObjectSent?.Invoke(outputCommandObject, deliveryStatus);
        }
    }
}
