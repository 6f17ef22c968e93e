/*
 * Installs the common bindings for the scene-loader scene, then sets this container as the active
 * one.
 */
using Zenject;

[Bind(Bind.From.ComponentInHierarchy)]
public class LoadSceneSceneInstaller : MonoInstaller<LoadSceneSceneInstaller>
{
	public override void InstallBindings()
	{
		GeneralDependencies.GeneralBindings(Container, Bind.SceneLoader);
		
		ExtInjection.SetActiveContainer(Container);
	}
}
