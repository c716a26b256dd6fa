// Stand-in for UnityEngine.Rendering, UnityEngine.Rendering.Universal and
// UnityEngine.Experimental.Rendering.Universal (Light2D): plain values, nothing rendered.

namespace UnityEngine.Rendering
{
    /// <summary>src only imports this namespace; this internal type makes it exist.</summary>
    internal static class NamespaceAnchor
    {
    }
}

namespace UnityEngine.Rendering.Universal
{
    /// <summary>src only imports this namespace; this internal type makes it exist.</summary>
    internal static class NamespaceAnchor
    {
    }
}

namespace UnityEngine.Experimental.Rendering.Universal
{
    public class Light2D : Behaviour
    {
        [SerializeField] private float _intensity = 1f;

        public float intensity
        {
            get => _intensity;
            set => _intensity = value;
        }
    }
}
