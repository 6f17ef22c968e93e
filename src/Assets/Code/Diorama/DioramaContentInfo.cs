/*
 * A serializable ComponentInfo that carries a whole diorama as one string; the field stays null
 * until set.
 */
using System;
using JetBrains.Annotations;

[Serializable]
[Documentation("Content of a diorama shown behind the main menu (as written by the diorama export).", DocumentationAttribute.EInfoType.General)]
public class DioramaContentInfo : ComponentInfo
{
	[CanBeNull]
	[Documentation("Tiles and the objects on them: one JSON object per tile, separated by ;")]
	public string Content;
}
