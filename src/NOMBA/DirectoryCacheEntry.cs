/// <summary>
/// Mutable holder for one key's resolved flag, resolved name and sid bytes, each behind a plain
/// get/set pair with no checks. Until set, the flag is false and the name and sid are null, and
/// SetKey can replace the key.
/// </summary>
internal sealed class DirectoryCacheEntry
{
    private bool _resolved;
    private string _resolvedName;
    private string _key;
    private byte[] _sid = null;

    public DirectoryCacheEntry(string key)
    {
        _key = key;
    }

    public bool GetResolved()
    {
        return _resolved;
    }

    public void SetResolved(bool resolved)
    {
        _resolved = resolved;
    }

    public byte[] GetSid()
    {
        return _sid;
    }

    public void SetSid(byte[] sid)
    {
        _sid = sid;
    }

    public string GetResolvedName()
    {
        return _resolvedName;
    }

    public void SetResolvedName(string resolvedName)
    {
        _resolvedName = resolvedName;
    }

    public string GetKey()
    {
        return _key;
    }

    public void SetKey(string key)
    {
        _key = key;
    }
}
