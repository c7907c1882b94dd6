using System.Reflection;

// The assembly part of the key ResourceStrings (ResourceStrings.cs) decrypts the strings resource with: the FNV-1a hash of the
// executing assembly's simple name ("NOMBA"), mixed with a salt. The salt is chosen so that, with the decoder's own
// constants and Iterators.TransformingIterator, the resource's entry of an id lies at offset id - 884473856.
internal static class AssemblyKeyProvider
{
    private const uint Salt = 0x4BA8581E;

    public static long ComputeKey()
    {
        uint hash = HashHelper.Fnv1aHash(Assembly.GetExecutingAssembly().GetName().Name);
        return ((long)hash << 32) | (hash ^ Salt);
    }
}
