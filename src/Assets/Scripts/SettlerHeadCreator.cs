/*
 * Builds the header row of the settler management screen and wires each of its icons to a sort
 * order. CreateLine instantiates the "ui/SettlerLine" prefab under the given transform, hides its
 * background image and sets up the name header. It then fills its "IconPanel" with icons in a
 * fixed order: tool, five colour zones, selectable task groups and workshops. Clicking an icon
 * hands smc a key function that it sorts settlers by. Workshop icons also recolour on every
 * everySecond signal from GetColorForWorkshop, which checks built workshops and active player
 * actors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
#pragma warning disable 168, 414

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class SettlerHeadCreator
{
    [Inject, NotNull] private UIRepo           uiRepo;
    [Inject, NotNull] private ObjectTypeRepo   objectTypeRepo;
    /// <summary>
    /// Read together with manualWorkshopCcs to tell whether a workshop of a given type exists.
    /// </summary>
    [Inject, NotNull, ItemNotNull] private               List<AutomaticWorkshopCC> automaticWorkshopCcs;
    [Inject, NotNull, ItemNotNull] private               List<ManualWorkshopCC>    manualWorkshopCcs;
    [Inject, NotNull] private TaskGroupRepo taskGroupRepo;
    [Inject, NotNull] private SettlerUIFunctions settlerUIFunctions;
    [Inject, NotNull] private Signal.EverySecondSecond        everySecond;
    [Inject, NotNull] private FactionUtil factionUtil;

    public void CreateLine([NotNull] Transform transform, [NotNull] SettlerManagementScreen smc)
    {
        var prefab = Resources.Load<GameObject>("ui/SettlerLine");
        var go     = UnityEngine.Object.Instantiate(prefab);
        // Each required child or component that is missing throws at once, so a broken prefab
        // fails here rather than later.
        if (go == null) throw new ArgumentNullException(nameof(go));
        var goTransform = go.transform;
        if (goTransform == null) throw new ArgumentNullException(nameof(goTransform));

        goTransform.SetParent(transform, false);
        var component = goTransform.GetComponent<Image>();
        if (component == null) throw new ArgumentNullException(nameof(component));
        component.enabled = false;

        SetNameHeader(go, smc);

        var find = goTransform.Find("IconPanel");
        if (find == null) throw new ArgumentNullException(nameof(find));
        var IconPanel = find.gameObject;

        AddIconsForTool(IconPanel, smc);
        AddIconsForColorZones(IconPanel, smc);
        AddIconsForTaskGroups(IconPanel, smc);
        AddIconsForWorkshops(IconPanel, smc);
    }


    private void SetNameHeader([NotNull] GameObject go, [NotNull] SettlerManagementScreen smc)
    {
        if (go == null) throw new NullReferenceException(nameof(go));

        var goTransform = go.transform;
        if (goTransform == null) throw new ArgumentNullException(nameof(goTransform));

        var find = goTransform.Find("SettlerIcon");
        // Null-conditional: a missing "SettlerIcon" child leaves headIcon null and reaches the
        // throw below.
        var headIcon = find?.gameObject.UIIcon("People");
        if (headIcon == null) throw new ArgumentNullException("SettlerIcon");

        headIcon.AddComponentNotNull<WelmeraButton>().gameObject.UIAction(delegate
        {
            // Sorts by given name; null actors and actors without meta get the empty string.
            smc.SetSortFunction(a => a==null || !a.gameObject.HasMeta() ? "" : a.Meta().givenname);
        });
        // Clears the first TextMeshPro text found under the row.
        go.GetComponentInChildrenNotNull<TextMeshProUGUI>().text = "";

        var realTransform = go.RealTransform();
        // Unlike the settler icon, the idle icon is optional: each missing step returns quietly.
        if (realTransform == null) return;
        var idleIcon = realTransform.Find("IdleIcon");
        if (idleIcon == null) return;
        var actor = idleIcon.gameObject.Real();
        if (actor == null) return;

        actor.UIColorImage(uiRepo.ColorSelected)
        .UITooltip("UI.IdleColonists");
    }


    private void AddIconsForTool([NotNull] GameObject IconPanel, [NotNull] SettlerManagementScreen smc)
    {
        uiRepo.LabelIcon(IconPanel)
            .UIIcon("Build")
            .UIColorImage(uiRepo.ColorSelected)
            .UIAction(() => smc.SetSortFunction(
                          a =>
                          {
                              var t = a.Real()?.workSystem.skillEvaluator.equippedToolOrWeapon.Real();
                              // Negated quality, so a quality-3 tool gives -3 and ranks before a
                              // quality-1 tool at -1; no tool at all gives 999.
                              return t == null ? 999 : -t.Quality;
                          }))
            .UITooltip("UI.ToolAssignment");
    }


    private void AddIconsForWorkshops([NotNull] GameObject IconPanel, [NotNull] SettlerManagementScreen smc)
    {
        foreach (var wt in objectTypeRepo.WorkshopsWhatNeedToBeSet)
        {
            // Captured copy, so each icon's lambdas keep their own workshop type.
            var wt1 = wt;
            var texture = wt.GetIcon();
            uiRepo.LabelIcon(IconPanel)
                .UIIcon(texture)
                .UITooltip(() => new ToolTipInfo(wt1))
                .UIAction(() => smc.SetSortFunction(a => settlerUIFunctions.WorkshopPossible(a)
                                                             ? -a.Real()?.workSystem.levels.GetWorkshopLevelBase(wt1)
                                                             : 0))
                .UIRawImageColoring()
                .UIColorImage(() => GetColorForWorkshop(wt1), everySecond);
        }
    }


    private Color GetColorForWorkshop([NotNull] ObjectType wt)
    {
        // Grey-normal when no automatic or manual workshop of this type is built.
        if (!automaticWorkshopCcs.Concat<MetaWorldObjectController>(manualWorkshopCcs)
                .Any(w => w != null && w.GetObjectType() == wt))
            return uiRepo.ColorNormal;
        // Warning when one is built but no player actor has it active; white otherwise.
        if (!factionUtil.All(Faction.Player)
                .Any(a => a != null && settlerUIFunctions.WorkshopActive(a, wt)))
            return uiRepo.ColorWarning;

        return Color.white;
    }


    private void AddIconsForColorZones([NotNull] GameObject IconPanel, [NotNull] SettlerManagementScreen smc)
    {
        // Five fixed zones; index i picks the bonfire prefab variation used as the icon and is the
        // colour number tested.
        for (var i = 0; i < 5; i++)
        {
            // Copy of the loop variable: a for-loop variable is shared by all iterations, so
            // closures need their own copy.
            var _i = i;
            var variation = (objectTypeRepo.Get("bonfire").modelInfo.Prefabs)[_i];
            if (variation == null) throw new NullReferenceException(nameof(variation));
            uiRepo.LabelIcon(IconPanel)
                .UIIcon(variation.Last()?.icon)
                .UIColorImage(Color.white)
                .UIAction(() => smc.SetSortFunction(
                              a => a == null
                                  ? 0
                                  : !a.colorRestriction.colors.Contains(_i)
                                      ? a.colorRestriction.colors.Any() ? 2 : 1
                                      : 0))
                .UITooltip("UI.ZoneAssignment")
                .UIRawImageColoring();
        }
    }


    private void AddIconsForTaskGroups([NotNull] GameObject IconPanel, [NotNull] SettlerManagementScreen smc)
    {
        // Only selectable task groups get an icon, in the repository's priority order.
        foreach (var tg in taskGroupRepo.TaskGroupsByPriority.Where(t => t != null && t.Selectable))
        {
            uiRepo.LabelIcon(IconPanel)
                .UIIcon(tg.Icon)
                .UIAction(() => smc.SetSortFunction(
                              a => settlerUIFunctions.ActorCanPerformTaskGroup(a, tg)
                                  ? -a.Real()?.workSystem.levels.GetTaskGroupLevelBase(tg)
                                  : 1))
                .UIColorImage(uiRepo.ColorSelected)
                .UITooltip(() => new ToolTipInfo(tg.LocalizedName, tg.LocalizedDesc));
        }
    }
}
