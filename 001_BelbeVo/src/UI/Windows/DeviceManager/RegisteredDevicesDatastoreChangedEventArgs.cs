using System;

namespace BelbeVo.UI.Windows.DeviceManager;

/// <summary>
/// Carries no data for RegisteredDevicesDatastoreChanged; the event itself is the whole signal.
/// </summary>
public class RegisteredDevicesDatastoreChangedEventArgs : EventArgs
{
    #region Constructor(s)

    public RegisteredDevicesDatastoreChangedEventArgs()
    {
    }

    #endregion Constructor(s)
}
