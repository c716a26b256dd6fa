// Stand-in for UnityEngine's Resources, TextAsset and Sprite: assets are plain files under a Resources folder
// next to the program (AppContext.BaseDirectory/Resources; src/Game.csproj copies src/Resources there).
// Plain C#, no real engine.
//
// Resources.Load<T>(path) and LoadAll<T>(folder) take paths without extension, relative to that folder:
// - TextAsset: `<path>.json`; name is the file name without extension. null when missing.
// - Sprite: a blank placeholder named after the file, only where `<path>.png` exists (any content, even an empty
//   file, stands in for the art); null when missing. The only caller (DialogManager's mood image) handles null,
//   so the data decides which moods have a picture. The same path gives the same Sprite.
// - GameObject: a prefab described in `<path>.prefab.json`; null when missing. The same path gives the same
//   prefab asset: an inactive template, hidden from scene searches, that never gets Awake/Start/Update and
//   survives scene loads; callers Instantiate it, and the clone is active as the file says.
// LoadAll<TextAsset>(folder) loads the folder's .json files (not subfolders, not prefabs), ordered by file name
// (ordinal). Any other T is an error that names it.
//
// Prefab file format (`<path>.prefab.json`):
//   { "name": "Heart", "tag": "Item", "layer": "Default", "active": true,
//     "components": [ { "type": "Heart", "fields": { "_speed": 2.0, "Anim": "@Sprite" } } ],
//     "children": [ { "name": "Sprite", "components": [ { "type": "Animator" } ] } ] }
//   name defaults to the file name (root) or "GameObject"; tag to "Untagged"; layer (a layer name or index) to 0;
//   active to true; components and children to none. A component "type" is a class name or full name, looked up in
//   the game assembly and the stand-ins. "fields" are set as the engine's serializer would (StandIn.Serialized),
//   after the whole hierarchy exists: numbers, strings, enum names, lists/arrays, and JSON objects for
//   [Serializable] classes and structs (Vector2/Vector3/Color as {"x":..}). A string "@child/path" in a field of
//   GameObject, Transform or component type (or a list of them) refers to an object of this prefab by path
//   relative to the component's own object ("@" alone is the object itself): that object, or its component of the
//   field's type. Fields of game scripts must be public or [SerializeField], or Instantiate would not copy them.
//
// Loaded assets are forgotten on StandIn.Engine.Reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private const string PrefabExtension = ".prefab.json";
        private static readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();
        private static readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();
        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        static Resources()
        {
            StandIn.Engine.ResetHooks += Forget;
        }

        private static string RootFolder => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(RootFolder, path.Replace('\\', '/').Trim('/'));
            if (typeof(T) == typeof(TextAsset)) return LoadText(File.Exists(file + ".json") ? file + ".json" : null) as T;
            if (typeof(T) == typeof(Sprite)) return LoadSprite(File.Exists(file + ".png") ? file + ".png" : null) as T;
            if (typeof(T) == typeof(GameObject)) return LoadPrefab(File.Exists(file + PrefabExtension) ? file + PrefabExtension : null) as T;
            throw new NotSupportedException("Resources.Load<" + typeof(T).Name + "> is not supported by the stand-in: " + path);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = Path.Combine(RootFolder, path.Replace('\\', '/').Trim('/'));
            string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
            Array.Sort(files, StringComparer.Ordinal);
            if (typeof(T) == typeof(TextAsset))
            {
                return files.Where(f => f.EndsWith(".json") && !f.EndsWith(PrefabExtension)).Select(f => (T)(object)LoadText(f)).ToArray();
            }
            throw new NotSupportedException("Resources.LoadAll<" + typeof(T).Name + "> is not supported by the stand-in: " + path);
        }

        private static void Forget()
        {
            foreach (GameObject prefab in _prefabs.Values)
            {
                if (prefab != null) prefab.DestroyNow();
            }
            _prefabs.Clear();
            _sprites.Clear();
        }

        private static TextAsset LoadText(string file)
        {
            if (file == null) return null;
            return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
        }

        private static Sprite LoadSprite(string file)
        {
            if (file == null) return null;
            if (!_sprites.TryGetValue(file, out Sprite sprite))
            {
                sprite = new Sprite { name = Path.GetFileNameWithoutExtension(file) };
                _sprites[file] = sprite;
            }
            return sprite;
        }

        private static GameObject LoadPrefab(string file)
        {
            if (file == null) return null;
            if (_prefabs.TryGetValue(file, out GameObject cached) && cached != null) return cached;
            JObject spec;
            try
            {
                spec = JObject.Parse(File.ReadAllText(file));
            }
            catch (Newtonsoft.Json.JsonException e)
            {
                throw new InvalidDataException("Prefab file " + file + " is not valid JSON: " + e.Message, e);
            }
            string defaultName = Path.GetFileName(file).Substring(0, Path.GetFileName(file).Length - PrefabExtension.Length);
            var pending = new List<(Component component, JObject fields)>();
            var created = new List<GameObject>();
            try
            {
                GameObject prefab = Build(spec, null, defaultName, pending, created);
                foreach (var (component, fields) in pending)
                {
                    foreach (JProperty field in fields.Properties()) SetField(component, field);
                }
                _prefabs[file] = prefab;
                return prefab;
            }
            catch (Exception e)
            {
                if (created.Count > 0) created[0].DestroyNow();
                throw new InvalidDataException("Prefab file " + file + ": " + e.Message, e);
            }
        }

        private static GameObject Build(JObject spec, GameObject parent, string defaultName, List<(Component, JObject)> pending,
            List<GameObject> created)
        {
            var go = new GameObject((string)spec["name"] ?? defaultName);
            created.Add(go);
            if (parent == null) go.isTemplate = true;
            else go.transform.SetParent(parent.transform, false);
            go.tag = (string)spec["tag"] ?? "Untagged";
            JToken layer = spec["layer"];
            if (layer != null && layer.Type != JTokenType.Null)
            {
                go.layer = layer.Type == JTokenType.Integer ? (int)layer : LayerMask.NameToLayer((string)layer);
            }
            go._activeSelf = (bool?)spec["active"] ?? true;

            foreach (JObject component in (spec["components"] as JArray ?? new JArray()).Cast<JObject>())
            {
                string typeName = (string)component["type"] ?? throw new InvalidDataException("a component of " + go.name + " has no \"type\"");
                Type type = FindType(typeName);
                Component added = type == typeof(Transform) ? go.transform : go.AddComponent(type);
                if (component["fields"] is JObject fields) pending.Add((added, fields));
            }
            foreach (JObject child in (spec["children"] as JArray ?? new JArray()).Cast<JObject>())
            {
                Build(child, go, "GameObject", pending, created);
            }
            return go;
        }

        private static Type FindType(string name)
        {
            if (_types.TryGetValue(name, out Type cached)) return cached;
            try
            {
                Assembly.Load("Game");
            }
            catch (IOException)
            {
                // No game assembly beside the stand-ins (a host of its own): the loaded assemblies are searched.
            }
            List<Type> found = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a =>
                {
                    try
                    {
                        return a.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        return e.Types.Where(t => t != null).ToArray();
                    }
                })
                .Where(t => typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && (t.FullName == name || t.Name == name))
                .ToList();
            List<Type> exact = found.Where(t => t.FullName == name).ToList();
            if (exact.Count > 0) found = exact;
            if (found.Count == 0) throw new InvalidDataException("no component type named " + name);
            if (found.Count > 1) throw new InvalidDataException("component type " + name + " is ambiguous: " + string.Join(", ", found.Select(t => t.FullName)));
            _types[name] = found[0];
            return found[0];
        }

        private static void SetField(Component component, JProperty field)
        {
            FieldInfo info = StandIn.Serialized.Find(component.GetType(), field.Name)
                ?? throw new InvalidDataException(component.GetType().Name + " has no field " + field.Name);
            bool engineType = info.DeclaringType.Assembly == typeof(Object).Assembly;
            bool serialized = info.IsPublic ? !info.IsNotSerialized : info.IsDefined(typeof(SerializeField));
            if (!engineType && !serialized)
            {
                throw new InvalidDataException(component.GetType().Name + "." + field.Name + " is neither public nor [SerializeField], so a prefab cannot set it");
            }
            StandIn.Serialized.Set(component, field.Name, Convert(field.Value, info.FieldType, component.gameObject));
        }

        private static object Convert(JToken value, Type type, GameObject owner)
        {
            if (value.Type == JTokenType.Null) return null;
            if (value.Type == JTokenType.String && ((string)value).StartsWith("@") && typeof(Object).IsAssignableFrom(type))
            {
                return Reference(owner, ((string)value).Substring(1), type);
            }
            if (value is JArray array && typeof(IList).IsAssignableFrom(type) && type != typeof(string))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                return array.Select(item => Convert(item, element, owner)).ToList();
            }
            if (value is JValue plain) return plain.Value;
            return value.ToObject(type);
        }

        private static object Reference(GameObject owner, string path, Type type)
        {
            Transform target = path.Trim('/').Length == 0 ? owner.transform : owner.transform.Find(path.Trim('/'));
            if (target == null) throw new InvalidDataException(owner.name + " has no child at " + path);
            if (type == typeof(GameObject)) return target.gameObject;
            if (type == typeof(Transform)) return target;
            return target.gameObject.GetComponent(type) ?? throw new InvalidDataException(target.name + " has no " + type.Name);
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    /// <summary>A blank placeholder: only its name is known.</summary>
    public class Sprite : Object
    {
    }
}
