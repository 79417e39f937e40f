using System.Xml.Linq;

namespace BelbeVo.Components.Config
{
	/// <summary>
	/// Sections that go into the belderix config file must implement this interface
	/// </summary>
	public interface IBeldeRixConfigSection
	{
		/// <summary>
		/// Name of the config section, doubles as the name of the root element in the XML
		/// </summary>
		string Name { get; }
		/// <summary>
		/// Version for backward compatibility
		/// </summary>
		int Version { get; }
		/// <summary>
		/// Convert the section to XML
		/// </summary>
		XElement GetConfigAsXElement();

		/// <summary>
		/// Set this configuration section from XML
		/// </summary>
		/// <param name="xElement">XElement with the same name as the <see cref="Name"/> property</param>
		void SetConfigFromXElement(XElement xElement);
	}
}
