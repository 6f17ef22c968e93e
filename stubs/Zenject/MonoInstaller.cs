// Stand-in for Zenject's MonoInstaller and MonoInstaller<TDerived>: a MonoBehaviour whose InstallBindings adds
// bindings to the container of the SceneContext that installs it.
namespace Zenject
{
    public abstract class MonoInstaller : UnityEngine.MonoBehaviour
    {
        [Inject] protected DiContainer Container { get; private set; }

        public abstract void InstallBindings();
    }

    public abstract class MonoInstaller<TDerived> : MonoInstaller
    {
    }
}
