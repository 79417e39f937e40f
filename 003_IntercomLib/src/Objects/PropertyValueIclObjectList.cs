/*
 * Named list of IclObjects kept in insertion order as PropertyValueIclObject wrappers.
 * GetChildElements returns a copy of the list, so later adds do not change an array already handed
 * out.
 */
using System.Collections.Generic;
using System.Linq;

namespace IntercomLib.Objects
{
    public class PropertyValueIclObjectList : PropertyValueElement
    {
        private readonly List<PropertyValueIclObject> _iclObjectList = new List<PropertyValueIclObject>();

        public PropertyValueIclObjectList(string name) : base(name)
        {
        }
        
        public int Size => _iclObjectList.Count;

        public PropertyValueIclObject[] GetChildElements()
        {
            return _iclObjectList.ToArray();
        }

        /// <summary>
        /// The wrapper is named after the object's own Name, so names may repeat, and the object
        /// must be non-null.
        /// </summary>
        public void AddIclObject(IclObject iclObject)
        {
            _iclObjectList.Add(new PropertyValueIclObject(iclObject.Name, iclObject));
        }
    }
}
