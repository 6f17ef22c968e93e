/*
 * Builds and updates an actor's set of needs. Init must run before Update. It sets the owning
 * actor, creates needs from the actor type filtered by faction and map settings, and caches the
 * Housing need if there is one. Update ticks every need and keeps Housing full while the actor has
 * a house.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class NeedCollection {
    [NotNull] [SerializeField] public List<Need> needs = new List<Need>();
    /// <summary>
    /// Lowered by one on every Update call, with no lower bound here.
    /// </summary>
    public float preventsleep;
    [NonSerialized] [NotNull]
    public ActorCC actor;
    [Inject] [NotNull] private NeedRepo needRepo;
    [Inject] [NotNull] private DiContainer diContainer;
    [Inject] [NotNull] private MapInfo mapInfo;
    [NonSerialized]
    [CanBeNull] public Need housingNeed;

    [NotNull]
    public NeedCollection Init([NotNull] ActorCC actorCC){
        if (actorCC == null) throw new NullReferenceException(nameof(actorCC));
        actor = actorCC;
        CreateAllNeeds();
        try {
            // Get throws when there is no Housing need; the exception is swallowed, so housingNeed
            // stays null.
            housingNeed = Get("Housing");
        } catch (Exception) {
        }
        return this;
    }

    public bool HasNeed([NotNull] string s) => needs.Any(n => n != null && n.needtype.name == s);

    [CanBeNull]
    public Need SafeGet([NotNull] string s){
        if(needs == null) throw new NullReferenceException(nameof(needs));
        // SingleOrDefault throws if two needs share a name, so need names must be unique.
        return needs.SingleOrDefault(n => n != null && n.needtype.name == s);
    }

    [NotNull]
    public Need Get([NotNull] string s){
        Need need = needs.SingleOrDefault(n => n != null && n.needtype.name == s);
        if(need == null) throw new ArgumentNullException("Null need for " + s);
        return need;
    }

    public void Update(float needFactor){
	    preventsleep--;
        foreach (Need n in needs.Where(n => n != null)) n.Execute(needFactor);
		if(actor == null) throw new NullReferenceException(nameof(actor));
        if(housingNeed != null && actor.house != null)
            housingNeed.Fulfill();
    }

    private void CreateAllNeeds(){
        needs.Clear();

        if (actor.faction == Faction.Player || actor.faction == Faction.Neutral) {
            // Map-level DisableNeedInfo identifiers switch needs off, compared case-insensitively;
            // other factions get no needs at all.
            IEnumerable<string> noNeedFor = mapInfo.CIs<DisableNeedInfo>().SelectMany(e => e.Identifiers);
            foreach (string needname in actor.type.Needs) {
                if (!noNeedFor.Any(d => d != null && d.ToLower() == needname.ToLower())) {
                    NeedType needtype = needRepo.Needs.SingleOrDefault(n => n != null && n.name == needname);
                    if (needtype == null) throw new NullReferenceException("needtype for " + needname);
                    // Neutral actors only get needs whose type has AffectsNeutrals.
                    if (actor.faction != Faction.Neutral || needtype.AffectsNeutrals) needs.Add(diContainer.InstantiateParams<Need>(needtype));
                }
            }
        }
    }
}
