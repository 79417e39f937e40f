using System;
using System.Globalization;
using BelbeVo.Components.Data.Contacts;

namespace BelbeVo.Components.Util
{
	public static class PhoneNumberHelpers
	{
		private static PhoneNumbers.PhoneNumberUtil _phoneNumberUtils;
		public static PhoneNumbers.PhoneNumberUtil PhoneNumberUtilInstance
		{
			// Fetched on first use and then cached. No lock guards this first assignment.
			get => _phoneNumberUtils ?? (_phoneNumberUtils = PhoneNumbers.PhoneNumberUtil.GetInstance());
		}

		/// <summary>
		/// Validates if phone number is in possible format for current region.
		/// </summary>
		/// <returns>True if phone number is possible for the current region. False if otherwise.</returns>
		public static bool IsPossibleMobileNumber(string phoneNumber)
		{
			// Validate parameter
			if (string.IsNullOrWhiteSpace(phoneNumber))
				return false;
			
			try
			{
				// Numbers written without a leading "+" are interpreted for the region in the
				// Windows regional settings.
				var currentRegion = RegionInfo.CurrentRegion;
				// This is the library's possible-number check, not a full validity check. Any
				// exception ends up as false.
				return PhoneNumberUtilInstance.IsPossibleNumber(phoneNumber, currentRegion.Name);
			}
			catch (Exception)
			{
				// Swallow, as this is meant to be used for validation
			}

			return false;
		}

        /// <summary>
        /// Validates if phone numbers match exactly or by their national significant number.
        /// </summary>
        public static bool IsPhoneNumberExactOrNsnMatch(string firstPhoneNumber, string secondPhoneNumber)
        {
            // Unlike IsPossibleMobileNumber, this call is not wrapped in a try block, so library
            // exceptions reach the caller.
            var matchType = PhoneNumberUtilInstance.IsNumberMatch(firstPhoneNumber, secondPhoneNumber);
            switch (matchType)
            {
                case PhoneNumbers.PhoneNumberUtil.MatchType.EXACT_MATCH:
                    return true;
                case PhoneNumbers.PhoneNumberUtil.MatchType.NSN_MATCH: // Match, ignoring country code
                    return true;
                // A match where one national number is only a shorter form of the other does not
                // count.
                case PhoneNumbers.PhoneNumberUtil.MatchType.SHORT_NSN_MATCH:
                    return false;
                case PhoneNumbers.PhoneNumberUtil.MatchType.NO_MATCH: // No match (nsn are diff.)
                    return false;
                case PhoneNumbers.PhoneNumberUtil.MatchType.NOT_A_NUMBER: // No match (One or more is not valid phone no format)
                    return false;
            }
            // Any match type not listed above gives false.
            return false;
        }

		public static string PhoneNumberTypeToString(PhoneNumberType type, string typeCustomLabel)
		{
			switch (type)
			{
				// The caller's label is returned as given, even if it is null or empty.
				case PhoneNumberType.TypeCustom:
					return typeCustomLabel;
				case PhoneNumberType.TypeAssistant:
                case PhoneNumberType.TypeCallback:
                case PhoneNumberType.TypeCar:
                case PhoneNumberType.TypeCompanyMain:
                case PhoneNumberType.TypeFaxHome:
                case PhoneNumberType.TypeFaxWork:
                case PhoneNumberType.TypeHome:
                case PhoneNumberType.TypeIsdn:
                case PhoneNumberType.TypeMain:
                case PhoneNumberType.TypeMms:
                case PhoneNumberType.TypeMobile:
                case PhoneNumberType.TypeOther:
                case PhoneNumberType.TypeOtherFax:
                case PhoneNumberType.TypePager:
                case PhoneNumberType.TypeRadio:
                case PhoneNumberType.TypeTelex:
                case PhoneNumberType.TypeTtyTdd:
                case PhoneNumberType.TypeWork:
                case PhoneNumberType.TypeWorkMobile:
                case PhoneNumberType.TypeWorkPager:
					// Drops the "Type" prefix of the enum name, e.g. TypeWorkMobile gives
					// "WorkMobile". An enum member without a case here gives "Unknown".
					return type.ToString().Substring("Type".Length);
				case PhoneNumberType.TypeUnknown:
				default:
					return "Unknown";
			}
		}
	}
}
