/*
 * Unity component that drives one actor: faction, health checks, needs, work, loot and
 * color-restricted tile access. InjectFrom must run before Init, because Init and its SetFaction
 * call use the repository, faction and container fields that InjectFrom fills. Start registers
 * NeedUpdate with the every-fifth-second manager. Activate starts the work system's task loop
 * through WelmeraThreadDispatcher, paired with a ThreadHandle that ResetWorkSystem cancels before
 * it starts a replacement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Pathfinding;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;

[Serializable]
public class ActorCC : WorldObjectController<ActorInfo>, IArrowCreator, INameOwner, IArrowListOwner {
    public Faction faction = Faction.Neutral;

    public bool idle;

    [NonSerialized]
    public bool Activated;
    [NonSerialized]
    [NotNull]
    private List<ArrowRenderer> arrows = new List<ArrowRenderer>();
    public float speedFactor = 1;

    /// <summary>
    /// Multiplies the step of 5 that NeedUpdate passes to the need collection.
    /// </summary>
    public float needFactor = 1;

    public bool lastTaskWasIdleTask = true;

    [NotNull]
    public ActorColorRestriction colorRestriction;

    [CanBeNull]
    public ThoughtBubbleSpawnerCC thoughtBubbleSpawnerCc;

    [NotNull]
    [NonSerialized]
    public Profession profession;

    [NotNull]
    public NeedCollection needCollection;

    [NotNull]
    public ActorWorkSystem workSystem;

    [NonSerialized]
    public HouseCC house;

    [NotNull]
    public ActorStateCollection stateCollection;

    public bool dead;
    public bool IsSleeping;

    [NotNull]
    private TileEnumerator tileEnumerator;

    [NotNull]
    private FactionUtil factionUtil;

    [NotNull]
    private Actions.NavigationUtil navigationUtil;

    [NotNull]
    public ConsumableHistory consumedFood;

    [NotNull]
    public ConsumableHistory consumedDrinks;

    [NotNull]
    private ItemTypes itemTypes;

    [NotNull]
    private EveryFifthSecondManager everyFifthSecondManager;

    [NotNull]
    private ObjectFactory objectFactory;

    [NotNull]
    private ObjectTypeRepo objectTypeRepo;

    [NotNull]
    private DiContainer diContainer;

    [CanBeNull]
    private NameRepository nameRepository;

    [CanBeNull]
    private CampaignProgress campaignProgress;

    [NotNull]
    private TaskGroupRepo taskGroupRepo;

    [NotNull]
    public ModelInfo modelInfo;

    [NotNull]
    public VoxelModel voxelModel;

    public override void InjectFrom(InjectionFastPath injectionFastPath) {
        tileEnumerator = injectionFastPath.tileEnumerator;
        factionUtil = injectionFastPath.factionUtil;
        navigationUtil = injectionFastPath.navigationUtil;
        consumedFood = new ConsumableHistory();
        consumedFood.InjectFrom(injectionFastPath);
        consumedDrinks = new ConsumableHistory();
        consumedDrinks.InjectFrom(injectionFastPath);
        itemTypes = injectionFastPath.itemTypes;
        objectTypeRepo = injectionFastPath.objectTypeRepo;
        everyFifthSecondManager = injectionFastPath.everyFifthSecondManager;
        objectFactory = injectionFastPath.objectFactory;
        diContainer = injectionFastPath.diContainer;
        nameRepository = injectionFastPath.nameRepository;
        campaignProgress = injectionFastPath.campaignProgress;
        taskGroupRepo = injectionFastPath.taskGroupRepo;
        voxelModel = injectionFastPath.VoxelModel(this);
        modelInfo = injectionFastPath.ModelInfo(this);
    }

    public List<ArrowRenderer> GetArrowList() {
        return arrows;
    }

    public float GetActorStateModifier() {
        return stateCollection.Score;
    }

    public bool CanAccess([NotNull] GameObject o) {
        return colorRestriction.CanAccess(this, o);
    }

    [Pure]
    public bool CanAccess([NotNull] MonoBehaviour o) {
        return colorRestriction.CanAccess(this, o);
    }

    public bool CanAccess([CanBeNull] Tile t) {
        return t != null && colorRestriction.CanAccess(this, t);
    }

    /// <summary>
    /// Damage equals the actor's skill level in the "Combat" task group, as reported by the work
    /// system's skill evaluator.
    /// </summary>
    public float AttackDamage {
        get {
            return workSystem.skillEvaluator.GetTaskGroupLevel(taskGroupRepo.Get("Combat"));
        }
    }

    /// <summary>
    /// False when there is no HitpointCC. Otherwise it is true at 0.2 health or more, while
    /// FullHealthy needs 0.8, so an actor at 0.5 is Healthy but not FullHealthy.
    /// </summary>
    public bool Healthy {
        get {
            return GetComponent<HitpointCC>() != null && this.GetComponentNotNull<HitpointCC>().Health >= 0.2f;
        }
    }

    public bool FullHealthy {
        get {
            return GetComponent<HitpointCC>() != null && this.GetComponentNotNull<HitpointCC>().Health >= 0.8f;
        }
    }

    public override void Init(ActorInfo _type, ObjectType _objectType) {
        base.Init(_type, _objectType);
        if (gameObject == null) {
            throw new NullReferenceException(nameof(gameObject));
        }
        faction = gameObject.Meta().faction;
        gameObject.isStatic = false;
        MetaInfo c = gameObject.Meta();
        IEnumerable<string> names = nameRepository?.NamesFor(_type.name);
        // Names come from the repository for this type's name when it returns a list, and
        // otherwise from the type's own Names. One is picked at random, with "???" when none is
        // available.
        c.givenname = (names ?? _type.Names).RandomOrDefault() ?? "???";
        // A single entry of the form "inheritfrom:X" is replaced by a name drawn from the
        // repository for X in lower case. For example, "inheritfrom:Settler" looks up "settler",
        // and the name is "?" when nothing is found.
        if (_type.Names.Length == 1 && _type.Names.First().NN("?").StartsWith("inheritfrom:") && nameRepository != null) {
            string s = _type.Names.First().NN("?").Split(':')[1].NN("?").ToLower();
            gameObject.Meta().givenname = nameRepository.NamesFor(s)?.RandomOrDefault() ?? "?";
        }
        SetFaction(faction);
        diContainer.InstantiateComponent<CarryCC>(gameObject);
    }

    private void Start() {
        everyFifthSecondManager.RegisterOnce(NeedUpdate, gameObject, "NeedUpdate");
    }

    private ThreadHandle currentTaskLoop;

    /// <summary>
    /// Starts a loop only once: an actor that is already activated or is idle starts none. The new
    /// ThreadHandle is kept so ResetWorkSystem can cancel this loop later.
    /// </summary>
    public void Activate() {
        if (!Activated && !idle) {
            WelmeraThreadDispatcher.Register(
                workSystem.TaskGeneratorLoop(false, currentTaskLoop = new ThreadHandle()));
            Activated = true;
        }
    }

    private void OnDisable() {
        factionUtil.All(faction).Remove(this);
    }

    private void NeedUpdate() {
        // The this != null test uses Unity's overloaded equality, which treats a destroyed
        // component as null, so a late callback does nothing. Dead actors and actors not yet
        // activated are skipped as well.
        if (this != null && !dead && Activated) {
            needCollection.Update(needFactor * 5);
            stateCollection.UpdateState();
        }
    }

    public string GetName() {
        if (this == null) {
            return "?";
        }
        if (gameObject == null) {
            return "?";
        }
        if (!gameObject.HasMeta()) {
            return "?";
        }

        return gameObject.Meta().givenname;
    }

    public void UpdateName(string newName) {
        if (gameObject.HasMeta()) {
            gameObject.Meta().givenname = newName;
        }
    }

    private void Update() {
        UpdateArrows();
    }

    private void UpdateArrows() {
        // Arrows start one unit above the actor and are shown only when their squared length
        // exceeds 9, meaning the end is more than 3 units away. An end 2 units off gives 4 and
        // stays hidden.
        if (this != null && transform != null) {
            foreach (ArrowRenderer arrowRenderer in arrows) {
                if (arrowRenderer != null && arrowRenderer.gameObject != null) {
                    arrowRenderer.start = transform.position + Vector3.up;
                    arrowRenderer.gameObject.SetActive((arrowRenderer.start - arrowRenderer.end).sqrMagnitude > 9);
                }
            }
        }
    }

    public void OnCreateArrows([NotNull] ArrowManager am) {
        // A zero vector stands for "no active task target", so a target exactly at the world
        // origin also draws no arrow.
        Vector3 v = workSystem.task?.activetask?.GizmoPosition ?? Vector3.zero;
        if (v != Vector3.zero) {
            am.ArrowSettlerToObject(this, v, am.CSettlerActiveTask);
        }
        UpdateArrows();
    }

    /// <summary>
    /// Each call replaces the profession, work system, color restriction, needs and states with new
    /// container-created instances, so their previous state, such as chosen colors, is discarded.
    /// </summary>
    public void SetFaction(Faction f) {
        factionUtil.All(faction).Remove(this);
        if (gameObject == null) {
            throw new NullReferenceException("gameObject");
        }
        gameObject.SetFaction(f);
        factionUtil.All(faction).Add(this);
        profession = diContainer.Instantiate<Profession>().Init(this, f);
        workSystem = diContainer.Instantiate<ActorWorkSystem>(new object[] {this});
        colorRestriction = diContainer.Instantiate<ActorColorRestriction>();
        workSystem.Initialize(this);
        needCollection = diContainer.Instantiate<NeedCollection>().Init(this);
        stateCollection = diContainer.Instantiate<ActorStateCollection>().Init(this);
        navigationUtil.Reset(this);
        // Only Player-faction actors get a new thought bubble spawner, and any existing spawner is
        // destroyed first.
        if (thoughtBubbleSpawnerCc != null) {
            Destroy(thoughtBubbleSpawnerCc); //To trigger "OnDestroy"
        }
        if (f == Faction.Player) {
            thoughtBubbleSpawnerCc = diContainer.InstantiateComponent<ThoughtBubbleSpawnerCC>(gameObject);
        }
    }

    public void ResetWorkSystem() {
        needCollection.preventsleep = 10;
        workSystem.Abort();
        // The old loop is stopped only through its handle's cancelled flag. A new loop then starts
        // with true and a fresh handle, which becomes the one cancelled next time.
        if (currentTaskLoop != null) {
            currentTaskLoop.cancelled = true;
        }
        WelmeraThreadDispatcher.Register(workSystem.TaskGeneratorLoop(true, currentTaskLoop = new ThreadHandle()));
    }

    /// <summary>
    /// Shared between the actor and one task loop; setting cancelled is how the actor tells that
    /// loop to stop.
    /// </summary>
    public class ThreadHandle {
        public bool cancelled = false;
    }

    public void Kill() {
        workSystem.Abort();
        dead = true;
        if (!string.IsNullOrEmpty(type.DeterministicLoot)) {
            // DeterministicLoot is parsed into type names, and each resolved type is spawned once.
            foreach (ObjectType t in Util.ParseRecipieString(type.DeterministicLoot).Select(s => objectTypeRepo.Get(s))) {
                Spawn(t);
            }
        }

        for (int i = 0; i < type.RandomLootAmount; i++) {
            // Each draw picks a random item type whose tier equals the campaign tier, or tier 1
            // when there is no campaign progress. A null result makes Spawn drop nothing.
            ObjectType loot = itemTypes.Where(t => t != null && t.baseInfo.Tier == (campaignProgress?.Tier ?? 1)).RandomOrDefault();
            Spawn(loot);
        }
    }

    private void Spawn([CanBeNull] ObjectType item) {
        // Looks for the nearest accessible, free, solid, unreserved tile with 30 as the search
        // limit. Without a tile or an item, nothing is created.
        Tile t = tileEnumerator.NearestAccessibleFreeSolidUnreservedTile(this, 30);
        if (item != null && t != null) {
            objectFactory.Create(item, t);
        }
    }

    public override void OnBeforeSerialize() {
        base.OnBeforeSerialize();
        SerializationUtil.MonoBehaviourToString(house, ref _house);
    }

    [SerializeField]
    private string _house;

    public override void OnAfterDeserialize() {
        base.OnAfterDeserialize();
        workSystem.actor = this;
        workSystem.preference.actor = this;
    }

    public override void OnDelayedDeserialize() {
        // Re-injects the color restriction, resolves the stored _house string back into house, and
        // points the need collection at this actor.
        colorRestriction.Inject();
        SerializationUtil.StringToMonoBehaviour(_house, ref house);
        needCollection.actor = this;
    }
}
