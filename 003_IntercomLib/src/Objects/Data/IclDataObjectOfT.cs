/*
 * Adds a settable typed payload to the data-object base.
 */
namespace IntercomLib.Objects.Data
{
    public abstract class IclDataObject<TDataObject> : IclDataObject
    {
        public TDataObject DataObject { get; set; }
    }
}
