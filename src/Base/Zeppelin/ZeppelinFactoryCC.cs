/*
 * Defines the zeppelin factory building, which keeps up to ZeppelinDepotInfo.ZeppelinCount
 * zeppelins tied to it. OnFinalize spawns once and registers CheckAndSpawn with the periodic
 * manager. Each later call creates at most one ZeppelinUnit and records it with this factory as
 * its depot. The list is saved as strings and resolved on load, and destroying the factory
 * destroys every zeppelin in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Documentation("A zeppelin factory - produces zeppelins when spawned.", DocumentationAttribute.EInfoType.Building)]
public class ZeppelinDepotInfo : BuildingInfo
{
    public override Type InstantiationType => typeof(ZeppelinFactoryCC);
    [Documentation("Number of zeppelins to spawn.")] public int ZeppelinCount = 3;
}

[Serializable]
public class ZeppelinFactoryCC : BuildingCC<ZeppelinDepotInfo>, IFinalizationCallbackReceiver
{
    [SerializeField] private List<string> _zeppelins;
    [NotNull] public List<GameObject> zeppelins = new List<GameObject>();

    [Inject, NotNull] private   ObjectFactory            objectFactory;
    [Inject, NotNull] private   ObjectTypeRepo           objectTypeRepo;
    [Inject, NotNull] private   EveryFifthSecondManager  everyFifthSecondManager;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);
        objectFactory = injectionFastPath.objectFactory;
        objectTypeRepo = injectionFastPath.objectTypeRepo;
        everyFifthSecondManager = injectionFastPath.everyFifthSecondManager;
    }

    public void OnFinalize()
    {
        CheckAndSpawn();
        everyFifthSecondManager.Register(CheckAndSpawn, gameObject, nameof(ZeppelinFactoryCC) + "." + nameof(this.CheckAndSpawn));
    }

    /// <summary>
    /// Nothing spawns while loading, because saved zeppelins come back through _zeppelins instead.
    /// With ZeppelinCount 3 and an empty list, the first call makes one zeppelin and the next two
    /// calls bring the list to three.
    /// </summary>
    private void CheckAndSpawn()
    {
        if (this != null && gameObject != null && zeppelins.Count < type.ZeppelinCount && SerializableRepresentationOfGameState.loading == false)
        {
            var zeppelin   = objectFactory.Create(objectTypeRepo.Get("ZeppelinUnit"), gameObject);
            var zeppelinCc = zeppelin.GetComponent<ZeppelinCC>();
            if (zeppelinCc == null)
            {
                throw new ArgumentNullException(nameof(zeppelinCc));
            }

            // The depot is set right after creation, since a zeppelin without one is destroyed
            // when a save is loaded.
            zeppelinCc.depot = this;
            zeppelins.Add(zeppelin);
        }
    }

    private void OnDestroy()
    {
        foreach (var zeppelin in zeppelins)
        {
            objectDestroyer.Destroy(zeppelin, true);
        }
    }

    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        SerializationUtil.GameObjectListToString(zeppelins, ref _zeppelins);
    }

    public override void OnDelayedDeserialize()
    {
        base.OnDelayedDeserialize();
        if (_zeppelins != null)
        {
            SerializationUtil.StringToGameObjectList(_zeppelins, zeppelins);
        }
    }
}
