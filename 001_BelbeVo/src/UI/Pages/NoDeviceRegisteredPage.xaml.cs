namespace BelbeVo.UI.Pages
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;

    using BelbeVo.Components.Util;
    using BelbeVo.UI.Windows.Main;
    using BelbeVo.UI.Wizards.PairNewDeviceWizard;

    /// <summary>
    /// Interaction logic for NoDeviceRegisteredPage.xaml.
    /// </summary>
    public partial class NoDeviceRegisteredPage : Page
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NoDeviceRegisteredPage"/> class.
        /// </summary>
        public NoDeviceRegisteredPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Opens the pairing wizard as a modal dialog owned by the main window, using that window's
        /// service.
        /// </summary>
        private void PairNewDeviceButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The wizard needs MainWindow's BeldeRixService, so any other host is treated as an
            // error.
            MainWindow parentWindow = Window.GetWindow(this) as UI.Windows.Main.MainWindow;
            if (parentWindow == null)
            {
                throw new Exception("Failed to get the MainWindow instance.");
            }

            // Setting Owner keeps the dialog in front of and centred over the main window.
            PairNewDeviceWizardWindow window = new PairNewDeviceWizardWindow(parentWindow.BeldeRixService)
            {
                Owner = parentWindow
            };

            // ShowDialog blocks until the wizard closes.
            window.ShowDialog();
        }

        private void LinkAndroidAppPage_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Hands the link's absolute URI to the shell, which opens it with the default handler.
            UrlHelpers.OpenUrl(e.Uri.AbsoluteUri);
            // Marks the event handled so the Hyperlink does no further navigation of its own.
            e.Handled = true;
        }
    }
}
