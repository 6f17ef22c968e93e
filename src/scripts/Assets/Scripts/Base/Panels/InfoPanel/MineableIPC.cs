/*
 * Shows what a selected rock or vein yields when mined, as a fixed row of five icon slots followed
 * by a difficulty label. Each slot i is bound to callbacks that read the mineable contents again,
 * map them to object types, and pick the i-th distinct type. The slots refresh on a new selection
 * and after a mining task runs. The difficulty text comes from thresholds on the type's
 * TimeToMine.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using static ExtMetaGameObject;
using static ExtGameObject;

/**
 * When rock or vein in InfoPanel is selected,
 * it will show a label saying CanBeMined, the mineable contents with their counts
 * and the mining difficulty
 */
public class MineableIPC : AbstractIPC
{
        public GameObject selectedObject;

        [NotNull]
        [Inject]
        private ObjectTypeRepo objectTypeRepo;

        [NotNull]
        [Inject]
        private Signal.MiningTaskExecuted miningTaskExecuted;

        public override void Initialize(object o)
        {
                selectedObject = o as GameObject;
        }

        public override void UpdateUI()
        {
                uiRepo.Label(gameObject)
                      .UIText(localization.Get("UI.CanBeMined") + ": ");
                
                var repo = uiRepo.IconGridContainer(gameObject, 1, 6);
                
                // There are always five slots. Distinct types past the fifth are not shown, and
                // slots past the last distinct type get the Empty icon, an empty count, a
                // transparent colour and no tooltip.
                for (var i = 0; i < 5; i++)
                {
                        // The for loop variable is shared across iterations, so without this copy
                        // every lambda would read its final value of 5.
                        var helper = i;
                        uiRepo.ButtonIcon(repo)
                            .UIIconTex(() => Icon(helper), infoPanelNewSelection, miningTaskExecuted)
                            .UIText(() => Count(helper),   infoPanelNewSelection, miningTaskExecuted)
                            .UITooltip(() => ToolTipGen(helper), TooltipPosition, TooltipPivot, TooltipAnchor)
                            .UIColorImage(() => Exists(helper) ? Color.white : new Color(0, 0, 0, 0), infoPanelNewSelection, miningTaskExecuted)
                            .UIDisableBackground()
                            .UIDisableHighlight();
                }

                // Mining difficulty
                uiRepo.Label(gameObject)
                      .UIText(MiningDifficulty, infoPanelNewSelection)
                      .UITooltip("UI.MiningDifficulty");
        }

        private string MiningDifficulty()
        {
                if (selectedObject == null) return "?";
                var type = selectedObject.GetObjectType();
                if (type.mineableInfo == null) return "?";
                // Thresholds are checked from high to low. For example, 50 gives Hard, 30 gives
                // Normal and 29 gives Easy.
                if (type.mineableInfo.TimeToMine >= 60) return localization.Get("MiningDifficulty.VeryHard");
                if (type.mineableInfo.TimeToMine >= 45) return localization.Get("MiningDifficulty.Hard");
                if (type.mineableInfo.TimeToMine >= 30) return localization.Get("MiningDifficulty.Normal");
                return localization.Get("MiningDifficulty.Easy");
        }

        [CanBeNull]
        private ToolTipInfo ToolTipGen(int i)
        {
                var minable = GetMineables();
                if (minable == null) return null;
                // Distinct keeps first-occurrence order, so Icon, Exists, Count and ToolTipGen all
                // agree on which type sits in slot i.
                var objectTypes = minable.Distinct().ToList();
                return objectTypes.Count <= i ? null : new ToolTipInfo(objectTypes.ElementAt(i).NN());
        }

        private bool Exists(int i)
        {
                var minable = GetMineables();
                if (minable == null) return false;
                return minable.Distinct().Count() > i;
        }

        [CanBeNull]
        private string Count(int i)
        {
                var minable    = GetMineables();
                // The count is how often the i-th distinct type occurs. For example, contents [A,
                // B, A] give "2" in slot 0 and "1" in slot 1.
                if (minable == null || minable.Distinct().Count() <= i) return "";
                var type       = minable.Distinct().ElementAt(i);
                var minableNNN = GetMineables();
                return minableNNN?.Where(t => t == type).Count().ToString();
        }

        [CanBeNull]
        private Texture Icon(int i)
        {
                var minable = GetMineables();
                if (minable == null) return IconTextureBuffer.Get("Empty");
                var objectTypes = minable.Distinct().ToList();
                return objectTypes.Count <= i ? IconTextureBuffer.Get("Empty") : objectTypes.ElementAt(i)?.GetIcon();
        }

        [CanBeNull]
        private IEnumerable<ObjectType> GetMineables()
        {
                // When Real() yields null, every slot callback treats the object as having no
                // contents.
                var go = selectedObject.Real();
                if (go == null) return null;
                // Null content entries are dropped before each one is looked up in objectTypeRepo.
                return go.AccessMineableContent().NotNull().Select(objectTypeRepo.Get);
        }
}
