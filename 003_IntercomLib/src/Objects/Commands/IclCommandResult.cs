using IntercomLib.Communication;

namespace IntercomLib.Objects.Commands
{
    /// <summary>
    /// Base for results. SourceCommandGuid links a result to the Guid of the command that produced
    /// it.
    /// </summary>
    public abstract class IclCommandResult : IclCommandObject
    {
        public const string ObjectSignatureString = "IclCommandResult";

        /// <summary>
        /// Negative codes are generic failures. Derived results add their own positive codes, such
        /// as 100 and 500 to 505.
        /// </summary>
        public const int StatusCodeOk = 0;
        public const int StatusCodeFailed = -1;
        public const int StatusCodeUnknownObject = -2;

        public string SourceCommandGuid { get; private set; }
        public int StatusCode { get; private set; }
        public string Message { get; private set; }

        protected IclCommandResult()
        {
        }

        protected IclCommandResult(string sourceCommandGuid)
            : this(sourceCommandGuid, StatusCodeOk, "")
        {
        }

        protected IclCommandResult(string sourceCommandGuid, int statusCode)
            : this(sourceCommandGuid, statusCode, "")
        {
        }

        protected IclCommandResult(string sourceCommandGuid, int statusCode, string message)
        {
            SourceCommandGuid = sourceCommandGuid;
            StatusCode = statusCode;
            Message = message;
        }

        public override PropertyValueCollection GetPropertyValues()
        {
            var propertyValues = base.GetPropertyValues();
            propertyValues.AddPropertyValue("SourceCommandGuid", SourceCommandGuid);
            propertyValues.AddPropertyValue("StatusCode", StatusCode);
            propertyValues.AddPropertyValue("Message", Message);
            return propertyValues;
        }

        public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
        {
            base.SetPropertyValues(propertyValues, propertyValuesVersion);

            // A missing StatusCode reads as StatusCodeOk.
            StatusCode = propertyValues.GetPropertyValueAsInt("StatusCode", StatusCodeOk);
            Message = propertyValues.GetPropertyValueAsString("Message");
            SourceCommandGuid = propertyValues.GetPropertyValueAsString("SourceCommandGuid");
        }

        public override string ObjectSignature => ObjectSignatureString;

        /// <summary>
        ///     The overriding method should specify the action(s) to take upon successful transmission of
        ///     command result.
        ///     If command successfully process the result then it should delete itself from the database,
        ///     if the processing failed, the command execution context should be supplied with PostExecuteAction
        ///     that would rename the command object in some status-identifying manner so the process of recreating
        ///     the result will not happen again.
        /// </summary>
        /// <param name="commandContext">The command execution context.</param>
        /// <param name="commandVersion">Command version.</param>
        public abstract void ProcessCommandResult(CommandExecutionContext commandContext, int commandVersion);
    }
}
