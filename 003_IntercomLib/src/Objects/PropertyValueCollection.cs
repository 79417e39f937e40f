/*
 * A named node that holds child property values in a dictionary keyed by each child's name, so
 * property sets can nest. Each Add method wraps a value in the matching element type and inserts
 * it, throwing on a repeated name; null strings and empty nullable numbers are skipped instead.
 * Each getter looks up a name and casts the element with as. It returns null, or the caller's
 * default, when the name is absent or the element is of another type. Text conversion is left to
 * PropertyValuePrimitive, which throws PropertyValuesException when the text does not parse.
 */
using System.Collections.Generic;
using System.Linq;
using IntercomLib.Threading;

namespace IntercomLib.Objects
{
    public class PropertyValueCollection : PropertyValueElement
    {
        /// <summary>
        /// Keys use the default ordinal, case-sensitive string comparison, so "Name" and "name" are
        /// separate properties. Dictionary.Add rejects a second entry with the same key with
        /// ArgumentException and a null key with ArgumentNullException.
        /// </summary>
        private readonly Dictionary<string, PropertyValueElement> _collection =
            new Dictionary<string, PropertyValueElement>();

        public PropertyValueCollection(string name) : base(name)
        {
        }
        
        /// <summary>
        /// Counts direct children only; entries inside nested collections or object lists are not
        /// included.
        /// </summary>
        public int Size => _collection.Count;

        /// <summary>
        /// Private helper that returns null both when the name is missing and when its element is
        /// binary, a collection or an object. Each typed getter therefore treats a wrong kind of
        /// element like an absent property.
        /// </summary>
        PropertyValuePrimitive GetPropertyValuePrimitive(string propertyName)
        {
            return _collection.ContainsKey(propertyName) ? _collection[propertyName] as PropertyValuePrimitive : null;
        }

        PropertyValueBinary GetPropertyValueBinary(string propertyName)
        {
            return _collection.ContainsKey(propertyName) ? _collection[propertyName] as PropertyValueBinary : null;
        }

        public PropertyValueCollection GetPropertyValueCollection(string propertyName)
        {
            return _collection.ContainsKey(propertyName) ? _collection[propertyName] as PropertyValueCollection : null;
        }

        /// <summary>
        /// Returns null when the property is missing, is not an object element, or wraps a null
        /// object. An object of another type is not treated as missing: it throws
        /// PropertyValuesException naming both types.
        /// </summary>
        public TIclObjectType GetPropertyValueAsIclObject<TIclObjectType>(string propertyName) where TIclObjectType : IclObject
        {
            var iclObject = GetPropertyValueAsIclObject(propertyName);

            if (iclObject == null) return null;

            var castedIclObject = iclObject as TIclObjectType;

            if (castedIclObject == null)
            {
                throw new PropertyValuesException(string.Format("Failed to cast icl object {0} of property {1} to type {2}", 
                    iclObject.GetType(), propertyName, typeof(TIclObjectType)));
            }

            return castedIclObject;
        }
        
        public IclObject GetPropertyValueAsIclObject(string propertyName)
        {
            var propertyValueIclObject =
                _collection.ContainsKey(propertyName) ? _collection[propertyName] as PropertyValueIclObject : null;

            return propertyValueIclObject?.IclObject;
        }


        public PropertyValueIclObjectList GetPropertyValueAsIclObjectList(string propertyName)
        {
            return _collection.ContainsKey(propertyName) ? _collection[propertyName] as PropertyValueIclObjectList : null;
        }

        public string GetPropertyValueAsString(string propertyName)
        {
            return GetPropertyValuePrimitive(propertyName)?.GetValueAsString();
        }

        public int? GetPropertyValueAsInt(string propertyName)
        {
            return GetPropertyValuePrimitive(propertyName)?.GetValueAsInt();
        }

        /// <summary>
        /// The default covers only a missing or non-primitive property. A primitive whose text is
        /// not an int, such as one stored as the string "abc", still throws
        /// PropertyValuesException.
        /// </summary>
        public int GetPropertyValueAsInt(string propertyName, int defaultValue)
        {
            return GetPropertyValuePrimitive(propertyName)?.GetValueAsInt() ?? defaultValue;
        }

        public long? GetPropertyValueAsLong(string propertyName)
        {
            return GetPropertyValuePrimitive(propertyName)?.GetValueAsLong();
        }
        
        public double GetPropertyValueAsDouble(string propertyName, double defaultValue)
        {
            return GetPropertyValuePrimitive(propertyName)?.GetValueAsDouble() ?? defaultValue;
        }
        
        public double? GetPropertyValueAsDouble(string propertyName)
        {
            return GetPropertyValuePrimitive(propertyName)?.GetValueAsDouble();
        }
        
