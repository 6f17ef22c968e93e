/*
 * Holds a tile's ownership: an optional ClaimCC plus the color and faction copied from it, which
 * are 0 and Neutral without a claim.
 */
using JetBrains.Annotations;

public class TileClaim
{
    public ClaimCC claimCC;
    public int color { get; private set; }
    public Faction faction = Faction.Neutral;


    public void Set([CanBeNull] in ClaimCC _claim)
    {
        claimCC = _claim;
        color = claimCC == null ? 0 : claimCC.color;
        faction = claimCC == null ? Faction.Neutral : claimCC.faction;
    }

    public void Set(in Faction _faction)
    {
        // Clearing the claim resets the color to 0; then the faction is set without any ClaimCC.
        ClaimCC claimCC = null;
        Set(in claimCC);
        faction = _faction;
    }

    [CanBeNull]
    public static implicit operator ClaimCC([NotNull] TileClaim tc) => tc.claimCC;
}
