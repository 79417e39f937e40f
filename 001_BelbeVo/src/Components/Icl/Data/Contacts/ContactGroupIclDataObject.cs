/*
 * Converts a ContactGroupData to and from a property collection. Seven fields are written after
 * the base properties and read back into the instance made by the constructor. Missing values fall
 * back to -1 for Id, true for GroupVisible and 0 for both counts.
 */
using IntercomLib.Objects;
using IntercomLib.Objects.Data;
using BelbeVo.Components.Data.Contacts;

namespace BelbeVo.Components.Icl.Data.Contacts
{
	public class ContactGroupIclDataObject : IclDataObject<ContactGroupData>
	{
		public const string DataNameString = "contactgroup.data.valrevio";

		public override int Version => 1;
		public override int VersionMin => 1;

		public override string Name => DataNameString;

		public ContactGroupIclDataObject()
		{
			DataObject = new ContactGroupData();
		}

		public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
		{
			DataObject.Id = propertyValues.GetPropertyValueAsLong("Id", -1L);
			DataObject.AccountType = propertyValues.GetPropertyValueAsString("AccountType");
			DataObject.AccountName = propertyValues.GetPropertyValueAsString("AccountName");
			DataObject.Title = propertyValues.GetPropertyValueAsString("Title");
			// A missing flag counts as visible.
			DataObject.GroupVisible = propertyValues.GetPropertyValueAsBool("GroupVisible", true);
			// Missing counts read as 0, not -1 as Id does.
			DataObject.SummaryCount = propertyValues.GetPropertyValueAsInt("SummaryCount", 0);
			DataObject.SummaryWithPhonesCount = propertyValues.GetPropertyValueAsInt("SummaryWithPhonesCount", 0);
		}

		public override PropertyValueCollection GetPropertyValues()
		{
			PropertyValueCollection propertyValues = base.GetPropertyValues();
			propertyValues.AddPropertyValue("Id", DataObject.Id);
			propertyValues.AddPropertyValue("AccountType", DataObject.AccountType);
			propertyValues.AddPropertyValue("AccountName", DataObject.AccountName);
			propertyValues.AddPropertyValue("Title", DataObject.Title);
			propertyValues.AddPropertyValue("GroupVisible", DataObject.GroupVisible);
			propertyValues.AddPropertyValue("SummaryCount", DataObject.SummaryCount);
			propertyValues.AddPropertyValue("SummaryWithPhonesCount", DataObject.SummaryWithPhonesCount);
			return propertyValues;
		}
	}
}
