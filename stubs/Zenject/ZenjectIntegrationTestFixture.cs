// Stand-in for Zenject's ZenjectIntegrationTestFixture (NUnit): PreInstall starts a fresh engine world with a
// fresh scene container, the test binds what it needs, PostInstall resolves the NonLazy bindings and injects the
// fixture itself and every MonoBehaviour of the scene; after the test's own TearDown the world is destroyed (what its
// objects log as they go is not held against the test).
using NUnit.Framework;
using UnityEngine;

namespace Zenject
{
    public abstract class ZenjectIntegrationTestFixture
    {
        protected DiContainer Container { get; private set; }

        protected void PreInstall()
        {
            EngineLoop.Reset();
            Container = new DiContainer();
            Container.BindInstance(new ZenjectSceneLoader());
        }

        protected void PostInstall()
        {
            Container.ResolveNonLazy();
            Container.Inject(this);
            Container.InjectScene();
        }

        [TearDown]
        public void DestroyZenjectWorld()
        {
            SceneContext.PendingExtraBindings = null;
            Container = null;
            UnityEngine.TestTools.UnityTestAttribute.RunAfterTest(EngineLoop.Reset);
        }
    }
}
