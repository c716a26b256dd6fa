// Stand-in for UnityEngine.Tilemaps (tilemaps): src only imports the namespace and calls nothing in it.

namespace UnityEngine.Tilemaps
{
    /// <summary>Makes the namespace exist for src's using directive.</summary>
    internal static class NamespaceAnchor
    {
    }
}
