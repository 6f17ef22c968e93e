using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <item type="Class">
/// <description>
/// Information regarding the voxel model.
/// </description>
/// <group>General</group>
/// </item>
[Documentation("Information regarding the voxel model.", DocumentationAttribute.EInfoType.General)]
public class ModelInfo : ComponentInfo
{
    /// <summary>Scale in x-dimension.</summary>
    [Documentation("Scale in x-dimension.", DocumentationAttribute.EInfoType.Unspecified)]
    public float ScaleX = 1f;

    /// <summary>Scale in y-dimension.</summary>
    [Documentation("Scale in y-dimension.", DocumentationAttribute.EInfoType.Unspecified)]
    public float ScaleY = 1f;

    /// <summary>Scale in z-dimension.</summary>
    [Documentation("Scale in z-dimension.", DocumentationAttribute.EInfoType.Unspecified)]
    public float ScaleZ = 1f;

    /// <summary>How many animation steps per second.</summary>
    [Documentation("How many animation steps per second.", DocumentationAttribute.EInfoType.Unspecified)]
    public float AnimationSpeed = 1f;

    /// <summary>Height at which arrows etc. are displayed.</summary>
    [Documentation("Height at which arrows etc. are displayed.", DocumentationAttribute.EInfoType.Unspecified)]
    public float Height = 1f;

    /// <summary>Opaqueness of the model. This can be 1 for fully opaque or less than 1 for transparent. Note that the exact value makes no difference.</summary>
    [Documentation("Opaqueness of the model. This can be 1 for fully opaque or less than 1 for transparent. Note that the exact value makes no difference.", DocumentationAttribute.EInfoType.Unspecified)]
    public float Alpha = 1f;

    /// <summary>Ignore other modifiers and set the height of this object (e.g. for tile overhangs).</summary>
    [Documentation("Ignore other modifiers and set the height of this object (e.g. for tile overhangs).", DocumentationAttribute.EInfoType.Unspecified)]
    public float HeightOverride = -1f;

    /// <summary>ID of the material to use. (0=standard, 1=transparent)</summary>
    /// <group>Unspecified</group>
    [Documentation("ID of the material to use. (0=standard, 1=transparent)", DocumentationAttribute.EInfoType.Unspecified)]
    public int MaterialID;

    /// <summary>Number of building animation frames.</summary>
    /// <group>Unspecified</group>
    [Documentation("Number of building animation frames.", DocumentationAttribute.EInfoType.Unspecified)]
    public int BuildFrames;

    /// <summary>Number of animation frames (e.g. walking).</summary>
    [Documentation("Number of animation frames (e.g. walking).", DocumentationAttribute.EInfoType.Unspecified)]
    public int AnimationFrames = 1;

    /// <summary>Number of model variations (e.g. colonists). To use this, create as many model files, e.g. xxx1.vox, xxx2.vox etc.</summary>
    /// <group>Unspecified</group>
    [Documentation("Number of model variations (e.g. colonists). To use this, create as many model files, e.g. xxx1.vox, xxx2.vox etc.", DocumentationAttribute.EInfoType.Unspecified)]
    public int ModelVariations;

