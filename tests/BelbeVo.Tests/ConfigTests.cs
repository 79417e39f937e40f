using System;
using System.Collections.Generic;
using System.IO;
using BelbeVo.Components.Config;
using BelbeVo.UI.Pages;
using BelbeVo.UI.Windows.SendNewMessage;
using Xunit;

namespace BelbeVo.Tests
{
    public class ConfigTests : IDisposable
    {
        private readonly string _path = Path.Combine(Path.GetTempPath(), "belbevo-" + Guid.NewGuid().ToString("N"), "config.xml");

        public void Dispose()
        {
            if (Directory.Exists(Path.GetDirectoryName(_path))) Directory.Delete(Path.GetDirectoryName(_path), true);
        }

        // Sections App.OnStartup registers, in one config.xml.
        private (BeldeRixConfig, SendNewMessageConfigSection, MessagingPageConfigSection) NewConfig()
        {
            var sendNewMessage = new SendNewMessageConfigSection();
            var messagingPage = new MessagingPageConfigSection();
            return (new BeldeRixConfig(_path, new List<IBeldeRixConfigSection> { sendNewMessage, messagingPage }), sendNewMessage, messagingPage);
        }

        [Fact]
        public void SectionsWrittenToConfigXmlReadBackTheSameValues()
        {
            var (config, sendNewMessage, messagingPage) = NewConfig();
            sendNewMessage.Window.Width = 1000;
            sendNewMessage.Window.Maximized = true;
            sendNewMessage.PickersPanelWidth = 222;
            messagingPage.ConversationListWidth = 444;
            config.WriteConfig();

            var (read, s, m) = NewConfig();
            read.ReadConfig();
            Assert.Equal((1000, true, 222, 444), (s.Window.Width, s.Window.Maximized, s.PickersPanelWidth, m.ConversationListWidth));
            Assert.Same(m, read.GetConfigSection<MessagingPageConfigSection>(MessagingPageConfigSection.SectionName));
        }

        [Fact]
        public void MissingOrUnknownValuesFallBackAsEachSectionSays()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, "<BeldeRixConfig><SendNewMessage /><MessagingPage /></BeldeRixConfig>");
            var (config, s, m) = NewConfig();
            config.ReadConfig();
            Assert.Equal((30, 30, 720, 550, false), (s.Window.Left, s.Window.Top, s.Window.Width, s.Window.Height, s.Window.Maximized));
            Assert.Equal((SendNewMessageConfigSection.PickersPanelWidthDefault, MessagingPageConfigSection.ConversationListWidthDefault), (s.PickersPanelWidth, m.ConversationListWidth));

            // A section that fails to parse stops the reading; sections after it keep their values.
            File.WriteAllText(_path, "<BeldeRixConfig><SendNewMessage><PickersPanelWidth>x</PickersPanelWidth></SendNewMessage><MessagingPage><ConversationListWidth>5</ConversationListWidth></MessagingPage></BeldeRixConfig>");
            var (bad, _, badPage) = NewConfig();
            bad.ReadConfig();
            Assert.Equal(MessagingPageConfigSection.ConversationListWidthDefault, badPage.ConversationListWidth);
        }

        [Fact]
        public void DeviceOptionsRoundTripAndKeepDefaultsForMissingValues()
        {
            var written = new RegisteredDeviceOptionsConfigSection { ThrottlingDelay = 15, DefaultSimIndex = 2 };
            var read = new RegisteredDeviceOptionsConfigSection(written.GetConfigAsXElement().ToString());
            Assert.Equal((15, 2), (read.ThrottlingDelay, read.DefaultSimIndex));
            var partial = new RegisteredDeviceOptionsConfigSection("<RemoteDeviceOptions><DefaultSimIndex>3</DefaultSimIndex></RemoteDeviceOptions>");
            Assert.Equal((2, 3), (partial.ThrottlingDelay, partial.DefaultSimIndex));
            Assert.Throws<BeldeRixConfigException>(() => new RegisteredDeviceOptionsConfigSection("<Other />"));
        }
    }
}
