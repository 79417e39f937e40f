/*
 * Holds one phone number of a contact as read-only values and offers it through the ContactItem
 * address pair, working out the type label on each read.
 */
using BelbeVo.Components.Util;

namespace BelbeVo.Components.Data.Contacts
{
    /// <summary>
    /// A contact's phone number. Type is a PhoneNumberType value; TypeCustomLabel names a custom
    /// type.
    /// </summary>
    public class ContactPhoneItem : ContactItem
    {
        public ContactPhoneItem(string number, string normalizedNumber, int type, string typeCustomLabel, bool isPrimary)
        {
            Number = number;
            NormalizedNumber = normalizedNumber;
            Type = type;
            TypeCustomLabel = typeCustomLabel;
            IsPrimary = isPrimary;
        }

        public string Number { get; }
        public string NormalizedNumber { get; }
        public int Type { get; }
        public string TypeCustomLabel { get; }
        public bool IsPrimary { get; }

        /// <summary>
        /// The raw Number is the address, not NormalizedNumber.
        /// </summary>
        public override string GetItemAddress => Number;
        /// <summary>
        /// Worked out on every read from the int Type, cast to PhoneNumberType, and the custom
        /// label; PhoneNumberHelpers chooses the text.
        /// </summary>
        public override string GetItemAddressType => PhoneNumberHelpers.PhoneNumberTypeToString((PhoneNumberType)Type, TypeCustomLabel);
    }
}
