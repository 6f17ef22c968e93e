/*
 * Keeps one actor list for each of Player, Enemy and Neutral, all created in the constructor. All
 * returns the stored list itself, so callers see and make changes to it. A faction outside those
 * three makes the dictionary indexer throw KeyNotFoundException.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class FactionUtil
{
    [NotNull]
    Dictionary<Faction, List<ActorCC>> lists = new Dictionary<Faction, List<ActorCC>>();

    FactionUtil()
    {
        lists.Add(Faction.Player,new List<ActorCC>());
        lists.Add(Faction.Enemy,new List<ActorCC>());
        lists.Add(Faction.Neutral,new List<ActorCC>());
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining), NotNull, Pure]
    public List<ActorCC> All(in Faction faction)
    {
        return lists[faction];
    }
}
