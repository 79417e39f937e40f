using System.Collections.Generic;

using System.Linq;

using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using BelbeVo.Extensions;

namespace BelbeVo.Components.Wpf.Controls.FormattedTextBlock
{
    /// <summary>
    /// Decorator parser that adds highlight formatting around term matches in text.
    /// Wraps an inner parser and processes its output.
    /// </summary>
    public class HighlightDecoratorParser : IFormattedTextBlockParser
    {
        private readonly IFormattedTextBlockParser _inner;
        /// <summary>
        /// Shared by all instances and never invalidated once found.
        /// </summary>
        private static Brush _cachedHighlightBrush;

        /// <summary>
        /// A failed lookup caches nothing, so the lookup is retried on every later access until the
        /// resource exists.
        /// </summary>
        private static Brush CachedSearchHighlightBrush
            => _cachedHighlightBrush ?? (_cachedHighlightBrush = Application.Current?.TryFindResource("BrushSearchHighlight") as Brush);

        /// <summary>
        /// The term to highlight in the formatted content.
        /// </summary>
        public string HighlightTerm { get; }

        /// <summary>
        /// Creates a highlight decorator that wraps the given inner parser.
        /// </summary>
        /// <param name="inner">The inner parser to delegate to.</param>
        /// <param name="highlightTerm">The term to highlight.</param>
        public HighlightDecoratorParser(IFormattedTextBlockParser inner, string highlightTerm)
        {
            _inner = inner;
            HighlightTerm = highlightTerm;
        }

        /// <summary>
        /// Parses the text using the inner parser, then scans inline objects for term matches
        /// and creates highlighted Run segments.
        /// </summary>
        /// <param name="text">The text content to parse.</param>
        /// <returns>An enumerable of Inline objects with highlighted matches.</returns>
        public IEnumerable<Inline> Parse(string text)
        {
            // A null result from the inner parser counts as empty. ToList enumerates the inner
            // output exactly once.
            var innerInlines = _inner.Parse(text)?.ToList() ?? new List<Inline>();

            // A null or empty term returns the inner output unchanged, with no splitting.
            if (string.IsNullOrEmpty(HighlightTerm))
            {
                return innerInlines;
            }

            var result = new List<Inline>();

            foreach (var inline in innerInlines)
            {
                // Only top-level Runs are split. Text inside a Span, Hyperlink or other container
                // is never highlighted.
                if (inline is Run run)
                {
                    result.AddRange(SplitRun(run, HighlightTerm));
                }
                else
                {
                    result.Add(inline);
                }
            }

            return result;
        }

        /// <summary>
        /// Splits a Run at highlight term boundaries and carries the run's locally set
        /// typography over to each resulting segment.
        /// </summary>
        private static IEnumerable<Inline> SplitRun(Run run, string term)
        {
            // The segments are changed in place and returned as the same instances.
            var segments = SnippetHighlightParser.BuildHighlightInlines(run.Text, term).ToList();
            var cachedHighlightBrush = CachedSearchHighlightBrush;

            foreach (var segment in segments)
            {
                if (segment is Run segmentRun)
                {
                    // Only values set directly on the original run are copied. Anything else is
                    // left for the segment to inherit from its new parent.
                    if (HasLocalTypographyValue(run, TextElement.FontFamilyProperty))
                    {
                        segmentRun.FontFamily = run.FontFamily;
                    }

                    if (HasLocalTypographyValue(run, TextElement.FontSizeProperty))
                    {
                        segmentRun.FontSize = run.FontSize;
                    }

                    // Segments using the search highlight brush keep their own foreground.
                    if (ShouldPreserveForeground(run.Foreground))
                    {
                        // A segment is exempt only if its background is the very cached highlight
                        // brush instance. If that brush was not found, every segment gets the
                        // run's foreground.
                        if (cachedHighlightBrush == null || !ReferenceEquals(segmentRun.Background, cachedHighlightBrush))
                        {
                            segmentRun.Foreground = run.Foreground;
                        }
                    }

                    if (HasLocalTypographyValue(run, TextElement.FontStyleProperty))
                    {
                        segmentRun.FontStyle = run.FontStyle;
                    }

                    if (HasLocalTypographyValue(run, TextElement.FontWeightProperty))
                    {
                        segmentRun.FontWeight = run.FontWeight;
                    }
                }
            }

            return segments;
        }

        private static bool HasLocalTypographyValue(DependencyObject element, DependencyProperty property)
        {
            // Local means set on the element itself, not through a style, template or inheritance.
            return DependencyPropertyHelper.GetValueSource(element, property).BaseValueSource == BaseValueSource.Local;
        }

        /// <summary>
        /// A missing or black foreground is not carried over to the split segments;
        /// any other foreground is.
        /// </summary>
        private static bool ShouldPreserveForeground(Brush foreground)
        {
            // Foreground here is the run's effective value, which may be inherited rather than set
            // locally.
            if (foreground == null) return false;
            if (ReferenceEquals(foreground, Brushes.Black)) return false;
            // Black also counts when it is a separate SolidColorBrush instance, not only the
            // shared Brushes.Black.
            if (foreground is SolidColorBrush solidBrush && solidBrush.Color == Colors.Black) return false;
            return true;
        }
    }
}
