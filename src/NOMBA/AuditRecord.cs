using System;

public class AuditRecord
{
    public string AccountName;
    public long EventId;
    public int Priority;
    public string ObjectName;

    private string _identity;
    private string _originatingServer;
    private string _mailbox;
    private DateTime _timestamp;
    private string _resolvedServerName;

    public AuditRecord(string line, string source)
    {
        AccountName = line;
        EventId = -1L;
        ObjectName = source;
        InitializeRecord();
    }

    protected AuditRecord()
    {
    }

    public string GetWorkstation()
    {
        return _identity;
    }

    protected void SetWorkstation(string identity)
    {
        _identity = identity;
    }

    public string GetClientAddress()
    {
        return _originatingServer;
    }

    protected void SetClientAddress(string originatingServer)
    {
        _originatingServer = originatingServer;
    }

    public string GetServer()
    {
        return _mailbox;
    }

    protected void SetServer(string mailbox)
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

    public string GetErrorDetail()
    {
        return _resolvedServerName;
    }

    public void SetErrorDetail(string resolvedServerName)
    {
        _resolvedServerName = resolvedServerName;
    }

    protected virtual void InitializeRecord()
    {
    }
}
