using System.Xml.Linq;
using BelbeVo.Components.Config;

namespace BelbeVo.UI.Pages
{
    /// <summary>
    /// Layout of the messaging page: the width of the conversation list column. A missing element
    /// falls back to the default.
    /// </summary>
    public class MessagingPageConfigSection : BeldeRixConfigSectionBase
    {
        public const string SectionName = "MessagingPage";
        public const int ConversationListWidthDefault = 320;

        public override string Name => SectionName;
        public override int Version => 1;

        public int ConversationListWidth { get; set; } = ConversationListWidthDefault;

        protected override XElement GetConfig()
        {
            return new XElement(Name, new XElement("ConversationListWidth", ConversationListWidth));
        }

        protected override void SetConfig(XElement xElement)
        {
            ConversationListWidth = int.Parse(xElement.Element("ConversationListWidth")?.Value ?? ConversationListWidthDefault.ToString());
        }
    }
}
