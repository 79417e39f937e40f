/*
 * Creates ICL objects by signature and name. Each signature maps to an ordered list of creators,
 * and CreateObject asks them in registration order until one returns a non-null object. The
 * constructor registers built-in creators for the command, result and data signatures, and further
 * creators can be appended later with RegisterObjectCreator.
 */
using System.Collections.Generic;
using IntercomLib.Objects.Commands.Icl.Factory;
using IntercomLib.Objects.Data.Icl.Factory;

namespace IntercomLib.Objects.Factory
{
    public class IclObjectFactory
    {
        private readonly Dictionary<string, List<IIclObjectCreator>> _objectCreators =
            new Dictionary<string, List<IIclObjectCreator>>();

        public IclObjectFactory()
        {
            RegisterObjectCreator(Commands.IclCommand.ObjectSignatureString, new IclCommandCreator());
            RegisterObjectCreator(Commands.IclCommandResult.ObjectSignatureString, new IclCommandResultCreator());
            RegisterObjectCreator(Data.IclDataObject.ObjectSignatureString, new IclDataObjectCreator());
        }

        public void RegisterObjectCreator(string objectSignature, IIclObjectCreator objectCreator)
        {
            List<IIclObjectCreator> creatorList;
            // Registering the same creator twice adds it twice; creators are never removed.
            if (_objectCreators.ContainsKey(objectSignature))
            {
                creatorList = _objectCreators[objectSignature];
            }
            else
            {
                creatorList = new List<IIclObjectCreator>();
                _objectCreators.Add(objectSignature, creatorList);
            }

            creatorList.Add(objectCreator);
        }

        public IclObject CreateObject(string objectSignature, string objectName)
        {
            List<IIclObjectCreator> creatorList;
            if (!_objectCreators.TryGetValue(objectSignature, out creatorList))
            {
                // An unknown signature throws, whereas a known signature whose name no creator
                // recognizes returns null below, which the serializer turns into a
                // DeserializeException.
                throw new IclObjectFactoryException("No such object creator registered: " + objectSignature);
            }

            foreach (var objectCreator in creatorList)
            {
                var createdObject = objectCreator.Create(objectName);
                if (createdObject != null)
                {
                    return createdObject;
                }
            }

            return null;
        }
    }
}
