/*
 * Building settings for a social building; objects with it are created as SocialBuildingCC, and it
 * adds no fields.
 */
using System;

[Serializable]
[Documentation("A place where colonists meet and socialize; they sit on its settler interaction spots.", DocumentationAttribute.EInfoType.Building)]
public class SocialBuildingInfo : BuildingInfo
{
    public override Type InstantiationType => typeof(SocialBuildingCC);
}
