namespace BelbeVo.UI.Pages.ViewModel
{
    using System.Windows.Input;

    using BelbeVo.Components.Service;
    using BelbeVo.Components.Wpf;
    using BelbeVo.Components.Wpf.Commands;

    using LogLib;

    /// <summary>
    /// The view model for the ConnectingDevicePage.
    /// </summary>
    public class ConnectingDevicePageViewModel : ViewModelBase
    {
        /// <summary>
        /// The tag for this class, to be used with logging.
        /// </summary>
        private const string Tag = "ConnectingDevicePageViewModel";

        /// <summary>
        /// The service may be null. Cancelling is then only logged and does nothing else.
        /// </summary>
        public ConnectingDevicePageViewModel(BeldeRixService beldeRixService)
        {
            this.CancelConnectionCommand = new RelayCommand(() =>
            {
                // Logged before the null check, so a cancel is recorded even with no service.
                Log.D(Tag, () => "Device connecting cancelled");
                if (beldeRixService == null)
                {
                    return;
                }

                // Cancelling an unfinished connection uses the same call as disconnecting a
                // connected device.
                beldeRixService.DisconnectRemoteDevice();
            });
        }

        /// <summary>
        /// Gets or sets the name of the device we're trying to connect to.
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// Gets the <see cref="ICommand"/> that's called when the "Cancel Connection"
        /// button is clicked.
        /// </summary>
        public ICommand CancelConnectionCommand { get; }
    }
}
