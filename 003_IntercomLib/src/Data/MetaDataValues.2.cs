using System;

using IntercomLib.Communication;
using IntercomLib.Data.Repository.Interfaces;

namespace IntercomLib.Data
{
    /// <summary>
    /// Typed view over the metadata key/value store; every getter reads the repository on each
    /// access, with no caching.
    /// </summary>
    public class MetaDataValues
    {
        private readonly IMetaDataRepository _metaDataRepository;

        public MetaDataValues(IMetaDataRepository metaDataRepository)
        {
            _metaDataRepository = metaDataRepository;
        }

        public DeviceAddressGuid LastConnectedDeviceAddress
        {
            get
            {
                // A missing key reads as null rather than as an empty address.
                string dAddress = _metaDataRepository.GetValue("LastConnectedDeviceAddress");
                if (dAddress == null)
                {
                    return null;
                }

                return new DeviceAddressGuid(dAddress);
            }

            set
            {
                // Assigning null deletes the key, so the getter returns null again afterwards.
                if (value == null)
                {
                    _metaDataRepository.RemoveKey("LastConnectedDeviceAddress");
                }
                else
                {
                    _metaDataRepository.SetValue("LastConnectedDeviceAddress", value.ToString());
                }
            }
        }



        public string LastConnectedDeviceName
        {
            get
            {
                return _metaDataRepository.GetValue("LastConnectedDeviceName");


            }

            set
            {
                if (value == null)
                {
                    _metaDataRepository.RemoveKey("LastConnectedDeviceName");
                }
                else
                {
                    _metaDataRepository.SetValue("LastConnectedDeviceName", value);
                }

            }
        }



        public string DeviceGuid
        {
            get
            {
                string dId = _metaDataRepository.GetValue("DeviceGuid");
                if (dId != null)
                {
                    return dId;
                }

                // The first read generates a GUID in "N" form (32 hex digits, no hyphens) and
                // stores it; later reads return the stored value.
                dId = Guid.NewGuid().ToString("N");
                _metaDataRepository.SetValue("DeviceGuid", dId);
                return dId;
            }
        }



        public string DeviceName
        {
            get
            {
                string deviceName = _metaDataRepository.GetValue("DeviceName");
                if (deviceName != null)
                {
                    return deviceName;
                }

                // The default is stored on first read, so a later machine rename does not change
                // the value returned here.
                deviceName = Environment.MachineName;
                _metaDataRepository.SetValue("DeviceName", deviceName);
                return deviceName;
            }
        }



        public uint? IclLibDbSchemaVersion
        {
            get
            {
                // Throws if the stored text does not parse as an unsigned 32-bit integer.
                return _metaDataRepository.GetValueAsUInt("IclLibDbSchemaVersion");
            }

            set
            {
                if (value == null)
                {
                    _metaDataRepository.RemoveKey("IclLibDbSchemaVersion");
                }
                else
                {
                    // Stored as invariant-culture text through the uint overload.
                    _metaDataRepository.SetValue("IclLibDbSchemaVersion", value.Value);
                }
            }
        }


        public uint? ApplicationDbSchemaVersion
        {
            get
            {
                return _metaDataRepository.GetValueAsUInt("ApplicationDbSchemaVersion");
            }

            set
            {
                if (value == null)
                {
                    _metaDataRepository.RemoveKey("ApplicationDbSchemaVersion");
                }
                else
                {
                    _metaDataRepository.SetValue("ApplicationDbSchemaVersion", value.Value);
                }
            }
        }
    }
}
