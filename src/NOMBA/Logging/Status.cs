/*
 * Serializable bit flags for log severity; several levels can combine into one value.
 */
namespace NOMBA.Logging
{
    using System;

    [Serializable, Flags]
    public enum Status
    {
        Information = 1,
        Warning = 2,
        Error = 4,
        CriticalError = 8
    }
}
