/*
 * Describes one service log entry with a message, location, error code, status and registration
 * time. The constructor sets the strings to empty and Status to Warning, so a new record has no
 * null strings and counts as a warning.
 */
using System;

namespace NOMBA.Logging
{
    [Serializable]
    public class ServiceRecord
    {
        public ServiceRecord()
        {
            Message = String.Empty;
            Location = String.Empty;
            ErrorCode = String.Empty;
            // Local time of construction, not UTC.
            Registered = DateTime.Now;
            Status = Status.Warning;
        }
        
        public string Message
        {
            get;
            set;
        }

        public string Location
        {
            get;
            set;
        }

        public Status Status
        {
            get;
            set;
        }

        public DateTime Registered
        {
            get;
            set;
        }

        public string ErrorCode
        {
            get;
            set;
        }
    }
}
