namespace BelbeVo.UI.Pages
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ConnectingDevicePage.xaml.
    /// </summary>
    public partial class ConnectingDevicePage : Page
    {
        /// <summary>
        /// Builds the page from its XAML. The XAML wires no click handler to the cancel button, so
        /// this class has no handler of its own.
        /// </summary>
        public ConnectingDevicePage()
        {
            this.InitializeComponent();
        }
    }
}
