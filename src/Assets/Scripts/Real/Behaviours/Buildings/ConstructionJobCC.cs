/*
 * Tracks an unfinished building from placement until it is built or removed. Start adds the job to
 * the shared constructionJobs list, switches off its lights and every behaviour lacking
 * NotAffectedByConstructionJob, and draws the object at 0.3 transparency, reapplied later through
 * two next-frame managers. Actors whose current task holds a Construct action pointing at this job
 * count as building it, and Warning turns that state, worker availability and missing materials
 * into a UI message. Build completes the object: it destroys the ingredients, re-enables the
 * switched-off behaviours, removes this component and hands the object to ObjectBuildFinalizer.
 * OnDisable leaves the list and releases the ingredients, moving any on non-player tiles onto a
 * nearby player tile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Actions;
using JetBrains.Annotations;
using Signal;
using UI.BuildingEvaluators;
using UnityEngine;
using UnityEngine.Serialization;
using Vector3 = UnityEngine.Vector3;

/// <summary>
/// Execution order -1000 makes this component's Start and Update run before those of components
/// with the default order 0.
/// </summary>
[Serializable]
[DefaultExecutionOrder(-1000)]
public class ConstructionJobCC : WorldObjectController<BuildingRecipeInfo>, IDeconstructable, IWarningFlagTarget, ICancelableByUI
{
    [NotNull] private VoxelModel voxelModel;
    [NotNull] private ObjectDestroyer objectDestroyer;
    [NotNull] private SmokeCloudEvent smokeCloudEvent;
    [NotNull] private ObjectBuildFinalizer buildFinalizer;
    [NotNull] private RecipieUtil recipieUtil;
    [NotNull] private NextFrameManager2 nextFrameManager2;
    [NotNull] private NextFrameManager5 nextFrameManager5;
    [NotNull] private BuildabilityChecker buildabilityChecker;
    [NotNull] private TileEnumerator tileEnumerator;
    [NotNull] [ItemNotNull] private List<ConstructionJobCC> constructionJobs;
    [NotNull] [ItemNotNull] private List<ActorCC> actors;
    [NotNull] private FactionUtil factionUtil;
    [NotNull] private Localization localization;
    [NotNull] private TransparencyManager transparencyManager;

    public bool MakeTransparentOnStart = true;

    /// <summary>
    /// Objects set aside as building material; they are destroyed in Build and released in
    /// OnDisable, and every use checks for a null list.
    /// </summary>
    [NonSerialized] [CanBeNull] public List<GameObject> ingredients = new List<GameObject>();
    /// <summary>
    /// Lights and behaviours switched off in Start and switched back on in Build.
    /// </summary>
    [NonSerialized] [NotNull] private readonly List<Behaviour> toDeactivate = new List<Behaviour>();
    /// <summary>
    /// Saved string form of ingredients, written in OnBeforeSerialize and read back in
    /// OnAfterDeserialize.
    /// </summary>
    [SerializeField] private List<string> _ingredients;

    /// <summary>
    /// A missing buildabilityChecker, constructionJobs or transparencyManager throws at once, while
    /// the other dependencies are taken as given; a WarningFlagSpawnerCC is also attached and bound
    /// to this job.
    /// </summary>
    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        voxelModel = injectionFastPath.VoxelModel(this);
        objectDestroyer = injectionFastPath.objectDestroyer;
        smokeCloudEvent = injectionFastPath.smokeCloudEvent;
        buildFinalizer = injectionFastPath.buildFinalizer;
        recipieUtil = injectionFastPath.recipieUtil;
        nextFrameManager2 = injectionFastPath.nextFrameManager2;
        nextFrameManager5 = injectionFastPath.nextFrameManager5;
        buildabilityChecker = injectionFastPath.buildabilityChecker ?? throw new NullReferenceException("buildabilityChecker");
        tileEnumerator = injectionFastPath.tileEnumerator;
        constructionJobs = injectionFastPath.constructionJobs;
        localization = injectionFastPath.localization;
        if (constructionJobs == null) throw new NullReferenceException("constructionJobs");
        actors = injectionFastPath.actors;
        factionUtil = injectionFastPath.factionUtil;
        transparencyManager = injectionFastPath.transparencyManager ?? throw new NullReferenceException("transparencyManager");

        gameObject.AddComponentNotNull<WarningFlagSpawnerCC>().Init(injectionFastPath, this);
    }

    /// <summary>
    /// Start and OnDisable both consult this, so an override must return the same value both times
    /// or the shared list keeps an entry that is never removed.
    /// </summary>
    protected virtual bool AddToConstructionJobList()
    {
        return true;
    }

    public GameObject DeconstuctableObject()
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null, so this
        // returns null once the job is gone.
        if (this == null) return null;
        return gameObject;
    }

    public void BeginDeconstruction()
    {
    }

    /// <summary>Cancels the construction: the unfinished building is removed.</summary>
    public void Cancel()
    {
        objectDestroyer.Destroy(gameObject);
    }

    public virtual void Start()
    {
        // Particle effects stay stopped until ObjectBuildFinalizer plays them when building
        // completes.
        var effects = GetComponentsInChildren<ParticleSystem>();
        if (effects != null) foreach (var effect in effects) effect.Stop();

        if (constructionJobs == null) ExtInjection.Inject(this); // In case we are loaded from a savegame instead of being built

        if (AddToConstructionJobList()) constructionJobs.Add(this);
        var lights = GetComponentsInChildren<Light>();
        if (lights != null) toDeactivate.AddRange(lights);
        var affected = gameObject.GetComponents<MonoBehaviour>()?.Where(AffectedByConstructionJob);
        if (affected != null) toDeactivate.AddRange(affected);

        // This component is itself a MonoBehaviour without the exemption attribute; it is removed
        // here because disabling it would run OnDisable and make IngredientsPresent report true.
        toDeactivate.Remove(this);

        foreach (var controller in toDeactivate) controller.enabled = false;

        // Transparency is set now and again on later frames via the two next-frame managers; an
        // IDontTouchTransparencyOnBuild component skips only the immediate call, not the later
        // ones.
        if (MakeTransparentOnStart)
        {
            if (gameObject.GetComponent<IDontTouchTransparencyOnBuild>() == null)
                transparencyManager.MakeTransparent(gameObject, 0.3f);

            nextFrameManager2.Register(MakeTransparent);
            nextFrameManager5.Register(MakeTransparent);
        }
    }

    private bool AffectedByConstructionJob([CanBeNull] object arg)
    {
        if (arg == null) return false;
        // Inherited attributes count, so a subclass of an exempt behaviour is exempt too; null
        // entries are never disabled.
        return arg.GetType().GetCustomAttributes(typeof(NotAffectedByConstructionJob), true).Length == 0;
    }

    public bool FreeOfItems()
    {
        return !ItemsInTheWay().Any();
    }

    [NotNull]
    [ItemNotNull]
    public IEnumerable<GameObject> ItemsInTheWay()
    {
        // Returns no items once the component or its object is gone, or when the object stands on
        // no tile.
        if (this == null || gameObject == null || transform == null) return new List<GameObject>();
        // Yaw is rounded to whole degrees before the footprint is computed, e.g. 89.6 becomes 90.
        var yRot = Mathf.RoundToInt(transform.rotation.eulerAngles.y);
        var tile = TileManager.Get(gameObject);
        if (tile == null) return new List<GameObject>();
        // Items on every footprint tile are flattened into one lazy sequence, so FreeOfItems stops
        // at the first item it finds.
        return buildabilityChecker.TilesCoveredByBuilding(objectType, tile, yRot)
            .SelectMany(t => t.itemsOnTile);
    }


    private void MakeTransparent()
    {
        if (this != null && gameObject != null)
            transparencyManager.MakeTransparent(gameObject, 0.3f);
    }

    /// <summary>
    /// Counts as present when the job is disabled or has no ingredient list; otherwise only when
    /// the recipe reports no missing ingredient.
    /// </summary>
    public bool IngredientsPresent()
    {
        return !enabled || ingredients == null || MissingIngredient() == null;
    }

    [CanBeNull]
    public ObjectType MissingIngredient()
    {
        return recipieUtil.MissingIngredient(recipieUtil.BuiltFrom(type), null);
    }

    [CanBeNull]
    public ActorCC ProducedBy()
    {
        // Returns the first actor whose current task contains a Construct action for this job;
        // InProgress applies the same test but only asks whether any such actor exists.
        return actors.FirstOrDefault(actor =>
        {
            var task = actor.workSystem.task;
            return task != null && task.actions.Any(ConstructsThis);
        });
    }

    public bool InProgress()
    {
        return actors.Any(actor =>
        {
            var task = actor.workSystem.task;
            return task != null && task.actions.Any(ConstructsThis);
        });
    }

    private bool ConstructsThis([NotNull] AbstractAction a)
    {
        return a is Construct construct && construct.task == this;
    }

    private void OnDisable()
    {
        // Leaves the shared job list under the same condition Start used to join it.
        if (AddToConstructionJobList()) constructionJobs?.Remove(this);
        if (ingredients != null && transparencyManager != null)
        {
            foreach (var ingredient in ingredients.Where(e => e != null))
            {
                var tile = ingredient.GetTile();
                // Ingredients lying on tiles not owned by the player are carried to the nearest
                // free, solid, unreserved player tile; if no such tile exists they stay where they
                // are.
                if (tile != null && tile.faction != Faction.Player)
                {
                    var dumpTile = tileEnumerator.NearestTileWhere(ingredient,
                        t => t != null && t.faction == Faction.Player && t.IsFreeSolidUnreservedTile());
                    if (dumpTile != null)
                    {
                        tile.ProcessPickup(ingredient);
                        dumpTile.ProcessDrop(ingredient);
                    }
                }


                // Every ingredient, moved or not, is released from this job and given the same
                // transparency reset as RestoreIngredients.
                this.Free(ingredient);
                transparencyManager.MakeTransparent(ingredient);
            }
        }
    }

    /// <summary>
    /// Draws each ingredient at 0.3 transparency; RestoreIngredients undoes this with the
    /// one-argument call.
    /// </summary>
    public void ConsumeIngredients()
    {
        if (ingredients != null)
            foreach (var ingredient in ingredients)
                if (ingredient != null)
                    transparencyManager.MakeTransparent(ingredient, 0.3f);
    }

    public void RestoreIngredients()
    {
        if (ingredients != null)
            foreach (var ingredient in ingredients)
                if (ingredient != null)
                    transparencyManager.MakeTransparent(ingredient);
    }

    public void Build()
    {
        // Steps run in order: smoke and full build progress, a transparency reset unless
        // IDontTouchTransparencyOnBuild is present, ingredients destroyed, behaviours re-enabled,
        // then this component removed and the object passed to ObjectBuildFinalizer.
        if (this == null) throw new NullReferenceException("this");
        if (gameObject == null) throw new NullReferenceException("gameObject");
        smokeCloudEvent.Fire(gameObject.SafePosition(), 0f, null);
        voxelModel.SetBuildProgress(1, gameObject.Meta().prefabNum);
        
        if (gameObject.GetComponent<IDontTouchTransparencyOnBuild>() == null)
            transparencyManager.MakeTransparent(gameObject);
        if (ingredients != null)
            foreach (var ingredient in ingredients.NotNull())
                objectDestroyer.Destroy(ingredient);
        foreach (var behaviour in toDeactivate.NotNull()) behaviour.enabled = true;
        // Disabling runs OnDisable, which takes the job off the shared list before the component
        // is destroyed.
        enabled = false;
        var target = gameObject;
        Destroy(this);
        buildFinalizer.Process(target);
    }

    /// <summary>
    /// Checks run in a fixed order: no eligible worker is a warning, while work in progress or
    /// ingredients present is only a status; otherwise the missing ingredient is named, e.g. with a
    /// worker available, nobody building and stone missing, the explicit missing-materials text is
    /// returned with stone's localized name.
    /// </summary>
    public (bool warning, string warningReason) Warning()
    {
        if (!ConstructionWorkerExists()) return (true, localization.Get("UI.Build.NoWorker"));
        if (InProgress()) return (false, localization.Get("UI.Build.InProgress"));
        if (IngredientsPresent()) return (false, localization.Get("UI.Build.AwaitingConstruction"));
        var missingIngredient = MissingIngredient();
        if (missingIngredient == null) return (false, localization.Get("UI.Build.AwaitingConstruction"));
        return (true, localization.Get("UI.Build.MissingMaterials.Explicit", missingIngredient.localizedName));
    }

    public bool ConstructionWorkerExists()
    {
        // A worker qualifies when it belongs to the player faction, has the Construction work type
        // enabled and can access this job.
        return factionUtil.All(Faction.Player).Any(a =>
            a != null && a.workSystem.preference.GetTaskPriority("Construction") && a.CanAccess(this));
    }

    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        // A null ingredient list leaves the saved strings as they were.
        if (ingredients != null) SerializationUtil.GameObjectListToString(ingredients, ref _ingredients);
    }

    public override void OnAfterDeserialize()
    {
        base.OnAfterDeserialize();
        if (_ingredients != null)
        {
            // Recreates the list when needed, then refills it from the saved strings.
            if (ingredients == null) ingredients = new List<GameObject>();
            SerializationUtil.StringToGameObjectList(_ingredients, ingredients);
        }
    }
}
