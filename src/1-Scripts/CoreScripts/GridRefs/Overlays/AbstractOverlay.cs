/*
 * Draws a per-tile color map as one texture laid over the whole map. Awake hides the renderer and
 * subscribes UpdateTexture to the hover-tile and building-rotation signals. Activate stores a
 * Tile-to-Color function, shows and sizes the object, and paints once. Later signals repaint only
 * while the renderer is shown. The texture is made on the first paint and then reused, one pixel
 * per tile.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class AbstractOverlay : MonoBehaviour
{
    Texture2D tex;
    private MeshRenderer meshRenderer;
    Func<Tile, Color> ColorFunction;

    [Inject]
    [NotNull]
    private MapSizeInfo mapSize;

    [Inject]
    [NotNull]
    private Signal.HoverTileChanged hoverTileChanged;

    [Inject]
    [NotNull]
    private Signal.BuildingRotated buildingRotated;

    private void Awake()
    {
        meshRenderer = GetComponent<MeshRenderer>();
        Deactivate();
        hoverTileChanged.Listen(UpdateTexture);
        buildingRotated.Listen(UpdateTexture);
    }

    public void Deactivate()
    {
        if (meshRenderer != null)
        {
            meshRenderer.enabled = false;
        }
    }

    public void Activate([NotNull] Func<Tile, Color> _ColorFunction)
    {
        ColorFunction = _ColorFunction;
        if (meshRenderer == null) throw new NullReferenceException(nameof(meshRenderer));
        meshRenderer.enabled = true;
        if (this == null) throw new NullReferenceException("this");
        if (transform == null) throw new NullReferenceException(nameof(transform));
        // Centers the object over tiles 0 to size-1 and lifts it 0.15 above the ground; for a size
        // of 64 this gives (31.5, 0.15, 31.5) with a scale of 64.
        transform.position = new Vector3(.5f, 0, .5f) * (((int)mapSize) - 1) + Vector3.up * 0.15f;
        transform.localScale = Vector3.one * ((int)mapSize);
        UpdateTexture();
    }

    public void UpdateTexture()
    {
        // Unity's overloaded equality makes this true once the component is destroyed, so signal
        // callbacks that arrive afterwards do nothing.
        if (this == null) return;
        if (meshRenderer == null) return;
        if (!meshRenderer.enabled) return;

        if (tex == null)
        {
            tex = new Texture2D((int)mapSize, (int)mapSize, TextureFormat.ARGB32, false)
            {
                filterMode = FilterMode.Point,
                name = "Overlay"
            };
        }


        var pixels = tex.GetPixels();
        if (pixels == null) throw new ArgumentNullException(nameof(pixels));

        if (ColorFunction != null)
        {
            for (int x = 0; x < (int)mapSize; x++)
            {
                for (int y = 0; y < (int)mapSize; y++)
                {
                    Tile t = TileManager.Get(x, y);

                    // Pixels are laid out row by row: tile (3, 2) on a 64-wide map lands at pixel
                    // 3 + 2*64 = 131. Point filtering keeps each tile a hard-edged cell.
                    pixels[x + y * (int)mapSize] = ColorFunction.Invoke(t);

                }
            }
        }

        tex.SetPixels(pixels);
        tex.Apply();

        if (meshRenderer == null) throw new NullReferenceException(nameof(meshRenderer));
        var meshRendererMaterial = meshRenderer.material;
        if (meshRendererMaterial == null) throw new ArgumentNullException(nameof(meshRendererMaterial));
        meshRendererMaterial.mainTexture = tex;
    }
}
