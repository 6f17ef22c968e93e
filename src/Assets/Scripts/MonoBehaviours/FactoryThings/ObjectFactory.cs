/*
 * Builds fully set-up game objects for object types. Every Create overload ends in the ObjectType
 * overload, which picks a prefab variation and instantiates it, then registers, names, positions,
 * scales and parents the object. After that it applies transparency, material, random modifiers
 * and components. Two type flags drive what happens next: CombineMeshes hands rendering to a
 * combiner on the type's shared parent, and RegisterToRepository chooses between tag lists plus
 * tile registration and undoing the meta registration made during setup. Ground coordinates are
 * (x, y), and the world height is computed from the tile unless one is given. Material lookups
 * need ObjectMaterialCombiner to be initialized first.
 */
#region

using System;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using Zenject;

#endregion

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class ObjectFactory
{
    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject] [NotNull] private GameObjectManager gameObjectManager;
    [Inject] [NotNull] private VoxelInitializer voxelInitializer;
    [Inject] [NotNull] private TagRepo tagRepo;
    [Inject] [NotNull] private MetaRepositoryRegistrationService metaRepository;
    [Inject] [NotNull] private DynamicObjectRepo dynamicObjectRepo;
    [Inject] [NotNull] private ObjectPositionManager positionManager;
    [Inject] [NotNull] private ObjectComponentFactory componentFactory;
    [Inject] [NotNull] private TileEnumerator tileEnumerator;
    [Inject] [NotNull] private ObjectCounter objectCounter;
    [Inject] [NotNull] private TransparencyManager transparencyManager;
    [Inject] [NotNull] private ObjectMaterialCombiner objectMaterialCombiner;

    // @formatter:off
    [MethodImpl (MethodImplOptions.AggressiveInlining)] [NotNull]
    public UnityEngine.GameObject Create([NotNull] ObjectType type, [NotNull] UnityEngine.GameObject at)
        => (type == null ? throw new ArgumentNullException(nameof(type))
                         : at == null    ? throw new ArgumentNullException(nameof(at))
            : at.transform == null ? throw new ArgumentNullException("atTransform") : Create(type
          , at.transform.position.x
          , at.transform.position.z
          , default(UnityEngine.GameObject)
          , 0f
          , at.transform.rotation.eulerAngles.y));

    /// <summary>
    /// Uses the tile's x and y as ground coordinates and leaves every other setting at its default.
    /// </summary>
    [MethodImpl (MethodImplOptions.AggressiveInlining)] [NotNull]
    public UnityEngine.GameObject Create(ObjectType type, Tile at) => type      == null ? throw new NullReferenceException(nameof(type))
                                                                    : at        == null ? throw new NullReferenceException(nameof(at))
                                                                  : Create(type, at.x, at.y);

    /// <summary>
    /// Resolves the type by name through objectTypeRepo and forwards every other argument
    /// unchanged.
    /// </summary>
    [MethodImpl (MethodImplOptions.AggressiveInlining)] [NotNull]
    public UnityEngine.GameObject Create([NotNull] string type, float x = 0f, float y = 0f
      , [CanBeNull] UnityEngine.GameObject parent    = null, float z = 0f, float rot = 0f, int variation = -1
      , Faction                            faction   = Faction.Neutral, bool        addedSpawns = true)
        => type == null
            ? throw new ArgumentNullException(nameof(type))
            : Create(objectTypeRepo.Get(type), x, y, parent, z, rot, variation, faction, addedSpawns);

    [NotNull]
    public UnityEngine.GameObject Create(ObjectType type, float x = 0f, float y = 0f
      , [CanBeNull] UnityEngine.GameObject parent    = null, float height = 0f, float rot = 0f,  int variation = -1
      , Faction                            faction   = Faction.Neutral, bool        addedSpawns = true)
    {
        if (type.IsNull()) { throw new NullReferenceException(nameof(type)); }

        // A variation of -1 means random: a roll from 0 to 9999 is reduced modulo the prefab
        // count, so with 3 prefabs a roll of 7 gives variation 1. A type with no prefabs throws
        // DivideByZeroException here.
        if (variation == -1) {
            variation = UnityEngine.Random.Range(0, 10000) % type.modelInfo.Prefabs.Count;
        }

        var res = CreateGameObject(type.modelInfo, variation);
        // SetupGameObject registers the object with the meta repository first, so the Meta() check
        // below runs after that registration.
        SetupGameObject(res, type, x, y, parent, height, rot, faction, variation);

        if (res.Meta() == null) { throw new NullReferenceException("go.Meta()"); }

        // An Alpha below 1 makes the object transparent at that alpha.
        if (type.modelInfo.Alpha < 1f) { transparencyManager.MakeTransparent(res, in type.modelInfo.Alpha, true); }

        // Material ID 0 keeps the prefab's own material. Any other ID replaces it with that entry
        // from the combiner, where index 1 is the alpha-blended atlas material.
        if (type.modelInfo.MaterialID != 0) { res.GetComponentNotNull<UnityEngine.MeshRenderer>().material = objectMaterialCombiner.GetMaterial(type.modelInfo.MaterialID); }

        // Random modifiers run after the renderer setup and before componentFactory.Setup, so
        // component setup happens on the object with its final rotation and offset.
        ParseModifierStack(res, type.modelInfo.ModifierStack);
        componentFactory.Setup(res, type, addedSpawns);

        // Mesh-combined types only add a combiner to their shared parent and are never put in tag
        // lists here, even when RegisterToRepository is set.
        if (type.modelInfo.CombineMeshes) {
            gameObjectManager.GetParentFor(type).AddSingleComponent<ObjectMeshCombiner>();
        }
        else if (type.baseInfo.RegisterToRepository) {
            tagRepo.AddToTagLists(res);
        }

        if (type.modelInfo.DrawShadows == false) { DeactivateShadows(res); }

        AddToCollections(res);

        // Registered types record the object on each tile it covers. Unregistered types remove the
        // meta registration made in SetupGameObject.
        if (type.baseInfo.RegisterToRepository) {
            foreach (var tile in tileEnumerator.GetCoveredTiles(res, type, 0)) { tile.RegisterDrop(res); }
        }
        else {
            metaRepository.UnRegister(res);
        }

        return res;
    }
    // @formatter:on
    private static void DeactivateShadows([NotNull] UnityEngine.GameObject go)
    {
        if (go == null) { throw new ArgumentNullException(nameof(go)); }

        if (go.transform == null) { return; }

        // Moves every transform in the hierarchy, the root included, to layer 9 except objects
        // that carry a Light, and the root is then set to layer 9 regardless.
        // GetComponentsInChildren skips inactive children by default, so those keep their layer.
        foreach (var comp in
            go.transform.GetComponentsInChildren<UnityEngine.Transform>().NN()) {
            if (comp == null) { throw new NullReferenceException("componentsInChild"); }

            var sub = comp.gameObject;

            if (sub.HasComponent<UnityEngine.Light>() == false) { sub.layer = 9; }
        }

        go.layer = 9;
    }

    private void AddToCollections([NotNull] UnityEngine.GameObject go)
    {
        // Each component implementing IDynamicRepo is added to dynamicObjectRepo as a Component,
        // and an object with none adds nothing.
        var components = go.GetComponents<IDynamicRepo>();
        if (components == null) { return; }

        foreach (var drr in components) { dynamicObjectRepo.Add((UnityEngine.Component) drr); }
    }

    [NotNull]
    private UnityEngine.GameObject CreateGameObject([NotNull] ModelInfo mi, int variation)
    {
        if (mi.Prefabs == null) { throw new NullReferenceException("mi.Prefabs"); }

        if (mi.PrefabFull == null) { throw new NullReferenceException("mi.PrefabFull"); }

        // Looks up the prefab for the chosen variation. A prefab missing from the material atlas
        // only logs an error and is still instantiated by voxelInitializer.
        var prefab = mi.PrefabFullForVariation(variation);
        ObjectMaterialCombiner.CheckPresent(prefab);

        return voxelInitializer.Instantiate(prefab);
    }

    private void SetupGameObject([NotNull] UnityEngine.GameObject go
      , [NotNull]                         ObjectType          type, float x, float y
      , [CanBeNull]                       UnityEngine.GameObject parent, float z, float rot
      , Faction                           faction
      , int                               variation)
    {
        if (type.IsNull()) { throw new Exception("SetupGameObject: Type is null."); }

        // The name is the type name, a space and the number objectCounter returns for that name.
        go.name = type.name + " " + objectCounter.FindNextNumber(type.name);

        // Steps run in this order: meta registration, then world position and rotation, then
        // scale, then parenting. The position is written before any parent is attached.
        metaRepository.Register(go, type, faction, variation);
        SetupPosition(go,                      x, y, z, rot);
        SetupScale(go,                         type);
        SetupParent(go,                        type, parent);
    }

    private void SetupParent([NotNull] UnityEngine.GameObject go, [NotNull] ObjectType type, [CanBeNull] UnityEngine.GameObject parent)
    {
        // An explicit parent is attached with the flag false. Otherwise the object goes under the
        // type's default parent from gameObjectManager with the flag true.
        if (parent != null) {
            go.SetParent(parent, false);
        }
        else {
            go.SetParent(gameObjectManager.GetParentFor(type), true);
        }
    }

    private void SetupScale([NotNull] UnityEngine.GameObject go, [NotNull] ObjectType type)
    {
        if (go == null) { throw new ArgumentNullException(nameof(go)); }

        // Scale is written only when some axis differs from 1 by more than 0.01, so a ScaleY of
        // 1.005 with the other axes at 1 leaves the prefab's scale untouched.
        if (Math.Abs(type.modelInfo.ScaleY - 1f) > 0.01f || Math.Abs(type.modelInfo.ScaleX - 1f) > 0.01f || Math.Abs(type.modelInfo.ScaleZ - 1f) > 0.01f) {
            if (go.transform != null) {
                go.transform.localScale
                    = new UnityEngine.Vector3(type.modelInfo.ScaleX, type.modelInfo.ScaleY, type.modelInfo.ScaleZ);
            }
        }
    }

    private void SetupPosition([NotNull] UnityEngine.GameObject go, float x, float y, float z, float rot)
    {
        if (go == null) { throw new ArgumentNullException(nameof(go)); }

        if (positionManager.IsNull()) { throw new NullReferenceException(nameof(positionManager)); }

        if (go.transform == null) { throw new NullReferenceException("go.transform"); }

        var t = TileManager.Get(x, y);

        // nZ becomes the world height, and ground y becomes world z in the final position. Both
        // horizontal coordinates get a random offset below 0.0001, so objects created at the same
        // point are not exactly coincident. rot is a yaw in degrees about the up axis.
        var nZ = 0f;

        // With no tile at (x, y) the height stays 0. Otherwise a z whose magnitude exceeds 0.01 is
        // used as given, and anything smaller, including the default 0, asks positionManager for a
        // height from the tile.
        if (t != null) {
            nZ = Math.Abs(z) > 0.01f ? z : positionManager.GetHeightForObject(t, go);
        }
        // @formatter:off
        go.transform.SetPositionAndRotation(new UnityEngine.Vector3(x + (0.0001f * UnityEngine.Random.value)
          , nZ
          , y + (0.0001f * UnityEngine.Random.value))
          , UnityEngine.Quaternion.AngleAxis(rot, UnityEngine.Vector3.up));
        // @formatter:on
    }

    private void ParseModifierStack([NotNull] UnityEngine.GameObject cgo, [CanBeNull] string stack)
    {
        if (cgo == null) { throw new ArgumentNullException(nameof(cgo)); }

        var cgoTransform = cgo.transform;

        if (cgoTransform == null) { throw new NullReferenceException(nameof(cgoTransform)); }

        if (stack != null) {
            // The stack is a '+'-separated token list such as "rr+rtx", and unknown tokens are
            // ignored. "rr" turns the object by 0, 90, 180 or 270 degrees about up. "rtx", "rty"
            // and "rtz" shift it along that local axis by (value - 0.5) * 2 / 12, which ranges
            // from -1/12 to 1/12, so a value of 0.75 shifts by about 0.042.
            foreach (var mod in stack.Split('+')) {
                if (mod == "rr") { cgoTransform.Rotate(UnityEngine.Random.Range(0, 4) * 90 * UnityEngine.Vector3.up); }

                if (mod == "rtx") {
                    cgoTransform.Translate((UnityEngine.Random.value - 0.5f) * 2f * 1f / 12f
                                         * UnityEngine.Vector3.right);
                }

                if (mod == "rty") {
                    cgoTransform.Translate((UnityEngine.Random.value - 0.5f) * 2f * 1f / 12f
                                         * UnityEngine.Vector3.up);
                }

                if (mod == "rtz") {
                    cgoTransform.Translate((UnityEngine.Random.value - 0.5f) * 2f * 1f / 12f
                                         * UnityEngine.Vector3.forward);
                }
            }
        }
    }
}
