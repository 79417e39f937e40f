using System;
using System.IO;
using BelbeVo.Components.Config;
using Xunit;

namespace BelbeVo.Tests
{
    /// <summary>
    /// The main window's size and position persist through config.xml as App registers the section.
    /// </summary>
    public class MainWindowConfigTests : IDisposable
    {
        private readonly string _path = Path.Combine(Path.GetTempPath(), "belbevo-" + Guid.NewGuid().ToString("N"), "config.xml");

        public void Dispose()
        {
            if (Directory.Exists(Path.GetDirectoryName(_path))) Directory.Delete(Path.GetDirectoryName(_path), true);
        }

        [Fact]
        public void PlacementWrittenToConfigXmlReadsBackAndDefaultsWithoutIt()
        {
            var section = new MainWindowConfigSection();
            Assert.Equal((30, 30, 720, 550, false), (section.Window.Left, section.Window.Top, section.Window.Width, section.Window.Height, section.Window.Maximized));

            section.Window.Left = 100;
            section.Window.Top = 50;
            section.Window.Width = 1024;
            section.Window.Height = 700;
            section.Window.Maximized = true;
            new BeldeRixConfig(_path, new IBeldeRixConfigSection[] { section }).WriteConfig();

            var read = new MainWindowConfigSection();
            new BeldeRixConfig(_path, new IBeldeRixConfigSection[] { read }).ReadConfig();
            Assert.Equal((100, 50, 1024, 700, true), (read.Window.Left, read.Window.Top, read.Window.Width, read.Window.Height, read.Window.Maximized));
        }
    }
}
