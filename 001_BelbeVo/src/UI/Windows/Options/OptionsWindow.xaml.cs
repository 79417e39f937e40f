/*
 * Builds the options dialog's view model from the stored options config section when the window
 * loads, and resolves which spell-check languages can be offered. Spell-check languages come from
 * the input languages installed in Windows, keeping only specific cultures with a non-empty IETF
 * tag, sorted by display name. The preselected spell-check language is chosen in this order: the
 * saved tag if it is still available, then an exact match for the UI culture, then a match on its
 * two-letter prefix, and finally the first entry. The service passed to the constructor supplies
 * notification support, and the OK handler reads it back along with the view model.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using BelbeVo.Components.Service;
using BelbeVo.Components.System;
using BelbeVo.UI.Windows.Options.ViewModel;
using BelbeVo.UI.Controls;
using SystemCulture = System.Globalization;

namespace BelbeVo.UI.Windows.Options
{
    public partial class OptionsWindow
    {
        /// <summary>
        /// This field is non-null after construction. The OK handler and NotificationsSupported
        /// both read it.
        /// </summary>
        private readonly BeldeRixService _beldeRixService;

        public OptionsWindow(BeldeRixService beldeRixService)
        {
            // Throws immediately on null. Later code uses _beldeRixService without checking it.
            _beldeRixService = beldeRixService ?? throw new ArgumentNullException(nameof(beldeRixService));
            InitializeComponent();
        }

        /// <summary>
        /// The DataContext is rebuilt from config on every Loaded event, so any unsaved edits in an
        /// earlier view model are dropped.
        /// </summary>
        private void OptionsWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            var optionsConfigSection = App.BeldeRixConfig.GetConfigSection<OptionsConfigSection>(OptionsConfigSection.SectionName);

            var availableSpellCheckLanguages = GetAvailableSpellCheckLanguages();
            // An empty saved language counts as enabled. On a first run, with nothing saved, spell
            // check therefore defaults to on.
            var spellCheckEnabled = string.IsNullOrEmpty(optionsConfigSection.SpellCheckLanguage)
                                     || optionsConfigSection.IsSpellCheckEnabled;
            // Spell check is shown as off whenever Windows reports no usable input languages,
            // whatever the stored flag says.
            var spellCheckEnabledResolved = spellCheckEnabled && availableSpellCheckLanguages.Count > 0;
            var spellCheckLanguageResolved = ResolveSelectedSpellCheckLanguage(
                optionsConfigSection.SpellCheckLanguage,
                availableSpellCheckLanguages);

            DataContext = new OptionsViewModel
            {
                LanguagesAvailable = new ObservableCollection<KeyValueViewModel<string>>(
                    App.AvailableLanguages.Select(x => new KeyValueViewModel<string>
                    {
                        Key = x.Name,
                        Value = x.Value
                    })),
                SkinsAvailable = new ObservableCollection<KeyValueViewModel<SkinType>>(
                    new[]
                    {
                        new KeyValueViewModel<SkinType>
                        {
                            // Display names come from string resources, so the list follows the
                            // application's current UI language. Only Light and Dark are offered.
                            Key = Components.Wpf.Resources.StringResources.Get("Skins-LightName"),
                            Value = SkinType.Light
                        },
                        new KeyValueViewModel<SkinType>
                        {
                            Key = Components.Wpf.Resources.StringResources.Get("Skins-DarkName"),
                            Value = SkinType.Dark
                        },
                    }),
                FontSizesAvailable = new ObservableCollection<KeyValueViewModel<AppFontSize>>(
                    new[]
                    {
                        new KeyValueViewModel<AppFontSize>
                        {
                            // The four font sizes are listed in fixed order from Small to
                            // ExtraLarge.
                            Key = Components.Wpf.Resources.StringResources.Get("FontSizes-Small"),
                            Value = AppFontSize.Small
                        },
                        new KeyValueViewModel<AppFontSize>
                        {
                            Key = Components.Wpf.Resources.StringResources.Get("FontSizes-Normal"),
                            Value = AppFontSize.Normal
                        },
                        new KeyValueViewModel<AppFontSize>
                        {
                            Key = Components.Wpf.Resources.StringResources.Get("FontSizes-Large"),
                            Value = AppFontSize.Large
                        },
                        new KeyValueViewModel<AppFontSize>
                        {
                            Key = Components.Wpf.Resources.StringResources.Get("FontSizes-ExtraLarge"),
                            Value = AppFontSize.ExtraLarge
                        },
                    }),
                SpellCheckLanguagesAvailable = new ObservableCollection<KeyValueViewModel<string>>(
                    availableSpellCheckLanguages),
                DetectSystemLanguage = optionsConfigSection.DetectSystemLanguage,
                SelectedLanguageCode = optionsConfigSection.SelectedLanguageCode,
                SelectedSkin = optionsConfigSection.SelectedApplicationSkin == SkinType.Dark ? SkinType.Dark : SkinType.Light,
                SelectedFontSize = optionsConfigSection.SelectedFontSize,
                RunningLanguage = App.DetectedLanguage.Name,
                UseColorSpeechBubbles = optionsConfigSection.UseColorSpeechBubbles,

                // Notifications settings
                SelectedMessageNotificationLevel = optionsConfigSection.MessagesNotificationsLevel,
                NotificationsSupported = _beldeRixService.ToastNotificationHandler != null,
                KeepNotificationsInHistory = optionsConfigSection.KeepNotificationsInHistory,
                ActivateTaskBarIconOnNotification = optionsConfigSection.ActivateTaskBarIconOnNotification,

                SelectedSendMessageShortcut = optionsConfigSection.SendMessageShortcut,
                SelectedComposeMessageMaxLines = optionsConfigSection.ComposeMessageMaxLines,
                IsKeepAliveEnabled = optionsConfigSection.IsKeepAliveEnabled,
                IsExtractUrlLinksEnabled = optionsConfigSection.IsExtractUrlLinksEnabled,
                IsExtractEmailLinksEnabled = optionsConfigSection.IsExtractEmailLinksEnabled,
                IsSpellCheckEnabled = spellCheckEnabledResolved,

                IncludeMmsSearch = optionsConfigSection.IncludeMmsSearch,
                IncludeMetadataSearch = optionsConfigSection.IncludeMetadataSearch,
                SelectedRemoteSearchMaxSnippetCount = optionsConfigSection.MaxSnippetCount,
                SelectedSpellCheckLanguage = spellCheckLanguageResolved,
            };
        }

        /// <summary>
        ///     Gets all available spell check languages from installed Windows input languages.
        /// </summary>
        private static IReadOnlyList<KeyValueViewModel<string>> GetAvailableSpellCheckLanguages()
        {
            // Any exception from the input language manager is caught and swallowed below, so the
            // method returns whatever was collected before the failure, possibly an empty list.
            var languages = new System.Collections.Generic.List<KeyValueViewModel<string>>();

            try
            {
                // Get all installed input languages from Windows — these are BCP-47 tags (e.g. "en-US", "de-DE").
                var availableInputLanguages = System.Windows.Input.InputLanguageManager.Current.AvailableInputLanguages;
                if (availableInputLanguages != null)
                {
                    foreach (System.Globalization.CultureInfo culture in availableInputLanguages)
                    {
                        // Neutral cultures such as plain "en" are skipped, and so are cultures
                        // without an IETF tag. Only region-specific tags reach the list.
                        if (!culture.IsNeutralCulture && !string.IsNullOrEmpty(culture.IetfLanguageTag))
                        {
                            languages.Add(new KeyValueViewModel<string>
                            {
                                Key = culture.DisplayName,
                                Value = culture.IetfLanguageTag
                            });
                        }
                    }
                }
            }
            catch
            {
            }

            // Sorting is by display name, not by tag.
            return languages.OrderBy(l => l.Key).ToList();
        }

        /// <summary>
        ///     Resolves which spell check language to preselect in the ComboBox.
        /// </summary>
        private static string ResolveSelectedSpellCheckLanguage(
            string savedLanguage,
            IReadOnlyList<KeyValueViewModel<string>> availableLanguages)
        {
            // 1. If a previously saved value is in the list, keep it.
            if (!string.IsNullOrEmpty(savedLanguage) &&
                availableLanguages.Any(l => l.Value == savedLanguage))
            {
                // For example, a saved "de-DE" is returned as-is while German remains installed.
                // If it has been removed, resolution falls through to the UI culture.
                return savedLanguage;
            }

            // 2. Try the system UI language (BCP-47 tag) first.
            var systemLanguageTag = System.Globalization.CultureInfo.CurrentUICulture.IetfLanguageTag;
            // The tag comparison here is exact and case-sensitive.
            var exactMatch = availableLanguages.FirstOrDefault(l => l.Value == systemLanguageTag);
            if (exactMatch != null)
                return exactMatch.Value;

            // 3. Try matching primary language prefix (e.g. "fi" from "fi-FI").
            var twoLetter = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            // For example, with a UI culture of "en-GB" and a list of "en-US" and "fi-FI", step 2
            // finds nothing and this step returns "en-US", because it is the first entry in
            // display-name order that starts with "en".
            var primaryMatch = availableLanguages.FirstOrDefault(l =>
                l.Value.StartsWith(twoLetter, StringComparison.OrdinalIgnoreCase));
            if (primaryMatch != null)
                return primaryMatch.Value;

            // 4. Fallback to the first available language.
            return availableLanguages.FirstOrDefault()?.Value;
        }
    }
}
