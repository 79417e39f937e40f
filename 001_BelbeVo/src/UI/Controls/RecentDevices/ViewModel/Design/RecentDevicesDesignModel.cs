/*
 * Sample list of three recent devices, two sharing a name but differing in connection type,
 * created on first read of Instance and reused afterwards.
 */
using System;
using System.Collections.ObjectModel;
using IntercomLib.Communication;

namespace BelbeVo.UI.Controls.RecentDevices.ViewModel.Design
{
    public class RecentDevicesDesignModel : RecentDevicesViewModel
    {
        private static RecentDevicesDesignModel _instance;
        public static RecentDevicesDesignModel Instance => _instance ?? (_instance = new RecentDevicesDesignModel());

        public RecentDevicesDesignModel()
        {
            // These items have a null service and no DeviceAddressGuid, so their connect command
            // returns without connecting; each LastConnectedDateTime is the time of construction.
            Items = new ObservableCollection<RecentDeviceItemViewModel>()
            {
                new RecentDeviceItemViewModel(null)
                {
                    DeviceName = "Galaxy Alpha",
                    ConnectionType = "Bluetooth",
                    LastConnectedDateTime = DateTime.Now
                },
                new RecentDeviceItemViewModel(null)
                {
                    DeviceName = "Macina A5",
                    ConnectionType = "Bluetooth",
                    LastConnectedDateTime = DateTime.Now
                },
                new RecentDeviceItemViewModel(null)
                {
                    DeviceName = "Galaxy Alpha",
                    ConnectionType = "Wifi",
                    LastConnectedDateTime = DateTime.Now
                }
            };
        }
    }
}
