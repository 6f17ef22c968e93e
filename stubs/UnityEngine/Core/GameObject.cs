// Stand-in for UnityEngine.GameObject: active self and in hierarchy, tag, layer, scene, components
// (AddComponent with Awake/OnEnable at once when active, GetComponent(s) and their InChildren forms), Find.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Only two of Unity's primitive types are declared here; Unity's PrimitiveType also has
    /// Capsule, Cylinder, Plane and Quad.
    /// </summary>
    public enum PrimitiveType { Sphere, Cube }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal SceneData m_Scene;
        internal bool m_Dying;
        private string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, typeof(Transform), EngineLoop.CreationScene) { }

        internal GameObject(string name, Type transformType, SceneData scene)
        {
            this.name = name;
            m_Transform = (Transform)Cloner.Construct(transformType);
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            m_Scene = scene;
            EngineLoop.RegisterGameObject(this);
            EngineLoop.OnComponentAdded(m_Transform);
        }

        public Transform transform => m_Transform;

        public GameObject gameObject => this;

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (m_Scene == null || m_Destroyed) return false;
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            m_ActiveSelf = value;
            EngineLoop.UpdateActivation(this);
        }

        public string tag
        {
            get => m_Tag;
            // Any string is accepted here, and null becomes "Untagged"; Unity throws when the tag
            // is not defined in the Tag Manager.
            set => m_Tag = value ?? "Untagged";
        }

        public bool CompareTag(string tag) => m_Tag == tag;

        /// <summary>
        /// Any int is kept here, while Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public bool isStatic { get; set; }

        public Scene scene => new Scene(m_Scene);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
                return componentType == m_Transform.GetType() ? m_Transform : EngineLoop.SwapTransform(this, componentType);
            var component = (Component)Cloner.Construct(componentType);
            component.m_GameObject = this;
            m_Components.Add(component);
            EngineLoop.OnComponentAdded(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
                if (c is T t && !c.m_Destroyed) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in m_Components)
                if (c is T t && !c.m_Destroyed) results.Add(t);
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy && m_Scene != null) return default;
            T own = GetComponent<T>();
            if (own != null) return own;
            foreach (Transform child in m_Transform.m_Children)
            {
                GameObject go = child.m_GameObject;
                if (!includeInactive && !go.m_ActiveSelf) continue;
                T found = go.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default;
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            CollectInChildren(type, includeInactive, list);
            return list.Count > 0 ? list[0] : null;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(includeInactive, results);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            CollectInChildren(type, includeInactive, list);
            return list.ToArray();
        }

        private void CollectInChildren<T>(bool includeInactive, List<T> results)
        {
            if (!includeInactive && !(m_ActiveSelf && (m_Scene == null || activeInHierarchy))) return;
            foreach (Component c in m_Components)
                if (c is T t && !c.m_Destroyed) results.Add(t);
            foreach (Transform child in m_Transform.m_Children)
            {
                GameObject go = child.m_GameObject;
                if (includeInactive || go.m_ActiveSelf) go.CollectInChildren(includeInactive, results);
            }
        }

        private void CollectInChildren(Type type, bool includeInactive, List<Component> results)
        {
            if (!includeInactive && !(m_ActiveSelf && (m_Scene == null || activeInHierarchy))) return;
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) results.Add(c);
            foreach (Transform child in m_Transform.m_Children)
            {
                GameObject go = child.m_GameObject;
                if (includeInactive || go.m_ActiveSelf) go.CollectInChildren(type, includeInactive, results);
            }
        }

        // Finds an active GameObject by name, or by a path of names from a root ("Canvas/Panel").
        public static GameObject Find(string name)
        {
            int slash = name.IndexOf('/');
            string first = slash < 0 ? name : name.Substring(0, slash);
            GameObject found = null;
            EngineLoop.ForEachFindable(typeof(GameObject), o =>
            {
                var go = (GameObject)o;
                if (slash < 0)
                {
                    if (go.name != name) return true;
                    found = go;
                    return false;
                }
                if (go.m_Transform.m_Parent != null || go.name != first) return true;
                Transform t = go.m_Transform.Find(name.Substring(slash + 1));
                if (t == null || !t.m_GameObject.activeInHierarchy) return true;
                found = t.m_GameObject;
                return false;
            });
            return found;
        }

        // A GameObject with the primitive's mesh components when the rendering and physics stand-ins provide them.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            foreach (string component in new[] { "MeshFilter", "MeshRenderer", type == PrimitiveType.Sphere ? "SphereCollider" : "BoxCollider" })
            {
                Type t = typeof(GameObject).Assembly.GetType("UnityEngine." + component);
                if (t == null) continue;
                Component c = go.AddComponent(t);
                if (component != "MeshFilter") continue;
                Type meshType = typeof(GameObject).Assembly.GetType("UnityEngine.Mesh");
                var sharedMesh = t.GetProperty("sharedMesh");
                if (meshType != null && sharedMesh != null && sharedMesh.CanWrite)
                    sharedMesh.SetValue(c, Activator.CreateInstance(meshType));
            }
            return go;
        }
    }
}
