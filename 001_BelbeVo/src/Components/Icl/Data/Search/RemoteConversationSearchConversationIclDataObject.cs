/*
 * Maps one remote search hit, a conversation with its matched snippets, to and from property
 * values. SetPropertyValues fills the wrapped object in place. GetPropertyValues writes the scalar
 * fields and then a nested "Snippets" list of RemoteConversationSearchSnippetIclDataObject
 * wrappers.
 */
using System;
using IntercomLib.Objects;
using IntercomLib.Objects.Data;
using BelbeVo.Components.Data.Messaging;
using BelbeVo.Components.Data.Search;

namespace BelbeVo.Components.Icl.Data.Search
{
    public class RemoteConversationSearchConversationIclDataObject : IclDataObject<RemoteConversationSearchConversation>
    {
        public const string DataNameString = "remote-conversation-search-conversation.data.valrevio";
        public override int Version => 1;
        public override int VersionMin => Version;
        public override string Name { get; } = DataNameString;

        public RemoteConversationSearchConversationIclDataObject()
        {
            this.DataObject = new RemoteConversationSearchConversation();
        }

        public RemoteConversationSearchConversationIclDataObject(RemoteConversationSearchConversation data)
        {
            this.DataObject = data;
        }

        public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
        {
            // Fallbacks when a key is absent: AndroidConversationId -1, ConversationDate 0. The
            // date stays a raw long and is not converted to a DateTime.
            this.DataObject.AndroidConversationId = propertyValues.GetPropertyValueAsLong("AndroidConversationId", -1L);
            this.DataObject.DisplayName = propertyValues.GetPropertyValueAsString("DisplayName");
            this.DataObject.Address = propertyValues.GetPropertyValueAsString("Address");
            this.DataObject.ConversationDate = propertyValues.GetPropertyValueAsLong("ConversationDate", 0L);
            var snippetProperty = propertyValues.GetPropertyValueAsIclObjectList("Snippets");
            // Snippets are optional on reading. When the key is absent, the existing Snippets
            // value is left untouched. When it is present, a new list replaces the old one.
            if (snippetProperty != null)
            {
                this.DataObject.Snippets = new global::System.Collections.Generic.List<RemoteConversationSearchSnippet>();
                foreach (var child in snippetProperty.GetChildElements())
                {
                    // Children of any other type are skipped, so the list may be shorter than the
                    // incoming child count.
                    if (child.IclObject is RemoteConversationSearchSnippetIclDataObject snippetDataObject)
                    {
                        this.DataObject.Snippets.Add(snippetDataObject.DataObject);
                    }
                }
            }
        }

        public override PropertyValueCollection GetPropertyValues()
        {
            var pvc = base.GetPropertyValues();
            pvc.AddPropertyValue("AndroidConversationId", this.DataObject.AndroidConversationId);
            pvc.AddPropertyValue("DisplayName", this.DataObject.DisplayName);
            pvc.AddPropertyValue("Address", this.DataObject.Address);
            pvc.AddPropertyValue("ConversationDate", this.DataObject.ConversationDate);
            // The list is named "Snippets" to match the key SetPropertyValues looks for.
            var snippetList = new IntercomLib.Objects.PropertyValueIclObjectList("Snippets");
            // Snippets must be non-null here, because a foreach over null throws
            // NullReferenceException.
            foreach (var snippet in this.DataObject.Snippets)
            {
                snippetList.AddIclObject(new RemoteConversationSearchSnippetIclDataObject(snippet));
            }
            pvc.AddPropertyValueIclObjectList(snippetList);
            return pvc;
        }
    }
}
