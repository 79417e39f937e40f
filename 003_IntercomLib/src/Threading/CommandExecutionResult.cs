/*
 * Two-value outcome of running a command; Success is zero.
 */
namespace IntercomLib.Threading
{
    public enum CommandExecutionResult
    {
        Success = 0, Failed = 1
    }
}
