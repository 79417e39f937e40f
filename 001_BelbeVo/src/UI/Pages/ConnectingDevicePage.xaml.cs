namespace BelbeVo.UI.Pages
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ConnectingDevicePage.xaml.
    /// </summary>
    public partial class ConnectingDevicePage : Page
    {
        /// <summary>
        /// Builds the page from its XAML. The cancel button is bound to the view model's
        /// CancelConnectionCommand, so this class has no handler of its own.
        /// </summary>
        public ConnectingDevicePage()
        {
            this.InitializeComponent();
        }
    }
}
