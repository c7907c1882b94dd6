// Stand-in for Ellavan.Auditing.Services.EllavanLogging: the status levels of the health log.
namespace Ellavan.Auditing.Services.EllavanLogging
{
    public enum Status
    {
        Information = 0,
        Warning = 1,
        Error = 2,
        CriticalError = 3
    }
}
