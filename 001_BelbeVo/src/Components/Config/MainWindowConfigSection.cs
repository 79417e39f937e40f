using System.Xml.Linq;

namespace BelbeVo.Components.Config
{
	/// <summary>
	/// Main window section: holds the window placement (size, position, maximized state) as a
	/// nested <see cref="WindowConfigSection"/>.
	/// </summary>
	public class MainWindowConfigSection : BeldeRixConfigSectionBase
	{
		public const string SectionName = "MainWindow";

		public override string Name => SectionName;
		public override int Version => 1;

		/// <summary>
		/// Until a config is read, the placement keeps the defaults of an absent Window element.
		/// </summary>
		public MainWindowConfigSection()
		{
			Window = new WindowConfigSection(new XElement(WindowConfigSection.WindowConfigSectionName));
		}

		public WindowConfigSection Window { get; }

		protected override XElement GetConfig()
		{
			return new XElement(Name, Window.GetConfigAsXElement());
		}

		protected override void SetConfig(XElement xElement)
		{
			// A missing Window element keeps the current placement.
			var windowElement = xElement.Element(WindowConfigSection.WindowConfigSectionName);
			if (windowElement != null)
				Window.SetConfigFromXElement(windowElement);
		}
	}
}
