/*
 * Startup reads the command-line arguments to size the in-memory log buffer and set the log level,
 * then loads the configuration. From that configuration it rebuilds the application resources for
 * the chosen skin and font size, adds the shared style and string dictionaries, and settles the
 * running language. The static members (LogBuffer, BeldeRixConfig, the language values and
 * LogWindow) are shared state that later code reads, so they are only usable after OnStartup has
 * run. Exceptions on the dispatcher are logged, shown in a message box and then swallowed. On
 * exit, temporary files are removed and the configuration is written back.
 */
using System;
using LogLib;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using BelbeVo.Components.Util;
using BelbeVo.UI.Windows.Main;
using BelbeVo.UI.Windows.Options;
using BelbeVo.UI.Windows.SendNewMessage;
using BelbeVo.Components.Config;
using BelbeVo.Components.System;

namespace BelbeVo
{
    /// <summary>
    /// BeldeRix application class.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Log tag.
        /// </summary>
        private const string Tag = "App";

        /// <summary>
        /// Available languages.
        /// </summary>
        public static IEnumerable<AppNameValue<string>> AvailableLanguages = new List<AppNameValue<string>>
        {
            new AppNameValue<string> { Value = "en", Name = "English" }
        };

        /// <summary>
        /// Log window instance.
        /// </summary>
        public static LogWindow LogWindow;

        /// <summary>
        /// Shows the log window, creating it when needed.
        /// </summary>
        public static void ShowLogWindow()
        {
            // The window is created on the first call and kept, so later calls just show the same
            // instance again.
            if (LogWindow == null)
            {
                // The window receives the buffer created in OnStartup, so this must not run before
                // startup has set LogBuffer.
                LogWindow = new LogWindow(LogBuffer);
            }

            LogWindow.Show();
        }

        /// <summary>
        /// Log buffer.
        /// </summary>
        public static CircularLogBuffer LogBuffer { get; private set; }

        /// <summary>
        /// BeldeRix configuration.
        /// </summary>
        public static BeldeRixConfig BeldeRixConfig { get; private set; }

        /// <summary>
        /// Running language.
        /// </summary>
        public static AppNameValue<string> RunningLanguage { get; private set; }
        
        /// <summary>
        /// Detected language based on the system language.
        /// </summary>
        public static AppNameValue<string> DetectedLanguage { get; private set; }

