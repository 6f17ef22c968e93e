/*
 * Counts player colonists whose last task was the idle task and who are not asleep. The queries
 * are lazy, so each call reflects the actors at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

[Bind(Bind.From.New, Bind.As.Single, false)]
public class IdleColonistCounter {
    [Inject] [NotNull] private FactionUtil factionUtil;

    [NotNull]
    private IEnumerable<ActorCC> Colonists => factionUtil.All(Faction.Player).Where(e => e != null && e.type.Colonist);

    [Pure]
    private bool Idle([NotNull] ActorCC a) {
        if (a == null) {
            throw new ArgumentNullException(nameof(a));
        }
        return a.lastTaskWasIdleTask && !a.IsSleeping;
    }

    [Pure]
    [NotNull]
    public IEnumerable<ActorCC> IdleColonists() => Colonists.Where(Idle);

    [Pure]
    public string GetString() => IdleColonists().Count().ToString();
}
