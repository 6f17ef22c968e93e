/*
 * Base for info panel content components. It provides the UI builder, localization, and the
 * periodic and selection-change signals that widgets use to refresh. Subclasses receive the
 * selected object in Initialize and build their widgets in UpdateUI.
 */
using JetBrains.Annotations;
using Signal;
using UnityEngine;
using Zenject;

public abstract class AbstractIPC : MonoBehaviour
{
    [Inject, NotNull] protected UIRepo uiRepo;
    [Inject, NotNull] protected Localization localization;
    [Inject, NotNull] protected EverySecond everySecond;
    [Inject, NotNull] protected EveryFifthSecond everyFifthSecond;
    [Inject, NotNull] protected InfoPanelNewSelection infoPanelNewSelection;

    public abstract void UpdateUI();
    public abstract void Initialize(object o);

    /// <summary>
    /// Tooltips are pivoted and anchored at the bottom right, shifted 325 units to the left.
    /// </summary>
    protected static Vector2 TooltipPivot => new Vector2(1, 0);
    protected static Vector2 TooltipAnchor => new Vector2(1, 0);
    protected static Vector3 TooltipPosition => new Vector3(-325, 0, 0);
}
