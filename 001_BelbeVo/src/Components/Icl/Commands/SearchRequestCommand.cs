/*
 * Abstract base for search requests that adds a search session id to the serialized properties.
 * Execute throws, so subclasses are built and sent from here but never run here. Subclasses extend
 * the property collection by calling the base methods first.
 */
using IntercomLib.Communication;
using IntercomLib.Objects;
using IntercomLib.Objects.Commands;

namespace BelbeVo.Components.Icl.Commands
{
    public abstract class SearchRequestCommand : IclCommand
    {
        public string SearchSessionGuid { get; set; }

        public override IclCommandResult Execute(CommandExecutionContext commandExecutionContext, int commandVersion)
        {
            throw new NotExecutableOnThisPlatformException();
        }

        public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
        {
            base.SetPropertyValues(propertyValues, propertyValuesVersion);
            // Read after the base call so that every property the base restores is already set.
            SearchSessionGuid = propertyValues.GetPropertyValueAsString("SearchSessionGuid");
        }

        public override PropertyValueCollection GetPropertyValues()
        {
            var propertyValues = base.GetPropertyValues();
            propertyValues.AddPropertyValue("SearchSessionGuid", SearchSessionGuid);
            return propertyValues;
        }
    }
}
