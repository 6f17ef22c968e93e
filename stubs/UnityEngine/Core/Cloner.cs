// Part of the UnityEngine stand-in: Object.Instantiate. A GameObject is cloned with its whole tree; each component
// gets the values of its serialized fields: for the game's classes Unity's rule (public or [SerializeField], not
// [NonSerialized], of a serializable type), for the stand-ins' own classes every field but delegates (their state is
// what the engine would serialize). [Serializable] plain classes, arrays and lists are deep-copied; references to
// objects inside the cloned tree point at their clones, other references stay.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Cloner
    {
        private sealed class IdentityComparer : IEqualityComparer<object>
        {
            public static readonly IdentityComparer Instance = new IdentityComparer();
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
        }

        private static readonly object Skip = new object();
        private static readonly Dictionary<Type, Func<object>> s_Constructors = new Dictionary<Type, Func<object>>();
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Assembly s_StubAssembly = typeof(Object).Assembly;

        // Makes an instance with its parameterless constructor (any access), so that field initializers run;
        // a type without one is made uninitialized.
        internal static object Construct(Type type)
        {
            if (!s_Constructors.TryGetValue(type, out Func<object> make))
            {
                ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (ctor != null && !type.IsAbstract) make = () => ctor.Invoke(null);
                else if (type.IsValueType) make = () => Activator.CreateInstance(type);
                else make = () =>
                {
                    object o = RuntimeHelpers.GetUninitializedObject(type);
                    (o as Object)?.NewInstanceId();
                    return o;
                };
                s_Constructors.Add(type, make);
            }
            try
            {
                return make();
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            switch (original)
            {
                case GameObject go:
                    return CloneGameObject(go, parent, worldPositionStays, position, rotation, out _);
                case Component c:
                    CloneGameObject(c.m_GameObject, parent, worldPositionStays, position, rotation, out var map);
                    return (Object)map[c];
                default:
                    var assetMap = new Dictionary<object, object>(IdentityComparer.Instance);
                    var clone = (Object)Construct(original.GetType());
                    assetMap[original] = clone;
                    CopyFields(original, clone, assetMap);
                    clone.name = original.name + "(Clone)";
                    return clone;
            }
        }

        private static GameObject CloneGameObject(GameObject original, Transform parent, bool worldPositionStays, Vector3? position,
            Quaternion? rotation, out Dictionary<object, object> map)
        {
            map = new Dictionary<object, object>(IdentityComparer.Instance);
            SceneData scene = parent != null ? parent.m_GameObject.m_Scene : EngineLoop.CreationScene;
            GameObject root;
            EngineLoop.s_SuspendAwake++;
            try
            {
                root = CreateTree(original, scene, map);
                foreach (KeyValuePair<object, object> pair in map)
                    if (pair.Key is Component c)
                        CopyFields(c, pair.Value, map);
                root.name = original.name + "(Clone)";
                Transform t = root.m_Transform, source = original.m_Transform;
                if (source.m_Parent != null)
                {
                    t.m_LocalPosition = source.position;
                    t.m_LocalRotation = source.rotation;
                }
                if (parent != null) t.SetParent(parent, worldPositionStays);
                if (position.HasValue) t.position = position.Value;
                if (rotation.HasValue) t.rotation = rotation.Value;
            }
            finally
            {
                EngineLoop.s_SuspendAwake--;
            }
            EngineLoop.UpdateActivation(root);
            return root;
        }

        private static GameObject CreateTree(GameObject original, SceneData scene, Dictionary<object, object> map)
        {
            Transform source = original.m_Transform;
            var clone = new GameObject(original.name, source.GetType(), scene)
            {
                m_ActiveSelf = original.m_ActiveSelf,
                tag = original.tag,
                layer = original.layer,
                isStatic = original.isStatic
            };
            Transform t = clone.m_Transform;
            t.m_LocalPosition = source.m_LocalPosition;
            t.m_LocalRotation = source.m_LocalRotation;
            t.m_LocalScale = source.m_LocalScale;
            map[original] = clone;
            map[source] = t;
            foreach (Component c in original.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var copy = (Component)Construct(c.GetType());
                copy.m_GameObject = clone;
                clone.m_Components.Add(copy);
                if (c is Behaviour b && !b.enabled) ((Behaviour)copy).enabled = false;
                EngineLoop.OnComponentAdded(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.m_Children)
            {
                GameObject childClone = CreateTree(child.m_GameObject, scene, map);
                childClone.m_Transform.m_Parent = t;
                t.m_Children.Add(childClone.m_Transform);
            }
            return clone;
        }

        // Copies the fields that cloning carries over from source to target (same type).
        internal static void CopyFields(object source, object target, Dictionary<object, object> map, int depth = 0)
        {
            foreach (FieldInfo field in FieldsOf(source.GetType()))
            {
                object value = CloneValue(field.GetValue(source), map, depth);
                if (!ReferenceEquals(value, Skip)) field.SetValue(target, value);
            }
        }

        private static FieldInfo[] FieldsOf(Type type)
        {
            if (s_Fields.TryGetValue(type, out FieldInfo[] fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && !IsCoreType(t); t = t.BaseType)
            {
                bool stub = t.Assembly == s_StubAssembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (stub || SerializedFields.IsSerializedField(f)) list.Add(f);
                }
            }
            fields = list.ToArray();
            s_Fields.Add(type, fields);
            return fields;
        }

        private static bool IsCoreType(Type t) =>
            t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) ||
            t == typeof(Transform) || t == typeof(ScriptableObject) || t == typeof(GameObject) || t == typeof(ValueType);

        private static object CloneValue(object value, Dictionary<object, object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out object mapped) ? mapped : o;
                case string _:
                    return value;
                case Delegate _:
                    return Skip;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum) return value;
            if (depth > 10) return Skip;
            if (value is Array array)
            {
                // A multidimensional array is returned as the same instance, so the original and
                // the clone share it; Unity does not serialize such arrays, so it does not give
                // the clone the original's array at all.
                if (array.Rank != 1) return value;
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object element = CloneValue(array.GetValue(i), map, depth + 1);
                    if (!ReferenceEquals(element, Skip)) copy.SetValue(element, i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    object element = CloneValue(item, map, depth + 1);
                    if (!ReferenceEquals(element, Skip)) list.Add(element);
                }
                return list;
            }
            if (type.IsValueType)
            {
                if (type.Namespace == "UnityEngine" || !type.IsSerializable) return value;
                object boxed = Activator.CreateInstance(type);
                CopyFields(value, boxed, map, depth + 1);
                return boxed;
            }
            if (!type.IsSerializable) return Skip;
            object instance = Construct(type);
            CopyFields(value, instance, map, depth + 1);
            return instance;
        }
    }
}
