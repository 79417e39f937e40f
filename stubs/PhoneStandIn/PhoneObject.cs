// Phone stand-in: an ICL object of any signature and name, so the stand-in can read and send every
// object the client knows without the client's classes.
using IntercomLib.Objects;
using IntercomLib.Objects.Commands;
using IntercomLib.Objects.Data;
using IntercomLib.Objects.Factory;

namespace PhoneStandIn
{
    /// <summary>
    /// Holds the properties as they were received or as they are to be sent. Commands and results
    /// carry their "Guid" property like the library's classes.
    /// </summary>
    public class PhoneObject : IclObject
    {
        private int _version;

        public PhoneObject(string objectSignature, string name, int version = 1)
        {
            ObjectSignature = objectSignature;
            Name = name;
            _version = version;
            Properties = new PropertyValueCollection(name);
        }

        public override string ObjectSignature { get; }
        public override string Name { get; }
        public override int Version => _version;
        public override int VersionMin => 1;

        public PropertyValueCollection Properties { get; private set; }

        public string Guid => Properties.GetPropertyValueAsString("Guid");

        public override PropertyValueCollection GetPropertyValues() => Properties;

        /// <summary>
        /// Keeps the received properties and takes the sender's version as its own.
        /// </summary>
        public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
        {
            Properties = propertyValues;
            _version = propertyValuesVersion;
        }

        public static PhoneObject Command(string name, int version = 1)
        {
            var command = new PhoneObject(IclCommand.ObjectSignatureString, name, version);
            command.Properties.AddPropertyValue("Guid", System.Guid.NewGuid().ToString("N"));
            return command;
        }

        public static PhoneObject Result(string name, string sourceCommandGuid, int statusCode = IclCommandResult.StatusCodeOk, string message = "")
        {
            var result = new PhoneObject(IclCommandResult.ObjectSignatureString, name);
            result.Properties.AddPropertyValue("Guid", System.Guid.NewGuid().ToString("N"));
            result.Properties.AddPropertyValue("SourceCommandGuid", sourceCommandGuid);
            result.Properties.AddPropertyValue("StatusCode", statusCode);
            result.Properties.AddPropertyValue("Message", message);
            return result;
        }

        public static PhoneObject Data(string name, int version = 1)
        {
            return new PhoneObject(IclDataObject.ObjectSignatureString, name, version);
        }
    }

    /// <summary>
    /// Registered after the library's creators, so every name the library does not know becomes
    /// a PhoneObject. It starts with the highest version, so the serializer accepts any sender's
    /// minimum version.
    /// </summary>
    public class PhoneObjectCreator : IIclObjectCreator
    {
        private readonly string _objectSignature;

        public PhoneObjectCreator(string objectSignature)
        {
            _objectSignature = objectSignature;
        }

        public IclObject Create(string iclObjectName)
        {
            return new PhoneObject(_objectSignature, iclObjectName, int.MaxValue);
        }
    }
}
