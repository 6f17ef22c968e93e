/*
 * A map modifier with no fields: its presence alone carries the setting.
 */
using System;

[Serializable]
[Documentation("Hides the recommendations panel on this map.", DocumentationAttribute.EInfoType.MapModifier)]
public class DisableRecommendationsInfo : ComponentInfo
{
}
