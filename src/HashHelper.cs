/// <summary>
/// Computes a 32-bit FNV-1a hash over each UTF-16 char of a string, and returns 0 for null.
/// </summary>
internal static class HashHelper
{
    internal static uint Fnv1aHash(string dataStr)
    {
        if (dataStr != null)
        {
            uint hash = 2166136261;
            for (var i = 0; i < dataStr.Length; i++)
                hash = ((dataStr[i]) ^ hash) * 16777619;
            return hash;
        }
        return 0;
    }
}
