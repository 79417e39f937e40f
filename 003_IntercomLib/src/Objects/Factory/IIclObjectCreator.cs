/*
 * Builds an IclObject instance from its object name string.
 */
namespace IntercomLib.Objects.Factory
{
    public interface IIclObjectCreator
    {
        IclObject Create(string iclObjectName);
    }
}
