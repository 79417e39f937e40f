/*
 * Window that hosts the pair-new-device wizard. On load it shows the welcome page, and the Next,
 * Previous and Cancel buttons drive navigation through the frame and buttons supplied by the
 * overrides at the end. Next disables both buttons while the page's asynchronous step runs. On
 * closing, the window first asks the current page whether to confirm, refuses to close while it is
 * disabled, and otherwise prompts unless the finish page is shown.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using LogLib;
using BelbeVo.Components.Service;

namespace BelbeVo.UI.Wizards.PairNewDeviceWizard
{
    public partial class PairNewDeviceWizardWindow
    {
        private const int GwlStyle = -16;            //hex constant for style changing
        private const int WsMaximizeBox = 0x10000;  //hex constant for maximize button
        private const int WsMinimizeBox = 0x20000;  //hex constant for minimize button
        private const string LogTag = "PairNewDeviceWizard";
        /// <summary>
        /// Service handed to the first page; each page passes it on to the page it creates.
        /// </summary>
        private readonly BeldeRixService _beldeRixService;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private static void RemoveMaximizeBox(Window window)
        {
            var helper = new WindowInteropHelper(window);
            // Clears only the maximize and minimize bits, so, unlike in the progress window, the
            // system menu and close button remain.
            SetWindowLong(helper.Handle, GwlStyle, GetWindowLong(helper.Handle, GwlStyle) & ~WsMaximizeBox & ~WsMinimizeBox);
        }

        private void WizardWindow_SourceInitialized(object sender, EventArgs e)
        {
            RemoveMaximizeBox((Window)sender);
        }

        public PairNewDeviceWizardWindow(BeldeRixService beldeRixService)
        {
            _beldeRixService = beldeRixService;
            InitializeComponent();
        }

        private void PairNewDeviceWizardWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Previous is disabled because the welcome page is the first page.
            NavigateToHomeWizardPage(new PairNewDeviceWizard00Welcome(this, _beldeRixService));
            BtnPrevious.IsEnabled = false;
        }

        private MessageBoxResult ShowWizardCancelConfirmBox()
        {
            return MessageBox.Show(this, "Do you really want to cancel this connection wizard?", "Cancel Navigation Wizard", MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        private void BtnPrevious_OnClick(object sender, RoutedEventArgs e)
        {
            NavigatePrevious();
        }

        /// <summary>
        /// Both navigation buttons are disabled for the whole await to block double clicks. Next is
        /// re-enabled here only after a failure; otherwise pages turn it back on through
        /// SetPageIsValid.
        /// </summary>
        private async void BtnNext_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                BtnPrevious.IsEnabled = false;
                BtnNext.IsEnabled = false;
                await NavigateNext();
                BtnPrevious.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Log.E(LogTag, "Failed to navigate to the next wizard page", ex);
                MessageBox.Show("Failed to navigate to the next wizard page", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                // The page stays as it was, so both buttons come back for another try.
                BtnPrevious.IsEnabled = true;
                BtnNext.IsEnabled = true;
            }
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            // Close raises the Closing event, so Cancel goes through the same checks as the
            // title-bar close button.
            Close();
        }

        /// <summary>
        /// Order matters: a page with ConfirmClose false closes at once, even when the window is
        /// disabled. Otherwise a disabled window, as during a connection attempt, refuses to close,
        /// and the finish page closes without asking.
        /// </summary>
        private void PairNewDeviceWizardWindow_OnClosing(object sender, CancelEventArgs e)
        {
            if (!CurrentWizardPage.ConfirmClose)
            {
                e.Cancel = false;
                return;
            }

            if (IsEnabled == false)
            {
                e.Cancel = true;
                return;
            }

            if (CurrentWizardPage.IsFinishPage == false)
            {
                if (ShowWizardCancelConfirmBox() != MessageBoxResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
            }

            e.Cancel = false;
        }

        protected override Frame GetFrameControl() => FrameNavigation;

        protected override Button GetNextButton() => BtnNext;

        protected override Button GetPreviousButton() => BtnPrevious;

        protected override Button GetCancelButton() => BtnCancel;
    }
}
