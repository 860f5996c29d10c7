// Stand-in for Unity's Instantiate (not part of Unity's API): a deep copy of an object, its children and components, with the
// serialized fields copied and references inside the copied hierarchy pointed at the copies. Written for this project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly string[] engineFields = { "go", "awoken", "started", "onEnableCalled", "destroyed" };

        public static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject root = original as GameObject ?? (original as Component)?.gameObject;
            if (root == null) return CloneAsset(original);
            var map = new Dictionary<Object, Object>();
            GameObject copy;
            Engine.assetMode++;
            try { copy = CopyTree(root, map); }
            finally { Engine.assetMode--; }
            copy.name = root.name + "(Clone)";
            copy.transform.localScale = root.transform.localScale;
            copy.transform.position = position ?? root.transform.position;
            copy.transform.rotation = rotation ?? root.transform.rotation;
            foreach (var pair in map.ToList())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
            Engine.Publish(copy);
            return map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var dst = new GameObject(src.name) { tag = src.tag, layer = src.layer, activeSelfFlag = src.activeSelfFlag };
            map[src] = dst;
            map[src.transform] = dst.transform;
            dst.transform.localPosition = src.transform.localPosition;
            dst.transform.localRotation = src.transform.localRotation;
            dst.transform.localScale = src.transform.localScale;
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType());
                dst.Attach(nc);
                map[c] = nc;
            }
            foreach (Transform child in src.transform.children)
                CopyTree(child.gameObject, map).transform.SetParent(dst.transform, false);
            return dst;
        }

        static Object CloneAsset(Object original)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType());
            CopyFields(original, copy, new Dictionary<Object, Object>());
            copy.name = original.name + "(Clone)";
            return copy;
        }

        /// <summary>Copies the fields that Unity serializes: public or [SerializeField] ones, and every field of the stand-in's own types.</summary>
        public static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || (engineType && engineFields.Contains(f.Name))) continue;
                    if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    object value;
                    if (TryCopy(f.GetValue(src), f.FieldType, map, engineType, out value)) f.SetValue(dst, value);
                }
            }
        }

        static bool TryCopy(object v, Type type, Dictionary<Object, Object> map, bool engineType, out object result)
        {
            result = v;
            if (v == null || v is string || type.IsPrimitive || type.IsEnum) return true;
            if (v is Object o) { Object m; if (map.TryGetValue(o, out m)) result = m; return true; }
            // Every struct value is copied whole, even a struct not marked [Serializable], which
            // Unity would leave at its default in the clone.
            if (type.IsValueType) return true;
            if (v is Array a)
            {
                Type et = type.GetElementType();
                Array na = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) { object e; if (!TryCopy(a.GetValue(i), et, map, engineType, out e)) return false; na.SetValue(e, i); }
                result = na;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = type.GetGenericArguments()[0];
                var nl = (IList)Activator.CreateInstance(type);
                foreach (object x in (IList)v) { object e; if (!TryCopy(x, et, map, engineType, out e)) return false; nl.Add(e); }
                result = nl;
                return true;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && type.IsClass && type.Namespace?.StartsWith("System") != true && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                object copy = Activator.CreateInstance(v.GetType());
                CopyFields(v, copy, map);
                result = copy;
                return true;
            }
            return engineType && !(v is Delegate);
        }
    }
}
