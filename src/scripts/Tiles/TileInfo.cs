/*
 * Describes a terrain tile type through public fields, each explained by its Documentation
 * attribute in the terrain category. The defaults make a tile walkable and wanderable, but not
 * buildable, solid or fertile, with a black world-map color and an empty scenery string.
 */
using UnityEngine;
using static DocumentationAttribute;

[Documentation("Info for floor tiles.", DocumentationAttribute.EInfoType.Terrain)]
public class TileInfo : ComponentInfo
{
    [Documentation("Can actors walk here?", EInfoType.Unspecified)]
    public bool Walkable = true;

    [Documentation("Will actors wander here?", EInfoType.Unspecified)]
    public bool Wanderable = true;

    [Documentation("Fixed rotation (otherwise random).", EInfoType.Unspecified)]
    public bool FixedRotation;

    /// <summary>
    /// Tile.IsBuildable also treats a tile without this flag as buildable once a foundation is
    /// registered on it.
    /// </summary>
    [Documentation("Can build normal buildings here.", EInfoType.Unspecified)]
    public bool BuildableGround;

    [Documentation("Can place items here and build things like bonfires.", EInfoType.Unspecified)]
    public bool SolidGround;

    [Documentation("Can build farms here.", EInfoType.Unspecified)]
    public bool Fertile;

    [Documentation("Height of every item/building on this tile.", EInfoType.Unspecified)]
    public float ChildHeight;

    [Documentation("Height level (0-1 = ocean/water, 2=sand, 3 = grass/main, 4-5=mountains)", EInfoType.Unspecified)]
    public int Level;

    [Documentation("Height of the tile on the world map", EInfoType.Unspecified)]
    public float WMHeight;

    [Documentation("Color of the tile on the world map", EInfoType.Unspecified)]
    public Color WMColor = Color.black;

    [Documentation("Scenery block for the world map, frequency,color,height,width", EInfoType.Unspecified)]
    public string WMScenery = "";

    /// <summary>
    /// It has no default, so it stays null unless it is set.
    /// </summary>
    [Documentation("Items to always spawn on top, e.g. earth -> mountain).", EInfoType.Unspecified)]
    public string SpawnOnTop;
}
