/*
 * Holds the runtime behaviour shared by workshop buildings. Start turns the info's local input and
 * output spots into world positions and tiles, optionally spawns box objects there and creates
 * WorkshopEffects. It also selects the only recipe when there is exactly one and the workshop was
 * not loaded from a save. ExecuteProduction destroys the consumed inputs and creates the recipe
 * outputs at the output spots. It registers the outputs, lets the worker pick up the first one,
 * stops the effects, fires smoke clouds and may return a transport task. Saving stores the active
 * jobs as recipe strings together with the effect state. Loading maps the strings back and
 * restores the effects a frame later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;
using JetBrains.Annotations;
using Object = UnityEngine.Object;

[Serializable]
public abstract class AbstractWorkshopCC : BuildingCC<AbstractWorkshopInfo>, IWarningFlagTarget, IFinalizationCallbackReceiver
{
    [NonSerialized]
    [NotNull]
    public WorkshopEffects effects;
    [NotNull]
    UnlockChecker unlockChecker;
    [NotNull]
    protected ObjectFactory objectFactory;
    [NotNull]
    TransportJobFactory transportJobFactory;
    [NotNull]
    Signal.SmokeCloudEvent smokeCloudEvent;
    [NotNull]
    DiContainer DiContainer;
    [NotNull]
    NextFrameManager nextFrameManager;

    [NonSerialized]
    [NotNull]
    [ItemNotNull]
    public List<Recipe> jobs = new List<Recipe>();
    [NonSerialized]
    [NotNull]
    protected List<GameObject> inputBoxes = new List<GameObject>();
    [NonSerialized]
    [NotNull]
    protected List<GameObject> outputBoxes = new List<GameObject>();
    [NonSerialized]
    [NotNull]
    public List<Vector3> InputPositions = new List<Vector3>();
    [NonSerialized]
    [NotNull]
    public List<Vector3> OutputPositions = new List<Vector3>();
    [NonSerialized]
    [NotNull]
    public List<Tile> InputTiles = new List<Tile>();
    [NonSerialized]
    [NotNull]
    public List<Tile> OutputTiles = new List<Tile>();
    /// <summary>
    /// OnBeforeSerialize sets this, so saved data carries true and Start does not add a recipe on
    /// top of the restored jobs.
    /// </summary>
    public bool loadedFromSeri = false;
    /// <summary>
    /// Lazy caches filled by InputSpots and OutputSpots, holding at most 10 entries each.
    /// </summary>
    private Vector3[] _InputSpots;
    private Vector3[] _OutputSpots;
    [SerializeField]
    private string[] _activeJobs;
    [SerializeField]
    private bool _effectsActive;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);
        // Only these two are checked; the other dependencies are copied as given.
        if (injectionFastPath.unlockChecker == null) throw new NullReferenceException("unlockChecker");
        if (injectionFastPath.transportJobFactory == null) throw new NullReferenceException("transportJobFactory");
        unlockChecker = injectionFastPath.unlockChecker;
        objectFactory = injectionFastPath.objectFactory;
        transportJobFactory = injectionFastPath.transportJobFactory;
        smokeCloudEvent = injectionFastPath.smokeCloudEvent;
        DiContainer = injectionFastPath.diContainer;
        nextFrameManager = injectionFastPath.nextFrameManager;
    }

    [NotNull]
    GameObject CreateInputBox(Vector3 t)
    {
        if (this == null) throw new NullReferenceException("this");
        // Only x and z are passed, and the box is parented to the workshop's object.
        return objectFactory.Create("InputBox", t.x, t.z).SetParent(gameObject);
    }

    public virtual void Start()
    {
        if (this == null) throw new NullReferenceException("this");
        if (transform == null) throw new NullReferenceException("transform");

        // Local spots are rotated, then offset. For example, spot (1,0,0) on a workshop at
        // (10,0,5) turned 90° about Y gives (10,0,4).
        InputPositions.AddRange(type.InputSpots.Select(p => transform.position + transform.rotation * p));
        OutputPositions.AddRange(type.OutputSpots.Select(p => transform.position + transform.rotation * p));
        InputTiles = InputPositions.Select(p => TileManager.Get(in p.x, in p.z)).ToList();
        OutputTiles = OutputPositions.Select(p => TileManager.Get(in p.x, in p.z)).ToList();

        SpawnBoxes();

        effects = DiContainer.Instantiate<WorkshopEffects>().Init(this);
        effects.StopProductionEffects();

        // For example, a workshop with exactly one recipe starts producing it right away; with two
        // or more, nothing is selected here.
        if (type.recipes.Count() == 1 && !loadedFromSeri)
        {
            jobs.Add(type.recipes.First());
        }
    }

    void SpawnBoxes()
    {
        if (type.SpawnInputBoxes)
        {
            inputBoxes.AddRange(InputPositions.Select(CreateInputBox));
        }
        if (type.SpawnOutputBoxes)
        {
            // Output spots are also given an "InputBox" object.
            outputBoxes.AddRange(OutputPositions.Select(CreateInputBox));
        }
    }

    [CanBeNull]
    public Actions.Task ExecuteProduction([CanBeNull] ActorCC actor, [NotNull] Recipe job, [CanBeNull] List<GameObject> inputs, [CanBeNull] List<Tile> stockpilespots, [CanBeNull] out List<GameObject> outputs)
    {
        // A destroyed component produces no outputs and no task.
        if (this == null)
        {
            outputs = null;
            return null;
        }

        if (transform != null)
        {
            // Resets the scale, undoing any change such as the one from the hit animation.
            transform.localScale = Vector3.one;
        }

        DestroyInputs(inputs);

        // create outputs and register them as stockpileable at a stockpile
        outputs = CreateOutputs(job);
        RegisterProduction(actor, job, outputs);

        effects.StopProductionEffects();

        foreach (var output in outputs)
        {
            smokeCloudEvent.Fire(output.SafePosition(), 0, "MineCloud");
        }

        // Without stockpile spots, no transport is made and null is returned.
        if (stockpilespots != null)
        {
            // transport to stockpile
            this.Free(stockpilespots);
            // If any output has an ActorCC, no transport job is created and null is returned.
            if (outputs.None(o => o != null && o.GetComponent<ActorCC>() != null))
            {
                return transportJobFactory.Create(stockpilespots, outputs);
            }
        }

        return null;
    }

    void RegisterProduction([CanBeNull] ActorCC actor, [NotNull] Recipe job, [NotNull] IEnumerable<GameObject> gos)
    {
        // Index i pairs each created object with job.outputs[i]; this holds because CreateOutputs
        // builds exactly one object per output, in order.
        for (int i = 0; i < gos.Count(); i++)
        {
            var go = gos.ElementAt(i).NN("go");
            var type = job.outputs[i].NN("type");

            unlockChecker.RegisterType(type, go);
            // Overrides the Player faction set in CreateOutput with the worker's faction, or the
            // workshop's own faction when there is no worker.
            go.SetFaction(actor != null ? actor.faction : faction);

            // Only the first output is picked up, and only when it is not an actor. A worker
            // without CarryCC throws here.
            if (actor != null && i == 0)
            {
                // pickup first output
                var carryCc = actor.GetComponent<CarryCC>();
                if (carryCc == null) throw new NullReferenceException("carryCc");
                if (!go.HasComponent<ActorCC>())
                {
                    carryCc.Pickup(go);
                }
            }
        }
    }

    void Update()
    {
        if (effects != null)
        {
            effects.Update();
        }
    }

    [NotNull]
    List<GameObject> CreateOutputs([NotNull] Recipe job)
    {
        var list = new List<GameObject>();
        for (var i = 0; i < job.outputs.Length; i++)
        {
            list.Add(CreateOutput(i, job.outputs[i].NN("?")));
        }

        return list;
    }

    [NotNull]
    GameObject CreateOutput(int i, [NotNull] ObjectType jobOutput)
    {
        // GetSpots yields at least the workshop position, so Length is never zero. For example, 3
        // outputs on 2 spots use spots 0, 1, 0.
        var hotSpots = OutputSpots();
        var v3 = hotSpots[i % hotSpots.Length];

        var go = objectFactory.Create(jobOutput, TileManager.Get(in v3));
        go.SetFaction(Faction.Player);

        var actor = go.GetComponent<ActorCC>();
        if (actor != null)
        {
            // Actor outputs are activated at once.
            actor.Activate();
        }

        if (go == null) throw new NullReferenceException("go");

        return go;
    }

    void DestroyInputs([CanBeNull] List<GameObject> inputs)
    {
        if (inputs != null)
        {
            foreach (var go in inputs)
            {
                objectDestroyer.Destroy(go, true);
            }
        }
    }

    [NotNull]
    public Vector3[] InputSpots()
    {
        // Computed on the first call only, so later changes to the transform are not reflected.
        return _InputSpots ?? (_InputSpots = GetSpots(type.InputSpots).Take(10).ToArray());
    }

    [NotNull]
    public Vector3[] OutputSpots()
    {
        return _OutputSpots ?? (_OutputSpots = GetSpots(type.OutputSpots).Take(10).ToArray());
    }

    [NotNull]
    IEnumerable<Vector3> GetSpots([CanBeNull] Vector3[] spots)
    {
        if (this == null) throw new NullReferenceException("this");
        if (transform == null) throw new NullReferenceException("transform");
        if (spots != null && spots.Length > 0)
        {
            foreach (var spot in spots)
            {
                // Uses localRotation, which equals the world rotation used in Start only when the
                // workshop has no rotated parent.
                yield return transform.position + transform.localRotation * spot;
            }
        }
        else
        {
            // With no spots configured, the workshop's own position serves as the single spot.
            yield return transform.position;
        }
    }

    public void OnFinalize()
    {
        if (effects != null)
        {
            effects.StopProductionEffects();
        }
    }

    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();

        loadedFromSeri = true;
        if (effects != null)
        {
            _effectsActive = effects.active;
        }
        // Recipes without outputs are not saved; each of the others is stored as its ToString
        // text.
        _activeJobs = jobs.Where(j => j.outputs != null).Select(j => j.ToString()).ToArray();
    }

    public override void OnAfterDeserialize()
    {
        base.OnAfterDeserialize();

        // When nothing was saved, the current jobs are left as they are.
        if (_activeJobs != null)
        {
            jobs.Clear();
            foreach (var j in _activeJobs)
            {
                // Lookup order: exact ToString match first, then a recipe whose first output has
                // that name. Strings matching neither are logged and dropped.
                var r = type.recipes.FirstOrDefault(r => r.ToString() == j);
                if (r == null)
                {
                    r = type.recipes.FirstOrDefault(r => r.outputs[0]?.name == j);
                }

                if (r == null)
                {
                    Debug.LogError($"Recipe not found: {j}");
                }
                else
                {
                    jobs.Add(r);
                }
            }
        }

        // Deferred a frame because effects only exists after Start; if it is still null then, the
        // saved state is ignored.
        nextFrameManager.Register(() =>
        {
            if (effects != null)
            {
                if (_effectsActive)
                {
                    effects.StartProductionEffects();
                }
                else
                {
                    effects.StopProductionEffects();
                }
            }
        });
    }
}
