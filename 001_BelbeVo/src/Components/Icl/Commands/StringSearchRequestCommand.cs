/*
 * Adds a search string to the session id from SearchRequestCommand. Each override calls the base
 * first, so the serialized collection holds both values.
 */
using IntercomLib.Objects;

namespace BelbeVo.Components.Icl.Commands
{
	public abstract class StringSearchRequestCommand : SearchRequestCommand
	{
		public string SearchString { get; set; }

		public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
		{
			base.SetPropertyValues(propertyValues, propertyValuesVersion);
			SearchString = propertyValues.GetPropertyValueAsString("SearchString");
		}

		public override PropertyValueCollection GetPropertyValues()
		{
			PropertyValueCollection propertyValues = base.GetPropertyValues();
			propertyValues.AddPropertyValue("SearchString", SearchString);
			return propertyValues;
		}
	}
}
