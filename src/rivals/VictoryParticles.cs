/*
 * When the map is won, spawns expansion particles around each visible player claim, using tiles
 * within radius 10 of the claim's game object. Init subscribes to the MapWon signal during
 * injection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Signal;
using UnityEngine;
using Zenject;

[global::Bind(global::Bind.From.New, global::Bind.As.Single, false, scene: global::Bind.SceneMain)]
public class VictoryParticles
{
    [NotNull] [Inject] private BorderController borderController;

    [NotNull] [ItemNotNull] [Inject] private List<PlayerClaimCC> playerClaims;

    [NotNull] [Inject] private TileEnumerator tileEnumerator;

    [Inject]
    private void Init([NotNull] MapWon victoryEvent) => victoryEvent.Listen(SpawnWinParticles);

    private void SpawnWinParticles()
    {
        if (this == null)
        {
            return;
        }

        // Claims that are destroyed, lack a transform or are not visible are skipped.
        var playerClaimCCs = playerClaims.Where(c =>
            c != null && c.transform != null &&
            ExtGameObject.IsVisible(c.transform));

        foreach (var pc in playerClaimCCs)
        {
            var pos = tileEnumerator.TilesAround(pc.gameObject, 10);

            borderController.CreateExpansionParticles(pc, pos);
        }
    }
}
