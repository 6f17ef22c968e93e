/*
 * A player territory claim that offers no deconstructable object while the injected player-claim
 * list holds one entry or fewer. With two or more claims, it defers to the base claim.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class PlayerClaimCC : ClaimCC
{
    [NotNull]
    [ItemNotNull]
    [Inject] List<PlayerClaimCC> playerClaims = null!;


    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);

        playerClaims = injectionFastPath.playerClaims;
    }


    public override GameObject DeconstuctableObject()
    {
        // An empty list also lands here, so nothing can be deconstructed then either.
        if (playerClaims.Count <= 1)
        {
            return null;
        }

        return base.DeconstuctableObject();
    }
}
