/*
 * Abstract base for the wrappers of individual contact items. It defines the shared name constant
 * and stores a given ContactItem; subclasses supply the name, version and serialization.
 */
using BelbeVo.Components.Data.Contacts;
using IntercomLib.Objects.Data;

namespace BelbeVo.Components.Icl.Data.Contacts
{
	public abstract class ContactItemIclDataObject : IclDataObject<ContactItem>
	{
		public const string ContactItemDataNameString = "item.contact.data.valrevio";

		protected ContactItemIclDataObject()
		{
		}

		protected ContactItemIclDataObject(ContactItem contactItem)
		{
			DataObject = contactItem;
		}
	}
}
