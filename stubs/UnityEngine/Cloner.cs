// Stand-in for Unity (UnityEngine): Instantiate's deep clone of a GameObject hierarchy -- a new
// component instance per component (its constructor runs), then the serialized fields are copied
// (public non-[NonSerialized] and [SerializeField] fields) with references into the cloned hierarchy
// remapped to the clones; Awake/OnEnable run once the whole clone exists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    // engine values that copy themselves on Instantiate (e.g. a UnityEvent's persistent calls)
    internal interface IEngineCloneable
    {
        object CloneWith(Dictionary<Object, Object> map);
    }

    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static object NewInstance(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(t);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
        }

        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation, Transform parent)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceRoot = original is Component ? ((Component)original).gameObject : original as GameObject;
            if (sourceRoot == null)
            {
                var copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            bool wasLoading = Engine.loading;
            Engine.loading = true;
            GameObject root;
            try
            {
                root = CloneHierarchy(sourceRoot, map);
                foreach (var pair in map)
                {
                    if (pair.Key is Component)
                    {
                        CopyComponent((Component)pair.Key, (Component)pair.Value, map);
                    }
                }
                root.name = sourceRoot.name + "(Clone)";
                if (parent != null)
                {
                    root.transform.SetParent(parent, false);
                }
                if (position.HasValue) root.transform.position = position.Value;
                if (rotation.HasValue) root.transform.rotation = rotation.Value;
            }
            finally
            {
                Engine.loading = wasLoading;
            }
            if (root.inScene && root.activeInHierarchy)
            {
                Engine.OnActiveChanged(root, false, true);
            }
            Object result;
            map.TryGetValue(original, out result);
            return result;
        }

        static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : null);
            go.m_ActiveSelf = source.m_ActiveSelf;
            go.layer = source.layer;
            go.tag = source.tag;
            go.hideFlags = source.hideFlags;
            go.transform.CopyLocal(source.transform);
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var clone = (Component)NewInstance(c.GetType());
                clone.m_GameObject = go;
                go.components.Add(clone);
                Engine.Track(clone);
                map[c] = clone;
            }
            foreach (var child in source.transform.children)
            {
                if (child.destroyed) continue;
                var childClone = CloneHierarchy(child.gameObject, map);
                childClone.transform.parentTransform = go.transform;
                go.transform.children.Add(childClone.transform);
            }
            return go;
        }

        static void CopyComponent(Component source, Component target, Dictionary<Object, Object> map)
        {
            if (source is Transform) return;
            var b = source as Behaviour;
            if (b != null) ((Behaviour)target).m_Enabled = b.m_Enabled;
            CopyFields(source, target, map, source.GetType(), typeof(Component));
        }

        static bool IsEngineType(Type t)
        {
            return t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
        }

        // copies the fields declared from 'type' down to (not including) 'stop'
        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map, Type type, Type stop)
        {
            for (var t = type; t != null && t != stop && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
            {
                bool engine = IsEngineType(t);
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.IsInitOnly || f.IsLiteral) continue;
                    if (engine && !f.IsNotSerialized)
                    {
                        f.SetValue(target, CopyEngineValue(f.GetValue(source), map));
                    }
                    else if (IsSerialized(f))
                    {
                        f.SetValue(target, CopyValue(f.GetValue(source), f.FieldType, map));
                    }
                }
            }
        }

        internal static Object Map(Object o, Dictionary<Object, Object> map)
        {
            Object mapped;
            return o != null && map != null && map.TryGetValue(o, out mapped) ? mapped : o;
        }

        static object CopyEngineValue(object v, Dictionary<Object, Object> map)
        {
            var own = v as IEngineCloneable;
            if (own != null) return own.CloneWith(map);
            var o = v as Object;
            if (o != null && map != null)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            var list = v as IList;
            if (list != null && !(v is Array))
            {
                var copy = (IList)NewInstance(v.GetType());
                foreach (var item in list) copy.Add(CopyEngineValue(item, map));
                return copy;
            }
            var arr = v as Array;
            if (arr != null)
            {
                var copy = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyEngineValue(arr.GetValue(i), map), i);
                return copy;
            }
            return v;
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            return IsSerializableType(f.FieldType);
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (IsEngineType(t) && t.IsValueType) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            return IsUserSerializable(t);
        }

        static bool IsUserSerializable(Type t)
        {
            // Only [Serializable] classes of this same assembly are copied deeply here, whereas
            // Unity also serializes such classes from other user assemblies.
            return t.IsSerializable && !t.IsArray && !t.IsGenericType && !t.IsAbstract && t.Assembly == typeof(Cloner).Assembly
                && !typeof(Delegate).IsAssignableFrom(t);
        }

        static object CopyValue(object v, Type declared, Dictionary<Object, Object> map)
        {
            if (v == null)
            {
                if (declared == typeof(string)) return "";
                if (IsUserSerializable(declared) && !declared.IsValueType) return NewSerializable(declared, null, map);
                return null;
            }
            var o = v as Object;
            if (o != null)
            {
                Object mapped;
                return map != null && map.TryGetValue(o, out mapped) ? mapped : o;
            }
            var arr = v as Array;
            if (arr != null)
            {
                var et = declared.GetElementType();
                var copy = Array.CreateInstance(et, arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), et, map), i);
                return copy;
            }
            if (declared.IsGenericType && declared.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = declared.GetGenericArguments()[0];
                var copy = (IList)NewInstance(declared);
                foreach (var item in (IList)v) copy.Add(CopyValue(item, et, map));
                return copy;
            }
            if (IsUserSerializable(v.GetType()) && !v.GetType().IsValueType) return NewSerializable(v.GetType(), v, map);
            return v;
        }

        static object NewSerializable(Type t, object source, Dictionary<Object, Object> map)
        {
            var copy = NewInstance(t);
            for (var type = t; type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (var f in type.GetFields(Fields))
                {
                    if (!IsSerialized(f)) continue;
                    f.SetValue(copy, CopyValue(source == null ? f.GetValue(copy) : f.GetValue(source), f.FieldType, map));
                }
            }
            return copy;
        }

        // what the editor's serialization gives an object built in code: no null strings or serializable classes
        internal static void Normalize(object target)
        {
            for (var t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                if (IsEngineType(t)) break;
                foreach (var f in t.GetFields(Fields))
                {
                    if (!IsSerialized(f) || f.GetValue(target) != null) continue;
                    if (f.FieldType == typeof(string)) f.SetValue(target, "");
                    else if (IsUserSerializable(f.FieldType) && !f.FieldType.IsValueType) f.SetValue(target, NewSerializable(f.FieldType, null, null));
                }
            }
        }
    }
}
