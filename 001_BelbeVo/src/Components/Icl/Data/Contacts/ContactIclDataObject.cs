/*
 * Converts a ContactData, an id, a display name and a list of contact items, to and from a
 * property collection. The items travel as a nested object list. Each outgoing item is wrapped by
 * ContactItemIclDataObjectFactory, and an item type the factory does not know raises a
 * PropertyValuesException. On read, the list must be present but may be empty; each element is
 * cast to ContactItemIclDataObject and its item appended through AddContactItem.
 */
using IntercomLib.Objects;
using IntercomLib.Objects.Data;
using BelbeVo.Components.Data.Contacts;
using BelbeVo.Components.Icl.Data.Contacts.Factory;

namespace BelbeVo.Components.Icl.Data.Contacts
{
    public class ContactIclDataObject : IclDataObject<ContactData>
    {
        public const string DataNameString = "contact.data.valrevio";

        public override int Version => 1;
        public override int VersionMin => 1;

        public override string Name => DataNameString;

        public ContactIclDataObject()
        {
            DataObject = new ContactData();
        }

        public ContactIclDataObject(ContactData contactData)
        {
            DataObject = contactData;
        }

        public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
        {
            DataObject.Id = propertyValues.GetPropertyValueAsLong("Id", -1L);
            DataObject.DisplayName = propertyValues.GetPropertyValueAsString("DisplayName");

            // The list itself is required: a missing entry throws, while an empty list just adds
            // no items.
            PropertyValueIclObjectList contactItemList = propertyValues.GetPropertyValueAsIclObjectList("ContactItems");
            if (contactItemList == null)
            {
                throw new PropertyValueNotFoundException("ContactItems");
            }

            foreach (PropertyValueIclObject contactItemListElement in contactItemList.GetChildElements())
            {
                // A direct cast, so an element of another type throws InvalidCastException rather
                // than being skipped.
                ContactItemIclDataObject contactItemIclObject = (ContactItemIclDataObject)contactItemListElement.IclObject;
                // Items are appended to whatever the current DataObject already holds.
                DataObject.AddContactItem(contactItemIclObject.DataObject);
            }
        }

        public override PropertyValueCollection GetPropertyValues()
        {
            PropertyValueCollection propertyValues = base.GetPropertyValues();

            propertyValues.AddPropertyValue("Id", DataObject.Id);
            propertyValues.AddPropertyValue("DisplayName", DataObject.DisplayName);

            PropertyValueIclObjectList contactItemList = new PropertyValueIclObjectList("ContactItems");
            foreach (ContactItem contactItem in DataObject.ContactItems)
            {
                // Returns null for any item type other than ContactPhoneItem.
                ContactItemIclDataObject contactItemIclObject =
                    ContactItemIclDataObjectFactory.CreateContactItemIclDataObject(contactItem);
                if (contactItemIclObject == null)
                {
                    throw new PropertyValuesException($"Failed to create ContactItemIclDataObject from source ContactItem item. Source item object: {contactItem.GetType()}");
                }
                contactItemList.AddIclObject(contactItemIclObject);
            }
            propertyValues.AddPropertyValueIclObjectList(contactItemList);

            return propertyValues;
        }
    }
}
