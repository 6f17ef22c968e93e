/*
 * Adds a production-target panel under the win/loss objectives, shown only while
 * ProductionTargetTracker reports missing items. Init clones WinLossTracker's objective group
 * prefab, binds its header to a done/total count and fills it with eight icon buttons. Each button
 * re-reads slot i of GetMissingItem every second for its enabled state, icon, count, progress and
 * tooltip. A click opens the production tree for that item when such a window is injected.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Object = UnityEngine.Object;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneMain)]
public class ProductionTargetDisplay
{
    public GameObject Container;

    [Inject, NotNull]
    ProductionTargetTracker targetTracker;
    [Inject, NotNull]
    Localization localization;
    [Inject, NotNull]
    UIRepo uiRepo;
    [Inject, NotNull]
    Signal.EverySecond everySecond;
    [InjectOptional]
    ProductionTreeWindowCC? productionTreeWindow;

    /// <summary>
    /// Runs on injection and returns early when a panel already exists or nothing is missing at
    /// that moment; nothing in this class calls it again.
    /// </summary>
    [Inject]
    public void Init()
    {
        if (Container != null)
        {
            return;
        }

        if (targetTracker.MissingCount == 0)
        {
            return;
        }

        WinLossTracker wlt = Object.FindObjectOfType<WinLossTracker>().NN("WinLossTracker");
        if (wlt == null)
        {
            throw new NullReferenceException(nameof(wlt));
        }

        Container = Object.Instantiate(wlt.prefabObjectiveGroup, wlt.transform).NN("waveGroup");
        // The header shows completed over total, e.g. 3 done of 10 passes 3 and 10 to the
        // UI.TargetTrack string, refreshed every second.
        Container.UIText(() => localization.Get("UI.TargetTrack", (targetTracker.TotalCount - targetTracker.MissingCount).ToString(), targetTracker.TotalCount.ToString()), everySecond);

        if (Container == null)
        {
            throw new NullReferenceException("Container");
        }

        Transform ctr = Container.transform.NN();
        Container.GetComponentNotNull<VerticalLayoutGroup>().spacing = 0;

        GameObject g = uiRepo.IconGridContainer(Container, 1, 8);
        (g.GetComponentNotNull<GridLayoutGroup>().padding).NN().left = -7;

        RecommendedThings(g);

        // The cloned group's Help and IntroText children are destroyed so only the header and icon
        // grid remain.
        Object.Destroy(ctr.Find("Help").NN().gameObject);
        Object.Destroy(ctr.Find("IntroText").NN().gameObject);

        FitterRemover.Setup(Container.NN());
        FitterRemover.Setup(wlt.gameObject);
    }

    private void RecommendedThings([NotNull]GameObject cont)
    {
        // Eight fixed slots; slots beyond the tracker's missing items show as disabled with the
        // empty icon.
        for (int i = 0; i < 8; i++)
        {
            // A per-iteration copy of the index is needed because the for variable is shared
            // across iterations, so lambdas capturing i directly would all see 8.
            int _i = i;
            uiRepo.ButtonIcon(cont).UIEnabled(() => Active(_i), everySecond).UIIconTex(() => TargetItem(_i), everySecond).UIText(() => TargetCount(_i), everySecond).UIColorText(uiRepo.ColorActiveText).UIProgressBar(() => TargetProgress(_i), everySecond).UITooltip(() => TargetTooltip(_i), 415f * Vector3.right, new Vector2(0f, 1f), new Vector2(0f, 1f)).UIAction(() => Click(_i)).UIDisableHighlight();
        }
    }

    private bool Active(int i)
    {
        // A slot is active when the tracker has a missing item at that index; the other getters
        // use the same test.
        return targetTracker.GetMissingItem(i).Item1 != null;
    }

    private void Click(int i)
    {
        var item = targetTracker.GetMissingItem(i);
        if (item.Item1 != null)
        {
            if (productionTreeWindow != null)
            {
                // Without an injected production tree window the click does nothing.
                productionTreeWindow.ShowObject(item.Item1);
            }
        }
    }

    [CanBeNull]
    private string TargetCount(int i)
    {
        var item = targetTracker.GetMissingItem(i);
        if (item.Item1 == null)
        {
            return null;
        }

        // Item3 of the tracker's tuple is shown as the count, and TargetProgress uses Item4 for
        // the bar.
        return item.Item3.ToString();
    }

    private float TargetProgress(int i)
    {
        var item = targetTracker.GetMissingItem(i);
        if (item.Item1 == null)
        {
            return 0;
        }

        return item.Item4;
    }

    [CanBeNull]
    private ToolTipInfo TargetTooltip(int i)
    {
        var item = targetTracker.GetMissingItem(i);
        if (item.Item1 == null)
        {
            return null;
        }

        return new ToolTipInfo(item.Item1);
    }

    [CanBeNull]
    private Texture TargetItem(int i)
    {
        var item = targetTracker.GetMissingItem(i);
        if (item.Item1 == null)
        {
            // Empty slots get the empty icon rather than null.
            return IconTextureBuffer.Get("empty");
        }

        return item.Item1.GetIcon();
    }
}
