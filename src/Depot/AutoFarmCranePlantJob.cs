/*
 * A crane job that creates a plant on a seed tile, carries it, and drops it on a target tile.
 * GetTarget steers the crane to the seed tile while the state is still its default value and to
 * the target tile afterwards. OnBegin creates and loads the plant, and OnEnd drops it off.
 * Serialization stores the plant type by name, the seed tile as a position and the plant as a
 * string, which is turned back into an object only in a delayed callback.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class AutoFarmCranePlantJob : Depot.AbstractCraneJob
{
    private ObjectType plantType;
    public Tile seedTile;
    private GameObject plant;


    [Inject]
    [NotNull]
    private ObjectFactory objectFactory;

    [Inject]
    [NotNull]
    private ObjectTypeRepo objectTypeRepo;

    public AutoFarmCranePlantJob([NotNull] DepotCrane crane, [NotNull] Tile seedTile, [NotNull] Tile targetTile, [NotNull] ObjectType plantType, [NotNull] ObjectFactory objectFactory, [NotNull] ObjectTypeRepo objectTypeRepo)
        : base(crane, targetTile, targetPosition: null, startbias: 0.25f, endbias: 1f / 12)
    {
        if (seedTile == null)
        {
            throw new ArgumentNullException("seedTile");
        }

        if (plantType == null)
        {
            throw new ArgumentNullException("plantType");
        }

        this.plantType = plantType;
        this.seedTile = seedTile;
        this.objectFactory = objectFactory;
        this.objectTypeRepo = objectTypeRepo;
    }


    internal override Vector3 GetTarget()
    {
        if (seedTile == null) throw new NullReferenceException("seedTile");

        if (targetTile == null) throw new NullReferenceException("targetTile");

        // Tiles convert to positions here; the default crane state means the seed has not been
        // picked up yet.
        return craneState != default(CraneState) ? targetTile : seedTile;
    }

    protected override void OnBegin()
    {
        if (objectFactory == null)
        {
            // Injected fields are lost when the job is saved, so a loaded job injects itself
            // before use.
            this.Inject();
        }
        if (objectFactory == null)
        {
            throw new NullReferenceException("objectFactory");
        }
        if (seedTile == null)
        {
            throw new NullReferenceException("seedTile");
        }
        if (crane == null)
        {
            throw new NullReferenceException("crane");
        }

        if (plantType == null)
        {
            throw new NullReferenceException("plantType");
        }

        // The plant is created on the seed tile and then attached to the crane, which carries it
        // from there.
        plant = objectFactory.Create(plantType, seedTile);
        if (plant == null)
        {
            throw new NullReferenceException("plant");
        }

        crane.Load(plant);
    }

    protected override void OnEnd()
    {
        crane.DropOff(targetTile);
    }


    [SerializeField] private string _plantType;
    [SerializeField] private string _plant;
    [SerializeField] private Vector3 _seedTile;

    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        _plantType = plantType?.name;
        _plant = plant.Serialize();
        _seedTile = seedTile;
    }

    
    public override void OnAfterDeserialize()
    {
        base.OnAfterDeserialize();
        // Injection has to come first because objectTypeRepo is needed below to look up the plant
        // type.
        this.Inject();
        // The plant object is resolved later by OnDelayedDeserialize, not in this method.
        DelayedDeserializationBehaviour.Schedule(OnDelayedDeserialize);

        if (!string.IsNullOrEmpty(_plantType))
        {
            plantType = objectTypeRepo.Get(_plantType);
        }

        seedTile = _seedTile.Deserialize();
        if (seedTile == null)
        {
            throw new NullReferenceException("seedTile");
        }
    }
    
    private void OnDelayedDeserialize()
    {
        if (!string.IsNullOrEmpty(_plant))
        {
            plant = _plant.Deserialize();
        }
    }
}
