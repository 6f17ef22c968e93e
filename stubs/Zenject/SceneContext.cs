// Stand-in for Zenject's SceneContext: when its scene loads it runs first (lowest execution order), makes the
// scene's container, applies the extra bindings that ZenjectSceneLoader queued for this load, runs its installers
// (the Installers list, then any other MonoInstaller on its GameObject), resolves the NonLazy bindings and
// injects every MonoBehaviour of its scene, inactive ones included.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenject
{
    [DefaultExecutionOrder(-16000)]
    public class SceneContext : MonoBehaviour
    {
        // Set by ZenjectSceneLoader for the next scene that loads.
        internal static Action<DiContainer> PendingExtraBindings;

        public IEnumerable<MonoInstaller> Installers { get; set; } = new List<MonoInstaller>();

        public DiContainer Container { get; private set; }

        void Awake()
        {
            Install();
        }

        void Install()
        {
            Container = new DiContainer { ContextObject = gameObject };
            Container.MarkInjected(this);
            Container.BindInstance(new ZenjectSceneLoader());

            var extraBindings = PendingExtraBindings;
            PendingExtraBindings = null;
            extraBindings?.Invoke(Container);

            var installers = new List<MonoInstaller>(Installers);
            foreach (var installer in GetComponents<MonoInstaller>())
            {
                if (!installers.Contains(installer)) installers.Add(installer);
            }
            foreach (var installer in installers)
            {
                Container.Inject(installer);
                installer.InstallBindings();
            }

            Container.ResolveNonLazy();
            Container.InjectScene();
        }
    }
}
