/*
 * Describes a request for call log updates that is only sent from this side: Execute throws. It
 * carries the last known call log id and a requested count on top of the search session id
 * serialized by SearchRequestCommand. The wire form is built in GetPropertyValues and read back in
 * SetPropertyValues.
 */
using IntercomLib.Communication;
using IntercomLib.Objects;
using IntercomLib.Objects.Commands;

namespace BelbeVo.Components.Icl.Commands
{
    public class CallLogUpdateRequestCommand : SearchRequestCommand
    {
        public const string CommandNameString = "call-log-update-request.valrevio.cmd.icl";

        public override int Version => 1;
        public override int VersionMin => 1;

        public override string Name => CommandNameString;

        public override bool IsExecutableOnThisPlatform => false;
        public override MultiInstanceBehaviour MultiInstanceBehaviour => MultiInstanceBehaviour.KeepLast;

        /// <summary>
        /// -1 is the default both here and when the property is missing on read.
        /// </summary>
        public long LastCallLogId { get; set; } = -1;
        public int RequestedCount { get; set; }

        public override IclCommandResult Execute(CommandExecutionContext commandExecutionContext, int commandVersion)
        {
            throw new NotExecutableOnThisPlatformException();
        }

        public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
        {
            // The base call runs first so SearchSessionGuid is restored before the fields added
            // here.
            base.SetPropertyValues(propertyValues, propertyValuesVersion);
            LastCallLogId = propertyValues.GetPropertyValueAsLong("LastCallLogId", -1L);
            // A missing value reads as -1, while a freshly constructed command starts at 0.
            RequestedCount = propertyValues.GetPropertyValueAsInt("RequestedCount", -1);
        }

        public override PropertyValueCollection GetPropertyValues()
        {
            // Starting from the base collection keeps SearchSessionGuid in the same payload as the
            // two fields added below.
            var propertyValues = base.GetPropertyValues();
            propertyValues.AddPropertyValue("LastCallLogId", LastCallLogId);
            propertyValues.AddPropertyValue("RequestedCount", RequestedCount);
            return propertyValues;
        }
    }
}
