/*
 * Reply to the send SMS command that carries back an optional message id under the MessageId key.
 * The id is written and restored through the property value overrides.
 */
using BelbeVo.Components.Service;
using IntercomLib.Communication;
using IntercomLib.Objects;
using IntercomLib.Objects.Commands;

namespace BelbeVo.Components.Icl.Commands
{
    public class SendSmsCommandResult : IclCommandResult
    {
        public const string CommandResultNameString = "result.sendsms.valrevio.cmd.icl";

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
            get { return CommandResultNameString; }
        }

        public long? MessageId { get; set; }

        /// <summary>
        /// Processing this result on arrival does nothing.
        /// </summary>
        public override void ProcessCommandResult(CommandExecutionContext commandExecutionContext, int commandVersion)
        {
        }

        /// <summary>
        /// Writes MessageId even when it is null. SetPropertyValues reads the same key back with no
        /// fallback value.
        /// </summary>
        public override PropertyValueCollection GetPropertyValues()
        {
            var propertyValueCollection = base.GetPropertyValues();
            propertyValueCollection.AddPropertyValue("MessageId", MessageId);
            return propertyValueCollection;
        }

        public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
        {
            base.SetPropertyValues(propertyValues, propertyValuesVersion);
            MessageId = propertyValues.GetPropertyValueAsLong("MessageId");
        }
    }
}
