/*
 * Abstract command that carries an ordered list of typed data objects and serializes them as an
 * object list keyed by the command Name plus '-data'. Items are added in memory through
 * AddDataObject and exposed read-only through DataObjects. SetPropertyValues appends received
 * items after any already present.
 */
using System.Collections.Generic;
using System.Linq;
using IntercomLib.Objects.Data;

namespace IntercomLib.Objects.Commands
{
    public abstract class IclDataCommand<TData> : IclCommand where TData : IclDataObject
    {
        protected const string IclDataCommandNamePrefix = "data.cmd.icl";

        private readonly List<TData> _items = new List<TData>();

        public void AddDataObject(TData dataObject)
        {
            _items.Add(dataObject);
        }

        public IEnumerable<TData> DataObjects => _items.AsEnumerable();

        public override PropertyValueCollection GetPropertyValues()
        {
            var propertyValues = base.GetPropertyValues();

            // The list entry is written even when there are no items, so a reader always finds it.
            var propertyValueIclObjectList =
                new PropertyValueIclObjectList(Name + "-data");
            propertyValues.AddPropertyValueIclObjectList(propertyValueIclObjectList);
            foreach (var item in _items)
            {
                propertyValueIclObjectList.AddIclObject(item);
            }

            return propertyValues;
        }

        public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
        {
            base.SetPropertyValues(propertyValues, propertyValuesVersion);

            // The key is derived from Name, so both sides must report the same Name for the list
            // to be found; no list leaves the items unchanged.
            var objectList =
                propertyValues.GetPropertyValueAsIclObjectList(Name + "-data");
            if (objectList == null)
            {
                return;
            }

            foreach (var item in objectList.GetChildElements())
            {
                // A null child raises PropertyValuesException; a child of another type fails the
                // cast below with InvalidCastException.
                if (item == null)
                {
                    throw new PropertyValuesException(
                        "Unexpected instance of IclDataCommand data object");
                }
                // Appends without clearing, so calling SetPropertyValues twice on one instance
                // duplicates the items.
                _items.Add((TData)item.IclObject);
            }
        }
    }
}
