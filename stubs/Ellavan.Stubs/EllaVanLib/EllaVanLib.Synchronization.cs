// Stand-in for EllaVanLib.Synchronization: named mutexes shared between processes.
using System.Threading;

namespace EllaVanLib.Synchronization
{
    public static class SynchronizationPrimitives
    {
        // A named mutex, not owned by the caller on return.
        public static Mutex CreateMutex(string name) => new Mutex(false, name);
    }
}
