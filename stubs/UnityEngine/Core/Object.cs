// Stand-in for UnityEngine.Object: names, instance ids, Unity's null semantics for destroyed objects,
// Destroy (deferred to the end of the frame), Instantiate, FindObjectOfType(s), DontDestroyOnLoad.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private static int s_NextInstanceId;

        private int m_InstanceId = ++s_NextInstanceId;
        private string m_Name;
        internal bool m_Destroyed;

        public string name
        {
            get => this is Component c && !(c.m_GameObject is null) ? c.m_GameObject.m_Name ?? "" : m_Name ?? "";
            set
            {
                if (this is Component c && !(c.m_GameObject is null)) c.m_GameObject.m_Name = value;
                else m_Name = value;
            }
        }

        public int GetInstanceID() => m_InstanceId;

        internal void NewInstanceId() => m_InstanceId = ++s_NextInstanceId;

        public override int GetHashCode() => m_InstanceId;

        public override bool Equals(object other)
        {
            if (other is null) return m_Destroyed;
            return other is Object o && this == o;
        }

        public override string ToString() => $"{name} ({GetType().FullName})";

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.m_Destroyed;
            bool bNull = b is null || b.m_Destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !(o is null) && !o.m_Destroyed;

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (obj is null || obj.m_Destroyed) return;
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go is null || go.m_Destroyed) return;
            // The root of the object's hierarchy is moved, even when a child is passed; Unity only
            // accepts a root GameObject or a component on one, and for a child it logs a warning
            // and moves nothing.
            EngineLoop.MoveToScene(go.transform.root.gameObject, SceneManagement.SceneManager.DontDestroyOnLoadScene);
        }

        public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent, false, null, null);

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            (T)Cloner.Instantiate(original, parent, false, null, null);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Cloner.Instantiate(original, parent, true, position, rotation);

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static Object FindObjectOfType(Type type)
        {
            Object found = null;
            EngineLoop.ForEachFindable(type, o => { found = o; return false; });
            return found;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            EngineLoop.ForEachFindable(typeof(T), o => { list.Add((T)o); return true; });
            return list.ToArray();
        }
    }
}
