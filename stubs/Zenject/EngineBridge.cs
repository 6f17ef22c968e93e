// Stand-in for the engine side of Zenject's Unity integration: new GameObjects and components, prefab and
// ScriptableObject resources, and the MonoBehaviours of a context's scene, through the engine stand-in.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Zenject
{
    internal static class EngineBridge
    {
        public static GameObject NewInactiveGameObject(string name)
        {
            var gameObject = new GameObject(name);
            gameObject.SetActive(false);
            return gameObject;
        }

        public static Component AddComponent(GameObject gameObject, Type componentType)
        {
            if (gameObject == null) throw new ArgumentNullException(nameof(gameObject));
            return gameObject.AddComponent(componentType);
        }

        public static void SetActive(GameObject gameObject, bool active)
        {
            gameObject.SetActive(active);
        }

        public static GameObject LoadPrefab(string resourcePath)
        {
            var prefab = Resources.Load<GameObject>(resourcePath);
            if (prefab == null) throw new InvalidOperationException($"No prefab resource at '{resourcePath}'");
            return prefab;
        }

        public static Object LoadAsset(string resourcePath, Type type)
        {
            var asset = Resources.Load(resourcePath, type);
            if (asset == null) throw new InvalidOperationException($"No '{type}' resource at '{resourcePath}'");
            return asset;
        }

        public static ScriptableObject CreateScriptableObject(Type type)
        {
            return ScriptableObject.CreateInstance(type);
        }

        // Clones the prefab with its root inactive (so nothing in it wakes yet); wasActive tells the prefab's state.
        public static GameObject InstantiateInactive(GameObject prefab, Transform parent, out bool wasActive)
        {
            wasActive = prefab.activeSelf;
            if (wasActive) prefab.SetActive(false);
            try
            {
                return parent != null ? Object.Instantiate(prefab, parent) : Object.Instantiate(prefab);
            }
            finally
            {
                if (wasActive) prefab.SetActive(true);
            }
        }

        public static Component FindInTree(GameObject gameObject, Type type)
        {
            return gameObject.GetComponentInChildren(type, true);
        }

        public static MonoBehaviour[] MonoBehavioursInTree(GameObject gameObject)
        {
            return gameObject.GetComponentsInChildren<MonoBehaviour>(true);
        }

        // The MonoBehaviours of the context object's scene (the active scene without one), inactive ones included.
        public static List<MonoBehaviour> SceneMonoBehaviours(GameObject contextObject)
        {
            var result = new List<MonoBehaviour>();
            foreach (var root in ContextScene(contextObject).GetRootGameObjects())
            {
                result.AddRange(root.GetComponentsInChildren<MonoBehaviour>(true));
            }
            return result;
        }

        // The first component of the type (matching the predicate) in the context's scene, then among the objects
        // kept across scenes.
        public static Component FindInScene(GameObject contextObject, Type type, Func<object, bool> predicate,
            bool includeInactive)
        {
            return FindAmongRoots(ContextScene(contextObject).GetRootGameObjects(), type, predicate, includeInactive)
                   ?? FindAmongRoots(new Scene(SceneManager.DontDestroyOnLoadScene).GetRootGameObjects(), type,
                       predicate, includeInactive);
        }

        static Component FindAmongRoots(GameObject[] roots, Type type, Func<object, bool> predicate,
            bool includeInactive)
        {
            foreach (var root in roots)
            {
                foreach (var component in root.GetComponentsInChildren(type, includeInactive))
                {
                    if (predicate == null || predicate(component)) return component;
                }
            }
            return null;
        }

        static Scene ContextScene(GameObject contextObject)
        {
            return contextObject != null ? contextObject.scene : SceneManager.GetActiveScene();
        }
    }
}
