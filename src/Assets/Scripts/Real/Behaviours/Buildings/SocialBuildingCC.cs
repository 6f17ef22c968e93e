using System;

/// <summary>
/// A place where colonists meet and socialize, sitting on its seats.
/// </summary>
[Serializable]
public class SocialBuildingCC : BuildingCC<SocialBuildingInfo>
{
}
