/*
 * Request to send an SMS, holding recipients, body, optional message id, ScAddress, subscription
 * id, custom throttling delay, message GUID and scheduled time. It cannot run on this platform. It
 * only carries these values, which GetPropertyValues writes and SetPropertyValues reads back under
 * the same eight keys.
 */
using BelbeVo.Components.Service;
using IntercomLib.Communication;
using IntercomLib.Objects;
using IntercomLib.Objects.Commands;
using LogLib;
using System;

namespace BelbeVo.Components.Icl.Commands
{
    public class SendSmsCommand : IclCommand
    {
        public const string CommandNameString = "sendsms.valrevio.cmd.icl";

        public override int Version
        {
            get { return 1; }
        }

        public override int VersionMin
        {
            get { return 1; }
        }

        public override string Name
        {
            get { return CommandNameString; }
        }

        /// <summary>
        /// Executing here is not supported, so Execute throws NotExecutableOnThisPlatformException.
        /// </summary>
        public override bool IsExecutableOnThisPlatform
        {
            get { return false; }
        }

        /// <summary>
        /// ZapNone is returned for every instance, whatever its values.
        /// </summary>
        public override MultiInstanceBehaviour MultiInstanceBehaviour
        {
            get { return MultiInstanceBehaviour.ZapNone; }
        }

        public string MessageGuid { get; set; }

        public string[] Recipients { get; set; }

        public string Body { get; set; }

        public long? MessageId { get; set; }

        /// <summary>
        /// Nullable, but after SetPropertyValues a missing delay reads as -1 rather than null.
        /// </summary>
        public double? CustomThrottlingDelay { get; set; }

        public string ScAddress { get; set; }

        public int? SubscriptionId { get; set; }

        public long? ScheduledTo { get; set; }

        public override IclCommandResult Execute(CommandExecutionContext commandExecutionContext, int commandVersion)
        {
            throw new NotExecutableOnThisPlatformException();
        }

        public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
        {
            base.SetPropertyValues(propertyValues, propertyValuesVersion);

            // Each value is read by the same key GetPropertyValues writes it under. Renaming a key
            // on one side alone breaks the round trip.
            Recipients = propertyValues.GetPropertyValueAsStringArray("Recipients");

            Body = propertyValues.GetPropertyValueAsString("Body");

            MessageId = propertyValues.GetPropertyValueAsLong("MessageId");

            ScAddress = propertyValues.GetPropertyValueAsString("ScAddress");

            // The throttling delay is the only value read with an explicit fallback, -1, when its
            // key is absent.
            CustomThrottlingDelay = propertyValues.GetPropertyValueAsDouble("CustomThrottlingDelay", -1);

            SubscriptionId = propertyValues.GetPropertyValueAsInt("SubscriptionId");

            MessageGuid = propertyValues.GetPropertyValueAsString("MessageGuid");

            ScheduledTo = propertyValues.GetPropertyValueAsLong("ScheduledTo");
        }

        /// <summary>
        /// All eight values are added to the collection returned by the base class, even when they
        /// are null.
        /// </summary>
        public override PropertyValueCollection GetPropertyValues()
        {
            var propertyValueCollection = base.GetPropertyValues();

            propertyValueCollection.AddPropertyValue("Recipients", Recipients);
            propertyValueCollection.AddPropertyValue("Body", Body);
            propertyValueCollection.AddPropertyValue("MessageId", MessageId);
            propertyValueCollection.AddPropertyValue("ScAddress", ScAddress);
            propertyValueCollection.AddPropertyValue("CustomThrottlingDelay", CustomThrottlingDelay);
            propertyValueCollection.AddPropertyValue("SubscriptionId", SubscriptionId);
            propertyValueCollection.AddPropertyValue("MessageGuid", MessageGuid);
            propertyValueCollection.AddPropertyValue("ScheduledTo", ScheduledTo);

            return propertyValueCollection;
        }
    }
}
