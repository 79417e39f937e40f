/*
 * Maps an ICL object name to a new command instance; only HelloCommand's name is recognised, and
 * any other name yields null.
 */
using IntercomLib.Objects.Commands.Icl;
using IntercomLib.Objects.Factory;

namespace IntercomLib.Objects.Commands.Icl.Factory
{
    public class IclCommandCreator : IIclObjectCreator
    {
        public IclObject Create(string iclObjectName)
        {
            switch (iclObjectName)
            {
                case HelloCommand.CommandNameString:
                    return new HelloCommand();

                default:
                    return null;
            }
        }
    }
}
