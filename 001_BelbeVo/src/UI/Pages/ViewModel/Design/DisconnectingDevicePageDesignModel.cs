namespace BelbeVo.UI.Pages.ViewModel.Design
{
    /// <summary>
    /// Design-time data for the disconnecting page. It reuses the connecting page view model with a
    /// placeholder device name.
    /// </summary>
    public class DisconnectingDevicePageDesignModel : ConnectingDevicePageViewModel
    {
        private static DisconnectingDevicePageDesignModel _instance;

        public static DisconnectingDevicePageDesignModel Instance
        {
            get { return _instance ?? (_instance = new DisconnectingDevicePageDesignModel()); }
        }

        public DisconnectingDevicePageDesignModel() : base(null)
        {
            DeviceName = "NAME OF THE DEVICE";
        }
    }
}
