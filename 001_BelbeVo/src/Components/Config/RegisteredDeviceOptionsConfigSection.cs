using System.Xml.Linq;
using BelbeVo.Components.Icl;

namespace BelbeVo.Components.Config
{
	/// <summary>
	/// Per-device sending options stored under the RemoteDeviceOptions element.
	/// </summary>
	public class RegisteredDeviceOptionsConfigSection : BeldeRixConfigSectionBase
	{
		public const string SectionName = "RemoteDeviceOptions";

		public override string Name => SectionName;
		public override int Version => 1;

		/// <summary>
		/// Create a basic instance of the <see cref="RegisteredDeviceOptionsConfigSection"/> with default values
		/// </summary>
		public RegisteredDeviceOptionsConfigSection()
		{
			// Defaults used when a value is missing from the XML.
			ThrottlingDelay = BeldeRixConstants.ThrottlingDelayDefaultValue;
			DefaultSimIndex = 1;
		}

		/// <summary>
		/// Create a new instance and set config values from xml data
		/// </summary>
		public RegisteredDeviceOptionsConfigSection(string configDataXml) : this()
		{
			// Parse errors throw here, and a wrong root name throws BeldeRixConfigException.
			var xml = XDocument.Parse(configDataXml);
			SetConfigFromXElement(xml.Root);
		}

		/// <summary>
		/// Create a new instance and set config values from a <see cref="RegisteredDeviceOptions"/> object instance
		/// </summary>
		public RegisteredDeviceOptionsConfigSection(RegisteredDeviceOptions registeredDeviceOptions)
		{
			// This constructor skips the defaults and copies both values from the options object.
			ThrottlingDelay = registeredDeviceOptions.ThrottlingDelay;
			DefaultSimIndex = registeredDeviceOptions.DefaultSimCardIndex;
		}

		public RegisteredDeviceOptions AsRegisteredDeviceOptions()
		{
			return new RegisteredDeviceOptions
			{
				DefaultSimCardIndex = DefaultSimIndex,
				ThrottlingDelay = ThrottlingDelay
			};
		}

		public int ThrottlingDelay { get; set; }
		public int DefaultSimIndex { get; set; }

		protected override XElement GetConfig()
		{
			return new XElement(
				Name,
				new XElement("ThrottlingDelay", ThrottlingDelay),
				new XElement("DefaultSimIndex", DefaultSimIndex)
			);
		}

		protected override void SetConfig(XElement xElement)
		{
			// A missing element keeps the current value; a non-numeric value throws and is wrapped
			// by the base class.
			ThrottlingDelay = int.Parse(xElement.Element("ThrottlingDelay")?.Value ?? ThrottlingDelay.ToString());
			DefaultSimIndex = int.Parse(xElement.Element("DefaultSimIndex")?.Value ?? DefaultSimIndex.ToString());
		}
	}
}
