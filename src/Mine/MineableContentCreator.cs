/*
 * For each newly added entity with MineableInfo, builds a list of item names from MinesTo plus
 * RandomLootAmount random item types of the current campaign tier, which is tier 1 without
 * campaign progress. For plain objects the list is appended to the object's own mineable content.
 * For AttachToSoil objects it goes to the first object on the tile, and the entity is parented to
 * that object. Names and objects are also recorded in MineableResources and MineableGameObjects.
 * SpawnOnRemove is copied into the meta SpawnOnMine that MiningExecutor spawns during cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, false)]
public class MineableContentCreator : AbstractSystem<MineableInfo>
{
    [NonSerialized] [NotNull] public List<GameObject> MineableGameObjects = new List<GameObject>();

    /// <summary>
    /// All individual objects left that can be mined.
    /// </summary>
    [NonSerialized] [NotNull] public List<string> MineableResources = new List<string>();

    [Inject] [NotNull] private ItemTypes itemTypes;
    [Inject] [NotNull] private EverySecondManager everySecondManager;
    [InjectOptional] [CanBeNull] private CampaignProgress campaignProgress;

    public override void OnAddEntity(Entity<MineableInfo> newEntity)
    {
        if (this == null) throw new NullReferenceException("this == null ");
        
        GameObject gameObject = newEntity.gameObject;
        MineableGameObjects.Add(gameObject);
        MineableInfo type = newEntity.type;

        List<string> mineables = new List<string>();
        if (type.MinesTo != null) mineables = Util.ParseRecipieString(type.MinesTo).ToList();

        gameObject.Meta().SpawnOnMine = type.SpawnOnRemove;
        
        for (int i = 0; i < type.RandomLootAmount; i++)
        {
            // Each draw is independent, so duplicates can occur. When no item type has the tier,
            // that draw adds nothing.
            ObjectType randomLootType = itemTypes.Where(t => t != null && t.baseInfo.Tier == (campaignProgress?.Tier ?? 1)).RandomOrDefault();
            if (randomLootType != null) mineables.Add(randomLootType.name);
        }
        
        if (type.AttachToSoil)
        {
            // The ore gets OreVisibilityUpdater, with the every-second manager assigned here.
            gameObject.AddComponentNotNull<OreVisibilityUpdater>().everySecond = everySecondManager;
            GameObject goOnTile = TileManager.Get(gameObject)?.stuffOnTile.FirstOrDefault();

            if (goOnTile != null)
            {
                AnimationCC animationCc = goOnTile.GetComponent<AnimationCC>();
                if (animationCc != null) animationCc.SetFrameManual(1);
                
                // While a saved game is loading, the content is not added to the tile object or to
                // MineableResources.
                if (!SerializableRepresentationOfGameState.loading)
                {
                    MineableResources.AddRange(mineables);
                    goOnTile.AccessMineableContent().AddRange(mineables);
                }

                gameObject.SetParent(goOnTile, true);
                // ??= keeps a SpawnOnMine the tile object already has.
                goOnTile.Meta().SpawnOnMine ??= type.SpawnOnRemove;
            }
            else
            {
                Debug.LogError("attachto " + gameObject.GetObjectType().name);
            }
        }
        else
        {
            MineableResources.AddRange(mineables);
            gameObject.AccessMineableContent().AddRange(mineables);
            // Marks random loot so that MiningJobCC can skip unlock registration; only set for
            // non-attached objects.
            gameObject.Meta().randomMineableContent = type.RandomLootAmount > 0;
        }
    }
}
