using System;

/// <summary>
/// Things with this component can be mined by buildings.
/// </summary>
[Serializable]
[Documentation("Things that can be mined by buildings, e.g. oil wells", DocumentationAttribute.EInfoType.Scenery)]
public class NaturalResourceInfo : ComponentInfo
{
}
