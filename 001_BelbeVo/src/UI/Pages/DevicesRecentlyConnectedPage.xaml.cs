/*
 * Code-behind for a WPF page whose only handler, on the pair-new-device button, finds the hosting
 * window and asks it to open its device manager.
 */
namespace BelbeVo.UI.Pages
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using BelbeVo.UI.Windows.Main;

    /// <summary>
    /// Interaction logic for DevicesRecentlyConnectedPage.xaml.
    /// </summary>
    public partial class DevicesRecentlyConnectedPage : Page
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DevicesRecentlyConnectedPage"/> class.
        /// </summary>
        public DevicesRecentlyConnectedPage()
        {
            this.InitializeComponent();
        }

        private void PairNewDeviceButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The as-cast gives null when the page sits in a window other than MainWindow, or in
            // no window at all.
            MainWindow parentWindow = Window.GetWindow(this) as UI.Windows.Main.MainWindow;

            if (parentWindow == null)
            {
                // Any host other than MainWindow is treated as an error.
                throw new Exception("Failed to get the MainWindow instance.");
            }

            parentWindow.ShowDeviceManager();
        }
    }
}