    /// <summary>Catches shadows from lights.</summary>
    [Documentation("Catches shadows from lights.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool DrawShadows = true;

    /// <summary>Extract top face. Used for tiles.</summary>
    [Documentation("Extract top face. Used for tiles.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool TopLayerOnly;

    /// <summary>Used for UI elements.</summary>
    [Documentation("Used for UI elements.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool DestroyAfterAnimationCycle;

    /// <summary>Show an arrow when in build mode, e.g. conveyor belts.</summary>
    [Documentation("Show an arrow when in build mode, e.g. conveyor belts.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool ShowIndicationArrow;

    /// <summary>Animation starts automatically when object is spawned, e.g. UI or scenery.</summary>
    [Documentation("Animation starts automatically when object is spawned, e.g. UI or scenery.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool AnimationAutoStart;

    /// <summary>Random time offset for animation</summary>
    [Documentation("Random time offset for animation", DocumentationAttribute.EInfoType.Unspecified)]
    public float AnimationRandomOffset;

    /// <summary>Animation is synced automatically, e.g. harvest indicators.</summary>
    [Documentation("Animation is synced automatically, e.g. harvest indicators.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool AnimationAutoSync;

    /// <summary>Do not actually spawn (used for ocean).</summary>
    [Documentation("Do not actually spawn (used for ocean).", DocumentationAttribute.EInfoType.Unspecified)]
    public bool DoNotSpawn;

    /// <summary>Combine adjacent meshes. Do not use for non-static things. (used for floor tiles).</summary>
    [Documentation("Combine adjacent meshes. Do not use for non-static things. (used for floor tiles).", DocumentationAttribute.EInfoType.Unspecified)]
    public bool CombineMeshes;

    /// <summary>Override the size of the bounding box (where to click to select an object). Note: This is overridden when you specify Walls.</summary>
    [Documentation("Override the size of the bounding box (where to click to select an object). Note: This is overridden when you specify Walls.", DocumentationAttribute.EInfoType.Unspecified)]
    public Vector3 BoundingBoxExtent = Vector3.zero;

    /// <summary>Is overhang between two terrain types, e.g. Floor_Dark_Lowground=Floor_Dark_MountainBase.</summary>
    [Documentation("Is overhang between two terrain types, e.g. Floor_Dark_Lowground=Floor_Dark_MountainBase.", DocumentationAttribute.EInfoType.Unspecified)]
    public string Overhang;

    /// <summary>field: +-separated list of modifiers to be applied when spawning (rtx, rty, rtz, rr).</summary>
    /// <group>Unspecified</group>
    [Documentation("ield: +-separated list of modifiers to be applied when spawning (rtx, rty, rtz, rr).", DocumentationAttribute.EInfoType.Unspecified)]
    public string ModifierStack;

    /// <summary>Use special material. Used for ocean and water.</summary>
    /// <group>Unspecified</group>
    [Documentation("Use special material. Used for ocean and water.", DocumentationAttribute.EInfoType.Unspecified)]
    public string CustomMaterial;

    /// <summary>Special effects to add. Multiple effects can be separated by ;.</summary>
    /// <group>Unspecified</group>
    [Documentation("Special effects to add. Multiple effects can be separated by ;.", DocumentationAttribute.EInfoType.Unspecified)]
    [NotNull]
    public string SpecialPrefabs = "";

    /// <summary>Height of special effects.</summary>
    /// <group>Unspecified</group>
    [Documentation("Height of special effects.", DocumentationAttribute.EInfoType.Unspecified)]
    public float SpecialHeight;

    /// <summary>Color of special effect lights.</summary>
    [Documentation("Color of special effect lights.", DocumentationAttribute.EInfoType.Unspecified)]
    public Color SpecialLightColor = new Color(0f, 0f, 0f, 0f);

    /// <summary>Range of special effect lights.</summary>
    [Documentation("Range of special effect lights.", DocumentationAttribute.EInfoType.Unspecified)]
    public float SpecialLightRange;

    /// <summary>Intensity of special effect lights.</summary>
    [Documentation("Intensity of special effect lights.", DocumentationAttribute.EInfoType.Unspecified)]
    public float SpecialLightIntensity;

    /// <summary>Flicker intensity of special effect lights.</summary>
    [Documentation("Flicker intensity of special effect lights.", DocumentationAttribute.EInfoType.Unspecified)]
    public float SpecialLightFlicker;

    /// <summary>Icon. (generated internally)</summary>
    [Documentation("Icon. (generated internally)", DocumentationAttribute.EInfoType.Unspecified)]
    public Texture2D icon;

    /// <summary>Generate IconsForAllVariations</summary>
    [Documentation("Generate IconsForAllVariations", DocumentationAttribute.EInfoType.Unspecified)]
    public bool IconsForAllVariations;

    private List<VoxTemplate[]> _prefabs;

    [Inject]
    [NotNull]
    private readonly Zenject.Lazy<ObjectTypeRepo> objectTypeRepo;

    [Inject]
    [NotNull]
    private readonly DiContainer diContainer;

    public int indexOfFullVariation(VoxTemplate[] getPrefabs)
    {
        return Mathf.Min(getPrefabs.Length - 1, Mathf.Max(0, BuildFrames - 1));
    }

    [NotNull]
    public VoxTemplate PrefabFullForVariation(int i)
    {
        if (i < 0) throw new Exception($"Invalid index {i}");
        if (i >= Prefabs.Count) throw new Exception($"Invalid index {i}/{Prefabs.Count}");
        VoxTemplate prefabFullForVariation = GetPrefabs(i)[indexOfFullVariation(GetPrefabs(i))];
        if (prefabFullForVariation == null) { throw new ArgumentNullException(nameof(prefabFullForVariation)); }

        return prefabFullForVariation;
    }

    [NotNull]
    public VoxTemplate PrefabFull => PrefabFullForVariation(0);

    [NotNull]
    public List<VoxTemplate[]> Prefabs => _prefabs ?? (_prefabs = CreatePrefabs());

    public int ModelCount => (ModelVariations != 0 ? ModelVariations : 1) * AnimationFrames;

    public void InvalidatePrefabs() { _prefabs = null; }

    public static bool PrefabsExist(string basefilename) =>
        Directory.GetFiles(Path.GetDirectoryName(basefilename)).Any(f => f.EndsWith(".vox"));

    [NotNull]
    public List<VoxTemplate[]> CreatePrefabs()
    {
        var result = new List<VoxTemplate[]>();
        try
        {
            int count = ModelVariations != 0 ? ModelVariations : 1;
            for (int i2 = 0; i2 < count; i2++)
            {
                string vstring = ModelVariations != 0 ? (i2+1).ToString() : "";
                var objectType = objectTypeRepo.Value.Get(name);
                string filename = objectType.basefilename + vstring + ".vox";

                string filenameS = objectType.basefilename + vstring + "S.vox";
                if (!File.Exists(filenameS)) { filenameS = null; }
                if (File.Exists(filename))
                {
                    var voxImporter = diContainer.Instantiate<VoxImporter>();
                    voxImporter.Init(filename, filenameS, name, TopLayerOnly, objectType);
                    try
                    {
                        VoxTemplate[] prefabs = voxImporter.Import();
                        if (prefabs == null)
                        {
                            throw new Exception("Error loading voxel model for " + filename);
                        }

                        result.Add(prefabs);
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Error loading " + filename, e);
                    }
                }
                else
                {
                    throw new Exception("Prefab not found: " + filename);
                }
            }
        }
        catch (Exception e)
        {
            throw new Exception("Error creating prefabs for type " + name, e);
        }

        return result;
    }

    [NotNull]
    public VoxTemplate[] GetPrefabs(int i)
    {
        if (i >= Prefabs.Count)
        {
            Debug.LogError($"Prefab {i} > {Prefabs.Count} for {name}.");
            i = 0;
        }

        if (Prefabs[i] == null) { throw new NullReferenceException($"Prefabs[{i}]"); }
        return Prefabs[i];
    }
}

/// <item type="Class">
/// <description>
/// Adding this to an object will cause it to be automatically spawned onto maps.
/// </description>
/// <seeAlso cref="T:(set)SpawnModifierInfo" />
/// <group>Scenery</group>
/// </item>
[Serializable]
[Documentation("Adding this to an object will cause it to be automatically spawned onto maps.", DocumentationAttribute.EInfoType.Scenery)]
public class SpawnerInfo : ComponentInfo
{
    /// <summary>Relative spawning frequency.</summary>
    [Documentation("Relative spawning frequency.", DocumentationAttribute.EInfoType.Unspecified)]
    public float SpawnFrequency;

    /// <summary>Number range of objects per spawn (e.g. 3:5 trees).</summary>
    [NotNull]
    [Documentation("Number range of objects per spawn (e.g. 3:5 trees).", DocumentationAttribute.EInfoType.Unspecified)]
    public NumRange SpawnClusterSize = new NumRange(0, 0);

    /// <summary>How spread apart are things in a spawn cluster.</summary>
    [Documentation("How spread apart are things in a spawn cluster.", DocumentationAttribute.EInfoType.Unspecified)]
    public int SpawnClusterExtent = 1;

    /// <summary>Minimum number of spawns relative to map size (e.g. 0.0001).</summary>
    [Documentation("Minimum number of spawns relative to map size (e.g. 0.0001).", DocumentationAttribute.EInfoType.Unspecified)]
    public float SpawnMinimum;

    /// <summary>Tiles types on which it can spawn.</summary>
    [CanBeNull]
    [Documentation("Tiles types on which it can spawn.", DocumentationAttribute.EInfoType.Unspecified)]
    public string[] SpawnTiles;

    /// <summary>Height levels on which it can spawn. (0=ocean, 1=water, 2=sand, 3=grass, 4=soil, 5=rock)</summary>
    [CanBeNull]
    [Documentation("Height levels on which it can spawn. (0=ocean, 1=water, 2=sand, 3=grass, 4=soil, 5=rock)", DocumentationAttribute.EInfoType.Unspecified)]
    public int[] SpawnLevels;

    /// <summary>Minimum tier to spawn (0 = all, 1=grassland, 2=desert, 3=dark...)</summary>
    [Documentation("Minimum tier to spawn (0 = all, 1=grassland, 2=desert, 3=dark...)", DocumentationAttribute.EInfoType.Unspecified)]
    public int SpawnMinimumTier;

    /// <summary>Spawn in clumps (e.g. rocks).</summary>
    [Documentation("Spawn in clumps (e.g. rocks).", DocumentationAttribute.EInfoType.Unspecified)]
    public bool SpawnCohesive;

    /// <summary>Spawn on top of other objects (e.g. clay and ore).</summary>
    [Documentation("Spawn on top of other objects (e.g. clay and ore).", DocumentationAttribute.EInfoType.Unspecified)]
    public bool CanSpawnOnOtherItems;

    /// <summary>Only spawn where your people can go.</summary>
    [Documentation("Only spawn where your people can go.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool RequireWalkable;

    public float CalcSpawnFrequency([NotNull] TileInfo tiletype, [CanBeNull]
        [ItemNotNull]
        List<SpawnModifierInfo> spawnmodifiers, int tier)
    {
        if (tiletype == null) throw new ArgumentNullException(nameof(tiletype));
            var f = SpawnFrequency;
        if (tier < SpawnMinimumTier) return 0;
        if (spawnmodifiers != null)
        {
            foreach (var smod in spawnmodifiers)
            {
                foreach (var component in smod.SpawnModifiers.CommaSplit())
                {
                    if (name == component.Split('*')[0])
                    {
                        f *= component.Split('*')[1].NN("?").ToFloat();
                    }
                }
            }
        }

        if (!CanSpawnOn(tiletype)) return 0;

        return f;
    }

    public bool CanSpawnScenery(Tile tile) => CanSpawnOn(tile.type) &&
                                              (tile.Free() || (CanSpawnOnOtherItems && !(tile.stuffOnTile.Count() > 1)));

    public bool CanSpawnOn([CanBeNull] TileInfo ti)
    {
        if (ti == null) { return false; }
        if (SpawnTiles != null && SpawnTiles.Length != 0 && !SpawnTiles.Contains(ti.name)) { return false; }

        if (SpawnLevels != null && SpawnLevels.Length != 0 && !SpawnLevels.Contains(ti.Level)) { return false; }

        return true;
    }
}
