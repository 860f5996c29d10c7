// Stand-in for what Unity's scene files held (not part of Unity's API): after a scene builder has made the objects and set the
// references the code cannot run without, Fill gives every other null public field of the game's components what Unity's
// serialization would: a blank placeholder named after the field (a child GameObject with that component, or a blank asset; a
// game component that the scene already holds is used instead), empty strings, arrays and lists. Written for this project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Placeholders
    {
        static readonly Dictionary<Type, Type> concrete = new Dictionary<Type, Type>
        {
            { typeof(Renderer), typeof(MeshRenderer) }, { typeof(Collider), typeof(BoxCollider) }, { typeof(Component), typeof(Transform) },
            { typeof(Texture), typeof(Texture2D) }, { typeof(Object), typeof(GameObject) },
        };

        /// <summary>Fills the scene's objects; `keepNull` holds "Type.field" names that the scene left empty.</summary>
        public static void Fill(params string[] keepNull)
        {
            var done = new HashSet<Component>();
            bool more = true;
            while (more)
            {
                more = false;
                foreach (GameObject go in Engine.SceneObjects().ToList())
                    foreach (Component c in go.components.ToList())
                        if (done.Add(c)) { FillComponent(c, keepNull); more = true; }
            }
        }

        /// <summary>Fills a prefab as Unity's serialization would: blank parts for the engine and EZ GUI fields; a game component
        /// field takes one of the prefab's own components of that type, or stays empty (a prefab cannot point into a scene).</summary>
        public static void FillPrefab(GameObject root)
        {
            prefabRoot = root;
            try { foreach (Transform t in root.transform.SelfAndDescendants().ToList()) foreach (Component c in t.gameObject.components.ToList()) FillComponent(c, new string[0]); }
            finally { prefabRoot = null; }
        }
        static GameObject prefabRoot;
        /// <summary>Fields that a prefab's data sets to null on purpose (an optional reference left unassigned): they stay empty.</summary>
        internal static readonly HashSet<(Component, string)> prefabNulls = new HashSet<(Component, string)>();

        static bool IsGameType(Type t) { return t.Assembly != typeof(Object).Assembly; }

        static void FillComponent(Component c, string[] keepNull)
        {
            if (!IsGameType(c.GetType())) return;
            for (Type t = c.GetType(); t != null && IsGameType(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || f.IsDefined(typeof(HideInInspector), false)) continue;
                    object v = f.GetValue(c);
                    Type ft = f.FieldType;
                    if (ft == typeof(string)) { if (v == null) f.SetValue(c, ""); continue; }
                    if (ft.IsArray) { if (v == null) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0)); continue; }
                    if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) { if (v == null) f.SetValue(c, Activator.CreateInstance(ft)); continue; }
                    if (!typeof(Object).IsAssignableFrom(ft) || (v is Object o && o)) continue;
                    if (keepNull.Contains(t.Name + "." + f.Name) || prefabNulls.Contains((c, f.Name))) continue;
                    Object made = Make(ft, f.Name, c.gameObject);
                    if (made != null) f.SetValue(c, made);
                }
        }

        static Object Make(Type t, string name, GameObject parent)
        {
            Type ct;
            if (concrete.TryGetValue(t, out ct)) t = ct;
            if (typeof(Component).IsAssignableFrom(t) && IsGameType(t))
            {
                IEnumerable<GameObject> where = prefabRoot != null ? prefabRoot.transform.SelfAndDescendants().Select(x => x.gameObject) : Engine.SceneObjects();
                Object existing = where.SelectMany(g => g.components).FirstOrDefault(x => t.IsInstanceOfType(x) && !x.destroyed);
                if (prefabRoot != null) return existing;
                if (existing != null || t.IsAbstract) return existing;
            }
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                if (t.IsAbstract) return null;
                var go = new GameObject(name);
                go.transform.SetParent(parent.transform, false);
                if (t == typeof(GameObject)) return go;
                if (t == typeof(Transform)) return go.transform;
                return go.AddComponent(t);
            }
            if (t.IsAbstract || t.GetConstructor(Type.EmptyTypes) == null) return null;
            var asset = (Object)Activator.CreateInstance(t);
            asset.name = name;
            return asset;
        }
    }
}
