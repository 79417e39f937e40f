/*
 * Turns a text string into a sequence of WPF Inline elements.
 */
using System.Collections.Generic;
using System.Windows.Documents;

namespace BelbeVo.Components.Wpf.Controls.FormattedTextBlock
{
	public interface IFormattedTextBlockParser
	{
		IEnumerable<Inline> Parse(string text);
	}
}
