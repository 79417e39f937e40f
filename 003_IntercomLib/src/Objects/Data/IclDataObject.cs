/*
 * Abstract base that tags every data object with the signature 'IclData', which the factory uses
 * to pick the data-object creators.
 */
namespace IntercomLib.Objects.Data
{
    public abstract class IclDataObject : IclObject
    {
        protected const string IclDataObjectNamePrefix = "data.valrevio";

        public const string ObjectSignatureString = "IclData";

        public override string ObjectSignature => ObjectSignatureString;
    }
}
