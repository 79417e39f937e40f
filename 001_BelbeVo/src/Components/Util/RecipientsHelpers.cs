using System;
using System.Linq;
using System.Text.RegularExpressions;
using BelbeVo.Extensions;
using BelbeVo.UI.Windows.SendNewMessage.ViewModel;

namespace BelbeVo.Components.Util
{
	public static class RecipientsHelpers
	{
	    public static ParseRecipientsResult ParseRecipients(string recipients)
	    {
	        // Only ";" and Environment.NewLine separate entries, so a lone "\n" or a comma does
	        // not. Empty entries are dropped, and a null input throws.
	        var allRecipients = recipients
	            .Split(new[] {";", Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries);

	        var allRecipientModels =
	            new global::System.Collections.Generic.List<RecipientViewModel>();
	        var validRecipientModels =
	            new global::System.Collections.Generic.List<RecipientViewModel>();
	        var invalidRecipientModels =
	            new global::System.Collections.Generic.List<RecipientViewModel>();

	        foreach (var r in allRecipients)
	        {
	            var recipient = ParseRecipient(r);
	            if (recipient == null)
	                continue;

	            // Order and duplicates are kept. Each parsed recipient lands in the all-list and
	            // in exactly one of the other two.
	            allRecipientModels.Add(recipient);

	            // Validity is judged on the address alone, not the display name.
	            if (PhoneNumberHelpers.IsPossibleMobileNumber(recipient.Address))
	                validRecipientModels.Add(recipient);
	            else
	                invalidRecipientModels.Add(recipient);
	        }

	        return new ParseRecipientsResult(allRecipientModels, validRecipientModels, invalidRecipientModels);
	    }

        public static RecipientViewModel ParseRecipient(string recipient)
        {
            if (string.IsNullOrWhiteSpace(recipient))
                return null;

            // This matches a quoted display name (backslash escapes allowed) followed by an
            // address in angle brackets at the end. The brackets must hold at least two
            // characters, so "<5>" does not match. An unquoted name such as Ann <123> does not
            // match either; then the whole trimmed text becomes the address.
            var nameAddressPatternMatch = Regex.Match(recipient.Trim(),
                "(?:^\\s*\"((?:[^\"\\\\]|\\\\.)*)\"(?:\\s*)?)(?:<(.+[^>]+)>\\s*$)");
            if (!nameAddressPatternMatch.Success)
            {
                return new RecipientViewModel
                {
                    DisplayName = "",
                    AddressType = "",
                    Address = recipient.Trim(),
                };
            }
            else
            {
                // Only \" is unescaped in the name. Other backslash sequences stay as written.
                return new RecipientViewModel
                {
                    DisplayName = nameAddressPatternMatch.Groups[1].Value.Replace("\\\"", "\""),
                    Address = nameAddressPatternMatch.Groups[2].Value,
                    AddressType = "",
                };
            }
        }

		/// <summary>
		/// Generates a string representing initials from display name. Following initials are supported:
		///  * Two initials for recipient displayNames of exactly two words ("First Last" => "FL")
		///  * One initial for recipient displayNames with any other number of words ("First" => "F")
		///  * One initial for recipient displayNames that are phone numbers (a number starting with "+" => "+")
		///  * No initials for empty or null recipient displayName ("" => null)
		/// </summary>
		/// <param name="displayName">DisplayName set for a recipient</param>
		/// <returns>A string of initials</returns>
		public static string GenerateInitialsFromDisplayName(string displayName)
		{
			if (string.IsNullOrEmpty(displayName) || string.IsNullOrWhiteSpace(displayName))
				return null;

			try
			{
				// The name is split on single spaces, so "Ann  Lee" (two spaces) has three words
				// and gives "A".
				var words = displayName.Trim().Split(' ');

				switch (words.Length)
				{
					case 0:
						return null;
					case 2:
                        // This guard matters only if a word is empty.
                        if (words[0].Length > 0 && words[1].Length > 0)
						    return $"{words[0].Substring(0, 1).ToUpper()}{words[1].Substring(0, 1).ToUpper()}";
                        break;
				}
                // With one word or three or more, only the first word counts: "Mary Ann Lee" gives
                // "M", and "+4930..." gives "+".
                return words[0].Length > 0 ? words[0].Substring(0, 1).ToUpper() : null;
			}
			catch (Exception)
			{
			    // ignored
			}

			return null;
		}

        /// <summary>
        /// Generates a string from a string giving the same color every time (no randomization).
        /// </summary>
        /// <param name="textToGenerateFrom">String to generate unique value from</param>
        /// <returns>Hex string of the badge background color from the ColorResources</returns>
        public static string GenerateBadgeColorHexString(this string textToGenerateFrom)
        {
            // Failsafe, return no randomization if anything
            try
            {
                // Validate parameters
                if (string.IsNullOrEmpty(textToGenerateFrom))
                {
                    // Null or empty input
                    return "A0A0A0";
                }

                // Generate int from unique string char values
                var uniqueNumber = textToGenerateFrom.Sum(ch => ch);
                // The sum of the UTF-16 code units picks one of 16 keys. "AB" is 65 + 66 = 131,
                // and 131 % 16 = 3, so it uses ColorBadgeBackground3. Anagrams get the same
                // colour.
                var finalNumber = uniqueNumber % 16;

                var colorResKey = $"ColorBadgeBackground{finalNumber}";

                // A missing resource or an overflow of the checked sum on a very long string falls
                // back to grey below.
                return Wpf.Resources.ColorResources.Get(colorResKey).ToHexString();
            }
            catch (Exception)
            {
                // We've failed for some reason, return grey as default
                return "A0A0A0";
            }
        }

        /// <summary>
        /// Creates a random hex string representing one of the badge background colors
        /// </summary>
        /// <returns>Hex string of the badge background color from the ColorResources</returns>
        public static string GenerateRandomBadgeColorHexString()
        {
            // Pick one of the badge colors at random
            var finalNumber = Random.Next(0, 16);

            // Next(0, 16) excludes 16, giving the same keys 0–15 as the deterministic version.
            var colorResKey = $"ColorBadgeBackground{finalNumber}";

            return Wpf.Resources.ColorResources.Get(colorResKey).ToHexString();
        }

        /// <summary>
        /// The seed is only the current millisecond, 0–999.
        /// </summary>
        private static readonly global::System.Random Random = new Random(DateTime.Now.Millisecond);
	}
}
