/*
 * Saves a WPF window's position, size and maximized state as attributes of one XML element, and
 * copies those values to and from a Window. The two flags set at construction decide whether size
 * and maximized state take part at all, in both directions: with a flag off, those attributes are
 * neither written nor read, and the matching window properties are left alone.
 */
using System.Windows;
using System.Xml.Linq;

namespace BelbeVo.Components.Config
{
	public class WindowConfigSection : BeldeRixConfigSectionBase
	{
		public const string WindowConfigSectionName = "Window";
		public override string Name => WindowConfigSectionName;
		public override int Version => 1;

		public WindowConfigSection(bool supportsMaximization = true, bool supportsResize = true)
		{
			SupportsMaximization = supportsMaximization;
			SupportsResize = supportsResize;
		}

		/// <summary>
		/// The flags are set before SetConfigFromXElement runs, so they decide which attributes are
		/// read; an element with a different name throws BeldeRixConfigException.
		/// </summary>
		public WindowConfigSection(XElement xElement, bool supportsMaximization = true, bool supportsResize = true)
			: this(supportsMaximization, supportsResize)
		{
			SetConfigFromXElement(xElement);
		}

		public bool SupportsMaximization { get; }
		public bool SupportsResize { get; }

		public void ApplyConfigToWindow(Window window)
		{
			// A Left or Top of -1 is skipped, so the window keeps its own coordinate.
			if (Left != -1)
				window.Left = Left;
			if (Top != -1)
				window.Top = Top;
			if (SupportsResize)
			{
				window.Width = Width;
				window.Height = Height;
			}
			if (SupportsMaximization)
				window.WindowState = Maximized ? WindowState.Maximized : WindowState.Normal;
		}

		public void GetConfigFromWindow(Window window)
		{
			// The casts drop the fraction of the double coordinates, so 30.7 becomes 30.
			Left = (int) window.Left;
			Top = (int) window.Top;
			if (SupportsResize)
			{
				Width = (int) window.Width;
				Height = (int) window.Height;
			}
			if (SupportsMaximization)
				Maximized = window.WindowState == WindowState.Maximized;
		}

		public int Top { get; set; }
		public int Left { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
		public bool Maximized { get; set; }

		protected override XElement GetConfig()
		{
			var xElement = new XElement(
				Name,
				new XAttribute("Top", Top),
				new XAttribute("Left", Left)
			);
			if(SupportsResize)
			{
				xElement.Add(new XAttribute("Width", Width));
				xElement.Add(new XAttribute("Height", Height));
			}
			if (SupportsMaximization)
			{
				xElement.Add(new XAttribute("Maximized", Maximized ? 1 : 0));
			}
			return xElement;
		}

		protected override void SetConfig(XElement xElement)
		{
			// Missing attributes fall back to 30, 30, 720 by 550 and not maximized; a non-numeric
			// value throws, and the base class wraps that error.
			Top = int.Parse(xElement.Attribute("Top")?.Value ?? "30");
			Left = int.Parse(xElement.Attribute("Left")?.Value ?? "30");
			if(SupportsResize)
			{
				Width = int.Parse(xElement.Attribute("Width")?.Value ?? "720");
				Height = int.Parse(xElement.Attribute("Height")?.Value ?? "550");
			}
			if(SupportsMaximization)
			{
				var value = xElement.Attribute("Maximized")?.Value ?? "0";
				// Only the exact text "1", which is what GetConfig writes, counts as maximized.
				Maximized = value.Equals("1");
			}
		}
	}
}
