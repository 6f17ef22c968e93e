/*
 * Snapshot of one world object. The static FromWorld copies its transform, meta info and every
 * ISerializeComponent into this object's fields. Loading needs three calls on the same instance in
 * this order: DeserializeBase creates the object through the factory, restores its meta info and
 * tile placement, and sets go. DeserializeComponents then applies the saved component data to go,
 * and FinalizeObject runs the build finalizer. The later two calls depend on go being set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JetBrains.Annotations;
using Zenject;

[Serializable]
public class SerializableWorldObject
{
    public string givenname;
    /// <summary>
    /// References to this object elsewhere in a save are its name (SerializationExt.Serialize), so
    /// DeserializeBase sets go.name before registering the object again.
    /// </summary>
    public string name;
    public string spawnOnMine;
    public List<string> mineableContentLeft;
    /// <summary>
    /// Unity's JsonUtility writes a null list as an empty one, so this flag keeps a null list
    /// distinct from an empty list.
    /// </summary>
    public bool mineableContentLeftNull;

    /// <summary>
    /// True when the object was listed in its tile's itemsOnTile at save time.
    /// </summary>
    public bool droppedOnGround;
    public List<string> additionalSpawns;
    public int prefabNum;
    public Faction faction;

    public Vector3 position;
    public Quaternion rotation;
    public string type;

    public List<SerializableComponent> components;

    public GameObject go;

    public bool randemMiningContent;

    /// <summary>
    /// The injected fields are used only when loading; FromWorld creates instances with new, so
    /// they stay unset on the save path.
    /// </summary>
    [Inject] [NotNull] private ObjectFactory objectFactory;

    [Inject] [NotNull] private MetaRepositoryRegistrationService metaRepository;

    [Inject] [NotNull] private DiContainer diContainer;

    [Inject] [NotNull] private InjectionFastPath injectionFastPath;

    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;

    [Inject] [NotNull] private UnlockChecker unlockChecker;

    [Inject] [NotNull] private ObjectBuildFinalizer buildFinalizer;
    
    [Inject] [NotNull] private NextFrameManager5 nextFrameManager5;

    [NotNull]
    public static SerializableWorldObject FromWorld([NotNull] GameObject go)
    {
        if (go == null)
        {
            throw new ArgumentNullException(nameof(go));
        }

        var meta = go.Meta();
        var wo = new SerializableWorldObject
        {
            position = go.SafePosition(),
            rotation = go.SafeRotation(), name = go.name, type = go.GetObjectType().name, faction = meta.faction,
            givenname = meta.givenname, prefabNum = meta.prefabNum
        };
        // The == true turns a missing tile (null from ?.) into false.
        wo.droppedOnGround = go.GetTile()?.itemsOnTile.Contains(go) == true;
        wo.randemMiningContent = meta.randomMineableContent;
        wo.mineableContentLeft = meta.mineableContentLeft;
        wo.mineableContentLeftNull = meta.mineableContentLeft == null;
        wo.spawnOnMine = meta.SpawnOnMine;
        wo.components = new List<SerializableComponent>();
        // Turns the objects into names; a null list stays null.
        wo.additionalSpawns = meta.additionalSpawns.Serialize();
       

        // A component that fails is logged and left out, and the object is saved without its data.
        foreach (var serializeComponent in go.GetComponents<ISerializeComponent>().NN("GetComponents"))
        {
            try
            {
                wo.components.Add(new SerializableComponent().Serialize(serializeComponent));
            }
            catch (Exception e)
            {
                Debug.LogError($"Error serializing {serializeComponent}: {e}");
            }
        }

        return wo;
    }

    public void DeserializeBase()
    {
        if (type == null)
        {
            throw new NullReferenceException(nameof(type));
        }



        // The factory gets only x, z and yaw; the full saved position and rotation are set below.
        go = objectFactory.Create(type,
                position.x, position.z, 
            null, 0,
            rotation.eulerAngles.y,
            -1, faction, addedSpawns: false); // the additional spawns are saved themselves and linked again below

        if (go == null)
        {
            throw new NullReferenceException(nameof(go));
        }


        // The object is lifted from the tile at its factory position here, and ProcessDrop or
        // RegisterDrop puts it back further down once the position and meta info are restored.
        var tile0 = TileManager.Get(in go);
        
        tile0?.ProcessPickup(go, null, arrange: false);

        // Unregistered before the rename and registered again afterwards, with the saved faction
        // and prefabNum, so the repository sees the saved name.
        metaRepository.UnRegister(go);
        go.name = name ?? throw new NullReferenceException(nameof(name));
        
        go.transform.NN().position = position;
        go.transform.NN().rotation = rotation;


        metaRepository.Register(go, objectTypeRepo.Get(type), faction, prefabNum);

        var metaInfo = go.Meta();
        if (givenname == null)
        {
            Debug.LogError(@"Given name is null for " + name);
        }
        else
        {
            metaInfo.givenname = givenname;
        }

        // The saved list is kept unless the flag says it was null, in which case null is restored
        // instead of an empty list.
        metaInfo.mineableContentLeft = mineableContentLeft;
        if (mineableContentLeftNull)
        {
            metaInfo.mineableContentLeft = null;
        }

        metaInfo.randomMineableContent = randemMiningContent;
        metaInfo.SpawnOnMine = spawnOnMine;
        // The linking is deferred because the spawned objects may not exist yet;
        // DelayedDeserializationBehaviour.Execute runs it after all game-state parts finish.
        if (additionalSpawns != null)
        {
            DelayedDeserializationBehaviour.Schedule(() =>
            {
                metaInfo.additionalSpawns = new List<GameObject>();
                SerializationUtil.StringToGameObjectList(additionalSpawns, metaInfo.additionalSpawns);
            });
        }

        // Only items that lay on the ground are dropped again, without a smoke cloud; all other
        // objects are just registered with their tile.
        if (droppedOnGround && go.GetObjectType().IsItem)
        {
            var tile1 = TileManager.Get(in go);
            tile1?.ProcessDrop(go, null, smokeCloud: false);
        }
        else
        {
            TileManager.Get(in go)?.RegisterDrop(go);
        }

        // Deferred through nextFrameManager5, then skipped if the object is gone by then; only
        // objects on a Player-faction tile register with the unlock checker.
        nextFrameManager5.Register((() =>
        {
            if (go != null)
            {
                if (TileManager.Get(in go)?.faction == Faction.Player)
                {
                    unlockChecker.RegisterType(go);
                }
            }
        }));
    }

    /// <summary>
    /// Each component gets the container and injection fast path before it deserializes, because
    /// instances read back from JSON are not injected. A failing component is logged and the rest
    /// still run.
    /// </summary>
    public void DeserializeComponents()
    {
        if (components == null)
        {
            throw new NullReferenceException(nameof(components));
        }

        foreach (SerializableComponent serializableComponent in components)
        {
                
            try
            {
                serializableComponent.diContainer = diContainer;
                serializableComponent.injectionFastPath = injectionFastPath;
                serializableComponent.Deserialize(go);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error deserializing {serializableComponent}: {e}");
            }
        }
    }

    public void FinalizeObject()
    {
        if (go == null)
        {
            throw new NullReferenceException(nameof(go));
        }

        // Objects still under construction skip the build finalizer.
        var constructionJobCc = go.GetComponent<ConstructionJobCC>();
        if (constructionJobCc == null)
        {
            buildFinalizer.Process(go);
        }

    }
}
