/*
 * Sample item with fixed values and a Bluetooth address; its service is null, so
 * ConnectDeviceCommand does nothing. Instance is created on first read and then shared.
 */
using System;
using IntercomLib.Communication;

namespace BelbeVo.UI.Controls.RecentDevices.ViewModel.Design
{
    public class RecentDeviceItemDesignModel : RecentDeviceItemViewModel
    {
        private static RecentDeviceItemDesignModel _instance;
        public static RecentDeviceItemDesignModel Instance => _instance ?? (_instance = new RecentDeviceItemDesignModel());

        public RecentDeviceItemDesignModel() : base(null)
        {
            DeviceName = "Test Phone";
            ConnectionType = "Bluetooth";
            LastConnectedDateTime = DateTime.Now;
            DeviceAddressGuid = new DeviceAddressGuid(IntercomLib.Communication.ConnectionType.Bluetooth, "12345678");
        }
    }
}
