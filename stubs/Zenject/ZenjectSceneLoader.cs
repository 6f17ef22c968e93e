// Stand-in for Zenject's ZenjectSceneLoader: loads a scene through the engine's SceneManager and hands the
// extraBindings callback to the SceneContext of the scene being loaded, which calls it before its installers.
// The new scene's container has no parent (LoadSceneRelationship.None).
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zenject
{
    public enum LoadSceneRelationship
    {
        None
    }

    public class ZenjectSceneLoader
    {
        internal ZenjectSceneLoader()
        {
        }

        public AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode loadMode = LoadSceneMode.Single,
            Action<DiContainer> extraBindings = null, LoadSceneRelationship containerMode = LoadSceneRelationship.None)
        {
            SceneContext.PendingExtraBindings = extraBindings;
            return SceneManager.LoadSceneAsync(sceneName, loadMode);
        }
    }
}
