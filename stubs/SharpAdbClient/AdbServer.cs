// Stand-in for SharpAdbClient's AdbServer: the adb server of this stand-in always runs.
namespace SharpAdbClient
{
    public struct AdbServerStatus
    {
        public bool IsRunning { get; set; }
    }

    public enum StartServerResult
    {
        AlreadyRunning
    }

    public class AdbServer
    {
        public AdbServerStatus GetStatus()
        {
            return new AdbServerStatus { IsRunning = true };
        }

        public StartServerResult StartServer(string adbPath, bool restartServerIfNewer)
        {
            return StartServerResult.AlreadyRunning;
        }
    }
}
