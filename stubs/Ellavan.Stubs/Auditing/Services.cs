// Stand-in for Ellavan.Auditing.Services: the folder of time-stamped dump files (SubscribedLogs).
using Ellavan.Common.Services.IO;

namespace Ellavan.Auditing.Services
{
    // Files <folder>/<utc yyyyMMddHHmmssfff>.dump, oldest first.
    public class DateTimeFileRepositoryManager : DirectoryFileRepository
    {
        public DateTimeFileRepositoryManager(string directory) : base(directory, ".dump") { }
    }
}
