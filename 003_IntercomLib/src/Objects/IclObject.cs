/*
 * Abstract base for objects that describe themselves as a named PropertyValueCollection and are
 * rebuilt from one with a version number. The default GetPropertyValues returns an empty
 * collection named after Name, and subclasses supply the signature and both versions.
 */
namespace IntercomLib.Objects
{
    public abstract class IclObject
    {
        public abstract void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion);

        public virtual PropertyValueCollection GetPropertyValues()
        {
            return new PropertyValueCollection(Name);
        }

        public abstract string ObjectSignature { get; }

        public abstract int Version { get; }

        public abstract int VersionMin { get; }

        public abstract string Name { get; }
    }
}
