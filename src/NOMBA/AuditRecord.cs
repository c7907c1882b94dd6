using System;

public class AuditRecord
{
    public string AccountName;
    public long EventId;
    public int Priority;
    public string ObjectName;

    private string _workstation;
    private string _clientAddress;
    private string _server;
    private DateTime _timestamp;
    private string _errorDetail;

    public AuditRecord(string accountName, string objectName)
    {
        AccountName = accountName;
        EventId = -1L;
        ObjectName = objectName;
        InitializeRecord();
    }

    protected AuditRecord()
    {
    }

    public string GetWorkstation()
    {
        return _workstation;
    }

    protected void SetWorkstation(string workstation)
    {
        _workstation = workstation;
    }

    public string GetClientAddress()
    {
        return _clientAddress;
    }

    protected void SetClientAddress(string clientAddress)
    {
        _clientAddress = clientAddress;
    }

    public string GetServer()
    {
        return _server;
    }

    protected void SetServer(string server)
    {
        _server = server;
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
        return _errorDetail;
    }

    public void SetErrorDetail(string errorDetail)
    {
        _errorDetail = errorDetail;
    }

    protected virtual void InitializeRecord()
    {
    }
}
