using System.Collections.Generic;
using System.Linq;
using BelbeVo.Extensions;

namespace BelbeVo.Components.Data.Messaging
{
    public static class RecipientAddressExtensions
    {
        /// <summary>
        /// Each recipient's display name, or its address when it has none, joined with ", ".
        /// </summary>
        public static string AsDisplayNameOrAddress(this IEnumerable<RecipientAddress> addresses)
        {
            return addresses.Select(x => string.IsNullOrEmpty(x.DisplayName) ? x.Address : x.DisplayName)
                .AsCommaSeparatedString();
        }

        /// <summary>
        /// The recipients' addresses joined with ", ".
        /// </summary>
        public static string AsAddressString(this IEnumerable<RecipientAddress> addresses)
        {
            return addresses.Select(x => x.Address).AsCommaSeparatedString();
        }

        /// <summary>
        /// For log lines: each recipient as "name &lt;address&gt;".
        /// </summary>
        public static string AsDebugString(this IEnumerable<RecipientAddress> addresses)
        {
            return addresses.Select(x => $"{x.DisplayName} <{x.Address}>").AsCommaSeparatedString();
        }
    }
}
