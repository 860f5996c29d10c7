// Stand-in for Unity's assets and Resources: written for this project, not Unity's code. Resources are read from the
// Resources/ folder beside the program: X.txt is a TextAsset, X.json a prefab described plainly (see PrefabLoader);
// art that is not there comes back as a blank placeholder named after its path, and a missing prefab is null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text { get; internal set; } = "";
    }
    public class Texture : Object
    {
        public int width { get; protected set; } = 1;
        public int height { get; protected set; } = 1;
    }
    public class Texture2D : Texture
    {
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }
    public class RenderTexture : Texture { }
    public class AudioClip : Object
    {
        /// <summary>Seconds; a blank clip (missing art) lasts one second.</summary>
        public float length = 1f;
    }
    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public class AnimationClip : Object
    {
        public float length = 1f;
        public WrapMode wrapMode;
        internal readonly List<AnimationEvent> events = new List<AnimationEvent>();
        public void AddEvent(AnimationEvent e) { events.Add(e); }
    }
    public sealed class AnimationEvent
    {
        public string functionName;
        public float time;
    }
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        public static Shader Find(string name)
        {
            Shader s;
            // Any name gives a shader, made on first request and cached. Unity's Shader.Find gives
            // null for a shader it does not have.
            if (!shaders.TryGetValue(name, out s)) shaders[name] = s = new Shader { name = name };
            return s;
        }
    }
    public class Material : Object
    {
        [NonSerialized] Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        [NonSerialized] Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();
        public Color color = Color.white;
        public Texture mainTexture;
        public Shader shader;
        public Material() { }
        public Material(Material source) { Cloner.CopyFields(source, this, new Dictionary<Object, Object>()); offsets = new Dictionary<string, Vector2>(source.offsets); scales = new Dictionary<string, Vector2>(source.scales); name = source.name; }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public void SetTextureOffset(string prop, Vector2 offset) { offsets[prop] = offset; }
        public Vector2 GetTextureOffset(string prop) { Vector2 v; return offsets.TryGetValue(prop, out v) ? v : Vector2.zero; }
        public void SetTextureScale(string prop, Vector2 scale) { scales[prop] = scale; }
    }
    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }
    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Color[] colors = new Color[0];
        public int vertexCount { get { return vertices.Length; } }
        public void CombineMeshes(CombineInstance[] combine)
        {
            // Only the transformed vertex positions are merged, and colors become a new array of
            // default values. Unity also merges triangles, normals and UVs.
            vertices = combine.Where(c => c.mesh != null).SelectMany(c => c.mesh.vertices.Select(v => c.transform.MultiplyPoint3x4(v))).ToArray();
            colors = new Color[vertices.Length];
        }
    }
    public class AssetBundle : Object
    {
        public Object mainAsset;
        /// <summary>
        /// Gives at most the main asset, where Unity gives every asset of the asked type in the
        /// bundle.
        /// </summary>
        public Object[] LoadAll(Type type) { return mainAsset != null && type.IsInstanceOfType(mainAsset) ? new[] { mainAsset } : new Object[0]; }
        public void Unload(bool unloadAllLoadedObjects) { if (unloadAllLoadedObjects && mainAsset != null) mainAsset.destroyed = true; }
        public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
        {
            // The bytes are ignored: every bundle holds one texture named "bundle", where Unity
            // builds the bundle from the bytes.
            return new AssetBundleCreateRequest { isDone = true, assetBundle = new AssetBundle { mainAsset = new Texture2D { name = "bundle" } } };
        }
    }
    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static readonly Type[] artTypes = { typeof(Texture), typeof(AudioClip), typeof(Material), typeof(Mesh), typeof(AnimationClip), typeof(Shader) };
        static readonly Type[] artComponents = { typeof(MeshFilter), typeof(Animation), typeof(Renderer) };

        /// <summary>The Resources/ folder beside the program.</summary>
        public static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type type)
        {
            // Of files sharing the name, the first in sorted order is read whatever type is asked.
            // If it is not of that type, the placeholder comes back, where Unity picks the file of
            // the asked type.
            string file = Directory.Exists(Path.GetDirectoryName(Path.Combine(Root, path)))
                ? Directory.GetFiles(Path.GetDirectoryName(Path.Combine(Root, path)), Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault()
                : null;
            Object found = file != null ? Match(LoadFile(file, type), type) : null;
            return found ?? Placeholder(path, type);
        }
        public static Object[] LoadAll(string path, Type type)
        {
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new Object[0];
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Match(LoadFile(f, type), type)).Where(o => o != null).ToArray();
        }
        /// <summary>
        /// Does nothing, so later loads return the cached object again, where Unity unloads the
        /// asset from memory.
        /// </summary>
        public static void UnloadAsset(Object asset) { }
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }

        static Object LoadFile(string file, Type type)
        {
            string path = Path.GetRelativePath(Root, file).Replace('\\', '/');
            path = path.Substring(0, path.Length - Path.GetExtension(path).Length);
            Object o;
            if (loaded.TryGetValue(path, out o)) return o;
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (ext == ".json") o = PrefabLoader.Load(File.ReadAllText(file), path);
            else if (ext == ".txt" || ext == ".bytes" || ext == ".xml" || ext == ".csv") o = new TextAsset { text = File.ReadAllText(file) };
            else o = Blank(ArtType(path, type), path);
            if (o == null) return null;
            if (o.name == "") o.name = Path.GetFileName(path);
            return loaded[path] = o;
        }
        static Object Match(Object o, Type type)
        {
            if (o == null || type.IsInstanceOfType(o)) return o;
            GameObject go = o as GameObject;
            return go != null && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
        }
        /// <summary>The type of a missing art asset: the asked type, or for an untyped load what its name says.</summary>
        static Type ArtType(string path, Type type)
        {
            if (type != typeof(Object)) return type;
            string last = path.Substring(path.LastIndexOf('/') + 1);
            if (last.Contains("Mat")) return typeof(Material);
            if (path.StartsWith("Textures/")) return typeof(Texture2D);
            if (path.StartsWith("Sounds/")) return typeof(AudioClip);
            return type;
        }
        static Object Placeholder(string path, Type type)
        {
            Object o;
            if (loaded.TryGetValue("blank:" + path, out o)) return Match(o, type);
            o = Blank(ArtType(path, type), path);
            if (o != null) loaded["blank:" + path] = o;
            return Match(o, type);
        }
        static Object Blank(Type type, string path)
        {
            if (type == typeof(Texture)) type = typeof(Texture2D);
            if (artTypes.Any(t => t.IsAssignableFrom(type)) && !type.IsAbstract)
            {
                var o = (Object)Activator.CreateInstance(type);
                o.name = path;
                return o;
            }
            if (artComponents.Any(t => t.IsAssignableFrom(type)))
            {
                Engine.assetMode++;
                try
                {
                    var go = new GameObject(path);
                    go.AddComponent(type == typeof(Renderer) ? typeof(MeshRenderer) : type);
                    return go;
                }
                finally { Engine.assetMode--; }
            }
            return null;
        }
    }
}
