/*
 * Exposes fixed metadata entries as typed properties over an IMetadataRepository, converting
 * between string storage and each property's type. Setting a nullable property to null deletes its
 * key instead of storing a value, and a missing key reads back as null. DeviceGuid and DeviceName
 * are read-only and create their value on first read, storing it so later reads return the same
 * text.
 */
using System;
using IntercomLib.Data.Repository.Interfaces;
using IntercomLib.Communication;

namespace IntercomLib.Data
{
    public class MetadataValues
    {
        private readonly IMetadataRepository _metadataRepository;

        public MetadataValues(IMetadataRepository metadataRepository)
        {
            _metadataRepository = metadataRepository;
        }

        /// <summary>
        /// Stored as the address's ToString text and rebuilt with the DeviceAddressGuid string
        /// constructor, so reading back relies on that constructor accepting what ToString wrote.
        /// </summary>
        public DeviceAddressGuid LastConnectedDeviceAddress
        {
            get
            {
                var address = _metadataRepository.GetValue(MetaDataKeys.LastConnectedDeviceAddressKey);

                // A missing key yields null instead of constructing an address from null.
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
                    _metadataRepository.RemoveKey(MetaDataKeys.LastConnectedDeviceAddressKey);
                }
                else
                {
                    _metadataRepository.SetValue(MetaDataKeys.LastConnectedDeviceAddressKey, value.ToString());
                }
            }
        }

        public string LastConnectedDeviceName
        {
            get
            {
                return _metadataRepository.GetValue(MetaDataKeys.LastConnectedDeviceNameKey);
            }

            set
            {
                if (value == null)
                {
                    _metadataRepository.RemoveKey(MetaDataKeys.LastConnectedDeviceNameKey);
                }
                else
                {
                    _metadataRepository.SetValue(MetaDataKeys.LastConnectedDeviceNameKey, value);
                }
            }
        }

        /// <summary>
        /// Guid format "N" gives 32 hex digits with no hyphens; the new value is written before
        /// returning, so the identity is generated once and stays the same for as long as the
        /// repository keeps the key.
        /// </summary>
        public string DeviceGuid
        {
            get
            {
                var guid = _metadataRepository.GetValue(MetaDataKeys.DeviceGuidKey);

                if (guid == null)
                {
                    guid = Guid.NewGuid().ToString("N");

                    _metadataRepository.SetValue(MetaDataKeys.DeviceGuidKey, guid);
                }

                return guid;
            }
        }

        public string DeviceName
        {
            get
            {
                var deviceName = _metadataRepository.GetValue(MetaDataKeys.DeviceNameKey);

                if (deviceName == null)
                {
                    // Falls back to the machine name only when no name is stored; once saved, the
                    // stored value wins, so later changes to the machine name are not picked up.
                    deviceName = Environment.MachineName;

                    // Just store the current device name in the db
                    _metadataRepository.SetValue(MetaDataKeys.DeviceNameKey, deviceName);
                }

                return deviceName;
            }
        }

        /// <summary>
        /// Written through the uint SetValue overload and read through GetValueAsUInt; with the SQL
        /// repository a stored text that is not a valid uint makes the getter throw.
        /// </summary>
        public uint? IclLibDbSchemaVersion
        {
            get
            {
                return _metadataRepository.GetValueAsUInt(MetaDataKeys.IclLibDbSchemaVersionKey);
            }

            set
            {
                if (value == null)
                {
                    _metadataRepository.RemoveKey(MetaDataKeys.IclLibDbSchemaVersionKey);
                }
                else
                {
                    _metadataRepository.SetValue(MetaDataKeys.IclLibDbSchemaVersionKey, value.Value);
                }
            }
        }

        /// <summary>
        /// Same storage and removal rules as IclLibDbSchemaVersion, under its own key.
        /// </summary>
        public uint? ApplicationDbSchemaVersion
        {
            get
            {
                return _metadataRepository.GetValueAsUInt(MetaDataKeys.ApplicationDbSchemaVersionKey);
            }

            set
            {
                if (value == null)
                {
                    _metadataRepository.RemoveKey(MetaDataKeys.ApplicationDbSchemaVersionKey);
                }
                else
                {
                    _metadataRepository.SetValue(MetaDataKeys.ApplicationDbSchemaVersionKey, value.Value);
                }
            }
        }
    }
}
