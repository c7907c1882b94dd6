// Stand-in for EllaVanLib.Collection: src imports this namespace (CacheBuilder) but uses none of its types;
// this marker only makes the namespace exist.
namespace EllaVanLib.Collection
{
    public static class CollectionNamespace
    {
    }
}
