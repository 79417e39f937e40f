using System.Collections.Generic;
using BelbeVo.UI.Windows.SendNewMessage.ViewModel;

namespace BelbeVo.Components.Util
{
    /// <summary>
    /// As built by RecipientsHelpers.ParseRecipients, each entry of AllRecipients is also in
    /// exactly one of ValidRecipients and InvalidRecipients.
    /// </summary>
    public class ParseRecipientsResult
    {
        /// <summary>
        /// The sequences are stored as passed, so they stay the caller's lists.
        /// </summary>
        public ParseRecipientsResult(IEnumerable<RecipientViewModel> allRecipients, IEnumerable<RecipientViewModel> validRecipients,
            IEnumerable<RecipientViewModel> invalidRecipients)
        {
            AllRecipients = allRecipients;
            ValidRecipients = validRecipients;
            InvalidRecipients = invalidRecipients;
        }

        /// <summary>
        /// Successfully parsed as possible phone numbers
        /// </summary>
        public IEnumerable<RecipientViewModel> ValidRecipients { get; }

        /// <summary>
        /// Addresses that are not possible phone numbers.
        /// </summary>
        public IEnumerable<RecipientViewModel> InvalidRecipients { get; }

        /// <summary>
        /// All recipients, both valid and invalid
        /// </summary>
        public IEnumerable<RecipientViewModel> AllRecipients { get; }
    }
}
