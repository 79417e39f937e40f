/*
 * Immutable envelope that CommandExecutionContext puts on its queue: the command object with its
 * delivery method and priority, and that method's defaults are online delivery and priority 100.
 */
using IntercomLib.Objects.Commands;

namespace IntercomLib.Communication
{
    public class OutputCommandObjectDelivery
    {
        public IclCommandObject CommandObject { get; }
        public OutputCommandDeliveryMethod DeliveryMethod { get; }
        public int DeliveryPriority { get; }

        public OutputCommandObjectDelivery(IclCommandObject outputCommandObject, OutputCommandDeliveryMethod deliveryMethod, int deliveryPriority)
        {
            CommandObject = outputCommandObject;
            DeliveryMethod = deliveryMethod;
            DeliveryPriority = deliveryPriority;
        }
    }
}
