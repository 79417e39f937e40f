/*
 * Holds the options window's values for data binding, with every property setter going through
 * Set, which skips unchanged values and otherwise raises PropertyChanged under the calling
 * property's name. The language, spell-check language, skin and font size lists are settable, so a
 * caller can swap in a whole new collection and bound controls are notified. The notification
 * level, send shortcut, compose line count and snippet count lists are get-only and built once per
 * instance. The Selected* properties and the flags hold the current choices.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using BelbeVo.Components.System;
using BelbeVo.Components.Wpf;
using BelbeVo.Components.Wpf.Resources;
using BelbeVo.UI.Controls;

namespace BelbeVo.UI.Windows.Options.ViewModel
{
    /// <summary>
    /// The options window's values. OptionsWindow fills it from OptionsConfigSection on load and
    /// copies it back on OK; the choice lists the window does not fill have their defaults here.
    /// </summary>
    public class OptionsViewModel : ViewModelBase
    {
        /// <summary>
        /// These four lists have no initializer, so they stay null until assigned.
        /// </summary>
        private ObservableCollection<KeyValueViewModel<string>> _languagesAvailable;
        private ObservableCollection<KeyValueViewModel<string>> _spellCheckLanguagesAvailable;
        private ObservableCollection<KeyValueViewModel<SkinType>> _skinsAvailable;
        private ObservableCollection<KeyValueViewModel<AppFontSize>> _fontSizesAvailable;
        /// <summary>
        /// All flags start as false until assigned.
        /// </summary>
        private bool _detectSystemLanguage, _useColorSpeechBubbles, _notificationsSupported, _keepNotificationsInHistory,
            _activateTaskBarIconOnNotification, _isKeepAliveEnabled, _isExtractUrlLinksEnabled, _isExtractEmailLinksEnabled,
            _isSpellCheckEnabled, _includeMmsSearch, _includeMetadataSearch;
        /// <summary>
        /// These strings start as null.
        /// </summary>
        private string _selectedLanguageCode, _runningLanguage, _selectedSpellCheckLanguage;
        private SkinType _selectedSkin;
        private AppFontSize _selectedFontSize;
        private MessageNotificationLevel _selectedMessageNotificationLevel;
        private SendMessageShortcut _selectedSendMessageShortcut;
        /// <summary>
        /// Both counts start at 0 until assigned.
        /// </summary>
        private int _selectedComposeMessageMaxLines, _selectedRemoteSearchMaxSnippetCount;

        public ObservableCollection<KeyValueViewModel<string>> LanguagesAvailable { get => _languagesAvailable; set => Set(ref _languagesAvailable, value); }
        public ObservableCollection<KeyValueViewModel<string>> SpellCheckLanguagesAvailable { get => _spellCheckLanguagesAvailable; set => Set(ref _spellCheckLanguagesAvailable, value); }
        public ObservableCollection<KeyValueViewModel<SkinType>> SkinsAvailable { get => _skinsAvailable; set => Set(ref _skinsAvailable, value); }
        public ObservableCollection<KeyValueViewModel<AppFontSize>> FontSizesAvailable { get => _fontSizesAvailable; set => Set(ref _fontSizesAvailable, value); }

        /// <summary>
        /// Each label is looked up through StringResources.Get once, when the instance is built. A
        /// later language change does not relabel the entries of an existing instance.
        /// </summary>
        public ObservableCollection<KeyValueViewModel<MessageNotificationLevel>> MessageNotificationLevelsAvailable { get; } = new ObservableCollection<KeyValueViewModel<MessageNotificationLevel>>
        {
            new KeyValueViewModel<MessageNotificationLevel>(StringResources.Get("OptionsWindow-Notifications-Disabled"), MessageNotificationLevel.Disabled),
            new KeyValueViewModel<MessageNotificationLevel>(StringResources.Get("OptionsWindow-Notifications-NameContentAction"), MessageNotificationLevel.NameContentAction),
            new KeyValueViewModel<MessageNotificationLevel>(StringResources.Get("OptionsWindow-Notifications-NameOnly"), MessageNotificationLevel.NameOnly),
            new KeyValueViewModel<MessageNotificationLevel>(StringResources.Get("OptionsWindow-Notifications-NoContent"), MessageNotificationLevel.NoContent),
        };

        public ObservableCollection<KeyValueViewModel<SendMessageShortcut>> SendMessageShortcutsAvailable { get; } = new ObservableCollection<KeyValueViewModel<SendMessageShortcut>>
        {
            new KeyValueViewModel<SendMessageShortcut>(StringResources.Get("OptionsWindow-SendMessageShortcut-CtrlEnter"), SendMessageShortcut.CtrlEnter),
            new KeyValueViewModel<SendMessageShortcut>(StringResources.Get("OptionsWindow-SendMessageShortcut-Enter"), SendMessageShortcut.Enter),
        };

        /// <summary>
        /// The configured default is placed between the literals 5 and 15. If it equals one of the
        /// literals, the list holds that value twice.
        /// </summary>
        public ObservableCollection<int> ComposeMessageMaxLinesAvailable { get; } = new ObservableCollection<int> { 1, 2, 3, 5, OptionsConfigSection.ComposeMessageMaxLinesDefault, 15, 20 };

        /// <summary>
        /// As with the line counts, the default sits between 100 and 500 in list order. If it
        /// matches a literal, that value appears twice.
        /// </summary>
        public ObservableCollection<int> RemoteSearchMaxSnippetCountsAvailable { get; } = new ObservableCollection<int> { 50, 100, OptionsConfigSection.MaxSnippetCountDefault, 500, 1000 };

        public bool DetectSystemLanguage { get => _detectSystemLanguage; set => Set(ref _detectSystemLanguage, value); }
        public bool UseColorSpeechBubbles { get => _useColorSpeechBubbles; set => Set(ref _useColorSpeechBubbles, value); }
        public bool NotificationsSupported { get => _notificationsSupported; set => Set(ref _notificationsSupported, value); }
        public bool KeepNotificationsInHistory { get => _keepNotificationsInHistory; set => Set(ref _keepNotificationsInHistory, value); }
        public bool ActivateTaskBarIconOnNotification { get => _activateTaskBarIconOnNotification; set => Set(ref _activateTaskBarIconOnNotification, value); }
        public bool IsKeepAliveEnabled { get => _isKeepAliveEnabled; set => Set(ref _isKeepAliveEnabled, value); }
        public bool IsExtractUrlLinksEnabled { get => _isExtractUrlLinksEnabled; set => Set(ref _isExtractUrlLinksEnabled, value); }
        public bool IsExtractEmailLinksEnabled { get => _isExtractEmailLinksEnabled; set => Set(ref _isExtractEmailLinksEnabled, value); }
        public bool IsSpellCheckEnabled { get => _isSpellCheckEnabled; set => Set(ref _isSpellCheckEnabled, value); }
        public bool IncludeMmsSearch { get => _includeMmsSearch; set => Set(ref _includeMmsSearch, value); }
        public bool IncludeMetadataSearch { get => _includeMetadataSearch; set => Set(ref _includeMetadataSearch, value); }

        public string SelectedLanguageCode { get => _selectedLanguageCode; set => Set(ref _selectedLanguageCode, value); }
        public string RunningLanguage { get => _runningLanguage; set => Set(ref _runningLanguage, value); }
        public string SelectedSpellCheckLanguage { get => _selectedSpellCheckLanguage; set => Set(ref _selectedSpellCheckLanguage, value); }
        public SkinType SelectedSkin { get => _selectedSkin; set => Set(ref _selectedSkin, value); }
        public AppFontSize SelectedFontSize { get => _selectedFontSize; set => Set(ref _selectedFontSize, value); }
        public MessageNotificationLevel SelectedMessageNotificationLevel { get => _selectedMessageNotificationLevel; set => Set(ref _selectedMessageNotificationLevel, value); }
        public SendMessageShortcut SelectedSendMessageShortcut { get => _selectedSendMessageShortcut; set => Set(ref _selectedSendMessageShortcut, value); }
        public int SelectedComposeMessageMaxLines { get => _selectedComposeMessageMaxLines; set => Set(ref _selectedComposeMessageMaxLines, value); }
        public int SelectedRemoteSearchMaxSnippetCount { get => _selectedRemoteSearchMaxSnippetCount; set => Set(ref _selectedRemoteSearchMaxSnippetCount, value); }

        /// <summary>
        /// Equals(object, object) compares strings and enums by value, but collections by
        /// reference. Assigning the same collection instance raises nothing, while a new instance
        /// always notifies, even with identical items. Example: SelectedComposeMessageMaxLines 5 →
        /// 5 does nothing; 5 → 10 stores 10 and raises "SelectedComposeMessageMaxLines".
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Returning early here keeps bindings from reacting to assignments that change
            // nothing.
            if (Equals(field, value)) return;
            // The field is written before the notification, so handlers that read the property see
            // the new value.
            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
