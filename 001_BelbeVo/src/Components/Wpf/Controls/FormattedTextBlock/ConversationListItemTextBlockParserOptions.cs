/*
 * Plain settings holder with two flags, ExtractUrls and ExtractEmails, both false by default.
 */
namespace BelbeVo.Components.Wpf.Controls.FormattedTextBlock
{
    public class ConversationListItemTextBlockParserOptions
    {
        public bool ExtractUrls { get; set; }
        public bool ExtractEmails { get; set; }
    }
}
