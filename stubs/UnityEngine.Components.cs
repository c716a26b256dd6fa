// Stand-in for UnityEngine's plain components and settings: renderers (SpriteRenderer, SpriteMask, LineRenderer),
// ParticleSystem, Camera, RectTransform, Screen, Resolution, QualitySettings, Cursor and Application.
// They hold their values; nothing is drawn, played or shown.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Renderers are components with their own enabled flag (not Behaviours).</summary>
    public class Renderer : Component
    {
        [SerializeField] private bool _enabled = true;
        [SerializeField] private string _sortingLayerName = "Default";
        [SerializeField] private int _sortingOrder;

        public bool enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public string sortingLayerName
        {
            get => _sortingLayerName;
            set => _sortingLayerName = value;
        }

        public int sortingOrder
        {
            get => _sortingOrder;
            set => _sortingOrder = value;
        }
    }

    /// <summary>
    /// The sprite is a placeholder, so bounds are a 1 × 1 unit square around the position, scaled
    /// by the transform's lossyScale.
    /// </summary>
    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite _sprite;
        [SerializeField] private Color _color = new Color(1f, 1f, 1f, 1f);
        [SerializeField] private bool _flipX;
        [SerializeField] private bool _flipY;

        public Sprite sprite
        {
            get => _sprite;
            set => _sprite = value;
        }

        public Color color
        {
            get => _color;
            set => _color = value;
        }

        public bool flipX
        {
            get => _flipX;
            set => _flipX = value;
        }

        public bool flipY
        {
            get => _flipY;
            set => _flipY = value;
        }

        public Bounds bounds
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(Math.Abs(scale.x), Math.Abs(scale.y), 0f));
            }
        }
    }

    public class SpriteMask : Renderer
    {
    }

    /// <summary>Holds two points and the line's widths.</summary>
    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] _positions = new Vector3[2];
        [SerializeField] private float _startWidth = 1f;
        [SerializeField] private float _endWidth = 1f;

        public float startWidth
        {
            get => _startWidth;
            set => _startWidth = value;
        }

        public float endWidth
        {
            get => _endWidth;
            set => _endWidth = value;
        }

        public void SetPosition(int index, Vector3 position)
        {
            _positions[index] = position;
        }
    }

    /// <summary>
    /// Nothing is emitted: Play marks the system as playing; the shape radius and the emission
    /// rate multiplier are kept as values.
    /// </summary>
    public class ParticleSystem : Component
    {
        [SerializeField] private float _shapeRadius = 1f;
        [SerializeField] private float _rateOverTimeMultiplier = 1f;

        private bool _isPlaying;

        public bool isPlaying => _isPlaying;

        public ShapeModule shape => new ShapeModule(this);

        public EmissionModule emission => new EmissionModule(this);

        public void Play()
        {
            _isPlaying = true;
        }

        /// <summary>A view of its system: setting a value through a copy changes the system.</summary>
        public struct ShapeModule
        {
            private readonly ParticleSystem _system;

            internal ShapeModule(ParticleSystem system)
            {
                _system = system;
            }

            public float radius
            {
                get => _system._shapeRadius;
                set => _system._shapeRadius = value;
            }
        }

        /// <summary>A view of its system: setting a value through a copy changes the system.</summary>
        public struct EmissionModule
        {
            private readonly ParticleSystem _system;

            internal EmissionModule(ParticleSystem system)
            {
                _system = system;
            }

            public float rateOverTimeMultiplier
            {
                get => _system._rateOverTimeMultiplier;
                set => _system._rateOverTimeMultiplier = value;
            }
        }
    }

    public class Camera : Behaviour
    {
        [SerializeField] private float _orthographicSize = 5f;

        /// <summary>The first enabled Camera on an active object tagged "MainCamera", else null.</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));

        public float orthographicSize
        {
            get => _orthographicSize;
            set => _orthographicSize = value;
        }
    }

    /// <summary>
    /// Added as a component beside the object's Transform; holds its layout values, which do not
    /// move the object.
    /// </summary>
    public class RectTransform : Transform
    {
        [SerializeField] private Vector2 _anchoredPosition;
        [SerializeField] private Vector2 _sizeDelta;

        public Vector2 anchoredPosition
        {
            get => _anchoredPosition;
            set => _anchoredPosition = value;
        }

        public Vector2 sizeDelta
        {
            get => _sizeDelta;
            set => _sizeDelta = value;
        }
    }

    /// <summary>A display mode; settable properties so it round-trips through JSON.</summary>
    public struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }
    }

    /// <summary>A 1920 × 1080 full-screen display offering three resolutions; values only.</summary>
    public static class Screen
    {
        private static readonly Resolution[] _resolutions =
        {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1600, height = 900 },
            new Resolution { width = 1920, height = 1080 },
        };

        private static Resolution _current;

        static Screen()
        {
            ResetValues();
            StandIn.Engine.ResetHooks += ResetValues;
        }

        public static int width => _current.width;

        public static int height => _current.height;

        public static bool fullScreen { get; set; }

        public static Resolution currentResolution => _current;

        public static Resolution[] resolutions => (Resolution[])_resolutions.Clone();

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            _current = new Resolution { width = width, height = height };
            fullScreen = fullscreen;
        }

        private static void ResetValues()
        {
            _current = _resolutions[_resolutions.Length - 1];
            fullScreen = true;
        }
    }

    public static class QualitySettings
    {
        static QualitySettings()
        {
            StandIn.Engine.ResetHooks += () => vSyncCount = 1;
        }

        public static int vSyncCount { get; set; } = 1;
    }

    public static class Cursor
    {
        static Cursor()
        {
            StandIn.Engine.ResetHooks += () => visible = true;
        }

        public static bool visible { get; set; } = true;
    }

    public static class Application
    {
        /// <summary>The folder named by GAME_DATA_PATH, else ~/.local/share/Game; read on every call.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (!string.IsNullOrEmpty(path))
                {
                    return path;
                }
                string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                return Path.Combine(home, ".local", "share", "Game");
            }
        }

        /// <summary>Ends the host loop.</summary>
        public static void Quit()
        {
            StandIn.Engine.QuitRequested = true;
        }
    }
}
