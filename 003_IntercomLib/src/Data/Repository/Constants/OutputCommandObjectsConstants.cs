/*
 * Integer codes that tell a command (0) from a command result (1).
 */
namespace IntercomLib.Data.Repository.Constants
{
    public class OutputCommandObjectsConstants
    {
        public const int OutputCommandObjectTypeCommand = 0;
        public const int OutputCommandObjectTypeCommandResult = 1;
    }
}
