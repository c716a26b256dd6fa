// Stand-in for UnityEngine.Audio (audio mixers): src only imports the namespace and calls nothing in it.

namespace UnityEngine.Audio
{
    /// <summary>Makes the namespace exist for src's using directive.</summary>
    internal static class NamespaceAnchor
    {
    }
}
