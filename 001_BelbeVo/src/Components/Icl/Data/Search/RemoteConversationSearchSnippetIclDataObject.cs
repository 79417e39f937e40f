/*
 * Converts a RemoteConversationSearchSnippet, one hit from a remote conversation search, to and
 * from a property collection. Eight fields are written after the base properties and read back
 * into the current DataObject. Missing numbers default to 0, except MessageType and
 * AndroidMessageId, which default to -1. ResultType is the only field checked on read: an integer
 * that names no SearchResultType member becomes the enum default.
 */
using System;
using BelbeVo.Components.Data.Search;
using IntercomLib.Objects;
using IntercomLib.Objects.Data;

namespace BelbeVo.Components.Icl.Data.Search
{
    public class RemoteConversationSearchSnippetIclDataObject : IclDataObject<RemoteConversationSearchSnippet>
    {
        public const string DataNameString = "remote-conversation-search-snippet.data.valrevio";

        public override int Version => 1;
        public override int VersionMin => 1;
        public override string Name => DataNameString;

        public RemoteConversationSearchSnippetIclDataObject()
        {
            DataObject = new RemoteConversationSearchSnippet();
        }

        public RemoteConversationSearchSnippetIclDataObject(RemoteConversationSearchSnippet data)
        {
            DataObject = data;
        }

        public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
        {
            // A missing index reads as 0, the same value as the first result.
            DataObject.ResultIndex = propertyValues.GetPropertyValueAsLong("ResultIndex", 0);

            // Read as an int first so it can be checked before the cast.
            int typeInt = propertyValues.GetPropertyValueAsInt("ResultType", 0);
            // For a received 99 that names no member, Enum.IsDefined returns false and the value
            // falls back to default(SearchResultType), the member with value 0.
            DataObject.ResultType = Enum.IsDefined(typeof(SearchResultType), typeInt)
                ? (SearchResultType)typeInt
                : default(SearchResultType);

            // -1 marks an absent type or id, while the two timestamps below use 0.
            DataObject.MessageType = propertyValues.GetPropertyValueAsInt("MessageType", -1);
            DataObject.AndroidMessageId = propertyValues.GetPropertyValueAsLong("AndroidMessageId", -1);
            DataObject.MessageDate = propertyValues.GetPropertyValueAsLong("MessageDate", 0);
            DataObject.SortTimestamp = propertyValues.GetPropertyValueAsLong("SortTimestamp", 0);
            DataObject.MatchedField = propertyValues.GetPropertyValueAsString("MatchedField");
            DataObject.Snippet = propertyValues.GetPropertyValueAsString("Snippet");
        }

        public override PropertyValueCollection GetPropertyValues()
        {
            var propertyValues = base.GetPropertyValues();

            propertyValues.AddPropertyValue("ResultIndex", DataObject.ResultIndex);
            // Written as an int to match the int read and range check in SetPropertyValues.
            propertyValues.AddPropertyValue("ResultType", (int)DataObject.ResultType);
            propertyValues.AddPropertyValue("MessageType", DataObject.MessageType);
            propertyValues.AddPropertyValue("AndroidMessageId", DataObject.AndroidMessageId);
            propertyValues.AddPropertyValue("MessageDate", DataObject.MessageDate);
            propertyValues.AddPropertyValue("SortTimestamp", DataObject.SortTimestamp);
            propertyValues.AddPropertyValue("MatchedField", DataObject.MatchedField);
            propertyValues.AddPropertyValue("Snippet", DataObject.Snippet);

            return propertyValues;
        }
    }
}
