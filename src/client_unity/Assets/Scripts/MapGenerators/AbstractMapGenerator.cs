using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// Base class for map generation strategies.
/// </summary>
public abstract class AbstractMapGenerator : MonoBehaviour
{
    [Inject, NotNull] private ObjectTypeRepo objectTypeRepo;

    /// <summary>
    /// Gets the terrain type for the given position.
    /// </summary>
    /// <param name="x">The x coordinate.</param>
    /// <param name="y">The y coordinate.</param>
    [NotNull]
    public abstract string GetTerrainType(int x, int y);

    [NotNull]
    public string GetTerrainType(Vector2 v)
    {
        return GetTerrainType(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y));
    }

    [NotNull]
    public TileInfo GetTerrainTileInfo(Vector2 v)
    {
        return objectTypeRepo.Get(GetTerrainType(v)).CINN<TileInfo>();
    }

    /// <summary>
    /// Initializes the generation strategy with the given seed.
    /// </summary>
    /// <param name="seed">The random seed.</param>
    public virtual void Initialize(int seed)
    {
    }

    [NotNull]
    public virtual IEnumerator GenerateObjects()
    {
        yield break;
    }
}
