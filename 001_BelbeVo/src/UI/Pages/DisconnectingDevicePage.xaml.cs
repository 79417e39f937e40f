namespace BelbeVo.UI.Pages
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DisconnectingDevicePage.xaml. Its data context is a
    /// DisconnectingDevicePageViewModel set by the main window.
    /// </summary>
    public partial class DisconnectingDevicePage : Page
    {
        public DisconnectingDevicePage()
        {
            this.InitializeComponent();
        }
    }
}
