/*
 * Design-time page model built with a null constructor argument and a placeholder device name,
 * shared through an Instance created on first read.
 */
namespace BelbeVo.UI.Pages.ViewModel.Design
{
    public class ConnectingDevicePageDesignModel : ConnectingDevicePageViewModel
    {
        private static ConnectingDevicePageDesignModel _instance;

        public static ConnectingDevicePageDesignModel Instance
        {
            get { return _instance ?? (_instance = new ConnectingDevicePageDesignModel()); }
        }

        public ConnectingDevicePageDesignModel() : base(null)
        {
            DeviceName = "NAME OF THE DEVICE";
        }
    }
}
