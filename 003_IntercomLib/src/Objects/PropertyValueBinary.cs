/*
 * Property value element holding raw bytes under a name. GetValueAsByteArray hands back the same
 * array reference it was given.
 */
namespace IntercomLib.Objects
{
    public class PropertyValueBinary : PropertyValueElement
    {
        private readonly byte[] _value;

        public PropertyValueBinary(string name, byte[] value) : base(name)
        {
            _value = value;
        }

        public byte[] GetValueAsByteArray()
        {
            return _value;
        }
    }
}
