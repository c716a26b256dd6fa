// Stand-in for UnityEngine.U2D (2D sprite tools): src only imports the namespace and calls nothing in it.

namespace UnityEngine.U2D
{
    /// <summary>Makes the namespace exist for src's using directive.</summary>
    internal static class NamespaceAnchor
    {
    }
}
