using System;
using IntercomLib.Data.Repository.Interfaces;

namespace BelbeVo.Components.Icl.Data
{
    /// <summary>
    /// <para>
    /// Stores shared meta data value for the whole app.
    /// </para>
    /// </summary>
    public class BeldeRixMetaDatValues
    {
        /// <summary>
        /// Every read and write goes straight to the repository, and nothing is cached.
        /// </summary>
        private readonly IMetaDataRepository _metaDataRepository;

        public BeldeRixMetaDatValues(IMetaDataRepository metaDataRepository)
        {
            _metaDataRepository = metaDataRepository;
        }

        public DateTime UpdateCheckDeferredTo
        {
            get
            {
                var value = _metaDataRepository.GetValueAsDateTime(BeldeRixMetadataKeys.UpdateCheckDeferredToKey);
                // A value that was never stored reads as DateTime.MinValue, which is earlier than
                // any real time.
                return value ?? DateTime.MinValue;
            }
            set => _metaDataRepository.SetValue(BeldeRixMetadataKeys.UpdateCheckDeferredToKey, value);
        }
    }
}
