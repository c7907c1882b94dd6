namespace Ellavan.Strings
{
    // The program's resource texts for the change nodes and the report (names of node types and attributes,
    // display names of change properties and details).
    public static class GeneratedStrings
    {
        public const string NOMBA_User = "User";
        public const string NOMBA_UserSid = "UserSid";
        public const string NOMBA_DomainName = "DomainName";
        public const string NOMBA_NetworkInfo = "NetworkInfo";
        public const string NOMBA_Network = "Network";
        public const string NOMBA_IPAddress = "IPAddress";
        public const string NOMBA_MacAddress = "MacAddress";
        public const string NOMBA_TargetItemAttributes = "Recipients";
        public const string NOMBA_ChangedMessageClass = "Message class";
        public const string NOMBA_ChangedMessageImportance = "Importance";
        public const string NOMBA_MovedTo = "Moved to";
        public const string NOMBA_MovedFrom = "Moved from";
        // A message of a mailbox audit log: {0} its local time, {1} its text.
        public const string NOMBA_LogLinePattern = "{0}: {1}";
    }
}
