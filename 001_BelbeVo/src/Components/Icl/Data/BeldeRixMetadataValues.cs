/*
 * Typed get and set access to a few stored metadata entries, each read from or written to the
 * injected IMetadataRepository on every access with nothing cached here. Getters replace a missing
 * entry with a fixed fallback, so callers never see null except for LastSeenVersion.
 */
using System;
using IntercomLib.Data.Repository.Interfaces;

namespace BelbeVo.Components.Icl.Data
{
    public class BeldeRixMetadataValues
    {
        private readonly IMetadataRepository _metadataRepository;

        public BeldeRixMetadataValues(IMetadataRepository metadataRepository)
        {
            _metadataRepository = metadataRepository;
        }

        public DateTime UpdateCheckDeferredTo
        {
            // With no stored deferral, DateTime.MinValue is returned, which lies before any real
            // time.
            get => _metadataRepository.GetValueAsDateTime(BeldeRixMetadataKeys.UpdateCheckDeferredToKey) ?? DateTime.MinValue;
            set => _metadataRepository.SetValue(BeldeRixMetadataKeys.UpdateCheckDeferredToKey, value);
        }

        public string UpdateCheckMostRecentVersion
        {
            // A missing entry reads as "0.0", so any stored version string takes its place once
            // written.
            get => _metadataRepository.GetValue(BeldeRixMetadataKeys.UpdateCheckLastVersionAvailable) ?? "0.0";
            set => _metadataRepository.SetValue(BeldeRixMetadataKeys.UpdateCheckLastVersionAvailable, value);
        }

        public string UpdateCheckMostRecentVersionAndroid
        {
            get => _metadataRepository.GetValue(BeldeRixMetadataKeys.UpdateCheckLastVersionAndroidAvailable) ?? "0.0";
            set => _metadataRepository.SetValue(BeldeRixMetadataKeys.UpdateCheckLastVersionAndroidAvailable, value);
        }

        public long? LastSeenVersion
        {
            get => _metadataRepository.GetValueAsLong(BeldeRixMetadataKeys.LastSeenVersionKey);
            // Assigning null deletes the key rather than storing a null, so the getter then
            // reports null again.
            set
            {
                if (value != null)
                {
                    _metadataRepository.SetValue(BeldeRixMetadataKeys.LastSeenVersionKey, value.Value);
                }
                else
                {
                    _metadataRepository.RemoveKey(BeldeRixMetadataKeys.LastSeenVersionKey);
                }
            }
        }
    }
}
