/*
 * Result object for the hello exchange: it holds a device identifier, a device name, app major and
 * minor versions, a protocol version and a list of key/value parameters, and converts them to and
 * from a PropertyValueCollection. GetPropertyValues appends these fields after the base result
 * fields and adds a 'Parameters' object list only when parameters exist. SetPropertyValues reads
 * them back, substituting defaults for missing numbers and rebuilding the parameter list from
 * HelloParameterIclDataObject items. ProcessCommandResult does nothing.
 */
using System;
using System.Collections.Generic;
using IntercomLib.Communication;
using IntercomLib.Objects.Data;
using IntercomLib.Objects.Data.Icl;

namespace IntercomLib.Objects.Commands.Icl
{
    public class HelloCommandResult : IclCommandResult
    {
        public const string CommandResultNameString = "result.hello.icl";
        /// <summary>
        /// Status codes 500 to 505 that a result may carry in StatusCode; this class neither sets
        /// nor checks them.
        /// </summary>
        public const int StatusCodeNotRegistered = 500;
        public const int StatusCodeDeviceBlocked = 501;
        public const int StatusCodePairRequestRejected = 502;
        public const int StatusCodePairRequestTimedOut = 503;
        public const int StatusCodePairRequestNotAvailable = 504;
        public const int StatusCodeConnectionTypeMismatch = 505;


        public override string Name => CommandResultNameString;

        public override int Version => 1;
        public override int VersionMin => 1;

        public string DeviceGuid { get; private set; }
        public string DeviceName { get; private set; }

        public int AppMajorVersion { get; private set; }
        public int AppMinorVersion { get; private set; }
        public int ProtocolVersion { get; private set; }

        /// <summary>
        /// A plain list, so unlike the HelloParameters class, two entries with the same key can
        /// coexist here.
        /// </summary>
        public ICollection<HelloParameter> HelloParameters { get; } = new List<HelloParameter>();

        public HelloCommandResult()
        {
        }

        public override void ProcessCommandResult(CommandExecutionContext commandContext, int commandVersion)
        {
        }

        public override PropertyValueCollection GetPropertyValues()
        {
            var propVals = base.GetPropertyValues();

            propVals.AddPropertyValue("DeviceGuid", DeviceGuid);
            propVals.AddPropertyValue("DeviceName", DeviceName);
            propVals.AddPropertyValue("AppMajorVersion", AppMajorVersion);
            propVals.AddPropertyValue("AppMinorVersion", AppMinorVersion);
            propVals.AddPropertyValue("ProtocolVersion", ProtocolVersion);

            // An empty list writes no 'Parameters' entry at all; the reader then finds null and
            // leaves its list empty, so the round trip still matches.
            if (HelloParameters.Count == 0)
            {
                return propVals;
            }

            var parametersListValue = new PropertyValueIclObjectList("Parameters");
            propVals.AddPropertyValueIclObjectList(parametersListValue);
            foreach (var helloParameter in HelloParameters)
            {
                parametersListValue.AddIclObject(new HelloParameterIclDataObject(helloParameter));
            }

            return propVals;
        }

        public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
        {
            base.SetPropertyValues(propertyValues, propertyValuesVersion);

            DeviceGuid = propertyValues.GetPropertyValueAsString("DeviceGuid");
            DeviceName = propertyValues.GetPropertyValueAsString("DeviceName");

            // A missing app version reads as -1, while a missing protocol version reads as 0.
            AppMajorVersion = propertyValues.GetPropertyValueAsInt("AppMajorVersion", -1);
            AppMinorVersion = propertyValues.GetPropertyValueAsInt("AppMinorVersion", -1);
            ProtocolVersion = propertyValues.GetPropertyValueAsInt("ProtocolVersion", 0);

            // Cleared first so a repeated call replaces the parameters instead of appending to
            // them; a missing list leaves the collection empty.
            HelloParameters.Clear();
            var parametersListValue = propertyValues.GetPropertyValueAsIclObjectList("Parameters");
            if (parametersListValue == null)
            {
                return;
            }

            foreach (var listItem in parametersListValue.GetChildElements())
            {
                // Items of any other type are skipped silently rather than raising an exception.
                var helloParameterPropVal = listItem.IclObject as HelloParameterIclDataObject;
                if (helloParameterPropVal != null)
                {
                    HelloParameters.Add(helloParameterPropVal.DataObject);
                }
            }
        }
    }
}
