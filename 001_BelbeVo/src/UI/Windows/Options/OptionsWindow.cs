/*
 * Copies the edited options from the dialog's view model into the shared options config section
 * and closes the dialog when OK is pressed. The old language, skin, font size and speech-bubble
 * values are read first, so that after copying the method can tell whether a setting that needs a
 * restart has changed. Notification settings are also pushed to the running service and its toast
 * handler, but only when notifications are supported. If a restart-relevant value changed and the
 * user agrees, the config is written out, a new copy of the running executable is started and the
 * application is shut down. In every case the section is then handed to the service's
 * UpdateOptionsConfig.
 */
using System;
using System.Windows;
using BelbeVo.Components.Wpf.Resources;
using BelbeVo.UI.Windows.Options.ViewModel;

namespace BelbeVo.UI.Windows.Options
{
    public partial class OptionsWindow
    {
        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The window's DataContext is set to an OptionsViewModel when the window loads, so the
            // cast depends on that having run first.
            var viewModel = (OptionsViewModel) DataContext;

            var optionsConfigSection = App.BeldeRixConfig.GetConfigSection<OptionsConfigSection>(OptionsConfigSection.SectionName);

            // These four values must be read before the assignments below overwrite them, because
            // the restart check compares against them.
            var oldLanguageCode = optionsConfigSection.SelectedLanguageCode;
            var oldSkin = optionsConfigSection.SelectedApplicationSkin;
            var oldFontSize = optionsConfigSection.SelectedFontSize;
            var oldUseColorSpeechBubbles = optionsConfigSection.UseColorSpeechBubbles;

            optionsConfigSection.DetectSystemLanguage = viewModel.DetectSystemLanguage;
            // A null language code leaves the stored code unchanged, so clearing the selection
            // never wipes the saved language.
            if (viewModel.SelectedLanguageCode != null)
            {
                optionsConfigSection.SelectedLanguageCode = viewModel.SelectedLanguageCode;
            }
            optionsConfigSection.SelectedApplicationSkin = viewModel.SelectedSkin;
            optionsConfigSection.SelectedFontSize = viewModel.SelectedFontSize;
            optionsConfigSection.UseColorSpeechBubbles = viewModel.UseColorSpeechBubbles;
            optionsConfigSection.SendMessageShortcut = viewModel.SelectedSendMessageShortcut;
            optionsConfigSection.ComposeMessageMaxLines = viewModel.SelectedComposeMessageMaxLines;
            optionsConfigSection.IsKeepAliveEnabled = viewModel.IsKeepAliveEnabled;
            optionsConfigSection.IsExtractUrlLinksEnabled = viewModel.IsExtractUrlLinksEnabled;
            optionsConfigSection.IsExtractEmailLinksEnabled = viewModel.IsExtractEmailLinksEnabled;
            optionsConfigSection.IsSpellCheckEnabled = viewModel.IsSpellCheckEnabled;
            // A null spell-check language is stored as an empty string. The load code treats an
            // empty stored language as "spell check on".
            optionsConfigSection.SpellCheckLanguage = viewModel.SelectedSpellCheckLanguage ?? "";

            optionsConfigSection.IncludeMmsSearch = viewModel.IncludeMmsSearch;
            optionsConfigSection.IncludeMetadataSearch = viewModel.IncludeMetadataSearch;
            optionsConfigSection.MaxSnippetCount = viewModel.SelectedRemoteSearchMaxSnippetCount;

            // When no toast handler exists, the notification fields in the config keep their
            // previous values.
            if (viewModel.NotificationsSupported)
            {
                // Notifications settings
                optionsConfigSection.KeepNotificationsInHistory = viewModel.KeepNotificationsInHistory;
                optionsConfigSection.ActivateTaskBarIconOnNotification =
                    viewModel.ActivateTaskBarIconOnNotification;
                optionsConfigSection.MessagesNotificationsLevel = viewModel.SelectedMessageNotificationLevel;

                if (_beldeRixService != null)
                {
                    _beldeRixService.MessageNotificationLevel = viewModel.SelectedMessageNotificationLevel;

                    var toastNotificationHandler = _beldeRixService.ToastNotificationHandler;
                    if (toastNotificationHandler != null)
                    {
                        // Keeping history uses the application-wide maximum, and turning it off
                        // sets the limit to 0.
                        toastNotificationHandler.SetMaxHistoryCount(
                            viewModel.KeepNotificationsInHistory
                                ? BeldeRixConstants.MaxNotificationsInHistory
                                : 0);
                        toastNotificationHandler.TaskBarIconNotificationEnabled =
                            viewModel.ActivateTaskBarIconOnNotification;
                    }
                }
            }

            // restart app if preferences were changed that will need an app restart
            if (oldLanguageCode != optionsConfigSection.SelectedLanguageCode ||
                oldSkin != optionsConfigSection.SelectedApplicationSkin ||
                oldFontSize != optionsConfigSection.SelectedFontSize ||
                oldUseColorSpeechBubbles != optionsConfigSection.UseColorSpeechBubbles)
            {
                // Only these four settings trigger the prompt. All the others take effect through
                // UpdateOptionsConfig without a restart.
                var promptResult = MessageBox.Show(StringResources.Get("OptionsWindow-LanguageOrVisualAppearanceChangedPromptRestartText"),
                    StringResources.Get("OptionsWindow-LanguageOrVisualAppearanceChangedPromptRestartCaption"),
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);
                if (promptResult == MessageBoxResult.Yes)
                {
                    try
                    {
                        // Restart
                        App.BeldeRixConfig.WriteConfig();
                        // The config is written before the new process is started, so the settings
                        // are on disk by the time it launches.
                        System.Diagnostics.Process.Start(Environment.ProcessPath);
                        // Any exception from writing, starting or shutting down is swallowed by
                        // the catch below, and the method goes on to the next steps.
                        Application.Current?.Shutdown();
                    }
                    catch (Exception)
                    {
                        // Can't really recover from this
                    }
                }
            }

            // This runs whether or not a restart was chosen or the prompt appeared.
            _beldeRixService.UpdateOptionsConfig(optionsConfigSection);

            // Setting DialogResult on a WPF window shown with ShowDialog closes it and reports
            // true to the caller.
            DialogResult = true;
        }
    }
}
