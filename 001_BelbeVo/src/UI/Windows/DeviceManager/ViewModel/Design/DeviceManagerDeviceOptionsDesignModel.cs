/*
 * Supplies one lazily created, shared instance of the device options view model through a
 * subclass.
 */
namespace BelbeVo.UI.Windows.DeviceManager.ViewModel.Design;

public class DeviceManagerDeviceOptionsDesignModel : DeviceManagerDeviceOptionsViewModel
{
    #region Fields, Constants

    private static DeviceManagerDeviceOptionsDesignModel _instance;

    #endregion Fields, Constants

    #region Public Properties

    /// <summary>
    /// Created on the first read and reused after that. Its lists stay null and its selections
    /// zero, since nothing fills them.
    /// </summary>
    public static DeviceManagerDeviceOptionsDesignModel Instance
        => _instance ?? (_instance = new DeviceManagerDeviceOptionsDesignModel());

    #endregion Public Properties
}
