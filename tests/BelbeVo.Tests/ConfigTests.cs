/*
 * Tests the XML-backed configuration. A BeldeRixConfig built over a set of section objects writes
 * them all into one file, and a second, freshly built set reads them back. Each test gets its own
 * file path inside a unique temp directory, and Dispose removes that directory. The tests also pin
 * down the fallbacks used when values are missing or fail to parse, and the standalone XML form of
 * the per-device options section.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BelbeVo.Components.Config;
using BelbeVo.Components.System;
using BelbeVo.UI.Pages;
using BelbeVo.UI.Windows.Options;
using BelbeVo.UI.Windows.SendNewMessage;
using Xunit;

namespace BelbeVo.Tests
{
    public class ConfigTests : IDisposable
    {
        /// <summary>
        /// The Guid in "N" format is 32 hex digits with no dashes. xUnit creates a new class
        /// instance for every test, so each test gets its own directory and config.xml path.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), "belbevo-" + Guid.NewGuid().ToString("N"), "config.xml");

        public void Dispose()
        {
            // The whole directory is deleted recursively. The existence check skips tests that
            // never created it, where Directory.Delete would throw.
            if (Directory.Exists(Path.GetDirectoryName(_path))) Directory.Delete(Path.GetDirectoryName(_path), true);
        }

        // The sections App.OnStartup registers, in one config.xml.
        private (BeldeRixConfig, OptionsConfigSection, SendNewMessageConfigSection, MessagingPageConfigSection, MainWindowConfigSection) NewConfig()
        {
            var mainWindow = new MainWindowConfigSection();
            var options = new OptionsConfigSection();
            var sendNewMessage = new SendNewMessageConfigSection();
            var messagingPage = new MessagingPageConfigSection();
            // Each call builds new, unshared section objects, so a reading config cannot see
            // values that exist only in memory on the writing side. The tuple hands the sections
            // back in a different order from the one in which the list registers them.
            return (new BeldeRixConfig(_path, new List<IBeldeRixConfigSection> { mainWindow, sendNewMessage, messagingPage, options }), options, sendNewMessage, messagingPage, mainWindow);
        }

        [Fact]
        public void SectionsWrittenToConfigXmlReadBackTheSameValues()
        {
            // One value of each kind of field is set (enum, bool, int, string and window
            // geometry), each differing from what a fresh section would hold, before the whole set
            // is written.
            var (config, options, sendNewMessage, messagingPage, mainWindow) = NewConfig();
            options.SelectedApplicationSkin = SkinType.Dark;
            options.SelectedFontSize = AppFontSize.ExtraLarge;
            options.DetectSystemLanguage = false;
            options.MessagesNotificationsLevel = MessageNotificationLevel.NameOnly;
            options.SendMessageShortcut = SendMessageShortcut.Enter;
            options.ComposeMessageMaxLines = 3;
            options.IsKeepAliveEnabled = false;
            options.SpellCheckLanguage = "de-DE";
            options.MaxSnippetCount = 50;
            sendNewMessage.Window.Width = 1000;
            sendNewMessage.Window.Maximized = true;
            sendNewMessage.PickersPanelWidth = 222;
            messagingPage.ConversationListWidth = 444;
            mainWindow.Window.Left = 100;
            mainWindow.Window.Top = 50;
            mainWindow.Window.Height = 700;
            config.WriteConfig();

            // A second, independent set proves that the values came from the file rather than from
            // shared objects.
            var (read, o, s, m, w) = NewConfig();
            read.ReadConfig();
            Assert.Equal((SkinType.Dark, AppFontSize.ExtraLarge, false, MessageNotificationLevel.NameOnly), (o.SelectedApplicationSkin, o.SelectedFontSize, o.DetectSystemLanguage, o.MessagesNotificationsLevel));
            Assert.Equal((SendMessageShortcut.Enter, 3, false, "de-DE", 50), (o.SendMessageShortcut, o.ComposeMessageMaxLines, o.IsKeepAliveEnabled, o.SpellCheckLanguage, o.MaxSnippetCount));
            Assert.Equal((1000, true, 222, 444), (s.Window.Width, s.Window.Maximized, s.PickersPanelWidth, m.ConversationListWidth));
            Assert.Equal((100, 50, 700), (w.Window.Left, w.Window.Top, w.Window.Height));
            // The lookup by section name returns the registered instance itself, not a copy.
            Assert.Same(o, read.GetConfigSection<OptionsConfigSection>("Options"));

            // A bare file name has no directory part to create and is saved beside the process.
            var bareName = Path.GetFileName(Path.GetDirectoryName(_path)) + ".xml";
            new BeldeRixConfig(bareName, new List<IBeldeRixConfigSection> { new OptionsConfigSection() }).WriteConfig();
            Assert.True(File.Exists(bareName));
            File.Delete(bareName);
        }

        [Fact]
        public void MissingOrUnknownValuesFallBackAsEachSectionSays()
        {
            // The directory is created by hand because this test writes the file directly rather
            // than through WriteConfig.
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            // Every section element is present but empty, except for a skin number outside the
            // enum.
            File.WriteAllText(_path, "<BeldeRixConfig><MainWindow /><SendNewMessage /><MessagingPage /><Options><SelectedApplicationSkin>7</SelectedApplicationSkin></Options></BeldeRixConfig>");
            var (config, o, s, m, w) = NewConfig();
            config.ReadConfig();
            // An unknown skin reads as Light; missing option elements take SetConfig's fallbacks,
            // which differ from the constructor's for speech bubbles and the send shortcut.
            Assert.Equal((SkinType.Light, AppFontSize.Normal, true, SendMessageShortcut.Enter), (o.SelectedApplicationSkin, o.SelectedFontSize, o.UseColorSpeechBubbles, o.SendMessageShortcut));
            Assert.Equal((MessageNotificationLevel.NameContentAction, OptionsConfigSection.ComposeMessageMaxLinesDefault, "en"), (o.MessagesNotificationsLevel, o.ComposeMessageMaxLines, o.SelectedLanguageCode));
            // Both window sections fall back to the same geometry: position 30,30, size 720 by
            // 550, not maximized.
            Assert.Equal((30, 30, 720, 550, false), (s.Window.Left, s.Window.Top, s.Window.Width, s.Window.Height, s.Window.Maximized));
            Assert.Equal((30, 30, 720, 550, false), (w.Window.Left, w.Window.Top, w.Window.Width, w.Window.Height, w.Window.Maximized));
            Assert.Equal((SendNewMessageConfigSection.PickersPanelWidthDefault, MessagingPageConfigSection.ConversationListWidthDefault), (s.PickersPanelWidth, m.ConversationListWidth));

            // A section that fails to parse stops the reading; sections after it keep their values.
            File.WriteAllText(_path, "<BeldeRixConfig><SendNewMessage><PickersPanelWidth>x</PickersPanelWidth></SendNewMessage><MessagingPage><ConversationListWidth>5</ConversationListWidth></MessagingPage></BeldeRixConfig>");
            // Only the MessagingPage section is kept. SendNewMessage comes before it both in the
            // file and in the registered list, so the bad width stops the read before
            // MessagingPage: it keeps its default although the file gives 5. ReadConfig returns
            // without throwing.
            var (bad, _, _, badPage, _) = NewConfig();
            bad.ReadConfig();
            Assert.Equal(MessagingPageConfigSection.ConversationListWidthDefault, badPage.ConversationListWidth);
        }

        [Fact]
        public void DeviceOptionsRoundTripAndKeepDefaultsForMissingValues()
        {
            // Device options are kept per device as an XML string, so this section round-trips
            // through its own XElement text rather than through a file.
            var written = new RegisteredDeviceOptionsConfigSection { ThrottlingDelay = 15, DefaultSimIndex = 2 };
            var read = new RegisteredDeviceOptionsConfigSection(written.GetConfigAsXElement().ToString());
            Assert.Equal((15, 2), (read.ThrottlingDelay, read.DefaultSimIndex));
            var partial = new RegisteredDeviceOptionsConfigSection("<RemoteDeviceOptions><DefaultSimIndex>3</DefaultSimIndex></RemoteDeviceOptions>");
            // The missing ThrottlingDelay keeps the value 2 that a new section holds. A root
            // element with another name is rejected with BeldeRixConfigException.
            Assert.Equal((2, 3), (partial.ThrottlingDelay, partial.DefaultSimIndex));
            Assert.Throws<BeldeRixConfigException>(() => new RegisteredDeviceOptionsConfigSection("<Other />"));
        }
    }
}
