/*
 * Declares the zeppelin station building, a depot storage that needs no road connection and
 * reports ZeppelinStationCC as its base type.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Documentation("A station inbetween zeppelins can travel. ", DocumentationAttribute.EInfoType.Building)]
public class ZeppelinStationInfo : DepotInfo
{
    public override Type InstantiationType => typeof(ZeppelinStationCC);
}

[Serializable]
public class ZeppelinStationCC : DepotStorageCC, INeedsNoRoadConnection
{
    public override Type BaseType()
    {
        return typeof(ZeppelinStationCC);
    }
}
