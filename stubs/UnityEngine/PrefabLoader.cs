// Stand-in for Unity's prefab assets (not part of Unity's API): a prefab in Resources/ is a JSON file, written for this project:
// { "name", "tag", "layer", "active", "position": [x,y,z], "rotation": [x,y,z] (euler), "scale": [x,y,z],
//   "components": [ { "type": "BoxCollider", "size": [1,2,1], "someField": value, ... } ], "children": [ ...same... ] }
// A field that holds an object takes a string: "/" the prefab's root, "/a/b" a child path inside the prefab, else a Resources
// path (another prefab or asset), or null for a reference the prefab leaves unassigned (it gets no blank part). Vectors and
// colours are arrays, enums are names, lists are arrays. The engine and EZ GUI fields that the file leaves out get blank parts, as a
// scene's do (Placeholders.FillPrefab).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class PrefabLoader
    {
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static GameObject Load(string json, string path)
        {
            var pending = new List<Action>();
            GameObject root;
            Engine.assetMode++;
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
                {
                    root = Build(doc.RootElement, null, pending, path);
                    foreach (Action a in pending) a();
                    Placeholders.FillPrefab(root);
                }
            }
            finally { Engine.assetMode--; }
            return root;
        }

        public static Type FindType(string name)
        {
            Type t;
            if (types.TryGetValue(name, out t)) return t;
            t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
                .FirstOrDefault(x => (x.FullName == name || x.Name == name || x.FullName == "UnityEngine." + name) && typeof(Object).IsAssignableFrom(x));
            if (t == null) throw new ArgumentException("no such component type: " + name);
            return types[name] = t;
        }

        static GameObject Build(JsonElement e, GameObject root, List<Action> pending, string path)
        {
            var go = new GameObject(Str(e, "name") ?? path.Substring(path.LastIndexOf('/') + 1));
            root = root ?? go;
            GameObject prefabRoot = root;
            go.tag = Str(e, "tag") ?? "Untagged";
            JsonElement v;
            if (e.TryGetProperty("layer", out v)) go.layer = v.GetInt32();
            if (e.TryGetProperty("active", out v)) go.activeSelfFlag = v.GetBoolean();
            if (e.TryGetProperty("position", out v)) go.transform.localPosition = (Vector3)Convert(v, typeof(Vector3), root);
            if (e.TryGetProperty("rotation", out v)) go.transform.localRotation = Quaternion.Euler((Vector3)Convert(v, typeof(Vector3), root));
            if (e.TryGetProperty("scale", out v)) go.transform.localScale = (Vector3)Convert(v, typeof(Vector3), root);
            if (e.TryGetProperty("components", out v))
                foreach (JsonElement ce in v.EnumerateArray())
                {
                    Type t = FindType(Str(ce, "type"));
                    Component c = t == typeof(Transform) ? go.transform : go.GetComponent(t) != null && t.Assembly == typeof(Object).Assembly ? go.GetComponent(t) : go.AddComponent(t);
                    JsonElement fields = ce.Clone();
                    pending.Add(() => SetFields(c, fields, prefabRoot));
                }
            if (e.TryGetProperty("children", out v))
                foreach (JsonElement child in v.EnumerateArray())
                    Build(child, root, pending, path).transform.SetParent(go.transform, false);
            return go;
        }

        static string Str(JsonElement e, string name)
        {
            JsonElement v;
            return e.TryGetProperty(name, out v) ? v.GetString() : null;
        }

        /// <summary>Sets the fields (or settable properties) named in a JSON object on an object.</summary>
        public static void SetFields(object target, JsonElement fields, GameObject root)
        {
            foreach (JsonProperty p in fields.EnumerateObject())
            {
                if (p.Name == "type") continue;
                if (p.Value.ValueKind == JsonValueKind.Null && target is Component unset) Placeholders.prefabNulls.Add((unset, p.Name));
                FieldInfo f = null;
                for (Type t = target.GetType(); t != null && f == null; t = t.BaseType) f = t.GetField(p.Name, Members | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, Convert(p.Value, f.FieldType, root)); continue; }
                PropertyInfo pi = target.GetType().GetProperty(p.Name, Members);
                if (pi == null || !pi.CanWrite) throw new ArgumentException(target.GetType().Name + " has no field " + p.Name);
                pi.SetValue(target, Convert(p.Value, pi.PropertyType, root));
            }
        }

        static object Convert(JsonElement v, Type t, GameObject root)
        {
            if (v.ValueKind == JsonValueKind.Null) return null;
            Type nullable = Nullable.GetUnderlyingType(t);
            if (nullable != null) t = nullable;
            if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (t.IsEnum) return Enum.Parse(t, v.GetString(), true);
            if (t == typeof(bool)) return v.GetBoolean();
            if (t.IsPrimitive || t == typeof(decimal)) return System.Convert.ChangeType(v.GetDouble(), t);
            if (t == typeof(object)) return v.ValueKind == JsonValueKind.String ? v.GetString() : (object)v.GetDouble();
            if (t == typeof(Vector3) || t == typeof(Vector2) || t == typeof(Color) || t == typeof(Quaternion) || t == typeof(Rect))
            {
                float[] a = v.EnumerateArray().Select(x => x.GetSingle()).ToArray();
                float At(int i, float d) { return i < a.Length ? a[i] : d; }
                if (t == typeof(Vector3)) return new Vector3(At(0, 0), At(1, 0), At(2, 0));
                if (t == typeof(Vector2)) return new Vector2(At(0, 0), At(1, 0));
                if (t == typeof(Color)) return new Color(At(0, 0), At(1, 0), At(2, 0), At(3, 1));
                if (t == typeof(Rect)) return new Rect(At(0, 0), At(1, 0), At(2, 0), At(3, 0));
                // A Quaternion field is read as three euler angles, unlike Unity's own serialized
                // form, which stores the four x, y, z and w values.
                return Quaternion.Euler(At(0, 0), At(1, 0), At(2, 0));
            }
            if (t.IsArray)
            {
                var items = v.EnumerateArray().Select(x => Convert(x, t.GetElementType(), root)).ToList();
                Array a = Array.CreateInstance(t.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                return a;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (JsonElement x in v.EnumerateArray()) list.Add(Convert(x, t.GetGenericArguments()[0], root));
                return list;
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                string s = v.GetString();
                if (!s.StartsWith("/")) return Resources.Load(s, t);
                Transform found = root.transform;
                foreach (string part in s.Split('/', StringSplitOptions.RemoveEmptyEntries))
                {
                    found = found.children.FirstOrDefault(c => c.name == part);
                    if (found == null) throw new ArgumentException("no child " + s + " in prefab " + root.name);
                }
                if (t == typeof(GameObject)) return found.gameObject;
                if (t == typeof(Object) || t == typeof(Transform)) return found;
                return found.GetComponent(t);
            }
            object o = Activator.CreateInstance(t);
            SetFields(o, v, root);
            return o;
        }
    }
}
