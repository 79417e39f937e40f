/*
 * Wraps a HelloParameter so it can travel as a data object named 'param.hello.icl', writing its
 * Key and Value as two properties and building a new HelloParameter from them on read.
 */
namespace IntercomLib.Objects.Data.Icl
{
    public class HelloParameterIclDataObject : IclDataObject<HelloParameter>
    {
        public const string DataNameString = "param.hello.icl";

        public override int Version => 1;
        public override int VersionMin => 1;
        public override string Name => DataNameString;

        /// <summary>
        /// The empty constructor is the one the creator uses; DataObject stays null until
        /// SetPropertyValues runs.
        /// </summary>
        public HelloParameterIclDataObject()
        {
        }

        public HelloParameterIclDataObject(HelloParameter helloParameterData)
        {
            DataObject = helloParameterData;
        }

        public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
        {
            var key = propertyValues.GetPropertyValueAsString("Key");
            var value = propertyValues.GetPropertyValueAsString("Value");
            DataObject = new HelloParameter(key, value);
        }

        public override PropertyValueCollection GetPropertyValues()
        {
            var propVals = base.GetPropertyValues();
            // DataObject must be set before this call, otherwise reading Key throws
            // NullReferenceException.
            propVals.AddPropertyValue("Key", DataObject.Key);
            propVals.AddPropertyValue("Value", DataObject.Value);
            return propVals;
        }
    }
}
