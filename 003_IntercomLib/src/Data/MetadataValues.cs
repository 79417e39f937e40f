using System;
using IntercomLib.Data.Repository.Interfaces;
using IntercomLib.Communication;

namespace IntercomLib.Data
{
    /// <summary>
    /// Typed view over rows in the metadata repository. Every property reads or writes the store on
    /// each access, and nothing is cached here.
    /// </summary>
    public class MetadataValues
    {
        private readonly IMetadataRepository _metadataRepository;

        public MetadataValues(IMetadataRepository metadataRepository)
        {
            _metadataRepository = metadataRepository;
        }

        /// <summary>
        /// Setting null deletes the row, so the getter then returns null rather than an empty
        /// address.
        /// </summary>
        public DeviceAddressGuid LastConnectedDeviceAddress
        {
            get
            {
                var address = _metadataRepository.GetValue("LastConnectedDeviceAddress");

                if (address != null)
                {
                    return new DeviceAddressGuid(address);
                }

                return null;
            }

            set
            {
                if (value == null)
                {
                    _metadataRepository.RemoveKey("LastConnectedDeviceAddress");
                }
                else
                {
                    _metadataRepository.SetValue("LastConnectedDeviceAddress", value.ToString());
                }
            }
        }

        public string LastConnectedDeviceName
        {
            get
            {
                return _metadataRepository.GetValue("LastConnectedDeviceName");
            }

            set
            {
                if (value == null)
                {
                    _metadataRepository.RemoveKey("LastConnectedDeviceName");
                }
                else
                {
                    _metadataRepository.SetValue("LastConnectedDeviceName", value);
                }
            }
        }

        /// <summary>
        /// Created on first read as 32 hex digits without dashes (the "N" format) and stored at
        /// once. Later reads return the same value for as long as the database keeps the row.
        /// </summary>
        public string DeviceGuid
        {
            get
            {
                var guid = _metadataRepository.GetValue("DeviceGuid");

                if (guid == null)
                {
                    guid = Guid.NewGuid().ToString("N");

                    _metadataRepository.SetValue("DeviceGuid", guid);
                }

                return guid;
            }
        }

        public string DeviceName
        {
            get
            {
                var deviceName = _metadataRepository.GetValue("DeviceName");

                // The machine name is used only when nothing is stored yet. Once stored, a later
                // machine rename is not picked up.
                if (deviceName == null)
                {
                    deviceName = Environment.MachineName;

                    // Just store the current device name in the db
                    _metadataRepository.SetValue("DeviceName", deviceName);
                }

                return deviceName;
            }
        }

        /// <summary>
        /// Written as invariant-culture decimal text. Null removes the key. Reading parses with
        /// uint.Parse, so stored text that is not a valid uint throws.
        /// </summary>
        public uint? IclLibDbSchemaVersion
        {
            get
            {
                return _metadataRepository.GetValueAsUInt("IclLibDbSchemaVersion");
            }

            set
            {
                if (value == null)
                {
                    _metadataRepository.RemoveKey("IclLibDbSchemaVersion");
                }
                else
                {
                    _metadataRepository.SetValue("IclLibDbSchemaVersion", value.Value);
                }
            }
        }

        public uint? ApplicationDbSchemaVersion
        {
            get
            {
                return _metadataRepository.GetValueAsUInt("ApplicationDbSchemaVersion");
            }

            set
            {
                if (value == null)
                {
                    _metadataRepository.RemoveKey("ApplicationDbSchemaVersion");
                }
                else
                {
                    _metadataRepository.SetValue("ApplicationDbSchemaVersion", value.Value);
                }
            }
        }
    }
}
