namespace BelbeVo.UI.Pages.ViewModel
{
    using BelbeVo.Components.Wpf;

    /// <summary>
    ///   The view model for the DisconnectingDevicePage.
    /// </summary>
    public class DisconnectingDevicePageViewModel : ViewModelBase
    {
        /// <summary>
        /// Name shown while the device disconnects.
        /// </summary>
        public string DeviceName { get; set; }
    }
}