        public long GetPropertyValueAsLong(string propertyName, long defaultValue)
        {
            return GetPropertyValuePrimitive(propertyName)?.GetValueAsLong() ?? defaultValue;
        }

        /// <summary>
        /// The default is used only when the property is missing or not primitive. A present
        /// primitive whose text is not exactly "1", for example the string "true", reads as false.
        /// </summary>
        public bool GetPropertyValueAsBool(string propertyName, bool defaultValue)
        {
            return GetPropertyValuePrimitive(propertyName)?.GetValueAsBool() ?? defaultValue;
        }

        public System.DateTime GetPropertyValueAsDateTime(string propertyName, System.DateTime defaultValue)
        {
            return GetPropertyValuePrimitive(propertyName)?.GetValueAsDateTime() ?? defaultValue;
        }

        public string[] GetPropertyValueAsStringArray(string propertyName)
        {
            return GetPropertyValuePrimitive(propertyName)?.GetValueAsStringArray();
        }

        public byte[] GetPropertyValueAsByteArray(string propertyName)
        {
            return GetPropertyValueBinary(propertyName)?.GetValueAsByteArray();
        }

        /// <summary>
        /// Returns a new array of the direct children, so later adds do not change it. The order is
        /// whatever the dictionary enumerates, which the Dictionary type does not define.
        /// </summary>
        public PropertyValueElement[] GetChildElements()
        {
            return _collection.Values.ToArray();
        }
        
        public void AddPropertyValueCollection(PropertyValueCollection propertyValueCollection)
        {
            _collection.Add(propertyValueCollection.Name, propertyValueCollection);
        }
        
        public void AddPropertyValueIclObjectList(PropertyValueIclObjectList propertyValueIclObjectList)
        {
            _collection.Add(propertyValueIclObjectList.Name, propertyValueIclObjectList);
        }
        
        public void AddPropertyValueIclObject(PropertyValueIclObject propertyValueIclObject)
        {
            _collection.Add(propertyValueIclObject.Name, propertyValueIclObject);
        }

        public void AddPropertyValue(string propertyName, string propertyValue)
        {
            // Nothing is stored for null, so a later GetPropertyValueAsString returns null exactly
            // as for a name that was never added.
            if (propertyValue == null) return;
            _collection.Add(propertyName, new PropertyValuePrimitive(propertyName, propertyValue));
        }
        
        public void AddPropertyValue(string propertyName, int propertyValue)
        {
            _collection.Add(propertyName, new PropertyValuePrimitive(propertyName, propertyValue));
        }
        
        public void AddPropertyValue(string propertyName, long? propertyValue)
        {
            if (!propertyValue.HasValue) return;
            _collection.Add(propertyName, new PropertyValuePrimitive(propertyName, propertyValue.Value));
        }
        
        public void AddPropertyValue(string propertyName, double? propertyValue)
        {
            if (!propertyValue.HasValue) return;
            _collection.Add(propertyName, new PropertyValuePrimitive(propertyName, propertyValue.Value));
        }
        
        public void AddPropertyValue(string propertyName, bool propertyValue)
        {
            _collection.Add(propertyName, new PropertyValuePrimitive(propertyName, propertyValue));
        }
        
        public void AddPropertyValue(string propertyName, System.DateTime propertyValue)
        {
            _collection.Add(propertyName, new PropertyValuePrimitive(propertyName, propertyValue));
        }
        
        /// <summary>
        /// The primitive constructor rejects any item containing CRLF with PropertyValuesException
        /// before the entry is added, leaving the collection unchanged.
        /// </summary>
        public void AddPropertyValue(string propertyName, string[] propertyValues)
        {
            _collection.Add(propertyName, new PropertyValuePrimitive(propertyName, propertyValues));
        }

        /// <summary>
        /// Stored as a binary element, which only GetPropertyValueAsByteArray reads; the string and
        /// number getters return null for it.
        /// </summary>
        public void AddPropertyValue(string propertyName, byte[] propertyValue)
        {
            _collection.Add(propertyName, new PropertyValueBinary(propertyName, propertyValue));
        }
        
        public void AddPropertyValue(string propertyName, IclObject iclObject)
        {
            _collection.Add(propertyName, new PropertyValueIclObject(propertyName, iclObject));
        }

        /// <summary>
        /// Each object is wrapped under its own Name, while the list itself is keyed by
        /// propertyName. The list is inserted only after the loop, so a failure while enumerating
        /// leaves this collection unchanged, and a duplicate propertyName is caught only at that
        /// point.
        /// </summary>
        public void AddPropertyValue(string propertyName, IEnumerable<IclObject> iclObjects)
        {
            var propertyValueList = new PropertyValueIclObjectList(propertyName);

            foreach (var iclObject in iclObjects)
            {
                propertyValueList.AddIclObject(iclObject);
            }
            
            AddPropertyValueIclObjectList(propertyValueList);
        }
    }
}
