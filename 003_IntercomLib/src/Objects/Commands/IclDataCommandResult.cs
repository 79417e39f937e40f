/*
 * Result counterpart of the data command: it holds an ordered list of typed data objects and
 * round-trips them, after the base result fields, as an object list keyed by the result Name plus
 * '-data'.
 */
using System.Collections.Generic;
using System.Linq;
using IntercomLib.Objects.Data;

namespace IntercomLib.Objects.Commands
{
    public abstract class IclDataCommandResult<TData> : IclCommandResult where TData : IclDataObject
    {
        private readonly List<TData> _items = new List<TData>();

        public IEnumerable<TData> DataObjects => _items.AsEnumerable();

        public void AddDataObject(TData dataObject)
        {
            _items.Add(dataObject);
        }

        public override PropertyValueCollection GetPropertyValues()
        {
            var propertyValues = base.GetPropertyValues();

            var propValObjectList =
                new PropertyValueIclObjectList(Name + "-data");
            // The list is added to the collection before the loop fills it, and is written even
            // when there are no items.
            propertyValues.AddPropertyValueIclObjectList(propValObjectList);
                
            foreach (var item in _items)
            {
                propValObjectList.AddIclObject(item);
            }

            return propertyValues;
        }

        public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
        {
            base.SetPropertyValues(propertyValues, propertyValuesVersion);

            var objectList =
                propertyValues.GetPropertyValueAsIclObjectList(Name + "-data");
            // No list under that key leaves the current items as they are.
            if (objectList == null)
            {
                return;
            }

            foreach (var item in objectList.GetChildElements())
            {
                if (item == null)
                {
                    throw new PropertyValuesException(
                        "Unexpected instance of IclDataCommand data object.");
                }
                // Items are appended rather than replaced, and a child of another type fails this
                // cast with InvalidCastException.
                _items.Add((TData)item.IclObject);
            }
        }
    }
}
