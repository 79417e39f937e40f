/*
 * Property value element wrapping a single IclObject under a name; the collection's
 * GetPropertyValueAsIclObject reads it back.
 */
namespace IntercomLib.Objects
{
    public class PropertyValueIclObject : PropertyValueElement
    {
        public IclObject IclObject { get; }

        public PropertyValueIclObject(string name, IclObject iclObject) : base(name)
        {
            IclObject = iclObject;
        }
    }
}
