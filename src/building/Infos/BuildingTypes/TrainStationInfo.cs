/*
 * Configuration data for a train station building, whose Tracks text lists stop tiles per platform
 * and which instantiates as TrainStationCC.
 */
using System;
using JetBrains.Annotations;

[Documentation("Train Station.", DocumentationAttribute.EInfoType.Building)]
public class TrainStationInfo : DepotInfo
{
    [NotNull, Documentation("List of tiles where trains will stop, separated by ',', multiple platforms separated by 'newline'", DocumentationAttribute.EInfoType.Unspecified)]
    public string Tracks = "";

    public override Type InstantiationType => typeof(TrainStationCC);
}
