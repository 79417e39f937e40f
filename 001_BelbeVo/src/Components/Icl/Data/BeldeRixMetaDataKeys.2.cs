namespace BelbeVo.Components.Icl.Data
{
    /// <summary>
    /// <para>
    /// Contains all meta data keys.
    /// </para>
    /// </summary>
    public static class BeldeRixMetaDataKeys
    {
        /// <summary>
        /// <para>
        /// This key stores the latest time a user requested a beldeRix update, but selected "Remind me later" in the dialog. This is
        /// stored as string value!
        /// </para>
        /// </summary>
        public const string BeldeRixUpdateCheckDeferredToKey = "BeldeRixUpdateCheckDeferredTo";
    }
}
