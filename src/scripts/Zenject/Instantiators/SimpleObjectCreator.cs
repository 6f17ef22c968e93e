/*
 * Builds a game object for an ObjectType from a random prefab of its model info, adds its
 * animation controller, places it at x, height, z turned rot degrees about the up axis, parents it
 * under the GameObjectManager's parent for the type, and applies the model scale. A mesh-combining
 * type gives its parent one ObjectMeshCombiner, and a type with visibility info gets a
 * VisibilityUpdater.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind]
public class SimpleObjectCreator
{
    [Inject] [NotNull] private VoxelInitializer voxelInitializer;
    [Inject] [NotNull] private GameObjectManager gameObjectManager;
    [Inject] [NotNull] private InjectionFastPath injectionFastPath;
    [Inject] [NotNull] private ObjectComponentFactory objectComponentFactory;

    [NotNull]
    public GameObject Create([NotNull] ObjectType type, float x, float z, float height, float rot)
    {
        if (type == null) throw new ArgumentNullException("type");
        GameObject go = voxelInitializer.Instantiate(type.modelInfo.Prefabs.Random().Random());
        if (go == null) throw new NullReferenceException("go");
        objectComponentFactory.AddAnimationController(go, type.modelInfo, type);
        GameObject parent = gameObjectManager.GetParentFor(type);
        go.transform.NN("?").SetPositionAndRotation(new Vector3(x, height, z), Quaternion.AngleAxis(rot, Vector3.up));
        go.SetParent(parent);
        go.transform.NN("?").localScale = new Vector3(type.modelInfo.ScaleX, type.modelInfo.ScaleY, type.modelInfo.ScaleZ);
        // This is checked per parent, so only the first mesh-combining object created under a
        // parent adds the combiner.
        if (!parent.HasComponent<ObjectMeshCombiner>() && type.modelInfo.CombineMeshes)
            parent.AddComponentNotNull<ObjectMeshCombiner>().InjectFrom(injectionFastPath);

        VisibilityUpdaterInfo vInfo = type.visibilityUpdaterInfo;
        if (vInfo != null)
        {
            VisibilityUpdater vu = go.AddComponentNotNull<VisibilityUpdater>();
            // Injection runs before Init so the updater's dependencies are present when it is
            // initialised with the type's info.
            vu.InjectFrom(injectionFastPath);
            vu.Init(vInfo, type);
        }
        return go;
    }
}
