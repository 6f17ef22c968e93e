/*
 * Builds a list of named mood states for an actor, each with a signed happiness effect and a
 * predicate that is evaluated again whenever it is read. Init derives the states from the actor's
 * needs by need type name and adds a NoTool state for every actor. Sum adds the effects of the
 * currently active states, and UpdateState turns that sum into a cached multiplier exposed as
 * Score. ToString renders the active states with happy or unhappy icons for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class ActorState
{
    [NotNull] public string name;
    /// <summary>
    /// Evaluated on every read, so the state follows live values instead of a snapshot taken at
    /// construction.
    /// </summary>
    [NotNull] public Func<bool> isActive;
    public int effect;

    public ActorState([NotNull] string _name, int _effect,  [NotNull] Func<bool> _isActive) {
		if (_name == null)
        {
            throw new ArgumentNullException("_name");
        }

        if (_isActive == null)
        {
            throw new ArgumentNullException("_isActive");
        }

        this.name = _name;
		this.isActive = _isActive;
		this.effect = _effect;
	}
}

public class ActorStateCollection : List<ActorState> {
    [NotNull] private ActorCC actor;
    [Inject] [NotNull] private Localization localization;
    [Inject(Optional = true)] [CanBeNull] private IconParser iconParser;

    [Inject] [NotNull] private DecorationEvaluator decorationEvaluator;

    /// <summary>
    /// Appends without clearing, so a second call duplicates every state and doubles Sum.
    /// </summary>
    [NotNull]
    public ActorStateCollection Init([NotNull] ActorCC _actor)
    {
        if (_actor == null)
        {
            throw new ArgumentNullException("_actor");
        }

        this.actor = _actor;

        foreach (var need in actor.needCollection.needs)
        {
            if (need.needtype.name == "Sleep") {
                // Each need yields a positive state above lowBelow and a negative one below
                // criticalBelow; a fulfillment from criticalBelow up to lowBelow activates
                // neither.
                this.Add (new ActorState("Rested", 1, () => need.fulfillment > need.needtype.lowBelow));
                this.Add (new ActorState("Tired", -1, () => need.fulfillment < need.needtype.criticalBelow));
			}

			if (need.needtype.name == "Health") {
				// Injured and Hurt exclude each other, so a badly hurt actor counts -5, not -7.
				this.Add (new ActorState("Injured", -2, () => need.fulfillment < need.needtype.lowBelow && need.fulfillment >= need.needtype.criticalBelow));
				this.Add (new ActorState("Hurt", -5, () => need.fulfillment < need.needtype.criticalBelow));
			}

			if (need.needtype.name == "Drink") {
                this.Add (new ActorState("Hasdrunk", 1, () => need.fulfillment > need.needtype.lowBelow));
                this.Add (new ActorState("Thirsty", -1, () => need.fulfillment < need.needtype.criticalBelow));
                this.Add (new ActorState("Drinkvariety.High", 1, () => this.actor.consumedDrinks.HighDiversity ()));
                this.Add (new ActorState("Drinkvariety.Low", -1, () => this.actor.consumedDrinks.LowDiversity ()));
            }


            if (need.needtype.name == "Food") {
                this.Add (new ActorState("Saturated", 1, () => need.fulfillment > need.needtype.lowBelow));
                this.Add (new ActorState("Hungry", -1, () => need.fulfillment < need.needtype.criticalBelow));
                this.Add (new ActorState("Foodvariety.High", 1, () =>  this.actor.consumedFood.HighDiversity ()));
                this.Add (new ActorState("Foodvariety.Low", -1, () => this.actor.consumedFood.LowDiversity ()));
			}

			if (need.needtype.name == "Social") {
                this.Add (new ActorState("Hasinteracted", 1, () => need.fulfillment > need.needtype.lowBelow));
                this.Add (new ActorState("Notinteracted", -1, () => need.fulfillment < need.needtype.criticalBelow));
            }

            if (need.needtype.name == "Housing")
            {
                this.Add (new ActorState("Housed", 1, () => this.actor.house != null));
                this.Add (new ActorState("Nohouse", -1, () => this.actor.house == null));
                this.Add(new ActorState("HouseQuality.High", 1, () => this.actor.house != null && this.actor.house.type.HousingQuality >= 3));
                this.Add(new ActorState("HouseQuality.Low", -1, () => this.actor.house != null && this.actor.house.type.HousingQuality <= 1));

                // A total decoration of exactly 1 triggers neither decoration state.
                this.Add (new ActorState("BadDecoration", -1, () => this.decorationEvaluator.GetTotalDecoration(this.actor) <= 0));
                this.Add (new ActorState("GoodDecoration", 1, () => this.decorationEvaluator.GetTotalDecoration(this.actor) >= 2));
            }
        }

        // Added for every actor, whatever needs it has.
        this.Add(new ActorState("NoTool", 3, () => this.actor != null && this.actor.workSystem.skillEvaluator.equippedToolOrWeapon == null));

        return this;
    }

    public override string ToString() {
		string s = "";

        // iconParser is optional; without it the text is empty, with not even the happiness line.
        if (this.iconParser == null)
        {
            return s;
        }

        foreach (var doStuff in this.Where(state => state != null && state.isActive()))
        {
            // An effect of 0 would count as happy.
            var icon = doStuff.effect < 0 ? "#unhappy" : "#happy";

            var st = localization.Get("ActorState." + doStuff.name);

            s += this.iconParser.Parse(icon + st) + "<br>";
        }

        s += String.Format("##Happiness: {0} (x{1})", this.actor.stateCollection.Sum, actor.stateCollection.Score);

        return s;
    }

    private float _Score;
    /// <summary>
    /// Stays 0 until UpdateState first runs and does not follow state changes until it is called
    /// again.
    /// </summary>
    public float Score => this._Score;

    public int Sum => this.Where(s => s != null && s.isActive()).Select(s => s.effect).Sum();

    public void UpdateState()
    {
		// 1.15^Sum rounded to one decimal: Sum 3 gives 1.52 → 1.5, Sum -2 gives 0.756 → 0.8, and
		// Sum 0 gives 1.
		_Score = Mathf.Round (Mathf.Pow(1.15f, Sum) * 10) /10;
    }
}
