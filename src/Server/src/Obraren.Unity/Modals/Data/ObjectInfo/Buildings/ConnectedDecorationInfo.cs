/*
 * Building data whose instances get the ConnectedDecorationCC component.
 */
using System;

[Documentation("Connected decoration (walls, hedges etc.).", DocumentationAttribute.EInfoType.Building)]
public class ConnectedDecorationInfo : BuildingInfo
{
    public override Type InstantiationType => typeof(ConnectedDecorationCC);
}
