/*
 * Holds one audit line with its source and the fields parsed from it. The public constructor
 * stores the raw line and source, sets EventId to -1 and then calls the virtual InitializeRecord,
 * which does nothing here, so that a derived type can parse the line and fill the protected
 * setters.
 */
using System;

public class AuditRecord
{
    public string Line;
    public long EventId;
    public int Priority;
    public string Source;

    private string _identity;
    private string _originatingServer;
    private string _mailbox;
    private DateTime _timestamp;
    private string _resolvedServerName;

    public AuditRecord(string line, string source)
    {
        Line = line;
        // -1 marks an event id that has not been set.
        EventId = -1L;
        Source = source;
        // A virtual call from the base constructor, so an override runs before the derived
        // constructor's own body.
        InitializeRecord();
    }

    protected AuditRecord()
    {
    }

    public string GetIdentity()
    {
        return _identity;
    }

    protected void SetIdentity(string identity)
    {
        _identity = identity;
    }

    public string GetOriginatingServer()
    {
        return _originatingServer;
    }

    protected void SetOriginatingServer(string originatingServer)
    {
        _originatingServer = originatingServer;
    }

    public string GetMailbox()
    {
        return _mailbox;
    }

    protected void SetMailbox(string mailbox)
    {
        _mailbox = mailbox;
    }

    public DateTime GetTimestamp()
    {
        return _timestamp;
    }

    protected void SetTimestamp(DateTime timestamp)
    {
        _timestamp = timestamp;
    }

    public string GetResolvedServerName()
    {
        return _resolvedServerName;
    }

    public void SetResolvedServerName(string resolvedServerName)
    {
        _resolvedServerName = resolvedServerName;
    }

    protected virtual void InitializeRecord()
    {
    }
}
