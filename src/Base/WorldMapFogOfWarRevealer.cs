using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
///     Debug cheat of the world map: 'DebugReveal' (in debug mode) lifts the fog of war and lets the player sail to
///     every island, until pressed again.
/// </summary>
[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, false, null, null, Bind.SceneWorldMap)]
public class WorldMapFogOfWarRevealer : MonoBehaviour
{
    /// <summary>Every island is revealed and can be reached.</summary>
    public static bool Override;

    [Inject] [NotNull] private DebugModeState debugMode;

    private void Update()
    {
        if (!Input.GetButtonDown("DebugReveal")) return;
        if (!debugMode) return;

        Override = !Override;

        var fogOfWar = FindObjectOfType<WMFogOfWarController>();
        if (fogOfWar != null)
        {
            fogOfWar.Initialise(Override);
        }

        foreach (var selector in FindObjectsOfType<IslandMouseSelector>())
        {
            var toolTipShower = selector.GetComponent<ToolTipShower>();
            if (toolTipShower != null)
            {
                toolTipShower.enabled = selector.island.visited || selector.island.CanBeReached();
            }
        }
    }
}
