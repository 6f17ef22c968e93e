/*
 * Keeps one live list per kind of world object, one for each component class and one for each
 * shared interface, and hands those same list objects to a Zenject container so other code can
 * inject a List<T> and see every change made here. Add sorts a UnityEngine Component into lists by
 * type tests, and Remove runs matching tests to take any object back out. Clear empties every list
 * and is handed to the injected ClearWorldRequest signal's Listen. Because the lists are readonly
 * fields bound by instance, emptying them in place keeps every injected reference pointing at the
 * current contents. BindLists has to run before anything resolves these lists from the container,
 * or those requests find no binding.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

/// <summary>
/// The repo owns every list below for its whole lifetime and never replaces one. Consumers get
/// references to these exact instances through BindLists, so all mutation happens here, through
/// Add, Remove and Clear.
/// </summary>
[Bind(Bind.From.New)]
public class DynamicObjectRepo
{
    /// <summary>
    /// Zenject calls this [Inject] method after it builds the repo, so the signal hookup exists
    /// once construction finishes. It doesn't run for an instance made outside the container.
    /// </summary>
    [Inject]
    void Init([NotNull] Signal.ClearWorldRequest clearWorld)
    {
        // Passes the method group, so every world-clear request runs Clear on this instance and
        // empties all lists at once.
        clearWorld.Listen(Clear);
    }

    /// <summary>
    /// Calls List.Clear on every list instead of assigning new lists, which the readonly fields
    /// would forbid anyway. Code that injected a list through BindLists keeps the same object and
    /// sees it empty, rather than holding a stale list that still references objects from the
    /// cleared world. No list refers to another, so the order of these calls has no effect.
    /// </summary>
    void Clear()
    {
        _ActorCC.Clear();
        _AutoConstructionJobCC.Clear();
        _AutoFarmCC.Clear();
        _AutomaticWorkshopCC.Clear();
        _ClaimCC.Clear();
        _CargoShipCC.Clear();
        _CarriageCC.Clear();
        _CarriageStationCC.Clear();
        _ConstructionJobCC.Clear();
        _ConnectedDecorationCC.Clear();
        _ConveyorBeltCC.Clear();
        _DeconstructCC.Clear();
        _DecorationCC.Clear();
        _DepotStorageCC.Clear();
        _EnemyClaimCC.Clear();
        _FarmLandCC.Clear();
        _FarmZoneCC.Clear();
        _GroveZoneCC.Clear();
        _HarbourCC.Clear();
        _HouseCC.Clear();
        _MountainCC.Clear();
        _InserterCC.Clear();
        // The interface lists are cleared with the class lists because Add can put one object in
        // an interface list and a class list at once. Skipping them would leave references to
        // objects from the cleared world.
        _IBuilding.Clear();
        _IDeconstructable.Clear();
        _IDepot.Clear();
        _IInputStockpiles.Clear();
        _ILogisticsClient.Clear();
        _IOutputStockpiles.Clear();
        _LocomotiveCC.Clear();
        _ManualWorkshopCC.Clear();
        _MiningJobCC.Clear();
        _OverheadConveyorCartCC.Clear();
        _OverheadConveyorCC.Clear();
        _PastureZoneCC.Clear();
        _PastureAnimalCC.Clear();
        _PlantCC.Clear();
        _PlayerClaimCC.Clear();
        _PowerGeneratorCC.Clear();
        _RecruitingCC.Clear();
        _RecyclingWorkshopCC.Clear();
        _PowerLineCC.Clear();
        _RoadCC.Clear();
        _RobotCC.Clear();
        _SemaphoreCC.Clear();
        _ShipCC.Clear();
        _SocialBuildingCC.Clear();
        _StockpileZoneCC.Clear();
        _ToolCC.Clear();
        _TrackCC.Clear();
        _TrainingDummyCC.Clear();
        _TrainWagonCC.Clear();
        _TrainFactoryCC.Clear();
        _TrainStationCC.Clear();
        _UpgradeWorkshopCC.Clear();
        _VeinCC.Clear();
        _ZeppelinCC.Clear();
        _ZeppelinStationCC.Clear();
        _ZeppelinFactoryCC.Clear();
    }
    /// <summary>
    /// Binds each list as a single instance in the given container, keyed by its closed type
    /// List&lt;T&gt;. Every field has a different element type, so no two bindings share a key. A
    /// class that injects, for example, List&lt;RoadCC&gt; receives _RoadCC itself and sees later
    /// Add, Remove and Clear calls without being told.
    /// </summary>
    public void BindLists([NotNull] DiContainer diContainer)
    {
        // BindInstance registers the existing object; it makes no copy. Any list left out of this
        // method can't be injected by type from the container, even though Add and Remove still
        // fill and empty it.
        diContainer.BindInstance(_ActorCC);
        diContainer.BindInstance(_AutoConstructionJobCC);
        diContainer.BindInstance(_AutomaticWorkshopCC);
        diContainer.BindInstance(_AutoFarmCC);
        diContainer.BindInstance(_CargoShipCC);
        diContainer.BindInstance(_CarriageCC);
        diContainer.BindInstance(_CarriageStationCC);
        diContainer.BindInstance(_ClaimCC);
        diContainer.BindInstance(_ConstructionJobCC);
        diContainer.BindInstance(_ConnectedDecorationCC);
        diContainer.BindInstance(_ConveyorBeltCC);
        diContainer.BindInstance(_DeconstructCC);
        diContainer.BindInstance(_DecorationCC);
        diContainer.BindInstance(_DepotStorageCC);
        diContainer.BindInstance(_EnemyClaimCC);
        diContainer.BindInstance(_FarmLandCC);
        diContainer.BindInstance(_FarmZoneCC);
        diContainer.BindInstance(_GroveZoneCC);
        diContainer.BindInstance(_HarbourCC);
        diContainer.BindInstance(_HouseCC);
        diContainer.BindInstance(_InserterCC);
        // Interface lists are bound the same way, so consumers can ask for List<IDepot> or
        // List<IBuilding> and get every registered object that implements that interface, whatever
        // its concrete class.
        diContainer.BindInstance(_IDeconstructable);
        diContainer.BindInstance(_IDepot);
        diContainer.BindInstance(_IBuilding);
        diContainer.BindInstance(_IInputStockpiles);
        diContainer.BindInstance(_ILogisticsClient);
        diContainer.BindInstance(_IOutputStockpiles);
        diContainer.BindInstance(_LocomotiveCC);
        diContainer.BindInstance(_ManualWorkshopCC);
        diContainer.BindInstance(_MiningJobCC);
        diContainer.BindInstance(_MountainCC);
        diContainer.BindInstance(_OverheadConveyorCartCC);
        diContainer.BindInstance(_OverheadConveyorCC);
        diContainer.BindInstance(_PastureZoneCC);
        diContainer.BindInstance(_PastureAnimalCC);
        diContainer.BindInstance(_PlantCC);
        diContainer.BindInstance(_PlayerClaimCC);
        diContainer.BindInstance(_PowerGeneratorCC);
        diContainer.BindInstance(_PowerLineCC);
        diContainer.BindInstance(_RecruitingCC);
        diContainer.BindInstance(_RecyclingWorkshopCC);
        diContainer.BindInstance(_RoadCC);
        diContainer.BindInstance(_RobotCC);
        diContainer.BindInstance(_SemaphoreCC);
        diContainer.BindInstance(_ShipCC);
        diContainer.BindInstance(_SocialBuildingCC);
        diContainer.BindInstance(_StockpileZoneCC);
        diContainer.BindInstance(_ToolCC);
        diContainer.BindInstance(_TrackCC);
        diContainer.BindInstance(_TrainingDummyCC);
        diContainer.BindInstance(_TrainFactoryCC);
        diContainer.BindInstance(_TrainStationCC);
        diContainer.BindInstance(_TrainWagonCC);
        diContainer.BindInstance(_UpgradeWorkshopCC);
        diContainer.BindInstance(_VeinCC);
        diContainer.BindInstance(_ZeppelinStationCC);
        diContainer.BindInstance(_ZeppelinFactoryCC);
        diContainer.BindInstance(_ZeppelinCC);
    }
    /// <summary>
    /// Files one component into every list whose type test it passes, in three groups. The
    /// interface tests and the four class tests that follow them each run on their own. A short
    /// chain then picks at most one of the claim-related lists, and the long chain at the end picks
    /// at most one class list. For example, an object whose class is HouseCC and that implements
    /// IBuilding and IDepot lands in _IBuilding, _IDepot and _HouseCC, three lists in all. A null
    /// argument passes no type test and changes nothing. List.Add doesn't check for duplicates, so
    /// adding the same object twice puts it into each list twice.
    /// </summary>
    internal void Add([NotNull] Component thing)
    {
        // Each interface test below stands alone, with no else, so an object that implements
        // several interfaces is added to each matching interface list.
        if (thing is IDeconstructable iDeconstructable)
        {
            _IDeconstructable.Add(iDeconstructable);
        }
        if (thing is IDepot iDepot)
        {
            _IDepot.Add(iDepot);
        }

        if (thing is IInputStockpiles iInputStockpiles)
        {
            _IInputStockpiles.Add(iInputStockpiles);
        }

        if (thing is ILogisticsClient iLogisticsClient)
        {
            _ILogisticsClient.Add(iLogisticsClient);
        }

        if (thing is IOutputStockpiles iOutputStockpiles)
        {
            _IOutputStockpiles.Add(iOutputStockpiles);
        }

        // _IBuilding is tested last among the interfaces, but the interface tests don't depend on
        // each other, so their order doesn't change the outcome.
        if (thing is IBuilding iBuilding)
        {
            _IBuilding.Add(iBuilding);
        }

        // These four class tests are also independent. A DepotStorageCC, PastureAnimalCC, RobotCC
        // or ConnectedDecorationCC can still be added to one list of the chains below if it also
        // passes a test there.
        if (thing is DepotStorageCC depotStorageCC)
        {
            _DepotStorageCC.Add(depotStorageCC);
        }

        if (thing is PastureAnimalCC pastureAnimalCC)
        {
            _PastureAnimalCC.Add(pastureAnimalCC);
        }

        if (thing is RobotCC robotCC)
        {
            _RobotCC.Add(robotCC);
        }

        if (thing is ConnectedDecorationCC connectedDecorationCC)
        {
            _ConnectedDecorationCC.Add(connectedDecorationCC);
        }
        // In this chain only the first passing test takes effect, so an object is stored in at
        // most one of _EnemyClaimCC, _HarbourCC and _PlayerClaimCC. An object that passes the
        // EnemyClaimCC test never reaches the HarbourCC or PlayerClaimCC tests.
        if (thing is EnemyClaimCC enemyClaimCC)
        {
            _EnemyClaimCC.Add(enemyClaimCC);
        }
        else if (thing is HarbourCC harbourCC)
        {
            _HarbourCC.Add(harbourCC);
        }
        else if (thing is PlayerClaimCC playerClaimCC)
        {
            _PlayerClaimCC.Add(playerClaimCC);
        }

        // Main chain: it runs in order and stops at the first passing test, so each object enters
        // at most one of these class lists. ActorCC is tested first, so an object that passes both
        // the ActorCC test and a later one is stored only in _ActorCC.
        if (thing is ActorCC actorCC)
        {
            _ActorCC.Add(actorCC);
        }
        else if (thing is AutoFarmCC autoFarmCC)
        {
            _AutoFarmCC.Add(autoFarmCC);
        }
        else if (thing is AutoConstructionJobCC autoConstructionJobCC)
        {
            _AutoConstructionJobCC.Add(autoConstructionJobCC);
        }
        else if (thing is AutomaticWorkshopCC automaticWorkshopCC)
        {
            _AutomaticWorkshopCC.Add(automaticWorkshopCC);
        }
        else if (thing is CarriageCC carriage)
        {
            _CarriageCC.Add(carriage);
        }
        else if (thing is CargoShipCC cargoShipCC)
        {
            _CargoShipCC.Add(cargoShipCC);
        }
        else if (thing is CarriageStationCC carriageStation)
        {
            _CarriageStationCC.Add(carriageStation);
        }
        else if (thing is ClaimCC claim)
        {
            // An object that passed an earlier test in this chain never reaches the ClaimCC test,
            // but the claim chain above has already run on its own. So one object can sit both in
            // one of the three claim lists and in _ClaimCC.
            _ClaimCC.Add(claim);
        }
        else if (thing is ConstructionJobCC constructionJob)
        {
            _ConstructionJobCC.Add(constructionJob);
        }
        else if (thing is ConveyorBeltCC conveyorBelt)
        {
            _ConveyorBeltCC.Add(conveyorBelt);
        }
        else if (thing is DeconstructCC deconstruct)
        {
            _DeconstructCC.Add(deconstruct);
        }
        else if (thing is DecorationCC decoration)
        {
            _DecorationCC.Add(decoration);
        }
        else if (thing is FarmLandCC farmLand)
        {
            _FarmLandCC.Add(farmLand);
        }
        else if (thing is GroveZoneCC groveZone)
        {
            // GroveZoneCC is tested before FarmZoneCC. An object that passes both tests is
            // therefore stored only in _GroveZoneCC and never in _FarmZoneCC.
            _GroveZoneCC.Add(groveZone);
        }
        else if (thing is FarmZoneCC farmZone)
        {
            _FarmZoneCC.Add(farmZone);
        }
        else if (thing is HouseCC house)
        {
            _HouseCC.Add(house);
        }
        else if (thing is InserterCC inserterCC)
        {
            _InserterCC.Add(inserterCC);
        }
        else if (thing is LocomotiveCC locomotive)
        {
            _LocomotiveCC.Add(locomotive);
        }
        else if (thing is ManualWorkshopCC manualWorkshop)
        {
            _ManualWorkshopCC.Add(manualWorkshop);
        }
        else if (thing is MiningJobCC miningJob)
        {
            _MiningJobCC.Add(miningJob);
        }
        else if (thing is MountainCC mountain)
        {
            _MountainCC.Add(mountain);
        }

        else if (thing is OverheadConveyorCartCC overheadConveyorCart)
        {
            // The cart test comes before the plain OverheadConveyorCC test, so an object that
            // passes both is stored only in _OverheadConveyorCartCC.
            _OverheadConveyorCartCC.Add(overheadConveyorCart);
        }
        else if (thing is OverheadConveyorCC overheadConveyor)
        {
            _OverheadConveyorCC.Add(overheadConveyor);
        }
        else if (thing is PastureZoneCC pastureZone)
        {
            _PastureZoneCC.Add(pastureZone);
        }
        else if (thing is PlantCC plantCC)
        {
            _PlantCC.Add(plantCC);
        }
        else if (thing is PowerGeneratorCC powerGeneratorCC)
        {
            _PowerGeneratorCC.Add(powerGeneratorCC);
        }
        else if (thing is PowerLineCC powerLine)
        {
            _PowerLineCC.Add(powerLine);
        }
        else if (thing is RecruitingCC recruitingCC)
        {
            _RecruitingCC.Add(recruitingCC);
        }
        else if (thing is RecyclingWorkshopCC recyclingWorkshop)
        {
            _RecyclingWorkshopCC.Add(recyclingWorkshop);
        }
        else if (thing is RoadCC roadCC)
        {
            _RoadCC.Add(roadCC);
        }
        else if (thing is SemaphoreCC semaphoreCC)
        {
            _SemaphoreCC.Add(semaphoreCC);
        }
        else if (thing is ShipCC shipCC)
        {
            _ShipCC.Add(shipCC);
        }
        else if (thing is SocialBuildingCC socialBuilding)
        {
            _SocialBuildingCC.Add(socialBuilding);
        }
        else if (thing is StockpileZoneCC stockpileZone)
        {
            _StockpileZoneCC.Add(stockpileZone);
        }
        else if (thing is ToolCC tool)
        {
            _ToolCC.Add(tool);
        }
        else if (thing is TrackCC track)
        {
            _TrackCC.Add(track);
        }
        else if (thing is TrainingDummyCC dummy)
        {
            _TrainingDummyCC.Add(dummy);
        }
        else if (thing is TrainWagonCC trainCarriage)
        {
            // An object that passes the TrainWagonCC test is stored there and skips the factory
            // and station tests that follow.
            _TrainWagonCC.Add(trainCarriage);
        }
        else if (thing is TrainFactoryCC trainFactory)
        {
            _TrainFactoryCC.Add(trainFactory);
        }
        else if (thing is TrainStationCC trainStation)
        {
            _TrainStationCC.Add(trainStation);
        }
        else if (thing is UpgradeWorkshopCC upgradeWorkshop)
        {
            _UpgradeWorkshopCC.Add(upgradeWorkshop);
        }
        else if (thing is VeinCC vein)
        {
            _VeinCC.Add(vein);
        }
        else if (thing is ZeppelinStationCC zeppelinStation)
        {
            _ZeppelinStationCC.Add(zeppelinStation);
        }
        else if (thing is ZeppelinFactoryCC zeppelinFactory)
        {
            _ZeppelinFactoryCC.Add(zeppelinFactory);
        }
        else if (thing is ZeppelinCC zeppelinCC)
        {
            // When no test in the chain passes, no class list changes. The object may still have
            // been added to interface lists or to the independent class lists above.
            _ZeppelinCC.Add(zeppelinCC);
        }
    }
    /// <summary>
    /// Takes object rather than Component, so callers can pass anything. Types that match no test
    /// leave every list untouched, and a null argument passes no test. It uses the same three-group
    /// layout as Add: independent interface tests, independent class tests, then one else-if chain
    /// in which only the first passing test removes anything.
    /// </summary>
    internal void Remove([NotNull] object thing)
    {
        // Each interface removal stands alone, so an object is removed from every interface list
        // whose type it matches.
        if (thing is IBuilding asIBuilding) _IBuilding.SafeRemove(asIBuilding);
        if (thing is IDeconstructable asIDeconstructable) _IDeconstructable.SafeRemove(asIDeconstructable);
        if (thing is IDepot asIDepot) _IDepot.SafeRemove(asIDepot);
        if (thing is IInputStockpiles asIInputStockpiles) _IInputStockpiles.SafeRemove(asIInputStockpiles);
        if (thing is ILogisticsClient asILogisticsClient) _ILogisticsClient.SafeRemove(asILogisticsClient);
        if (thing is IOutputStockpiles asIOutputStockpiles) _IOutputStockpiles.SafeRemove(asIOutputStockpiles);
        // These class tests are independent of each other and of the chain below. An object that
        // passes several of them is removed from each matching list.
        if (thing is EnemyClaimCC enemyClaimCC) _EnemyClaimCC.SafeRemove(enemyClaimCC);
        if (thing is GroveZoneCC groveZoneCC) _GroveZoneCC.SafeRemove(groveZoneCC);
        if (thing is ConnectedDecorationCC connectedDecorationCC) _ConnectedDecorationCC.SafeRemove(connectedDecorationCC);
        if (thing is HarbourCC harbourCC) _HarbourCC.SafeRemove(harbourCC);
        if (thing is PastureAnimalCC pastureAnimalCC) _PastureAnimalCC.SafeRemove(pastureAnimalCC);
        if (thing is PlayerClaimCC playerClaimCC) _PlayerClaimCC.SafeRemove(playerClaimCC);
        if (thing is DepotStorageCC depotStorageCC) _DepotStorageCC.SafeRemove(depotStorageCC);
        if (thing is RobotCC robotCC) _RobotCC.SafeRemove(robotCC);

        // Only the first passing test in this chain removes anything. An object that matches
        // several class types is taken out of only the first list tested.
        if (thing is ActorCC actorCC) _ActorCC.SafeRemove(actorCC);
        else if (thing is AutoConstructionJobCC autoConstructionJobCC) _AutoConstructionJobCC.SafeRemove(autoConstructionJobCC);
        else if (thing is AutomaticWorkshopCC automaticWorkshopCC) _AutomaticWorkshopCC.SafeRemove(automaticWorkshopCC);
        else if (thing is AutoFarmCC autoFarmCC) _AutoFarmCC.SafeRemove(autoFarmCC);
        else if (thing is CargoShipCC cargoShipCC) _CargoShipCC.SafeRemove(cargoShipCC);
        else if (thing is CarriageCC carriage) _CarriageCC.SafeRemove(carriage);
        else if (thing is CarriageStationCC carriageStation) _CarriageStationCC.SafeRemove(carriageStation);
        else if (thing is ClaimCC claim) _ClaimCC.SafeRemove(claim);
        else if (thing is ConstructionJobCC constructionJob) _ConstructionJobCC.SafeRemove(constructionJob);
        else if (thing is ConveyorBeltCC conveyorBelt) _ConveyorBeltCC.SafeRemove(conveyorBelt);
        else if (thing is DeconstructCC deconstruct) _DeconstructCC.SafeRemove(deconstruct);
        else if (thing is DecorationCC decoration) _DecorationCC.SafeRemove(decoration);
        else if (thing is FarmLandCC farmLand) _FarmLandCC.SafeRemove(farmLand);
        else if (thing is FarmZoneCC farmZone) _FarmZoneCC.SafeRemove(farmZone);
        else if (thing is HouseCC house) _HouseCC.SafeRemove(house);
        else if (thing is InserterCC inserterCC) _InserterCC.SafeRemove(inserterCC);
        else if (thing is LocomotiveCC locomotive) _LocomotiveCC.SafeRemove(locomotive);
        else if (thing is MountainCC mountain) _MountainCC.SafeRemove(mountain);
        else if (thing is ManualWorkshopCC manualWorkshop) _ManualWorkshopCC.SafeRemove(manualWorkshop);
        else if (thing is MiningJobCC miningJob) _MiningJobCC.SafeRemove(miningJob);
        else if (thing is OverheadConveyorCartCC overheadConveyorCart) _OverheadConveyorCartCC.SafeRemove(overheadConveyorCart);
        else if (thing is OverheadConveyorCC overheadConveyor) _OverheadConveyorCC.SafeRemove(overheadConveyor);
        else if (thing is PastureZoneCC pastureZone) _PastureZoneCC.SafeRemove(pastureZone);
        else if (thing is PlantCC plantCC) _PlantCC.SafeRemove(plantCC);
        else if (thing is PowerGeneratorCC powerGeneratorCC) _PowerGeneratorCC.SafeRemove(powerGeneratorCC);
        else if (thing is PowerLineCC powerLine) _PowerLineCC.SafeRemove(powerLine);
        else if (thing is RecruitingCC recruitingCC) _RecruitingCC.SafeRemove(recruitingCC);
        else if (thing is RecyclingWorkshopCC recyclingWorkshop) _RecyclingWorkshopCC.SafeRemove(recyclingWorkshop);
        else if (thing is RoadCC roadCC) _RoadCC.SafeRemove(roadCC);
        else if (thing is SemaphoreCC semaphoreCC) _SemaphoreCC.SafeRemove(semaphoreCC);
        else if (thing is ShipCC shipCC) _ShipCC.SafeRemove(shipCC);
        else if (thing is SocialBuildingCC socialBuilding) _SocialBuildingCC.SafeRemove(socialBuilding);
        else if (thing is StockpileZoneCC stockpileZone) _StockpileZoneCC.SafeRemove(stockpileZone);
        else if (thing is ToolCC tool) _ToolCC.SafeRemove(tool);
        else if (thing is TrackCC track) _TrackCC.SafeRemove(track);
        else if (thing is TrainingDummyCC dummy) _TrainingDummyCC.SafeRemove(dummy);
        else if (thing is TrainWagonCC trainCarriage) _TrainWagonCC.SafeRemove(trainCarriage);
        else if (thing is TrainFactoryCC trainFactory) _TrainFactoryCC.SafeRemove(trainFactory);
        else if (thing is TrainStationCC trainStation) _TrainStationCC.SafeRemove(trainStation);
        else if (thing is UpgradeWorkshopCC upgradeWorkshop) _UpgradeWorkshopCC.SafeRemove(upgradeWorkshop);
        else if (thing is VeinCC vein) _VeinCC.SafeRemove(vein);
        else if (thing is ZeppelinCC zeppelinCC) _ZeppelinCC.SafeRemove(zeppelinCC);
        else if (thing is ZeppelinStationCC zeppelinStation) _ZeppelinStationCC.SafeRemove(zeppelinStation);
        else if (thing is ZeppelinFactoryCC zeppelinFactory) _ZeppelinFactoryCC.SafeRemove(zeppelinFactory);

    }
    /// <summary>
    /// One list per component class. Each field is readonly so the instance handed to the container
    /// in BindLists stays the one that Add, Remove and Clear change.
    /// </summary>
    [NotNull] readonly List<ActorCC> _ActorCC = new List<ActorCC>();
    [NotNull] readonly List<AutoConstructionJobCC> _AutoConstructionJobCC = new List<AutoConstructionJobCC>();
    [NotNull] readonly List<AutoFarmCC> _AutoFarmCC = new List<AutoFarmCC>();
    [NotNull] readonly List<AutomaticWorkshopCC> _AutomaticWorkshopCC = new List<AutomaticWorkshopCC>();
    [NotNull] readonly List<CargoShipCC> _CargoShipCC = new List<CargoShipCC>();
    [NotNull] readonly List<CarriageCC> _CarriageCC = new List<CarriageCC>();
    [NotNull] readonly List<CarriageStationCC> _CarriageStationCC = new List<CarriageStationCC>();
    [NotNull] readonly List<ClaimCC> _ClaimCC = new List<ClaimCC>();
    [NotNull] readonly List<ConstructionJobCC> _ConstructionJobCC = new List<ConstructionJobCC>();
    [NotNull] readonly List<ConnectedDecorationCC> _ConnectedDecorationCC = new List<ConnectedDecorationCC>();
    [NotNull] readonly List<ConveyorBeltCC> _ConveyorBeltCC = new List<ConveyorBeltCC>();
    [NotNull] readonly List<DeconstructCC> _DeconstructCC = new List<DeconstructCC>();
    [NotNull] readonly List<DecorationCC> _DecorationCC = new List<DecorationCC>();
    [NotNull] readonly List<DepotStorageCC> _DepotStorageCC = new List<DepotStorageCC>();
    [NotNull] readonly List<EnemyClaimCC> _EnemyClaimCC = new List<EnemyClaimCC>();
    [NotNull] readonly List<FarmLandCC> _FarmLandCC = new List<FarmLandCC>();
    [NotNull] readonly List<FarmZoneCC> _FarmZoneCC = new List<FarmZoneCC>();
    [NotNull] readonly List<GroveZoneCC> _GroveZoneCC = new List<GroveZoneCC>();
    [NotNull] readonly List<HarbourCC> _HarbourCC = new List<HarbourCC>();
    [NotNull] readonly List<HouseCC> _HouseCC = new List<HouseCC>();
    [NotNull] readonly List<InserterCC> _InserterCC = new List<InserterCC>();
    /// <summary>
    /// These interface lists can hold the same objects as the class lists around them, because Add
    /// fills them independently of the class chains.
    /// </summary>
    [NotNull] readonly List<IBuilding> _IBuilding = new List<IBuilding>();
    [NotNull] readonly List<IDeconstructable> _IDeconstructable = new List<IDeconstructable>();
    [NotNull] readonly List<IDepot> _IDepot = new List<IDepot>();
    [NotNull] readonly List<IInputStockpiles> _IInputStockpiles = new List<IInputStockpiles>();
    [NotNull] readonly List<ILogisticsClient> _ILogisticsClient = new List<ILogisticsClient>();
    [NotNull] readonly List<IOutputStockpiles> _IOutputStockpiles = new List<IOutputStockpiles>();
    [NotNull] readonly List<LocomotiveCC> _LocomotiveCC = new List<LocomotiveCC>();
    [NotNull] readonly List<ManualWorkshopCC> _ManualWorkshopCC = new List<ManualWorkshopCC>();
    [NotNull] readonly List<MountainCC> _MountainCC = new List<MountainCC>();
    [NotNull] readonly List<MiningJobCC> _MiningJobCC = new List<MiningJobCC>();
    [NotNull] readonly List<OverheadConveyorCartCC> _OverheadConveyorCartCC = new List<OverheadConveyorCartCC>();
    [NotNull] readonly List<OverheadConveyorCC> _OverheadConveyorCC = new List<OverheadConveyorCC>();
    [NotNull] readonly List<PastureZoneCC> _PastureZoneCC = new List<PastureZoneCC>();
    [NotNull] readonly List<PastureAnimalCC> _PastureAnimalCC = new List<PastureAnimalCC>();
    [NotNull] readonly List<PlantCC> _PlantCC = new List<PlantCC>();
    [NotNull] readonly List<PlayerClaimCC> _PlayerClaimCC = new List<PlayerClaimCC>();
    [NotNull] readonly List<PowerGeneratorCC> _PowerGeneratorCC = new List<PowerGeneratorCC>();
    [NotNull] readonly List<PowerLineCC> _PowerLineCC = new List<PowerLineCC>();
    [NotNull] readonly List<RecruitingCC> _RecruitingCC = new List<RecruitingCC>();
    [NotNull] readonly List<RecyclingWorkshopCC> _RecyclingWorkshopCC = new List<RecyclingWorkshopCC>();
    [NotNull] readonly List<RoadCC> _RoadCC = new List<RoadCC>();
    [NotNull] readonly List<RobotCC> _RobotCC = new List<RobotCC>();
    [NotNull] readonly List<SemaphoreCC> _SemaphoreCC = new List<SemaphoreCC>();
    [NotNull] readonly List<ShipCC> _ShipCC = new List<ShipCC>();
    [NotNull] readonly List<SocialBuildingCC> _SocialBuildingCC = new List<SocialBuildingCC>();
    [NotNull] readonly List<StockpileZoneCC> _StockpileZoneCC = new List<StockpileZoneCC>();
    [NotNull] readonly List<ToolCC> _ToolCC = new List<ToolCC>();
    [NotNull] readonly List<TrackCC> _TrackCC = new List<TrackCC>();
    [NotNull] readonly List<TrainWagonCC> _TrainWagonCC = new List<TrainWagonCC>();
    [NotNull] readonly List<TrainFactoryCC> _TrainFactoryCC = new List<TrainFactoryCC>();
    [NotNull] readonly List<TrainStationCC> _TrainStationCC = new List<TrainStationCC>();
    [NotNull] readonly List<TrainingDummyCC> _TrainingDummyCC = new List<TrainingDummyCC>();
    [NotNull] readonly List<UpgradeWorkshopCC> _UpgradeWorkshopCC = new List<UpgradeWorkshopCC>();
    [NotNull] readonly List<VeinCC> _VeinCC = new List<VeinCC>();
    [NotNull] readonly List<ZeppelinCC> _ZeppelinCC = new List<ZeppelinCC>();
    [NotNull] readonly List<ZeppelinStationCC> _ZeppelinStationCC = new List<ZeppelinStationCC>();
    /// <summary>
    /// Elements keep their insertion order, since List.Add only appends. Consumers that iterate
    /// these lists therefore see objects in the order Add received them, minus any removed since.
    /// </summary>
    [NotNull] readonly List<ZeppelinFactoryCC> _ZeppelinFactoryCC = new List<ZeppelinFactoryCC>();
}
