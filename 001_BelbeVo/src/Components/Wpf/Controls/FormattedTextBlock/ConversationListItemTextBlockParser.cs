using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Documents;
using BelbeVo.Components.Util;

namespace BelbeVo.Components.Wpf.Controls.FormattedTextBlock
{
    /// <summary>
    /// Parser for message texts: plain Runs, with URLs and e-mail addresses turned into
    /// Hyperlinks as the options say. A click opens the link through UrlHelpers.OpenUrl.
    /// </summary>
    public class ConversationListItemTextBlockParser : IFormattedTextBlockParser
    {
        // "http://", "https://" or "www." up to the next space; trailing punctuation stays text.
        private static readonly Regex UrlRegex = new Regex(@"\b(?:https?://|www\.)[^\s<>""]*[^\s<>"".,;:!?'()\[\]{}]",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private static readonly Regex EmailRegex = new Regex(@"\b[A-Z0-9._%+-]+@[A-Z0-9.-]+\.[A-Z]{2,}\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private readonly ConversationListItemTextBlockParserOptions _options;

        public ConversationListItemTextBlockParser(ConversationListItemTextBlockParserOptions options)
        {
            _options = options;
        }

        public IEnumerable<Inline> Parse(string text)
        {
            var inlines = new List<Inline>();

            if (string.IsNullOrEmpty(text))
            {
                return inlines;
            }

            var links = new List<(int Index, int Length, string Target)>();

            if (_options.ExtractUrls)
            {
                links.AddRange(UrlRegex.Matches(text).Select(m => (m.Index, m.Length,
                    m.Value.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? "http://" + m.Value : m.Value)));
            }

            if (_options.ExtractEmails)
            {
                // An address inside a URL (a query value, for example) stays part of that URL.
                var emails = EmailRegex.Matches(text)
                    .Where(m => !links.Any(l => m.Index < l.Index + l.Length && l.Index < m.Index + m.Length))
                    .Select(m => (m.Index, m.Length, "mailto:" + m.Value))
                    .ToList();
                links.AddRange(emails);
            }

            int position = 0;
            foreach (var link in links.OrderBy(l => l.Index))
            {
                if (link.Index > position)
                {
                    inlines.Add(new Run(text.Substring(position, link.Index - position)));
                }

                var hyperlink = new Hyperlink(new Run(text.Substring(link.Index, link.Length)));
                var target = link.Target;
                hyperlink.Click += (sender, args) => UrlHelpers.OpenUrl(target);
                inlines.Add(hyperlink);
                position = link.Index + link.Length;
            }

            if (position < text.Length)
            {
                inlines.Add(new Run(text.Substring(position)));
            }

            return inlines;
        }
    }
}
