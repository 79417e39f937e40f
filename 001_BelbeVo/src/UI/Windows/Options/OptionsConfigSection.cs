/*
 * Holds the user-facing options, such as language, skin, font size, notifications, message
 * sending, link extraction, spell check, search and tips, and converts them to and from a single
 * XML element. The constructor sets defaults for a new section. GetConfig writes one child element
 * per property, and SetConfig reads those children back by the same names. Booleans are stored as
 * "1" or "0", enums as their integer values, and strings as plain text.
 */
using BelbeVo.Components.Config;
using BelbeVo.Components.System;
using System.Xml.Linq;

namespace BelbeVo.UI.Windows.Options
{
    public class OptionsConfigSection : BeldeRixConfigSectionBase
    {
        /// <summary>
        /// Returned by Name, and GetConfig uses Name as the root element's tag. Changing this text
        /// changes the element that is written out.
        /// </summary>
        public const string SectionName = "Options";
        /// <summary>
        /// Used both by the constructor and by SetConfig when the element is missing, so a new
        /// section and a file without this element get the same value.
        /// </summary>
        public const int ComposeMessageMaxLinesDefault = 10;
        /// <summary>
        /// Shared by the constructor and by the SetConfig fallback in the same way as the constant
        /// above.
        /// </summary>
        public const int MaxSnippetCountDefault = 250;

        public override string Name => SectionName;
        public override int Version => 1;

        public bool DetectSystemLanguage { get; set; }
        public string SelectedLanguageCode { get; set; }
        public SkinType SelectedApplicationSkin { get; set; }
        public AppFontSize SelectedFontSize { get; set; } = AppFontSize.Large;
        public bool UseColorSpeechBubbles { get; set; }
        public MessageNotificationLevel MessagesNotificationsLevel { get; set; }
        public bool KeepNotificationsInHistory { get; set; }
        public bool ActivateTaskBarIconOnNotification { get; set; }
        public SendMessageShortcut SendMessageShortcut { get; set; }
        public int ComposeMessageMaxLines { get; set; }
        public bool IsKeepAliveEnabled { get; set; }
        public bool IsExtractUrlLinksEnabled { get; set; }
        public bool IsExtractEmailLinksEnabled { get; set; }
        public bool IsSpellCheckEnabled { get; set; }
        public string SpellCheckLanguage { get; set; }
        public bool IncludeMmsSearch { get; set; }
        public bool IncludeMetadataSearch { get; set; }
        public int MaxSnippetCount { get; set; }
        public bool IsTipsEnabled { get; set; }

        /// <summary>
        /// These values apply only until SetConfig runs, because SetConfig assigns every property,
        /// using either the stored value or its own fallback.
        /// </summary>
        public OptionsConfigSection()
        {
            DetectSystemLanguage = true;
            SelectedLanguageCode = "en";

            SelectedApplicationSkin = SkinType.Light;
            SelectedFontSize = AppFontSize.Normal;

            UseColorSpeechBubbles = false;

            MessagesNotificationsLevel = MessageNotificationLevel.NameContentAction;
            KeepNotificationsInHistory = true;
            ActivateTaskBarIconOnNotification = true;

            SendMessageShortcut = SendMessageShortcut.CtrlEnter;
            ComposeMessageMaxLines = ComposeMessageMaxLinesDefault;
            IsKeepAliveEnabled = true;

            IsExtractUrlLinksEnabled = true;
            IsExtractEmailLinksEnabled = true;

            IsSpellCheckEnabled = true;
            SpellCheckLanguage = "";

            IncludeMmsSearch = true;
            IncludeMetadataSearch = true;
            MaxSnippetCount = MaxSnippetCountDefault;

            IsTipsEnabled = true;
        }

        /// <summary>
        /// Each child element is named after its property. A true boolean becomes "1", which is the
        /// only text SetConfig reads as true, so booleans round-trip. For example, IsTipsEnabled
        /// true writes &lt;IsTipsEnabled&gt;1&lt;/IsTipsEnabled&gt;. A null SpellCheckLanguage is
        /// written as an empty element.
        /// </summary>
        protected override XElement GetConfig()
        {
            return new XElement(Name,
                new XElement("DetectSystemLanguage", DetectSystemLanguage ? "1" : "0"),
                new XElement("SelectedLanguageCode", SelectedLanguageCode),
                new XElement("SelectedApplicationSkin", (int)SelectedApplicationSkin),
                new XElement("SelectedFontSize", (int)SelectedFontSize),
                new XElement("UseColorSpeechBubbles", UseColorSpeechBubbles ? "1" : "0"),
                new XElement("MessagesNotificationsLevel", (int)MessagesNotificationsLevel),
                new XElement("KeepNotificationsInHistory", KeepNotificationsInHistory ? "1" : "0"),
                new XElement("ActivateTaskBarIconOnNotification", ActivateTaskBarIconOnNotification ? "1" : "0"),
                new XElement("SendMessageShortcut", (int)SendMessageShortcut),
                new XElement("ComposeMessageMaxLines", ComposeMessageMaxLines),
                new XElement("IsKeepAliveEnabled", IsKeepAliveEnabled ? "1" : "0"),
                new XElement("IsExtractUrlLinksEnabled", IsExtractUrlLinksEnabled ? "1" : "0"),
                new XElement("IsExtractEmailLinksEnabled", IsExtractEmailLinksEnabled ? "1" : "0"),
                new XElement("IsSpellCheckEnabled", IsSpellCheckEnabled ? "1" : "0"),
                new XElement("SpellCheckLanguage", SpellCheckLanguage ?? ""),
                new XElement("IncludeMmsSearch", IncludeMmsSearch ? "1" : "0"),
                new XElement("IncludeMetadataSearch", IncludeMetadataSearch ? "1" : "0"),
                new XElement("MaxSnippetCount", MaxSnippetCount),
                new XElement("IsTipsEnabled", IsTipsEnabled ? "1" : "0")
            );
        }


