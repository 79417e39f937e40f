/*
 * Paints translucent rectangles behind every case-insensitive match of a term in the adorned
 * TextBox, on the adorner layer rather than in the text. OnRender finds the matches in the
 * normalized text. DrawMatchHighlight then asks the text box for character positions and merges
 * them into one rectangle per visual line. The fill is a frozen clone of the BrushSearchHighlight
 * resource at 45% opacity, with yellow as the fallback.
 */
using BelbeVo.Extensions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace BelbeVo.Components.Wpf.Controls
{
    public class SearchHighlightAdorner : Adorner
    {
        private string _highlightTerm;

        // The derived highlight brush is only rebuilt when the source brush changes.
        private Brush _cachedSourceBrush;
        private Brush _cachedHighlightBrush;

        public SearchHighlightAdorner(TextBox textBox) : base(textBox)
        {
            // Clicks and selection pass through to the text box underneath.
            IsHitTestVisible = false;
        }

        public string HighlightTerm
        {
            get => _highlightTerm;
            set
            {
                _highlightTerm = value;
                InvalidateVisual();
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            var tb = (TextBox)AdornedElement;
            var text = tb.Text.SafeNormalize();
            var term = _highlightTerm.SafeNormalize();

            if (string.IsNullOrEmpty(term) || string.IsNullOrEmpty(text))
            {
                return;
            }

            // Rebuild the highlight brush only when the source brush changed.
            var sourceBrush = Application.Current?.TryFindResource("BrushSearchHighlight") as Brush;
            // Comparing references means the clone, the opacity change and the freeze happen once
            // per distinct resource brush. Cloning leaves the shared resource unchanged.
            if (!ReferenceEquals(sourceBrush, _cachedSourceBrush))
            {
                _cachedSourceBrush = sourceBrush;
                if (sourceBrush != null)
                {
                    var clonedBrush = sourceBrush.Clone();
                    clonedBrush.Opacity = 0.45;
                    clonedBrush.Freeze();
                    _cachedHighlightBrush = clonedBrush;
                }
                else
                {
                    _cachedHighlightBrush = null;
                }
            }

            var highlightBrush = _cachedHighlightBrush ?? Brushes.Yellow;

            int searchFrom = 0;
            while (searchFrom < text.Length)
            {
                var charIndex = text.IndexOf(term, searchFrom, StringComparison.OrdinalIgnoreCase);
                if (charIndex < 0)
                {
                    break;
                }

                DrawMatchHighlight(dc, tb, highlightBrush, charIndex, charIndex + term.Length);
                // Searching skips past the whole match, so overlapping matches are not drawn
                // twice.
                searchFrom = charIndex + term.Length;
            }
        }

        /// <summary>
        /// The loop includes end because GetRectFromCharacterIndex returns a character's leading
        /// edge, and index end gives the trailing edge of the last matched character. A Top that
        /// differs by more than one unit starts a new rectangle, so a match wrapped over two lines
        /// draws two rectangles.
        /// </summary>
        private static void DrawMatchHighlight(DrawingContext dc, TextBox tb, Brush brush, int start, int end)
        {
            Rect? union = null;

            for (int i = start; i <= end; i++)
            {
                var charRect = tb.GetRectFromCharacterIndex(i);
                // Positions the text box cannot report come back empty and are skipped.
                if (charRect.IsEmpty)
                {
                    continue;
                }

                if (union is null || Math.Abs(charRect.Top - union.Value.Top) > 1.0)
                {
                    if (union is not null)
                    {
                        dc.DrawRectangle(brush, null, union.Value);
                    }

                    union = charRect;
                }
                else
                {
                    union = Rect.Union(union.Value, charRect);
                }
            }

            if (union is not null)
            {
                dc.DrawRectangle(brush, null, union.Value);
            }
        }
    }
}
