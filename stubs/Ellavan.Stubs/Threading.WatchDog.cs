// Stand-in for Ellavan.Threading: the watchdog that runs a program with a time limit (same as Ellavan.Common.Services.Threading.WatchDog).
namespace Ellavan.Threading
{
    public static class WatchDog
    {
        // failed = true when the program could not start, was killed on the timeout or exited with a non-zero code.
        public static void StartProcessAndWait(string fileName, string arguments, int timeoutSeconds, out bool failed) =>
            Ellavan.Common.Services.Threading.WatchDog.StartProcessAndWait(fileName, arguments, timeoutSeconds, out failed);
    }
}
