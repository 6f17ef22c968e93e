using System;
using UnityEngine;

[Documentation("Cargo port behavior.", DocumentationAttribute.EInfoType.Building)]
public class HarbourInfo : PickerInfo
{
    [Documentation("Relative coordinate where the ship docks.", DocumentationAttribute.EInfoType.Unspecified)]
    public Vector3 DockingPoint;

    /// <summary>
    /// The field initializer sets the default to 8 export tiles.
    /// </summary>
    [Documentation("Tiles for export.", DocumentationAttribute.EInfoType.Unspecified)]
    public int ExportTiles = 8;

    /// <summary>
    /// Overrides the PickerInfo property so that this info names HarbourCC as the type to
    /// instantiate.
    /// </summary>
    public override Type InstantiationType
    {
        get { return typeof (HarbourCC); }
    }
}
