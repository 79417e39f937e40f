using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace BelbeVo.Components.Config
{
	/// <summary>
	/// Reads and writes a set of <see cref="IBeldeRixConfigSection"/> instances from and to a single XML file
	/// </summary>
	public class BeldeRixConfig
	{
		private readonly string _configPath;
		private readonly IEnumerable<IBeldeRixConfigSection> _sections;

		public BeldeRixConfig(string configPath, IEnumerable<IBeldeRixConfigSection> configSections)
		{
			_configPath = configPath;
			_sections = configSections;
		}

		/// <summary>
		/// Returns null when no section has that name or when the matching section is not of type
		/// TSectionType.
		/// </summary>
		public TSectionType GetConfigSection<TSectionType>(string name) where TSectionType : class, IBeldeRixConfigSection
		{
			return _sections.FirstOrDefault(x => x.Name.Equals(name)) as TSectionType;
		}

		/// <summary>
		/// Sections whose element is absent from the file keep their current values.
		/// </summary>
		public void ReadConfig()
		{
			try
			{
				var document = XDocument.Load(_configPath);
				// An empty document leaves every section unchanged.
				if (document.Root == null)
					return;

				foreach (var section in _sections)
				{
					var sectionElement = document.Root.Element(section.Name);
					// A section that throws stops the loop, so later sections are not read; the
					// exception is then swallowed below.
					if (sectionElement != null)
						section.SetConfigFromXElement(sectionElement);
				}
			}
			catch (Exception)
			{
				// a missing or unreadable config file leaves the sections as they are
			}
		}

		/// <summary>
		/// Rebuilds the whole file from the sections, so file elements without a matching section
		/// are dropped.
		/// </summary>
		public void WriteConfig()
		{
			try
			{
				var document = new XDocument();
				var rootElement = new XElement("BeldeRixConfig");
				document.Add(rootElement);

				foreach (var section in _sections)
				{
					var sectionElement = section.GetConfigAsXElement();
					if (sectionElement != null)
						rootElement.Add(sectionElement);
				}

				// Creates the parent directory on first save; GetDirectoryName returns null for a
				// root path and an empty string for a bare file name.
				var directory = Path.GetDirectoryName(_configPath);
				if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
					Directory.CreateDirectory(directory);

				document.Save(_configPath);
			}
			catch (Exception)
			{
				// writing the config is best effort
			}
		}
	}
}
