// Stand-in for Microsoft.QueryStringDotNET's QueryString (the package is served by no registry).
// Only the members BelbeVo's toast code calls; the toolkit's ToastArguments does the parsing and
// formatting, so ToString() round-trips through Parse().
using System.Collections;
using System.Collections.Generic;
using Microsoft.Toolkit.Uwp.Notifications;

namespace Microsoft.QueryStringDotNET
{
    public class QueryString : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly ToastArguments _arguments;

        public QueryString() : this(new ToastArguments())
        {
        }

        private QueryString(ToastArguments arguments)
        {
            _arguments = arguments;
        }

        public static QueryString Parse(string queryString) =>
            new QueryString(string.IsNullOrEmpty(queryString) ? new ToastArguments() : ToastArguments.Parse(queryString));

        public void Add(string name, string value) => _arguments.Add(name, value);

        public bool TryGetValue(string name, out string value) => _arguments.TryGetValue(name, out value);

        public override string ToString() => _arguments.ToString();

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _arguments.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
