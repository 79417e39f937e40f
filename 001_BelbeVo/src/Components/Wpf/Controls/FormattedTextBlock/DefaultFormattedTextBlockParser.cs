/*
 * Fallback parser and the default for FormattedTextBlock, which returns the whole text as one
 * unformatted Run.
 */
using System.Collections.Generic;
using System.Windows.Documents;

namespace BelbeVo.Components.Wpf.Controls.FormattedTextBlock
{
    public class DefaultFormattedTextBlockParser : IFormattedTextBlockParser
    {
        public IEnumerable<Inline> Parse(string text)
        {
            return new List<Inline>
            {
                new Run(text)
            };
        }
    }
}
