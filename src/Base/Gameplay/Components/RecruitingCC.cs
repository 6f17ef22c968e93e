/*
 * Turns a list of actors into player colonists once the building's tile belongs to the player, or
 * once the building has no tile. Start registers Check with the every-second manager, and each
 * tick runs ExecuteRecruitment while RequirementsMet holds. ExecuteRecruitment activates each
 * living listed actor and moves it to the player faction. It then posts a message naming them,
 * destroys the building and fires the taming and page signals. InitLists fills the actor list;
 * OnBeforeSerialize saves it as strings and OnDelayedDeserialize rebuilds it.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Documentation("Used for the recruiting flag", DocumentationAttribute.EInfoType.Scenery)]
public class RecruitingInfo : BuildingInfo {
    public override System.Type InstantiationType => typeof(RecruitingCC);
}

[System.Serializable]
public class RecruitingCC : BuildingCC<RecruitingInfo> {
    [NotNull] private List<ActorCC> actorsToRecruit = new List<ActorCC>();
    [Inject] [NotNull] private Localization localization;
    [Inject] [NotNull] private EverySecondManager everySecond;
    [Inject] [NotNull] private Signal.EventHappened eventHappened;
    [Inject] [NotNull] private Signal.TamingStateChanged tamingStateChanged;
    [Inject] [NotNull] private Signal.ColonistManagementPageChanged pageChanged;
    [CanBeNull, InjectOptional] private SelectionController selectionController;
    private float lastRecalc;

    public override void InjectFrom(InjectionFastPath injectionFastPath) {
        base.InjectFrom(injectionFastPath);
        localization = injectionFastPath.localization;
        everySecond = injectionFastPath.everySecondManager;
        eventHappened = injectionFastPath.eventHappened;
        tamingStateChanged = injectionFastPath.tamingStateChanged;
        pageChanged = injectionFastPath.pageChanged;
        selectionController = injectionFastPath.selectionController;
    }

    /// <summary>
    /// Drops null and dead actors. Real()?.dead == false also drops entries whose Real() is null,
    /// because null == false evaluates to false.
    /// </summary>
    [NotNull]
    public IEnumerable<ActorCC> ValidActorsToRecruit =>
        actorsToRecruit.Where(e => e != null && e.Real()?.dead == false);

    /// <summary>
    /// A null tile counts as met, so a building without a tile recruits on the next tick.
    /// </summary>
    public bool RequirementsMet() {
        Tile tile = this.GetTile();
        return tile == null ||
               tile.faction ==
               Faction.Player;
    }

    private void Start() {
        everySecond.Register(Check, gameObject, "RecruitingCC");
    }

    private void Check() {
        if (RequirementsMet()) {
            ExecuteRecruitment();
        }
    }

    public void InitLists([NotNull] List<ActorCC> __actorsToRecruit) {
        if (__actorsToRecruit == null) {
            throw new System.ArgumentNullException("__actorsToRecruit");
        }

        actorsToRecruit.AddRange(__actorsToRecruit);
    }

    [CanBeNull] private List<(ObjectType, int, int, float)> _missing;
    private bool territorychecked;
    private bool done;

    /// <summary>
    /// The done flag stops a second run if Check fires again while this object still exists.
    /// </summary>
    public void ExecuteRecruitment() {
        if (!done && RequirementsMet() && this != null && gameObject != null) {
            foreach (ActorCC actor in actorsToRecruit.Where(e => e != null && !e.dead)) {
                actor.idle = false;
                actor.Activate();
                actor.SetFaction(Faction.Player);
                actor.ResetWorkSystem();
            }

            // The message lists the given names of all non-null actors, dead ones included,
            // although the loop above skipped the dead ones.
            eventHappened.Fire(new MessageInfo(
                localization.Get("Message.RecruitmentSuccess") + "\n#person" +
                actorsToRecruit.Where(a => a != null).Select(a => a.Meta().givenname).Cat(", "), "Chat", gameObject,
                gameObject.GetTile()));
            objectDestroyer.Destroy(gameObject);
            if (selectionController != null) {
                selectionController.ClearSelection();
            }

            tamingStateChanged.Fire();
            pageChanged.Fire();
            done = true;
        }
    }

    [SerializeField] [CanBeNull] private List<string> _actorsToRecruit;

    /// <summary>
    /// Only actors that pass ValidActorsToRecruit are saved, so dead or missing ones drop out of
    /// the list after a reload.
    /// </summary>
    public override void OnBeforeSerialize() {
        base.OnBeforeSerialize();
        ValidActorsToRecruit.NotNull().MonoBehaviourListToString(ref _actorsToRecruit);
    }

    /// <summary>
    /// Rebuilds the actor list from the saved strings and appends the result to actorsToRecruit.
    /// </summary>
    public override void OnDelayedDeserialize() {
        _actorsToRecruit.StringToMonoBehaviourList(actorsToRecruit);
    }
}
