// Stand-in for UnityEngine.Assertions (Assert): src only imports the namespace and calls nothing in it.

namespace UnityEngine.Assertions
{
    /// <summary>Makes the namespace exist for src's using directive.</summary>
    internal static class NamespaceAnchor
    {
    }
}
