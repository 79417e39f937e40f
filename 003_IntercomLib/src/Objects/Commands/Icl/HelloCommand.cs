/*
 * Describes the hello.icl command, which carries a device's GUID and name, a pair-request flag,
 * app and protocol versions and a list of hello parameters. The command is only serialised here:
 * GetPropertyValues writes the fields into a PropertyValueCollection and SetPropertyValues reads
 * them back. Execute always throws because the command is marked as not executable on this
 * platform.
 */
using System;
using System.Linq;
using IntercomLib.Communication;
using IntercomLib.Objects.Data;
using IntercomLib.Objects.Data.Icl;

namespace IntercomLib.Objects.Commands.Icl
{
    public class HelloCommand : IclCommand
    {
        public const string CommandNameString = "hello.icl";

        public override int Version { get { return 1; } }
        public override int VersionMin { get { return 1; } }
        public override string Name { get { return CommandNameString; } }

        public override bool IsExecutableOnThisPlatform { get { return false; } }

        public override MultiInstanceBehaviour MultiInstanceBehaviour { get { return MultiInstanceBehaviour.ReportAlreadyRunning; } }

        /// <summary>
        /// Initialised empty so an instance made with the parameterless constructor has a list for
        /// SetPropertyValues to clear and fill; the other constructor replaces it with the caller's
        /// instance.
        /// </summary>
        public HelloParameters HelloParameters { get; } = new HelloParameters();

        public HelloCommand() { }

        public HelloCommand(string deviceGuid, string deviceName, int appMajorVersion, int appMinorVersion, int protocolVersion,
            HelloParameters helloParameters, bool isPairRequest)
        {
            DeviceGuid = deviceGuid;
            DeviceName = deviceName;
            IsPairRequest = isPairRequest;
            AppMajorVersion = appMajorVersion;
            AppMinorVersion = appMinorVersion;
            ProtocolVersion = protocolVersion;
            HelloParameters = helloParameters;
        }

        public string DeviceGuid { get; private set; }
        public string DeviceName { get; private set; }
        public bool IsPairRequest { get; private set; }
        public int AppMajorVersion { get; private set; }
        public int AppMinorVersion { get; private set; }
        public int ProtocolVersion { get; private set; }

        public override IclCommandResult Execute(CommandExecutionContext commandContext, int commandVersion)
        {
            throw new NotExecutableOnThisPlatformException();
        }

        public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
        {
            DeviceGuid = propertyValues.GetPropertyValueAsString("DeviceGuid");
            DeviceName = propertyValues.GetPropertyValueAsString("DeviceName");
            // Missing properties fall back to defaults: false for IsPairRequest, -1 for both app
            // versions and 0 for ProtocolVersion.
            IsPairRequest = propertyValues.GetPropertyValueAsBool("IsPairRequest", false);
            AppMajorVersion = propertyValues.GetPropertyValueAsInt("AppMajorVersion", -1);
            AppMinorVersion = propertyValues.GetPropertyValueAsInt("AppMinorVersion", -1);
            ProtocolVersion = propertyValues.GetPropertyValueAsInt("ProtocolVersion", 0);

            // Clearing first means repeated calls replace the parameters instead of appending to
            // them.
            HelloParameters.Clear();

            var paramList = propertyValues.GetPropertyValueAsIclObjectList("Parameters");

            // An absent Parameters list leaves the collection empty, which matches
            // GetPropertyValues leaving the list out when there are no parameters.
            if (paramList == null)
                return;

            foreach (var parameter in paramList.GetChildElements())
            {
                // Children of any other object type are skipped.
                var parameterObject = parameter.IclObject as HelloParameterIclDataObject;

                if (parameterObject != null)
                {
                    HelloParameters.Add(parameterObject.DataObject);
                }
            }
        }

        public override PropertyValueCollection GetPropertyValues()
        {
            PropertyValueCollection propertyValues = new PropertyValueCollection(Name);

            propertyValues.AddPropertyValue("DeviceGuid", DeviceGuid);
            propertyValues.AddPropertyValue("DeviceName", DeviceName);
            propertyValues.AddPropertyValue("IsPairRequest", IsPairRequest);
            propertyValues.AddPropertyValue("AppMajorVersion", AppMajorVersion);
            propertyValues.AddPropertyValue("AppMinorVersion", AppMinorVersion);
            propertyValues.AddPropertyValue("ProtocolVersion", ProtocolVersion);

            if (HelloParameters.Count > 0)
            {
                PropertyValueIclObjectList paramList = new PropertyValueIclObjectList("Parameters");
                propertyValues.AddPropertyValueIclObjectList(paramList);

                // Iterates over a ToArray copy and wraps each parameter in a
                // HelloParameterIclDataObject, the type SetPropertyValues looks for when reading
                // the list back.
                foreach (var parameter in HelloParameters.ToArray())
                {
                    paramList.AddIclObject(new HelloParameterIclDataObject(parameter));
                }
            }

            return propertyValues;
        }
    }
}
