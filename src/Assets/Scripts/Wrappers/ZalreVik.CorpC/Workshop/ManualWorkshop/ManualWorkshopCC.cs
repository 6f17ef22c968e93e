/*
 * Manages a workshop building's production setup: the inherited jobs list holds the toggled
 * recipes, and the building also keeps input and output stockpile collections and a priority.
 * Dependencies arrive either by injection or through InjectFrom, which also creates empty
 * stockpile collections where none exist. Warning runs a fixed chain of checks and returns a flag
 * with a status key. Toggling a recipe and the propagate methods add recipe outputs to output
 * stockpile filters. The current recipe and both stockpile collections are stored as JSON strings
 * around Unity serialization.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;


[Serializable]
public class ManualWorkshopCC : AbstractWorkshopCC, IProductionStatus, IWarningFlagTarget, IProductionSelection, IOutputStockpiles, IInputStockpiles, ICloneableBuilding, IPriorityOwner
{
    /// <summary>
    /// Warning, ActiveJobs and the propagate methods all read this collection, and InjectFrom
    /// replaces a null one with an empty collection.
    /// </summary>
    [Inject] [NotNull] public  StockpileCollection       outputStockpiles;
    [Inject] [NotNull] public  StockpileCollection       inputStockpiles;
    [Inject] [NotNull] private RecipieUtil               recipieUtil;
    [Inject] [NotNull] private PlayerSettings            playerSettings;
    [Inject] [NotNull] private FactionUtil               factionUtil;
    [Inject] [NotNull] private TagRepo                   tagRepo;
    [InjectOptional]           private InputUtil         inputUtil;
    [Inject] [NotNull] private UnlockChecker             unlockChecker;
    /// <summary>
    /// This field is excluded from serialization; it is persisted through _currentRecipe instead.
    /// </summary>
    [NonSerialized]            public  Recipe            currentRecipe           = null;
    public                           float               currentRecipeCompletion = 0;
    public                           IEnumerator         waiter;
    /// <summary> The priority of this building.
    /// Defaults to 2.    </summary>
    public                           int               priority = 2;
    /// <summary>
    /// These hold JSON written in OnBeforeSerialize and read in OnAfterDeserialize, and a null or
    /// empty string leaves the live field as it was.
    /// </summary>
    [SerializeField] private         string            _currentRecipe;
    [SerializeField] private         string            _outputstockpiles;
    [SerializeField] private         string            _inputstockpiles;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);

        // The collections can still be null here, so empty ones are created before anything
        // iterates them.
        if (inputStockpiles  == null) inputStockpiles  = new StockpileCollection();
        if (outputStockpiles == null) outputStockpiles = new StockpileCollection();

        // unlockChecker is checked before any assignment, so a missing one aborts with none of the
        // fast-path values copied.
        if (injectionFastPath.unlockChecker == null)
        {
            throw new NullReferenceException(nameof(injectionFastPath.unlockChecker));
        }
        playerSettings = injectionFastPath.playerSettings;
        recipieUtil    = injectionFastPath.recipieUtil;
        factionUtil    = injectionFastPath.factionUtil;
        tagRepo        = injectionFastPath.tagRepo;
        inputUtil      = injectionFastPath.inputUtil;
        unlockChecker  = injectionFastPath.unlockChecker;
    }

    public int GetPriority()
    {
        return this.priority;
    }

    public void SetPriority(int val)
    {
        this.priority = val;
    }

    public StockpileCollection InputStockpiles
    {
        get { return inputStockpiles; }
    }

    public StockpileCollection OutputStockpiles
    {
        get { return outputStockpiles; }
    }

    public Transform GetTransform()
    {
        // Unity objects compare equal to null once destroyed, so a destroyed component yields null
        // instead of failing on transform.
        return this != null ? base.transform : null;
    }

    public Recipe CurrentRecipe
    {
        get { return currentRecipe; }
    }

    public float CurrentCompletion
    {
        get { return currentRecipeCompletion; }
    }

    /// <summary>
    /// Nothing happens unless alt is held or assist mode is on; then every output of every job is
    /// added to this one stockpile's filter.
    /// </summary>
    public void PropagateToOutputs([NotNull] IGoodContainer stockpile)
    {
        if ((inputUtil != null && inputUtil.alt()) || playerSettings.AssistMode)
        {
            foreach (var job in jobs)
            {
                foreach (var good in job.outputs) stockpile.GetTypeFilter().AddType(good, 0);
            }
        }
    }

    public IEnumerable<ObjectType> DeliveringTypes()
    {
        // Distinct lists an output type once even when several jobs produce it.
        return jobs.SelectMany(j => j.outputs).Distinct();
    }

    private void PropagateToOutputs([NotNull] Recipe job)
    {
        if (inputUtil != null && inputUtil.alt())
        {
            foreach (IGoodContainer goodContainer in outputStockpiles.NotNull())
            {
                foreach (var good in job.outputs) goodContainer.GetTypeFilter().AddType(good, 0);
            }
        }
    }

    /// <summary>
    /// No modifier check here: every output of every job goes into every output stockpile's filter.
    /// </summary>
    public void PropagateToAllOutputs()
    {
        foreach (IGoodContainer goodContainer in outputStockpiles.NotNull())
        {
            foreach (var j in jobs)
            {
                foreach (var good in j.outputs) goodContainer.GetTypeFilter().AddType(good, 0);
            }
        }
    }

    [NotNull] [ItemNotNull]
    public IEnumerable<Recipe> ActiveJobs()
    {
        // If the type is not a ManualWorkshopInfo or does not require output stockpiles, all jobs
        // count; otherwise a job making A and B drops out when no stockpile can take more B.
        return !(type is ManualWorkshopInfo mwi) || !mwi.RequireOutputStockpiles
                   ? jobs
                   : jobs.Where(OutputStockpilesCanTakeAllOutputs);
    }

    public override                                                     (bool, string) Warning()
    {
        // A destroyed component compares equal to null, so it reports a placeholder key instead of
        // touching gameObject.
        if (this == null || gameObject == null) return (true, "?");

        if (jobs == null)
        {
            throw new NullReferenceException(nameof(jobs));
        }
        if (outputStockpiles == null)
        {
            throw new NullReferenceException(nameof(outputStockpiles));
        }
        // The first failing check decides the key, so a busy workshop reports Busy even when no
        // product is selected.
        if (!this.gameObject.Available() || !this.Available()) return (false, "Workshop.Status.Busy");

        if (!jobs.Any()) return (true, "Workshop.Status.NoProduct");

        // For example, with RequireOutputStockpiles set and zero stockpiles, this returns NoOutput
        // before the per-product filter check runs.
        if (type is ManualWorkshopInfo w && w.RequireOutputStockpiles && outputStockpiles.Count == 0) return (true, "Workshop.Status.NoOutput");

        // This tests filter acceptance, not free space, and it runs when the type is not a
        // ManualWorkshopInfo or requires output stockpiles.
        if (!(type is ManualWorkshopInfo b) || b.RequireOutputStockpiles)
        {
            if (jobs.Any(j => !OutputStockpilesAcceptAllOutputs(j))) return (true, "Workshop.Status.NoOutputForProduct");
        }

        // This needs at least one non-null player actor that has this workshop type enabled in its
        // preferences and can access this building.
        if (!factionUtil.All(Faction.Player).Any(ac => ac != null && ac.workSystem.preference.GetWorkshopPriority(type.name) && ac.CanAccess(this))) return (true, "Workshop.Status.NoSettler");

        // Missing input and construction return false as the first value, unlike the earlier
        // checks.
        if (!IngredientsPresent()) return (false, "Workshop.Status.NoInput");

        if (BeingBuilt()) return (false, "Workshop.Status.UnderConstruction");

        return (false, "Workshop.Status.Idle");
    }

    public bool OutputStockpilesCanTakeAllOutputs([NotNull] Recipe j)
    {
        // Each output needs at least one non-null stockpile that reports room for it, and a job
        // with no outputs passes.
        return j.outputs.All(o => outputStockpiles.Any(sp => sp != null && sp.CanTakeMoreOf(o, 0, false)));
    }

    private bool OutputStockpilesAcceptAllOutputs([NotNull] Recipe j)
    {
        // Only the type filter is asked here, so a full stockpile that accepts the type still
        // passes.
        return j.outputs.All(o => outputStockpiles.Any(sp => sp != null && sp.GetTypeFilter().AcceptsType(o, 0)));
    }

    /// <summary>
    /// Returns true at the first job whose inputs can be fetched from the input stockpiles, and
    /// false when there are no jobs.
    /// </summary>
    private bool IngredientsPresent()
    {
        foreach (var recipie in jobs)
        {
            var fetchIngredients = recipieUtil.FetchIngredients(recipie.inputs, null, inputStockpiles, false, null, null);
            if (fetchIngredients != null) return true;
        }
        return false;
    }

    /// <summary>
    /// OrderByDescending on a bool puts possible recipes first and is stable, so the original order
    /// holds within each group.
    /// </summary>
    public IEnumerable<Recipe> GetPossibleRecipes() => type.recipes.OrderByDescending(IsRecipePossible);

    public bool IsRecipePossible([CanBeNull] Recipe arg)
    {
        if (arg == null) return false;

        // Every distinct input must exist in tagRepo or be present according to unlockChecker, and
        // a recipe with no inputs counts as possible.
        return arg.inputs.Distinct().All(t => tagRepo.ItemExists(t) || unlockChecker.ObjectTypePresent(t));
    }

    public bool IsRecipeActive([NotNull] Recipe o)
    {
        return this.jobs.Contains(o);
    }

    public void ToggleRecipe([NotNull] Recipe o)
    {
        this.jobs.Toggle(o);
        PropagateToOutputs(o);
    }

    public void ToggleWorker([NotNull] ActorCC ac)
    {
        // This flips the preference that Warning's settler check reads.
        if (ac == null) throw new ArgumentNullException(nameof(ac));
        ac.workSystem.preference.ToggleWorkshop(type.name);
    }

    public void CloneBuildingFrom([NotNull] GameObject _from)
    {
        var corpCProduction = _from.GetComponentNotNull<ManualWorkshopCC>();
        // Jobs are replaced, but the source's stockpiles are appended to this building's existing
        // collections rather than replacing them.
        jobs.Clear();
        jobs.AddRange(corpCProduction.jobs);

        foreach (var stockpile in corpCProduction.inputStockpiles)
        {
            inputStockpiles.Add(stockpile);
        }
        foreach (var stockpile in corpCProduction.outputStockpiles)
        {
            outputStockpiles.Add(stockpile);
        }
    }

    /// <summary>
    /// Steps waiter one frame per yield until it ends; a null waiter goes straight to the scale
    /// reset.
    /// </summary>
    public IEnumerator HitAnimation()
    {
        while (waiter?.MoveNext() == true) yield return null;

        //in case it's deleted somehow while waiting
        if (this == null || transform == null) yield break;

        base.transform.localScale = Vector3.one;
    }

    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        // A null recipe writes null, which OnAfterDeserialize skips, so currentRecipe stays unset.
        _currentRecipe    = currentRecipe    != null ? JsonUtility.ToJson(currentRecipe) : null;
        this._outputstockpiles = JsonUtility.ToJson(outputStockpiles);
        _inputstockpiles  = JsonUtility.ToJson(inputStockpiles);
    }

    public override void OnAfterDeserialize()
    {
        base.OnAfterDeserialize();
        // Each string is parsed only when non-empty; otherwise the field keeps its current value.
        if (!string.IsNullOrEmpty(_currentRecipe)) currentRecipe    = JsonUtility.FromJson<Recipe>(_currentRecipe);
        if (!string.IsNullOrEmpty(_outputstockpiles)) outputStockpiles = JsonUtility.FromJson<StockpileCollection>(_outputstockpiles).NN("outputstockpiles");
        if (!string.IsNullOrEmpty(_inputstockpiles)) inputStockpiles  = JsonUtility.FromJson<StockpileCollection>(_inputstockpiles).NN("inputstockpiles");
    }
}
