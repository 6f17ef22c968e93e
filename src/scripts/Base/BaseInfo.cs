/*
 * Holds per-object-type settings shared by every kind of object as public fields with defaults,
 * each described by its Documentation attribute. It extends ComponentInfo, so it also carries the
 * name and the reflected DefinedFields list. No behaviour is defined here; the fields are plain
 * data.
 */
using System;
using JetBrains.Annotations;

[Documentation("Basic/universal object information.", DocumentationAttribute.EInfoType.General)]
public class BaseInfo: ComponentInfo
{
	/// <summary>
	/// Read together with Size: zero is the documented value for square footprints, so a zero here
	/// does not mean a footprint with no width.
	/// </summary>
	[Documentation("Use if a building is not square. Leave empty/as 0 if square. ", DocumentationAttribute.EInfoType.Unspecified)]
	public int SizeWidth;
	
	[Documentation("Tier this item belongs to.", DocumentationAttribute.EInfoType.Unspecified)] 
    public int Tier;
    
    [Documentation("Additional height to be added to other items on this tile.", DocumentationAttribute.EInfoType.Unspecified)]
    public float AddHeightForItems;
    
    /// <summary>
    /// Defaults to Neutral, so an info that never sets it gives a neutral object.
    /// </summary>
    [Documentation("Default faction (Player, Neutral, Enemy)", DocumentationAttribute.EInfoType.Unspecified)]
    public Faction Faction = Faction.Neutral;
    
    /// <summary>
    /// Defaults to true, so an object is left out of saves only when this is set to false.
    /// </summary>
    [Documentation("Is saved to save file.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool Serializable = true;

    /// <summary>
    /// Defaults to 1, a single-tile footprint.
    /// </summary>
    [Documentation("How many tiles are occupied by this object in either direction.", DocumentationAttribute.EInfoType.Unspecified)]
    public int Size = 1;

    [Documentation("Add a collider. This will prevent colonists and other creatures from walking through this object.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool AddCollider = false;

    /// <summary>
    /// Defaults to true, so objects must opt out explicitly.
    /// </summary>
    [Documentation("Register in object repository. Should usually be true except for UI elements.", DocumentationAttribute.EInfoType.Unspecified)] 
    public bool RegisterToRepository = true;

    [Documentation("Prevent object from spawning (for modding).", DocumentationAttribute.EInfoType.Unspecified)]
    public bool PreventSpawn = false;
    
    [Documentation("Invisible in user interface.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool InvisibleToUser = false;

    [Documentation("Visible even when inside fog of war.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool IgnoreFogOfWar = false;

    [Documentation("Always spawn at the same height regardless of the underlying tile.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool IgnoreTileHeight = false;

    [Documentation("Can be selected by clicking on it.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool Selectable = false;

    [Documentation("Scenery that is automatically removed when something is built on top, e.g. a worm.", DocumentationAttribute.EInfoType.Unspecified)]
	public bool IsAutoRemoveScenery = false;

	/// <summary>
	/// Free text with one entry per line, each holding the five comma-separated values in the
	/// listed order; this class does no parsing, so a malformed entry is not rejected here.
	/// </summary>
	[Documentation("Other objects to spawn alongside (e.g. the tracks in the train station). List of ObjectType,relx,rely,relz,rot, multiple lines with one entry per line", DocumentationAttribute.EInfoType.Unspecified)]
	public string AdditionalSpawns;
}