        /// <summary>
        /// Each missing element falls back to its own default, so older or partial files still
        /// load. These fallbacks differ from the constructor defaults in places: a missing
        /// UseColorSpeechBubbles reads as on, and a missing SendMessageShortcut as Enter.
        /// int.Parse throws on any present but non-numeric value, and the enum casts accept any
        /// integer without range checks.
        /// </summary>
        protected override void SetConfig(XElement xElement)
        {
            // Only the exact text "1" counts as true. Values such as "true", "0" or an empty
            // element all read as false, while a missing element reads as true.
            DetectSystemLanguage = (xElement.Element("DetectSystemLanguage")?.Value ?? "1").Equals("1");
            // The fallback covers only a missing element. An empty element yields "" rather than
            // "en".
            SelectedLanguageCode = xElement.Element("SelectedLanguageCode")?.Value ?? "en";

            // Unlike the other enum reads, this one cannot throw. Only the number 1 gives Dark,
            // while a missing element, text that is not a number, or any other number gives Light.
            // For example, "2" reads as Light.
            SelectedApplicationSkin = int.TryParse(xElement.Element("SelectedApplicationSkin")?.Value, out var skin) && skin == 1 ? SkinType.Dark : SkinType.Light;
            SelectedFontSize = (AppFontSize)int.Parse(xElement.Element("SelectedFontSize")?.Value ?? "5");
            UseColorSpeechBubbles = (xElement.Element("UseColorSpeechBubbles")?.Value ?? "1").Equals("1");

            // The fallback text comes from the enum member itself, so it matches the constructor
            // default and stays correct if the member's number changes.
            MessagesNotificationsLevel = (MessageNotificationLevel)int.Parse(xElement.Element("MessagesNotificationsLevel")?.Value ?? ((int)MessageNotificationLevel.NameContentAction).ToString());
            KeepNotificationsInHistory = (xElement.Element("KeepNotificationsInHistory")?.Value ?? "1").Equals("1");
            ActivateTaskBarIconOnNotification = (xElement.Element("ActivateTaskBarIconOnNotification")?.Value ?? "1").Equals("1");

            // A value that GetConfig wrote round-trips to the same member, because both methods
            // use the underlying integer.
            SendMessageShortcut = (SendMessageShortcut)int.Parse(xElement.Element("SendMessageShortcut")?.Value ?? ((int)SendMessageShortcut.Enter).ToString());
            // No clamp is applied, so any stored integer, including zero or a negative one, is
            // kept as it is. A stored "10" reads back as 10.
            ComposeMessageMaxLines = int.Parse(xElement.Element("ComposeMessageMaxLines")?.Value ?? ComposeMessageMaxLinesDefault.ToString());
            IsKeepAliveEnabled = (xElement.Element("IsKeepAliveEnabled")?.Value ?? "1").Equals("1");

            IsExtractUrlLinksEnabled = (xElement.Element("IsExtractUrlLinksEnabled")?.Value ?? "1").Equals("1");
            IsExtractEmailLinksEnabled = (xElement.Element("IsExtractEmailLinksEnabled")?.Value ?? "1").Equals("1");

            IsSpellCheckEnabled = (xElement.Element("IsSpellCheckEnabled")?.Value ?? "1").Equals("1");
            // The empty fallback matches both the constructor default and the empty element that
            // GetConfig writes for null.
            SpellCheckLanguage = xElement.Element("SpellCheckLanguage")?.Value ?? "";

            IncludeMmsSearch = (xElement.Element("IncludeMmsSearch")?.Value ?? "1").Equals("1");
            IncludeMetadataSearch = (xElement.Element("IncludeMetadataSearch")?.Value ?? "1").Equals("1");
            // A missing element gives 250 through MaxSnippetCountDefault. A present value is used
            // without any range check.
            MaxSnippetCount = int.Parse(xElement.Element("MaxSnippetCount")?.Value ?? MaxSnippetCountDefault.ToString());

            IsTipsEnabled = (xElement.Element("IsTipsEnabled")?.Value ?? "1").Equals("1");
        }
    }
}
