/*
 * Draws a fog-of-war overlay as a flat quad stretched over the map, with a texture holding one
 * texel per tile that starts opaque and turns transparent as tiles are revealed. ResetAll is
 * deferred through nextFrameManager and rebuilds the size, mesh and texture, and it must run
 * before TryReveal or FromArray, because it creates the pixels and revealed arrays. Reveals only
 * edit the in-memory pixels buffer and the parallel revealed flags. The change reaches the screen
 * only when UpdateTexture, registered once with everySecondManager, uploads the buffer.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.PrefabInstance,
    Bind.As.Single,
    false,
    "misc/FogOfWar", null,
    1, false)]
public class FogOfWarController : MonoBehaviour
{
    private Texture2D tex;
    private Color[] pixels;
    public bool[] revealed;
    [Inject, NotNull] private MapSizeInfo mapSize;
    [Inject, NotNull] private TileEnumerator tileEnumerator;
    [Inject, NotNull] private EverySecondManager everySecondManager;
    /// <summary>
    /// Set on the first ResetAll so that later resets do not register UpdateTexture a second time.
    /// </summary>
    private bool running;

    [Inject]
    private void Init([NotNull] NextFrameManager nextFrameManager)
    {
        nextFrameManager.Register(ResetAll);
    }

    public void ResetAll()
    {
        // Unity's overloaded equality reports a destroyed object as null, so the reset is skipped
        // instead of touching a dead transform.
        if (this == null || transform == null)
        {
            return; // Auto reloads might trigger Init before this object is instantiated
        }

        // SetupTexture replaces the texture, pixels and revealed arrays, so every reset discards
        // the current reveal state.
        SetupSize();
        SetupMesh();
        SetupTexture();
        if (!running)
        {
            running = true;
            everySecondManager.Register(UpdateTexture, gameObject, "UpdateFoWTexture");
        }
    }

    private void SetupSize()
    {
        if (this == null) throw new NullReferenceException(nameof(FogOfWarController));
        if (transform == null) throw new NullReferenceException(nameof(transform));
        if (mapSize == null) throw new NullReferenceException(nameof(mapSize));
        // Tile centres sit on integer coordinates, so the quad is centred at mapSize/2 - 0.5. For
        // a map size of 64 that is 31.5, and the unit mesh scaled by 64 spans -0.5 to 63.5,
        // covering the outer edges of tiles 0 and 63.
        transform.position = new Vector3(mapSize / 2f - 0.5f, 0.3f, mapSize / 2f - 0.5f);
        transform.localScale = new Vector3(mapSize, mapSize, mapSize);
    }


    private void SetupMesh()
    {
        if (this == null) throw new NullReferenceException(nameof(FogOfWarController));
        if (gameObject == null) throw new NullReferenceException(nameof(gameObject));
        var gocMeshFilter = gameObject.GetComponentNotNull<MeshFilter>();
        var mesh = gocMeshFilter.mesh;
        if (mesh == null) throw new NullReferenceException(nameof(mesh));
        mesh.Clear();

        // Vertices 0 to 3 form the top face. Vertices 4 to 7 sit lower, and after scaling by
        // mapSize the drop is 0.1 times the map size. Only vertices 4 to 6 are used, by strips
        // hanging from the low-x and low-z edges.
        mesh.vertices = new[]
        {
            // Mesh onscreen
            new Vector3(-0.5f, 0, -0.5f),
            new Vector3(0.5f, 0, -0.5f),
            new Vector3(-0.5f, 0, 0.5f),
            new Vector3(0.5f, 0, 0.5f),

            // Edged offscreen
            new Vector3(-0.5f, -0.1f, -0.5f),
            new Vector3(0.5f, -0.1f, -0.5f),
            new Vector3(-0.5f, -0.1f, 0.5f),
            new Vector3(0.5f, -0.1f, 0.5f),
        };

        // Each lower vertex repeats the UV of the top vertex above it, so the side strips are
        // painted with the texture's first row and first column.
        mesh.uv = new[]
        {
            new Vector2(0, 0),
            new Vector2(1, 0),
            new Vector2(0, 1),
            new Vector2(1, 1),

            new Vector2(0, 0),
            new Vector2(1, 0),
            new Vector2(0, 1),
            new Vector2(1, 1),

        };
        mesh.triangles = new[]
        {
            2, 1, 0,
            2, 3, 1,
            0, 1, 4,
            1, 5, 4,
            4, 2, 0,
            4, 6, 2,
        };
        mesh.RecalculateNormals();
    }

    private void SetupTexture()
    {
        const TextureWrapMode textureWrapMode = TextureWrapMode.Clamp;

        if (tex != null)
            Destroy(tex);
        // Trilinear filtering blends neighbouring one-tile texels, which softens the border
        // between fog and revealed tiles.
        tex = new Texture2D((int) mapSize, (int) mapSize) {name = "Fog of War", filterMode = FilterMode.Trilinear, anisoLevel = 5, wrapMode = textureWrapMode};
        pixels = tex.GetPixels();
        if (pixels == null) throw new NullReferenceException(nameof(pixels));
        for (var i = 0; i < (int) mapSize * (int) mapSize; i++)
        {
            pixels[i] = blocked;
        }

        // Shares the pixels indexing, y * mapSize + x.
        revealed = new bool[pixels.Length];

        if (this == null) throw new NullReferenceException(nameof(FogOfWarController));
        if (gameObject == null) throw new NullReferenceException(nameof(gameObject));
        var meshRenderer = gameObject.GetComponent<MeshRenderer>();
        if (meshRenderer == null) throw new ArgumentNullException(nameof(meshRenderer));
        var meshRendererMaterial = meshRenderer.material;
        if (meshRendererMaterial == null) throw new ArgumentNullException(nameof(meshRendererMaterial));
        meshRendererMaterial.mainTexture = tex;
        meshRendererMaterial.renderQueue = 3100; //Transparent+100, to be displayed after walls etc.
    }

    /// <summary>
    /// Returns true if at least one tile around go was newly revealed, and false if go has no tile.
    /// The |= operator does not short-circuit, so TryReveal runs for every tile even after one
    /// succeeds.
    /// </summary>
    public bool Reveal(GameObject go, int range)
    {
        if (go == null) throw new NullReferenceException(nameof(go));
        var revealed = false;
        if (TileManager.Get(go) != null)
        {
            foreach (var tile in tileEnumerator.TilesAround(go, range))
            {
                revealed |= TryReveal(tile);
            }
        }

        return revealed;
    }

    public bool TryReveal(Tile tile)
    {
        if (tile == null) throw new NullReferenceException(nameof(tile));
        if (revealed == null) throw new NullReferenceException(nameof(revealed));
        if (pixels == null) throw new NullReferenceException(nameof(pixels));
        if (tile.x < 0 || tile.x >= mapSize) throw new Exception($"Invalid x position {tile.x}/{(int) mapSize}");
        if (tile.y < 0 || tile.y >= mapSize) throw new Exception($"Invalid y position {tile.y}/{(int) mapSize}");
        if (revealed.Length != (int) mapSize * (int) mapSize) throw new Exception($"Invalid revealed array length {revealed.Length}/{(int) mapSize}");
        // Row-major index: on a map size of 64, tile (3, 2) gives 2 * 64 + 3 = 131.
        var index = tile.y * (int) mapSize + tile.x;
        if (index < 0 || index >= revealed.Length)
        {
            Debug.LogError($"Invalid index{index} {revealed.Length}");
            return false;
        }

        // Only the first reveal of a tile returns true and calls MakeVisible; later calls are
        // no-ops.
        if (!revealed[index])
        {
            revealed[index] = true;
            pixels[index] = active;
            tile.MakeVisible();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Keeps the caller's array as the reveal state. It only clears fog on flagged tiles and never
    /// restores blocked pixels for unflagged ones. A mismatched length is logged and the current
    /// state is left as it was.
    /// </summary>
    internal void FromArray([NotNull] bool[] _revealed)
    {
        if (_revealed.Length == (int) mapSize * (int) mapSize)
        {
            revealed = _revealed;
            for (var x = 0; x < mapSize; x++)
            {
                for (var y = 0; y < mapSize; y++)
                {
                    var index = y * (int) mapSize + x;
                    if (index < 0 || index >= revealed.Length)
                    {
                        Debug.LogError($"Invalid index {x} {y} {index} {revealed.Length}");
                    }
                    else if (revealed[index])
                    {
                        if (pixels == null) throw new NullReferenceException(nameof(pixels));
                        pixels[index] = active;
                        TileManager.GetNotNull(x, y).MakeVisible();
                    }
                }
            }
        }
        else
        {
            Debug.LogError("invalid reveal size " + _revealed.Length + " / " + (int) mapSize + "²");
        }
    }

    private void UpdateTexture()
    {
        if (tex != null)
        {
            // Uploads the whole buffer every time, so any number of reveals since the last call
            // show up together.
            tex.SetPixels(pixels);
            tex.Apply();
        }
    }

    /// <summary>
    /// Unrevealed tiles are drawn opaque black, and revealed ones use a colour with zero alpha.
    /// </summary>
    public Color blocked = Color.black;
    public Color active = new Color(0, 0, 0, 0);

}
