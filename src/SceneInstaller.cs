/*
 * Installs the bindings for a scene that shows a generated map. General bindings go in first, then
 * this scene's camera, canvas, fog, shader, map generator and map data. Only after that is the
 * container passed to ExtInjection.SetActiveContainer. ShaderInfo, MapSizeInfo and TerrainInfo are
 * all read from the single MapInfo, which a container-built MapInfoDispatcher creates on first
 * resolve.
 */
using System;
using System.Linq;
using Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using VolumetricFogAndMist;
using Zenject;

public class SceneInstaller : MonoInstaller<SceneInstaller>
{
    public override void InstallBindings()
    {
        GeneralDependencies.GeneralBindings(Container, 1);

        BindSceneCCs();

        ExtInjection.SetActiveContainer(Container);
    }

    private void BindSceneCCs()
    {
        Container.Bind<Camera>().FromResolveGetter<CameraController>(cc => cc.NN(nameof(cc)).gameObject.NN("cc.gameObject").GetComponent<Camera>());
        // LINQ Single throws unless exactly one found Canvas is named "Canvas", and
        // FindObjectsOfType skips inactive objects.
        Container.Bind<Canvas>().FromMethod(_ => FindObjectsOfType<Canvas>().NN().Single(e => e != null && e.name == "Canvas"))
            .AsSingle();
        Container.Bind<ShaderInfo>().FromResolveGetter<MapInfo>(mi => mi.NN(nameof(mi)).CI<ShaderInfo>()).AsSingle();
        Container.Bind<VolumetricFog>().FromResolveGetter<DayNight>(d => d.NN(nameof(d)).fogAndMist).AsSingle();
        Container.Bind<AbstractMapGenerator>().To<MapGenerator>()
            .FromComponentInNewPrefabResource("mapgenerator/MapGeneratorFlatIsland")
            .AsSingle();
        Container.Bind<MapInfo>().FromMethod(_ => Container.Instantiate<MapInfoDispatcher>().CreateGlobalOrSkirmishOrTestMap()).AsSingle();
        
        Container.Bind<MapSizeInfo>().FromResolveGetter<MapInfo>(mi =>
        {
            var sizeInfo = mi.NN(nameof(mi)).CI<MapSizeInfo>();
            // The message lists the map's element names, so it shows which map had no size info.
            if (sizeInfo == null) throw new Exception($"No Map Size Info for map: {mi.elements.Select(e => e.name).Cat(",")}");
            return sizeInfo;
        }).AsSingle();
        
        Container.Bind<TerrainInfo>().FromResolveGetter<MapInfo>(mi => mi.NN(nameof(mi)).CINN<TerrainInfo>()).AsSingle();
        
    }
}
