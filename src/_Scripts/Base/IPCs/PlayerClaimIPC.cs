/*
 * Shows five colour buttons for a player claim, each with the icon of the last bonfire prefab for
 * that colour index. Clicking a button sets the claim's colour. Each button's active state is
 * re-checked on claimColorChanged, which Initialize fires after storing the new claim.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class PlayerClaimIPC : AbstractIPC
{
    [CanBeNull]
    private static PlayerClaimCC selectedClaim;
    [Inject][NotNull] ObjectTypeRepo objectTypeRepo;
    [Inject][NotNull] Signal.ClaimColorChanged claimColorChanged;

    public override void Initialize(object o)
    {
        selectedClaim = o as PlayerClaimCC;
        claimColorChanged.Fire();
    }

    public override void UpdateUI() { PanelClaimColor(); }

    private void PanelClaimColor()
    {
        uiRepo.Label(gameObject).UIText(localization.Get("UI.SelectZoneColor"));
        var bg = uiRepo.IconGridContainer(gameObject, 1, 6);

        for (var i = 0; i < 5; i++)
        {
            var _i = i;
            // Last() throws if the prefab list for an index is empty, and a null last entry throws
            // ArgumentNullException below.
            VoxTemplate variation = objectTypeRepo.Get("bonfire").modelInfo.GetPrefabs(_i).Last();
            if (variation == null)
                throw new System.ArgumentNullException(nameof (variation));
            uiRepo.ButtonIcon(bg).UIIcon(variation.icon).UITooltip("UI.AssignZone")
                  .UIActive(
                      () =>
                      {
                          var o = selectedClaim.Real();
                          if (o == null)
                              return false;
                          // Button i is active when the claim's colour index equals i, so colour 2
                          // marks the third button.
                          return o.color == _i;
                      }
                      , claimColorChanged)
                  .UIAction(() => { selectedClaim.Real()?.SetColor(_i); });
        }
    }
}
