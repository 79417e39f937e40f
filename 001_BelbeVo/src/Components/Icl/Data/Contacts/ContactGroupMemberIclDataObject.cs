/*
 * Converts a ContactGroupMemberData, a link between a contact group and a contact, to and from a
 * property collection. The group travels only as its Id, and the contact as a nested
 * ContactIclDataObject. SetPropertyValues throws a PropertyValuesException or
 * PropertyValueNotFoundException when the group id is null, the ContactData entry is missing, or
 * it holds another object type.
 */
using IntercomLib.Objects;
using IntercomLib.Objects.Data;
using BelbeVo.Components.Data.Contacts;

namespace BelbeVo.Components.Icl.Data.Contacts
{
	public class ContactGroupMemberIclDataObject : IclDataObject<ContactGroupMemberData>
	{
		public const string DataNameString = "contactgroupmember.data.valrevio";

		public override int Version => 1;
		public override int VersionMin => 1;

		public override string Name => DataNameString;

		public ContactGroupMemberIclDataObject()
		{
			DataObject = new ContactGroupMemberData();
		}

		public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
		{
			DataObject.Id = propertyValues.GetPropertyValueAsLong("Id", -1L);
			// Read without a default, so a missing value returns null and is rejected below.
			long? contactGroupId = propertyValues.GetPropertyValueAsLong("ContactGroupId");
			if (!contactGroupId.HasValue)
			{
				throw new PropertyValuesException("Failed to get ContactGroupId property value (NULL).");
			}
			// Only the Id is rebuilt; every other group field keeps its ContactData default.
			DataObject.ContactGroupData = new ContactGroupData
			{
				Id = contactGroupId.Value
			};
			IclObject iclObject = propertyValues.GetPropertyValueAsIclObject("ContactData");
			if (iclObject == null)
			{
				throw new PropertyValueNotFoundException("ContactData");
			}
			// The as-cast yields null for another object type, which the check below reports.
			ContactIclDataObject contactIclDataObject = iclObject as ContactIclDataObject;
			if (contactIclDataObject == null)
			{
				throw new PropertyValuesException("Invalid IclObject: expected ContactIclDataObject.");
			}
			DataObject.ContactData = contactIclDataObject.DataObject;
		}

		public override PropertyValueCollection GetPropertyValues()
		{
			PropertyValueCollection propertyValues = base.GetPropertyValues();
			propertyValues.AddPropertyValue("Id", DataObject.Id);
			propertyValues.AddPropertyValue("ContactGroupId", DataObject.ContactGroupData.Id);
			// The contact is wrapped in a new ContactIclDataObject so it serializes itself as a
			// nested object.
			propertyValues.AddPropertyValueIclObject(new PropertyValueIclObject("ContactData", new ContactIclDataObject(DataObject.ContactData)));
			return propertyValues;
		}
	}
}
