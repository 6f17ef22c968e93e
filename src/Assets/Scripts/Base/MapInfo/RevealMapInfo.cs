/*
 * A map modifier with no fields; adding it to a map is the whole setting.
 */
using System;

[Serializable]
[Documentation("The whole map is visible from the start (no fog of war).", DocumentationAttribute.EInfoType.MapModifier)]
public class RevealMapInfo : ComponentInfo
{
}
