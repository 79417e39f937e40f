/*
 * Maps a data-object name to a new empty instance; only the hello parameter name is recognized,
 * and any other name returns null so the factory can ask its next creator.
 */
using IntercomLib.Objects.Factory;

namespace IntercomLib.Objects.Data.Icl.Factory
{
    public class IclDataObjectCreator : IIclObjectCreator
    {
        public IclObject Create(string iclObjectName)
        {
            if (iclObjectName == HelloParameterIclDataObject.DataNameString)
            {
                return new HelloParameterIclDataObject();
            }

            return null;
        }
    }
}
