/*
 * Policies for a command started while another instance exists, from serial or parallel execution
 * to zapping duplicates.
 */
namespace IntercomLib.Objects.Commands
{
    public enum MultiInstanceBehaviour
    {
        SerialExecution,
        ParallelExecution,
        ReportAlreadyRunning,
        CancelPreviouslyRunning,
        Single,
        KeepLast,
        Queue,
        AlwaysAllowMulti,
        ZapMatchingProperties,
        Replace,
        ZapAtMostOneDuplicate,
        ZapAllDuplicates,
        KeepLastAndWaitForResult,
        ZapNone
    }
}
