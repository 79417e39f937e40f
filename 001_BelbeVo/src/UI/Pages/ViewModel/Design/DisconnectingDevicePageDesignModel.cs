namespace BelbeVo.UI.Pages.ViewModel.Design
{
    /// <summary>
    /// Design-time data for the disconnecting page, with a placeholder device name.
    /// </summary>
    public class DisconnectingDevicePageDesignModel : DisconnectingDevicePageViewModel
    {
        private static DisconnectingDevicePageDesignModel _instance;

        public static DisconnectingDevicePageDesignModel Instance
        {
            get { return _instance ?? (_instance = new DisconnectingDevicePageDesignModel()); }
        }

        public DisconnectingDevicePageDesignModel()
        {
            DeviceName = "NAME OF THE DEVICE";
        }
    }
}
