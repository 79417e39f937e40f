/*
 * Builds a short search-result snippet. The text is cut to a window around the first
 * case-insensitive match of the term, then split into runs in which every match gets highlight
 * colours. Both term and text pass through SafeNormalize before matching. The colours come from
 * the application resources BrushSearchHighlight and BrushSearchHighlightText, with yellow on
 * black as the fallback.
 */
using BelbeVo.Extensions;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace BelbeVo.Components.Wpf.Controls.FormattedTextBlock
{
    public class SnippetHighlightParser : IFormattedTextBlockParser
    {
        /// <summary>
        /// This many characters are kept on each side of the match. With no match, twice this many
        /// are kept from the start.
        /// </summary>
        private const int WindowChars = 40;

        // Resolved once on first use.
        private static Brush _cachedHighlightBrush;
        private static Brush _cachedHighlightTextBrush;

        /// <summary>
        /// ??= stores only a non-null lookup, so while the resource is missing the lookup is
        /// repeated on each access.
        /// </summary>
        private static Brush CachedSearchHighlightBrush =>
            _cachedHighlightBrush ??= Application.Current?.TryFindResource("BrushSearchHighlight") as Brush;

        private static Brush CachedSearchHighlightTextBrush =>
            _cachedHighlightTextBrush ??= Application.Current?.TryFindResource("BrushSearchHighlightText") as Brush;

        public string HighlightTerm { get; }

        public SnippetHighlightParser(string highlightTerm)
        {
            HighlightTerm = highlightTerm.SafeNormalize();
        }

        public IEnumerable<Inline> Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return Array.Empty<Inline>();
            }

            var normalized = text.SafeNormalize();
            var trimmed = TrimToWindow(normalized, HighlightTerm, WindowChars);
            return BuildHighlightInlines(trimmed, HighlightTerm);
        }

        /// <summary>
        /// Take 200 characters, a 5-character term at index 100 and a window of 40: start is 60 and
        /// end is 145, so 85 characters are kept, with an ellipsis on both sides. With no match,
        /// text longer than 80 characters is cut to 80 plus an ellipsis.
        /// </summary>
        internal static string TrimToWindow(string text, string term, int windowChars)
        {
            if (string.IsNullOrEmpty(term))
            {
                return text;
            }

            int matchIndex = text.IndexOf(term, StringComparison.OrdinalIgnoreCase);
            if (matchIndex < 0)
            {
                if (text.Length <= windowChars * 2)
                {
                    return text;
                }

                return text.Substring(0, windowChars * 2) + "…";
            }

            int start = Math.Max(0, matchIndex - windowChars);
            int end = Math.Min(text.Length, matchIndex + term.Length + windowChars);

            string snippet = text.Substring(start, end - start);

            if (start > 0)
            {
                snippet = "…" + snippet;
            }

            if (end < text.Length)
            {
                snippet += "…";
            }

            return snippet;
        }

        /// <summary>
        /// For "abcab" and the term "ab" this yields highlighted "ab", plain "c" and highlighted
        /// "ab". No trailing run is added, because the loop stops at the text length.
        /// </summary>
        internal static IEnumerable<Inline> BuildHighlightInlines(string text, string term)
        {
            var inlines = new List<Inline>();

            if (string.IsNullOrEmpty(term))
            {
                inlines.Add(new Run(text));
                return inlines;
            }

            var normalizedText = text.SafeNormalize();
            var normalizedTerm = term.SafeNormalize();

            var highlightBg = CachedSearchHighlightBrush ?? Brushes.Yellow;
            var highlightFg = CachedSearchHighlightTextBrush ?? Brushes.Black;

            int searchFrom = 0;
            // Highlighted runs keep the text's own casing, because they are cut from the text
            // rather than copied from the term.
            while (searchFrom < normalizedText.Length)
            {
                int matchStart = normalizedText.IndexOf(normalizedTerm, searchFrom, StringComparison.OrdinalIgnoreCase);
                if (matchStart < 0)
                {
                    inlines.Add(new Run(normalizedText.Substring(searchFrom)));
                    break;
                }

                if (matchStart > searchFrom)
                {
                    inlines.Add(new Run(normalizedText.Substring(searchFrom, matchStart - searchFrom)));
                }

                inlines.Add(new Run(normalizedText.Substring(matchStart, normalizedTerm.Length))
                {
                    Background = highlightBg,
                    Foreground = highlightFg
                });
                // Searching resumes after the whole match, so overlaps are not found: in "aaa" the
                // term "aa" highlights only the first two characters.
                searchFrom = matchStart + normalizedTerm.Length;
            }

            return inlines;
        }
    }
}
