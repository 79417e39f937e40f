/*
 * Base for property value nodes; it stores the name given at construction, which cannot change
 * afterwards.
 */
namespace IntercomLib.Objects
{
    public abstract class PropertyValueElement
    {
        protected PropertyValueElement(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
