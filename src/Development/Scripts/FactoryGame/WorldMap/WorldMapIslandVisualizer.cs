/*
 * Builds the world-map view of every island as merged cube meshes. Initialize takes the mesh of a
 * hidden primitive cube, then Create handles each island: it generates the tile map, places a root
 * object, attaches a mouse selector and samples terrain into per-colour matrix lists. RealiseMerge
 * then turns those lists into combined mesh objects. ToMerge is shared state that CreateVoxelModel
 * and CreateSceneryBlocks fill and RealiseMerge clears after each island, and cubeMesh must be set
 * before any merge.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy, Bind.As.Single, true)]
public class WorldMapIslandVisualizer : MonoBehaviour
{
    [Inject]
    [NotNull]
    private WorldMapIslandGenerator islandGenerator;

    [Inject]
    [NotNull]
    private ObjectTypeRepo objectTypeRepo;

    [Inject]
    [NotNull]
    private DiContainer diContainer;

    public GameObject circlePrefab;

    private Mesh? cubeMesh;

    [NotNull]
    private IDictionary<Color, IList<Matrix4x4>> ToMerge = new Dictionary<Color, IList<Matrix4x4>>();
    public int scale = 2;
    public float islandsize = 1.5f;

    [NotNull]
    private readonly LookupGenerator<Color, Material> materialGenerator = new(GenerateMaterial);
    private static readonly int Glossiness = Shader.PropertyToID("_Glossiness");
    private static readonly int SpecularHighlights = Shader.PropertyToID("_SpecularHighlights");
    private static readonly int GlossyReflections = Shader.PropertyToID("_GlossyReflections");

    private static Material GenerateMaterial(Color arg)
    {
        // Uses an instanced Standard material with glossiness 0.25 and specular highlights and
        // glossy reflections switched off.
        Material mat = new(Shader.Find("Standard"))
        {
            enableInstancing = true,
            color = arg
        };
        mat.SetFloat(Glossiness, 0.25f);
        mat.SetInt(SpecularHighlights, 0);
        mat.SetInt(GlossyReflections, 0);
        return mat;
    }

    public void Initialize([NotNull] WorldMap wm)
    {
        // The primitive only supplies its cube mesh, so it is deactivated to keep it out of the
        // scene.
        var tempCube = GameObject.CreatePrimitive(PrimitiveType.Cube).NN();
        tempCube.SetActive(false);
        cubeMesh = tempCube.GetComponentNotNull<MeshFilter>().sharedMesh;

        foreach (var island in wm.islands)
        {
            Create(island);
        }
    }

    private void Create([NotNull] Island island)
    {
        var map = island.CreateMap();
        var size = map.CINN<MapSizeInfo>().Size;

        islandGenerator.Init(map, island.seed);

        var go = new GameObject("Island " + island.num);
        go.SetParent(gameObject, true);

        var goTransform = go.transform.NN();

        // Grid position maps to world X and Z, e.g. position (2, 1) gives X = 16 - 4 - 5 = 7 and Z
        // = 7 - 3.5 = 3.5.
        float posX = island.position.x * 8f - 4f - 5f;
        float posY = island.position.y * 7f - 3.5f;

        goTransform.position = new Vector3(posX, 0f, posY);
        // With islandsize 1.5 the island is scaled to 0.015.
        goTransform.localScale = Vector3.one * islandsize / 100f;

        diContainer
            .InstantiateComponent<IslandMouseSelector>(go)
            .Init(island);

        CreateVoxelModel(go, size, map, island.visited);

        RealiseMerge(go);
    }

    private void CreateVoxelModel([NotNull] GameObject go, int size, [NotNull] MapInfo map, bool visited)
    {
        // Helper whose transform is moved for each tile only to read its localToWorldMatrix, and
        // it is destroyed afterwards.
        var cube = new GameObject();
        cube.SetParent(go, true);

        var cubeTransform = cube.transform.NN();

        // Samples every scale-th tile, so a size of 100 with scale 2 gives 50 by 50 columns.
        for (var x = 0; x < size; x += scale)
        {
            for (var z = 0; z < size; z += scale)
            {
                var typeName = islandGenerator.GetTerrainType(map, x, z);
                var type = objectTypeRepo.Get(typeName).CINN<TileInfo>();

                // Visited islands are drawn in grey tones.
                var color = visited ? type.WMColor.ToGrayScale(0.3f, 0.3f) : type.WMColor;

                // Tiles with zero or negative height get neither a column nor scenery.
                if (type.WMHeight > 0f)
                {
                    // Centres the island on its root, e.g. size 100 puts x = 0 at -50.
                    cubeTransform.localPosition = new Vector3(x - size / 2, 0f, z - size / 2);
                    // Columns are 1.25 times the step wide (2.5 for scale 2), so neighbours
                    // overlap and leave no gaps.
                    cubeTransform.localScale = new Vector3(scale * 1.25f, type.WMHeight * scale, scale * 1.25f);

                    if (!ToMerge.ContainsKey(color))
                    {
                        ToMerge.Add(color, new List<Matrix4x4>());
                    }

                    ToMerge[color].NN().Add(cubeTransform.localToWorldMatrix);

                    CreateSceneryBlocks(type, cube);
                }
            }
        }

        Destroy(cube);
    }

    [NotNull]
    private LookupGenerator<TileInfo?, (float, float, float, Color)> SceneryLookup = new LookupGenerator<TileInfo?, (float chance, float size, float height, Color color)>(type =>
    {
        if (type == null || string.IsNullOrEmpty(type.WMScenery))
            return (0f, 0f, 0f, Color.black);

        var split = type.WMScenery.Split(',');
        float chance = split[0].NN().ToFloat();
        float height = split[2].NN().ToFloat();
        float size = split[3].NN().ToFloat();
        ColorUtility.TryParseHtmlString(split[1], out var color);
        return (chance, size, height, color);
    });

    private void CreateSceneryBlocks([NotNull] TileInfo type, [NotNull] GameObject cube)
    {
        if (type == null)
        {
            throw new System.ArgumentNullException(nameof(type));
        }

        if (cube == null)
        {
            throw new System.ArgumentNullException(nameof(cube));
        }

        // The block is a child of the tile helper, so its zero position and its scale are relative
        // to the current tile's transform.
        GameObject cube2 = new GameObject();

        cube2.SetParent(cube, true);

        var cube2Transform = cube2.transform.NN();

        var (chance, size, height, color) = SceneryLookup.Get(type);

        // A chance of 0.2 adds a block on roughly one tile in five.
        if (chance > Random.value)
        {
            cube2Transform.localPosition = Vector3.zero;
            cube2Transform.localScale = new Vector3(size, height, size);

            if (!ToMerge.ContainsKey(color))
            {
                ToMerge.Add(color, new List<Matrix4x4>());
            }

            ToMerge[color].NN().Add(cube2Transform.localToWorldMatrix);
        }
    }

    private void RealiseMerge([NotNull] GameObject islandgo)
    {
        foreach (var element in ToMerge)
        {
            var color = element.Key;
            var list = element.Value.NN();

            // Meshes are merged in batches of 50 cubes, e.g. 120 matrices give ceil(2.4) = 3
            // objects holding 50, 50 and 20.
            const int destinationArraySize = 50;
            var count = Mathf.Ceil((float) list.Count / destinationArraySize);

            for (var i = 0; i < count; i++)
            {
                var lis = list.Skip(i * destinationArraySize).Take(destinationArraySize);
                var go = new GameObject("Combined " + color);
                go.SetParent(islandgo, true);
                var mf = go.AddComponentNotNull<MeshFilter>();
                mf.mesh = new Mesh();
                mf.mesh.CombineMeshes(lis.Select(ToCombineInstance).ToArray());
                go.AddComponentNotNull<MeshRenderer>().material = materialGenerator.Get(color);
            }
        }

        // Clearing keeps one island's cubes out of the next island's merge.
        ToMerge.Clear();
    }

    /// <summary>
    /// Each instance reuses the shared cube mesh, placed by the stored matrix.
    /// </summary>
    private CombineInstance ToCombineInstance(Matrix4x4 go)
    {
        return new CombineInstance() {mesh = cubeMesh, transform = go};
    }
}
