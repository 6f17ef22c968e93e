/*
 * Installs the world map scene's bindings: the general bindings with argument 4, a camera from the
 * CameraController, the Canvas found in the hierarchy, a fixed MapSizeInfo of size 8 and an island
 * generator from a prefab resource, and then makes this container the active one.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using VolumetricFogAndMist;
using Zenject;

public class WorldMapSceneInstaller : MonoInstaller<WorldMapSceneInstaller>
{
    public override void InstallBindings()
    {
        GeneralDependencies.GeneralBindings(Container, 4);

        BindSceneCCs();

        ExtInjection.SetActiveContainer(Container);
    }

    private void BindSceneCCs()
    {
        Container.Bind<Camera>().FromResolveGetter<CameraController>(cc => cc.NN(nameof(cc)).gameObject.NN("cc.gameObject").GetComponent<Camera>());
        Container.Bind<Canvas>().FromComponentInHierarchy().AsSingle();
        Container.Bind<MapSizeInfo>().FromMethod(_ => new MapSizeInfo{ Size = 8}).AsSingle();
        Container.Bind<WorldMapIslandGenerator>().FromComponentInNewPrefabResource("mapgenerator/WorldMapIslandGenerator").AsSingle();
    }
}
