/*
 * Wraps a ContactPhoneItem for transfer. Its constructor rejects any other ContactItem.
 * GetPropertyValues casts DataObject back to ContactPhoneItem and writes five fields, while
 * SetPropertyValues replaces DataObject with a new item built from those fields, defaulting Type
 * to -1 and IsPrimary to false.
 */
using IntercomLib.Objects;
using IntercomLib.Objects.Data;
using BelbeVo.Components.Data.Contacts;

namespace BelbeVo.Components.Icl.Data.Contacts
{
	public class ContactPhoneItemIclDataObject : ContactItemIclDataObject
	{
		public const string DataNameString = "phone.item.contact.data.valrevio";

		public override int Version => 1;
		public override int VersionMin => 1;

		public override string Name => DataNameString;

		public ContactPhoneItemIclDataObject()
		{
		}

		public ContactPhoneItemIclDataObject(ContactItem contactItem)
			: base(contactItem)
		{
			// The base constructor has already stored the item, but a non-phone item throws before
			// the object can be used.
			if (!(contactItem is ContactPhoneItem))
			{
				throw new IclObjectException(this, "Invalid instance of contact item object (expected ContactPhoneItem).");
			}
		}

		public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
		{
			// A new item replaces DataObject, so the parameterless constructor needs no instance
			// of its own.
			DataObject = new ContactPhoneItem(propertyValues.GetPropertyValueAsString("Number"), propertyValues.GetPropertyValueAsString("NormalizedNumber"), propertyValues.GetPropertyValueAsInt("Type", -1), propertyValues.GetPropertyValueAsString("TypeCustomLabel"), propertyValues.GetPropertyValueAsBool("IsPrimary", false));
		}

		public override PropertyValueCollection GetPropertyValues()
		{
			PropertyValueCollection propertyValues = base.GetPropertyValues();
			// Relies on the constructor check or SetPropertyValues having stored a
			// ContactPhoneItem.
			ContactPhoneItem contactPhoneItem = (ContactPhoneItem)DataObject;
			propertyValues.AddPropertyValue("Number", contactPhoneItem.Number);
			propertyValues.AddPropertyValue("NormalizedNumber", contactPhoneItem.NormalizedNumber);
			propertyValues.AddPropertyValue("Type", contactPhoneItem.Type);
			propertyValues.AddPropertyValue("TypeCustomLabel", contactPhoneItem.TypeCustomLabel);
			propertyValues.AddPropertyValue("IsPrimary", contactPhoneItem.IsPrimary);
			return propertyValues;
		}
	}
}
