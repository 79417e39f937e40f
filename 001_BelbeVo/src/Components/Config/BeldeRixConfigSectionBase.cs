using System;
using System.Linq;
using System.Xml.Linq;

namespace BelbeVo.Components.Config
{
	/// <summary>
	/// Base class for all configuration sections that provides base functionality
	/// </summary>
	public abstract class BeldeRixConfigSectionBase : IBeldeRixConfigSection
	{
		public abstract string Name { get; }
		public abstract int Version { get; }

		protected abstract XElement GetConfig();
		protected abstract void SetConfig(XElement xElement);

		/// <summary>
		/// Any exception from GetConfig is rethrown as BeldeRixConfigException carrying this
		/// section.
		/// </summary>
		public XElement GetConfigAsXElement()
		{
			try
			{
				return GetConfig();
			}
			catch (Exception ex)
			{
				throw new BeldeRixConfigException($"Failed to get config section as XElement: {ex.Message}", ex, this);
			}
		}

		public void SetConfigFromXElement(XElement xElement)
		{
			// The name check runs before the try block, so its exception is thrown directly rather
			// than wrapped a second time.
			if (!xElement.Name.LocalName.Equals(Name))
				throw new BeldeRixConfigException($"Root element name ({xElement.Name.LocalName}) does not match config section name ({Name}).", this);

			try
			{
				// A partial failure inside SetConfig may leave some properties already updated.
				SetConfig(xElement);
			}
			catch (Exception ex)
			{
				throw new BeldeRixConfigException($"Failed to set config section from XElement: {ex.Message}", ex, this);
			}
		}
	}
}