        /// <summary>
        /// Event handler for dispatcher unhandled exceptions.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // The logger call is wrapped so that a failure inside logging cannot stop the user
                // from seeing the message box.
                Log.E(Tag, e.Exception);
            }
            catch
            {
                // Ignore logger exceptions.
            }

            MessageBox.Show("Exception: " + e.Exception.Message, "App Exception", MessageBoxButton.OK,
                MessageBoxImage.Exclamation);
            // Marking the exception handled keeps the application running instead of letting WPF
            // terminate it.
            e.Handled = true;

        }

        /// <summary>
        /// Applies the new resource dictionary source to the application.
        /// </summary>
        /// <param name="source"></param>
        private void ApplyResource(string source)
        {
            // The path is relative, so it resolves against the application's resources. Merged
            // dictionaries are appended, and the dictionary's own keys are copied over the
            // top-level resources, so a key already present is overwritten. A later call therefore
            // wins over an earlier one with the same key.
            var dict = new ResourceDictionary {Source = new Uri(source, UriKind.Relative)};
            foreach (ResourceDictionary d in dict.MergedDictionaries)
                Resources.MergedDictionaries.Add(d);
            foreach(object key in dict.Keys)
                Resources[key] = dict[key];
        }
        
        /// <summary>
        /// OnStartup override.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Global changes to all the controls
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof (FrameworkElement),
                new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

            // The flag match ignores case, so "-LOG-DEBUG" also turns debug logging on.
            bool logDebug = e.Args.Any((a) => a.Equals("-log-debug", StringComparison.OrdinalIgnoreCase));
            // The buffer holds 100000 entries with the debug flag and 10000 without it.
            LogBuffer = new CircularLogBuffer(logDebug ? 100000 : 10000);
            // "-log-debug" also lets debug lines, the phone's included, through to the log.
            if (logDebug)
            {
                Log.CurrentLogLevel = Log.LogLevel.Debug;
            }
            // The buffer is registered before the first Log.I call so that the startup lines are
            // captured and visible in the log window.
            Log.AddSyslogWriter(LogBuffer);
            Log.I(Tag, "BeldeRix Client starting (version: " + BeldeRixConstants.AppVersion.ToMajorMinorStepBuild() + ")");
            Log.I(Tag, "Windows version: " + Environment.OSVersion.VersionString);

            if (e.Args.Any())
            {
                Log.I(Tag, "Arguments: " + string.Join(" ", e.Args));
            }

            // Only the sections listed here are passed to the configuration, and it is stored as
            // config.xml in the local app data folder.
            BeldeRixConfig = new BeldeRixConfig(Path.Combine(BeldeRixEnvironment.GetAppLocalAppDataFolder(), "config.xml"), new List<IBeldeRixConfigSection>
            {
                new MainWindowConfigSection(),
                new SendNewMessageConfigSection(),
                new UI.Pages.MessagingPageConfigSection(),
                new OptionsConfigSection()
            });

            // The configuration has to be read before the resources are built, because the skin,
            // font size and language all come from OptionsConfigSection.
            BeldeRixConfig.ReadConfig();

            // Apply skin to the app.
            var optionsSection = BeldeRixConfig.GetConfigSection<OptionsConfigSection>(OptionsConfigSection.SectionName);
            // Both clears drop whatever App.xaml loaded, so the resource set is rebuilt from
            // scratch in the order below.
            Resources.Clear();
            Resources.MergedDictionaries.Clear();

            // Any skin value other than Dark is treated as Light.
            switch (optionsSection.SelectedApplicationSkin == SkinType.Dark ? SkinType.Dark : SkinType.Light)
            {
                case SkinType.Light:
                    ApplyResource("Resources/Styles/Colors-Light.xaml");
                    ApplyResource("Resources/Styles/Fonts.xaml");
                    break;
                case SkinType.Dark:
                    ApplyResource("Resources/Styles/Colors-Dark.xaml");
                    ApplyResource("Resources/Styles/Fonts.xaml");
                    break;
            }

            // Apply font size
            switch (optionsSection.SelectedFontSize)
            {
                case AppFontSize.Small:
                    ApplyResource("Resources/Styles/FontSizes-small.xaml");
                    break;
                case AppFontSize.Normal:
                    ApplyResource("Resources/Styles/FontSizes-normal.xaml");
                    break;
                case AppFontSize.Large:
                    ApplyResource("Resources/Styles/FontSizes-large.xaml");
                    break;
                case AppFontSize.ExtraLarge:
                    ApplyResource("Resources/Styles/FontSizes-xlarge.xaml");
                    break;
                // An unrecognised font size falls back to the normal sizes.
                default:
                    ApplyResource("Resources/Styles/FontSizes-normal.xaml");
                    break;
            }
            
            ApplyResource("Resources/Styles/Colors-Badges.xaml");
            ApplyResource("Resources/Styles/Brushes.xaml");
            ApplyResource("Resources/Styles/Buttons.xaml");
            ApplyResource("Resources/Styles/Texts.xaml");
            ApplyResource("Resources/Styles/Windows.xaml");
            ApplyResource("Resources/Styles/Buttons.xaml");
            ApplyResource("Resources/Styles/Controls.xaml");

            // Apply localizations to the app.
            ApplyResource("Resources/Strings/Strings.xaml");

            // The installed UI culture's two-letter code is compared without case against
            // AvailableLanguages. With only "en" listed, a German system finds no match and falls
            // back to English.
            var detectedValue = AvailableLanguages.FirstOrDefault((x) => x.Value.Equals(CultureInfo.InstalledUICulture.TwoLetterISOLanguageName, StringComparison.InvariantCultureIgnoreCase));

            if (detectedValue == null)
                detectedValue = AvailableLanguages.First((x) => x.Value.Equals("en", StringComparison.InvariantCultureIgnoreCase));

            DetectedLanguage = detectedValue;

            // When detection is off, the stored language code is used, and a code missing from
            // AvailableLanguages falls back to "en".
            RunningLanguage = optionsSection.DetectSystemLanguage ?
                DetectedLanguage :
                AvailableLanguages.FirstOrDefault((x) => x.Value.Equals(optionsSection.SelectedLanguageCode, StringComparison.InvariantCultureIgnoreCase))
                ?? AvailableLanguages.First((x) => x.Value.Equals("en", StringComparison.InvariantCultureIgnoreCase));
            
            // The Czech dictionary is applied after Strings.xaml, so its keys overwrite the base
            // strings. Any other language is reset to the English entry.
            if (RunningLanguage.Value == "cs")
            {
                ApplyResource("Resources/Strings/Strings-cs.xaml");
            }
            else
            {
                // This is mostly for cs->en switching.
                RunningLanguage = AvailableLanguages.First((x) => x.Value.Equals("en"));
            }
        }

        /// <summary>
        /// Called when application exits.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnExit(ExitEventArgs e)
        {
            // Temp files are cleaned up before the configuration is saved. The null-conditional
            // call skips saving when startup never created the configuration.
            Log.I(Tag, "BeldeRix Client exiting");

            // Remove temporary files.
            TempDirectoryHelper.TempDirectoryCleanUp();

            // Save application configuration.
            BeldeRixConfig?.WriteConfig();
        }
    }
}
