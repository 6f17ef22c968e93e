/*
 * A crane job that moves to a plant's tile and harvests that plant through the mining executor
 * when the job ends. The plant reference is saved as a string and restored on deserialization,
 * while the executor is re-injected on demand.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class AutoFarmCraneHarvestJob : Depot.AbstractCraneJob
{
    [NotNull]
    private PlantCC plant;

    [Inject]
    [NotNull]
    private MiningExecutor miningExecutor;


    public AutoFarmCraneHarvestJob([NotNull] DepotCrane crane, [NotNull] PlantCC plant, [NotNull] Tile targetTile, [NotNull] MiningExecutor miningExecutor)
        : base(crane, targetTile, targetPosition: null, startbias: 1f / 12, endbias: 0.25f)
    {
        if (crane == null)
        {
            throw new ArgumentNullException("crane");
        }

        if (plant == null)
        {
            throw new ArgumentNullException("plant");
        }

        if (targetTile == null)
        {
            throw new ArgumentNullException("targetTile");
        }

        this.plant = plant;
        if (plant == null)
        {
            throw new NullReferenceException("plant");
        }

        this.miningExecutor = miningExecutor;
        // Starting in MOVETOTARGET sends the crane straight to the plant's tile.
        craneState = CraneState.MOVETOTARGET;
    }

    protected override void OnEnd()
    {
        if (miningExecutor == null)
        {
            // The injected executor is not serialized, so after loading it stays null until it is
            // injected here.
            this.Inject();
        }

        // If the plant no longer exists by the end of the job, nothing is harvested.
        if (plant != null)
        {
            miningExecutor.Mine(plant.gameObject, null, null, null, targetTile, false, true);
        }
    }


    [SerializeField] private string _plant;

    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        SerializationUtil.MonoBehaviourToString(plant, ref _plant);
    }

    public override void OnAfterDeserialize()
    {
        base.OnAfterDeserialize();
        SerializationUtil.StringToMonoBehaviour(_plant, ref plant);
    }
}
