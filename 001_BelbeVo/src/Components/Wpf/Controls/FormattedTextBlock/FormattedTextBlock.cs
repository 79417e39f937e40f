/*
 * TextBlock whose content is rebuilt from the FormattedText string by a pluggable parser. Changing
 * the text, the parser, the hyperlink colour or the highlight term runs the same callback, which
 * clears Inlines and parses again from scratch. A highlight term wraps the parser for that pass
 * only. Parsed Hyperlink elements are recoloured, and the block collapses when the parser yields
 * nothing.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace BelbeVo.Components.Wpf.Controls.FormattedTextBlock
{
    public class FormattedTextBlock : TextBlock
    {
        public static readonly DependencyProperty FormattedTextProperty =
            DependencyProperty.Register(nameof(FormattedText), typeof(string), typeof(FormattedTextBlock), new PropertyMetadata(string.Empty, OnFormattedTextChanged));

        public string FormattedText
        {
            get => (string)GetValue(FormattedTextProperty);
            set => SetValue(FormattedTextProperty, value);
        }

        private static void OnFormattedTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not FormattedTextBlock formattedBlock)
            {
                return;
            }

            formattedBlock.UpdateInlines();
        }

        /// <summary>
        /// The parser instance in the metadata is a single object shared by every
        /// FormattedTextBlock that does not set its own parser.
        /// </summary>
        public static readonly DependencyProperty FormattedTextParserProperty =
            DependencyProperty.Register(nameof(FormattedTextParser), typeof(IFormattedTextBlockParser), typeof(FormattedTextBlock), new PropertyMetadata(new DefaultFormattedTextBlockParser(), OnFormattedTextChanged));

        public IFormattedTextBlockParser FormattedTextParser
        {
            get => (IFormattedTextBlockParser)GetValue(FormattedTextParserProperty);
            set => SetValue(FormattedTextParserProperty, value);
        }

        /// <summary>
        /// The default is opaque blue. An empty string leaves hyperlink foregrounds as the parser
        /// set them.
        /// </summary>
        public static readonly DependencyProperty HyperlinkColorProperty =
            DependencyProperty.Register(nameof(HyperlinkColor), typeof(string), typeof(FormattedTextBlock), new PropertyMetadata("#FF0000FF", OnFormattedTextChanged));

        public string HyperlinkColor
        {
            get => (string)GetValue(HyperlinkColorProperty);
            set => SetValue(HyperlinkColorProperty, value);
        }

        // Setting this property wraps the active parser in a HighlightDecoratorParser.
        public static readonly DependencyProperty HighlightTermProperty =
            DependencyProperty.Register(nameof(HighlightTerm), typeof(string), typeof(FormattedTextBlock),
                new PropertyMetadata(null, OnFormattedTextChanged));

        public string HighlightTerm
        {
            get => (string)GetValue(HighlightTermProperty);
            set => SetValue(HighlightTermProperty, value);
        }

        /// <summary>
        /// Inlines are cleared first, so an empty text or a null parser leaves the block with no
        /// content.
        /// </summary>
        private void UpdateInlines()
        {
            Inlines.Clear();

            if (string.IsNullOrEmpty(FormattedText) || FormattedTextParser == null)
            {
                return;
            }

            IFormattedTextBlockParser activeParser;
            // A new decorator is built on each call, so the configured parser is never replaced
            // and clearing the term restores plain parsing.
            if (!string.IsNullOrEmpty(HighlightTerm))
            {
                activeParser = new HighlightDecoratorParser(FormattedTextParser, HighlightTerm);
            }
            else
            {
                activeParser = FormattedTextParser;
            }

            // ToArray makes the sequence enumerate once. A null result counts as no inlines.
            var parsedInlines = activeParser.Parse(FormattedText)?.ToArray();
            var hasInlines = parsedInlines?.Any() ?? false;

            // A parser that returns an empty list collapses the block, so it takes no space in
            // layout.
            Visibility = hasInlines ? Visibility.Visible : Visibility.Collapsed;

            if (!hasInlines)
            {
                return;
            }

            // Hyperlinks from the parser take HyperlinkColor ("#RRGGBB" or "#AARRGGBB").
            var hyperlinkBrush = string.IsNullOrEmpty(HyperlinkColor)
                ? null
                : new SolidColorBrush((Color)ColorConverter.ConvertFromString(HyperlinkColor));

            // A colour string that ColorConverter cannot parse throws before this loop and leaves
            // Inlines empty. Otherwise one brush is shared by all hyperlinks.
            foreach (var inline in parsedInlines)
            {
                if (inline is Hyperlink hyperlink && hyperlinkBrush != null)
                {
                    hyperlink.Foreground = hyperlinkBrush;
                }

                Inlines.Add(inline);
            }
        }
    }
}
