/*
 * Converts a CallLogData to and from a property collection for transfer between devices.
 * GetPropertyValues writes eight named fields after the base properties. SetPropertyValues reads
 * them back into the current DataObject, substituting defaults for missing values: -1 for Id,
 * Duration, Type and CachedNumberType, DateTime.MinValue for the date, and whatever
 * GetPropertyValueAsString returns for the text fields. The two enums travel as integers.
 */
using IntercomLib.Objects;
using IntercomLib.Objects.Data;
using BelbeVo.Components.Data.CallLog;
using BelbeVo.Components.Data.Contacts;

namespace BelbeVo.Components.Icl.Data.CallLog
{
	public class CallLogIclDataObject : IclDataObject<CallLogData>
	{
		public const string DataNameString = "call-log.data.valrevio";

		public override int Version => 1;
		public override int VersionMin => 1;

		public override string Name => DataNameString;

		public CallLogIclDataObject()
		{
			DataObject = new CallLogData();
		}

		/// <summary>
		/// Stores the given instance itself, so later changes to it are seen by GetPropertyValues.
		/// </summary>
		public CallLogIclDataObject(CallLogData callLogData)
		{
			DataObject = callLogData;
		}

		/// <summary>
		/// Fills the existing DataObject rather than creating a new one, so it needs the instance
		/// set by a constructor.
		/// </summary>
		public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
		{
			DataObject.Id = propertyValues.GetPropertyValueAsLong("Id", -1L);
			DataObject.Number = propertyValues.GetPropertyValueAsString("Number");
			// The file has no using for System, so the full type name is written out and global::
			// anchors the lookup at the root namespace.
			DataObject.DateTime = propertyValues.GetPropertyValueAsDateTime("DateTime", global::System.DateTime.MinValue);
			DataObject.Duration = propertyValues.GetPropertyValueAsLong("Duration", -1L);
			// A missing value becomes (CallLogType)-1; the cast does no range check.
			DataObject.Type = (CallLogType)propertyValues.GetPropertyValueAsInt("Type", -1);
			DataObject.CachedName = propertyValues.GetPropertyValueAsString("CachedName");
			DataObject.CachedNumberType = (PhoneNumberType)propertyValues.GetPropertyValueAsInt("CachedNumberType", -1);
			DataObject.CachedNumberLabel = propertyValues.GetPropertyValueAsString("CachedNumberLabel");
		}

		public override PropertyValueCollection GetPropertyValues()
		{
			PropertyValueCollection propertyValues = base.GetPropertyValues();
			propertyValues.AddPropertyValue("Id", DataObject.Id);
			propertyValues.AddPropertyValue("Number", DataObject.Number);
			propertyValues.AddPropertyValue("DateTime", DataObject.DateTime);
			propertyValues.AddPropertyValue("Duration", DataObject.Duration);
			// Enums are written as int to match the int reads in SetPropertyValues.
			propertyValues.AddPropertyValue("Type", (int)DataObject.Type);
			propertyValues.AddPropertyValue("CachedName", DataObject.CachedName);
			propertyValues.AddPropertyValue("CachedNumberType", (int)DataObject.CachedNumberType);
			propertyValues.AddPropertyValue("CachedNumberLabel", DataObject.CachedNumberLabel);
			return propertyValues;
		}
	}
}
