/*
 * Maps an ICL object name to a new result instance, recognising the HelloCommandResult and
 * IclCommandSimpleResult names and returning null for any other name.
 */
using IntercomLib.Objects.Factory;

namespace IntercomLib.Objects.Commands.Icl.Factory
{
    public class IclCommandResultCreator : IIclObjectCreator
    {
        public IclObject Create(string iclObjectName)
        {
            switch (iclObjectName)
            {
                case HelloCommandResult.CommandResultNameString:
                    return new HelloCommandResult();

                case IclCommandSimpleResult.CommandResultNameString:
                    return new IclCommandSimpleResult();

                default:
                    return null;
            }
        }
    }
}
