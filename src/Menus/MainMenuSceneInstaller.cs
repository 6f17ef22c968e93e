/*
 * Installs the main menu scene's bindings: the common menu set, an empty map of size 8, a scene
 * Canvas, and an eager particle spawner on its own object. It then sets this container as active.
 */
using Zenject;

[Bind(Bind.From.ComponentInHierarchy)]
public class MainMenuSceneInstaller : MonoInstaller<MainMenuSceneInstaller>
{
	public override void InstallBindings()
	{
		GeneralDependencies.GeneralBindings(Container, Bind.SceneMenu);
		BindMap();

		Container.Bind<ParticleSpawner>()
		    .FromNewComponentOnNewGameObject()
		    .WithGameObjectName("Particle Systems")
		    .AsSingle()
		    .NonLazy();

		ExtInjection.SetActiveContainer(Container);
	}

	private void BindMap()
	{
		// Created on first resolve and then shared.
		Container.Bind<MapInfo>()
		    .FromMethod(_ => Container.Instantiate<MapInfoDispatcher>().CreateEmptyMap())
		    .AsSingle();
		
		Container.Bind<MapSizeInfo>()
		    .FromMethod(_ => new MapSizeInfo {Size = 8})
		    .AsSingle();

		Container.Bind<UnityEngine.Canvas>()
		    .FromComponentInHierarchy()
		    .AsSingle();
	}
}
