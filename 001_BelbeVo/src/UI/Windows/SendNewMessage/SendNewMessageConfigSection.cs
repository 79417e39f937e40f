using System.Xml.Linq;
using BelbeVo.Components.Config;

namespace BelbeVo.UI.Windows.SendNewMessage
{
    /// <summary>
    /// Size and layout of the send-new-message window: its placement as a nested Window element and
    /// the width of the contacts and groups pickers. A missing element falls back to the defaults.
    /// </summary>
    public class SendNewMessageConfigSection : BeldeRixConfigSectionBase
    {
        public const string SectionName = "SendNewMessage";
        public const int PickersPanelWidthDefault = 300;

        public override string Name => SectionName;
        public override int Version => 1;

        /// <summary>
        /// Starts from the placement defaults WindowConfigSection reads for missing attributes.
        /// </summary>
        public WindowConfigSection Window { get; private set; } = new WindowConfigSection(new XElement(WindowConfigSection.WindowConfigSectionName));

        public int PickersPanelWidth { get; set; } = PickersPanelWidthDefault;

        protected override XElement GetConfig()
        {
            return new XElement(Name,
                Window.GetConfigAsXElement(),
                new XElement("PickersPanelWidth", PickersPanelWidth));
        }

        protected override void SetConfig(XElement xElement)
        {
            Window = new WindowConfigSection(xElement.Element(WindowConfigSection.WindowConfigSectionName) ?? new XElement(WindowConfigSection.WindowConfigSectionName));
            PickersPanelWidth = int.Parse(xElement.Element("PickersPanelWidth")?.Value ?? PickersPanelWidthDefault.ToString());
        }
    }
}
