/*
 * Read a named query-string value as a long or a uint. Both return null when the name is missing
 * and also when the text does not parse, so callers cannot tell these two cases apart.
 */
using Microsoft.QueryStringDotNET;

namespace BelbeVo.Components.System.Notifications
{
    public static class QueryStringExtensions
    {
        public static long? GetValueAsLong(this QueryString queryString, string name)
        {
            if (!queryString.TryGetValue(name, out var value))
            {
                return null;
            }

            if (!long.TryParse(value, out var longValue))
            {
                return null;
            }

            return longValue;
        }

        public static uint? GetValueAsUint(this QueryString queryString, string name)
        {
            if (!queryString.TryGetValue(name, out var value))
            {
                return null;
            }

            // Text outside the uint range, such as "-1", fails to parse and returns null.
            if (!uint.TryParse(value, out var uintValue))
            {
                return null;
            }

            return uintValue;
        }
    }
}
