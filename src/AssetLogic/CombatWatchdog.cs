using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(from: Bind.From.New, copyFromParent: true, contractProvider: 1)]
public class CombatWatchdog
{
    public bool IsInCombat;

    [Inject]
    [NotNull]
    [ItemNotNull]
    private List<ActorCC> actors;

    [Inject]
    [NotNull]
    private Localization localization;

    [Inject]
    [NotNull]
    private Signal.EventHappened eventHappened;

    [Inject]
    private void Init([NotNull] EverySecondManager everySecondManager)
    {
        everySecondManager.Register(this.Check, null, "CombatWatchdog");
    }

    private void Check()
    {
        var playerActorInCombat = this.actors.FirstOrDefault(predicate: PlayerActorInCombat);

        if (playerActorInCombat != null && !this.IsInCombat)
        {
            this.IsInCombat = true;

            this.eventHappened.Fire(messageInfo: new MessageInfo(
                msg: this.localization.Get("Message.CombatInProgress", playerActorInCombat.Meta().givenname),
                opt1: "Fight",
                targetGameObject: playerActorInCombat.gameObject,
                cell: TileManager.Get(c: playerActorInCombat),
                messageType: MessageInfo.EJingle.Neutral,
                once: true));
        }

        if (playerActorInCombat == null && this.IsInCombat)
        {
            this.IsInCombat = false;
        }
    }

    private bool PlayerActorInCombat([CanBeNull] ActorCC a)
    {
        return a != null && a.faction == Faction.Player && a.IsInCombat();
    }
}
