/*
 * Checks whether any player-faction actor is in combat and announces the start of a fight once.
 * Init registers Check with EverySecondManager, so Check runs whenever that manager calls it.
 * IsInCombat remembers the last result. A message is fired only when the state changes from false
 * to true, and the flag clears once no player actor is fighting.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, scene: Bind.SceneMain)]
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

        // Fires only on the rising edge. A fight that lasts across many checks produces one
        // message, naming the first matching actor in list order.
        if (playerActorInCombat != null && !this.IsInCombat)
        {
            this.IsInCombat = true;

            this.eventHappened.Fire(new MessageInfo(
                text: this.localization.Get("Message.CombatInProgress", playerActorInCombat.Meta().givenname),
                icon: "Fight",
                go: playerActorInCombat.gameObject,
                place: TileManager.Get(playerActorInCombat),
                jingle: MessageInfo.EJingle.Neutral,
                autodestroy: true));
        }

        // Resetting here lets the next fight trigger a new message.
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
