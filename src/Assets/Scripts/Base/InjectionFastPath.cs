/*
 * Gathers into one object many services, lists of objects grouped by type, and signal objects, all
 * set by Zenject field injection. Code that needs several of them can take this single instance
 * instead of injecting each one. Fields marked Inject must resolve when this class is injected,
 * while fields marked InjectOptional stay null when nothing is bound. Of the two helper methods,
 * only VoxelModel uses injected state: it creates models through the injected container. ModelInfo
 * reads the model data for a component's object type and needs no injection.
 */
using System;
using System.Collections.Generic;
using Actions;
using JetBrains.Annotations;
using UI.BuildingEvaluators;
using UnityEngine;
using Zenject;

// This class is just to have some quicker access to the most used injects.
[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class InjectionFastPath {
    /// <summary>
    /// NotNull and CanBeNull only guide static analysis and check nothing at run time. The non-null
    /// promise for Inject fields holds because Zenject fails the injection of this class when a
    /// required binding cannot be resolved.
    /// </summary>
    [NotNull, Inject]
    public SimpleObjectCreator simpleObjectCreator;
    [NotNull, Inject]
    public WarningFlagSpawnerList warningFlagSpawnerList;
    [NotNull, Inject]
    public UniversalVoxelModelUpdater voxelModelUpdater;
    [NotNull, Inject]
    public ObjectMaterialCombiner objectMaterialCombiner;
    [NotNull, Inject]
    public ObjectTypeRepo objectTypeRepo;
    [NotNull, Inject]
    public ObjectDestroyer objectDestroyer;
    /// <summary>
    /// The resolving container itself; the VoxelModel method below needs it, so calling that method
    /// before injection has finished fails with a NullReferenceException.
    /// </summary>
    [NotNull, Inject]
    public DiContainer diContainer;
    [NotNull, Inject]
    public TileEnumerator tileEnumerator;
    [NotNull, Inject]
    public AnimationCollection animationCollection;
    [NotNull, Inject]
    public GameObjectManager gameObjectManager;
    [NotNull, Inject]
    public PopupFactory popupFactory;
    [NotNull, Inject]
    public FactionUtil factionUtil;
    [NotNull, Inject]
    public NavigationUtil navigationUtil;
    [NotNull, Inject]
    public PlayerSettings playerSettings;
    [NotNull, Inject]
    public ItemTypes itemTypes;
    [NotNull, Inject]
    public ObjectFactory objectFactory;
    [NotNull, Inject]
    public Localization localization;
    [NotNull, Inject]
    public TaskGroupRepo taskGroupRepo;
    [NotNull, Inject]
    public ObjectBuildFinalizer buildFinalizer;
    [NotNull, Inject]
    public RecipieUtil recipieUtil;
    [NotNull, Inject]
    public EveryFifthSecondManager everyFifthSecondManager;
    [NotNull, Inject]
    public NextFrameManager2 nextFrameManager2;
    [NotNull, Inject]
    public NextFrameManager5 nextFrameManager5;
    [NotNull, Inject]
    public EverySecondManager everySecondManager;
    [NotNull, Inject]
    public NextFrameManager nextFrameManager;
    [NotNull, Inject]
    public FourWayLookProcessorPowerLine lookProcessorPowerLine;
    [NotNull, Inject]
    public FourWayLookProcessorConnectedDecoration lookProcessorConnectedDecoration;
    [NotNull, Inject]
    public FourWayLookProcessorRoad lookProcessorRoad;
    [NotNull, Inject]
    public ConveyorBeltDistVisualization distVisualization;
    [NotNull, Inject]
    public TwoWayLookProcessorCB lookProcessorCB;
    [NotNull, Inject]
    public InserterPartFactory partFactory;
    [NotNull, Inject]
    public FourWayLookProcessorOC overheadConveyorLookProcessor;
    [NotNull, Inject]
    public GlobalInfo globalInfo;
    [NotNull, Inject]
    public TrainStationPlatformInfoBuilder platformInfoBuilder;
    [NotNull, Inject]
    public TagRepo tagRepo;
    [NotNull, Inject]
    public ZoneManager zoneManager;
    [NotNull, Inject]
    public ObjectPositionManager objectPositionManager;
    /// <summary>
    /// For a List field Zenject gathers every instance bound to the element type in the resolving
    /// container, not a single match. The same holds for each List field down to claims.
    /// </summary>
    [NotNull, Inject]
    public List<AutoConstructionJobCC> autoConstructionJobs;
    [NotNull, Inject]
    public List<ZeppelinCC> zeppelins;
    [NotNull, Inject]
    public List<ConstructionJobCC> constructionJobs;
    [NotNull, Inject]
    public List<ActorCC> actors;
    /// <summary>
    /// Because the element type is an interface, this list holds every binding of IDepot, whatever
    /// the concrete class is.
    /// </summary>
    [NotNull, Inject]
    public List<IDepot> depots;
    [NotNull, Inject]
    public List<AutoFarmCC> autoFarmCollection;
    [NotNull, Inject]
    public List<PlayerClaimCC> playerClaims;
    [NotNull, Inject]
    public List<TrainWagonCC> trainWagonCollection;
    [NotNull, Inject]
    public List<ConveyorBeltCC> belts;
    [NotNull, Inject]
    public List<OverheadConveyorCC> overheadConveyorNodes;
    [NotNull, Inject]
    public List<OverheadConveyorCartCC> overheadConveyorCarts;
    [NotNull, Inject]
    public List<TrackCC> tracks;
    [NotNull, Inject]
    public List<LocomotiveCC> locomotives;
    [NotNull, Inject]
    public List<MiningJobCC> miningjobs;
    [NotNull, Inject]
    public List<ClaimCC> claims;
    /// <summary>
    /// The Signal fields from here through cargoShipModeChanged are required like the services
    /// above, so if any one of their bindings is missing, injection of this class fails.
    /// </summary>
    [NotNull, Inject]
    public Signal.ForceVisibilityUpdate forceUpdate;
    [NotNull, Inject]
    public Signal.WarningFlagSpawnedOrRemoved warningFlagSpawnedOrRemoved;
    [NotNull, Inject]
    public Signal.FailEvent failEvent;
    [NotNull, Inject]
    public Signal.CritEvent critEvent;
    [NotNull, Inject]
    public Signal.BuildingPlaced buildingPlaced;
    [NotNull, Inject]
    public Signal.EveryQuarterSecond everyQuarterSecond;
    [NotNull, Inject]
    public Signal.ClaimColorChanged claimColorChanged;
    [NotNull, Inject]
    public Signal.ClaimColorChangedWithSource claimColorChangedWS;
    [NotNull, Inject]
    public Signal.BordersChanged bordersChanged;
    [NotNull, Inject]
    public Signal.SoundEvent soundEvent;
    [NotNull, Inject]
    public Signal.RobotModeChanged modeChanged;
    [NotNull, Inject]
    public Signal.ActorDied actorDied;
    [NotNull, Inject]
    public Signal.ToolChanged equippedToolChanged;
    [NotNull, Inject]
    public Signal.EventHappened eventHappened;
    [NotNull, Inject]
    public Signal.SmokeCloudEvent smokeCloudEvent;
    [NotNull, Inject]
    public Signal.HitpointsChanged hitpointsChanged;
    [NotNull, Inject]
    public Signal.TamingStateChanged tamingStateChanged;
    [NotNull, Inject]
    public Signal.ColonistManagementPageChanged pageChanged;
    [NotNull, Inject]
    public Signal.VictoryEvent victoryEvent;
    [NotNull, Inject]
    public Signal.EnemyClaimStateChanged enemyClaimStateChanged;
    [NotNull, Inject]
    public Signal.CombatStateChanged combatStateChanged;
    [NotNull, Inject]
    public Signal.PowerLineBuilt powerLineBuilt;
    [NotNull, Inject]
    public Signal.RoadCountChanged roadCountChanged;
    [NotNull, Inject]
    public Signal.HouseInhabitantsChanged houseInhabitantsChanged;
    [NotNull, Inject]
    public Signal.ConveyorBeltBuilt conveyorBeltBuilt;
    [NotNull, Inject]
    public Signal.OverheadConveyorBuilt overheadConveyorBuilt;
    [NotNull, Inject]
    public Signal.ShipCargoChanged shipCargoChanged;
    [NotNull, Inject]
    public Signal.TrackCountChanged trackCountChanged;
    [NotNull, Inject]
    public Signal.ArrowUpdateRequest arrowUpdateRequest;
    [NotNull, Inject]
    public Signal.EverySecondSecond everySecondSecond;
    [NotNull, Inject]
    public Signal.ProductionChanged productionChanged;
    [NotNull, Inject]
    public Signal.AmbienceEvent ambienceEvent;
    [NotNull, Inject]
    public Signal.CargoShipModeChanged cargoShipModeChanged;
    /// <summary>
    /// Every field from here to the end of the field list is optional: Zenject leaves it null when
    /// no binding exists and raises no error. Each use must therefore check for null, as the
    /// CanBeNull annotation warns.
    /// </summary>
    [CanBeNull, InjectOptional]
    public ZeppelinBehaviorFunctions behaviorFunctions;
    [CanBeNull, InjectOptional]
    public BuildabilityChecker buildabilityChecker;
    [CanBeNull, InjectOptional]
    public MiningExecutor miningExecutor;
    [CanBeNull, InjectOptional]
    public TransparencyManager transparencyManager;
    [CanBeNull, InjectOptional]
    public LogisticsSystemStatusUtil logisticsStatusUtil;
    [CanBeNull, InjectOptional]
    public LogisticsJobManager logisticsJobManager;
    [CanBeNull, InjectOptional]
    public RallySystem rallySystem;
    [CanBeNull, InjectOptional]
    public TransportJobFactory transportJobFactory;
    [CanBeNull, InjectOptional]
    public TrackSegmentManager trackSegmentManager;
    [CanBeNull, InjectOptional]
    public SemaphorePlacementEvaluator semaphorePlacementEvaluator;
    [CanBeNull, InjectOptional]
    public TrackNetworkManager trackNetworkManager;
    [CanBeNull, InjectOptional]
    public LogisticsSystemStatusUtil statusUtil;
    [CanBeNull, InjectOptional]
    public UnlockChecker unlockChecker;
    [CanBeNull, InjectOptional]
    public TrainPathFinder pathFinder;
    [CanBeNull, InjectOptional]
    public TrainMoveChecker moveChecker;
    [CanBeNull, InjectOptional]
    public ItemInfoTool itemInfoTool;
    [CanBeNull, InjectOptional]
    public OverheadConveyorNetworkManager overheadConveyorNetworkManager;
    [CanBeNull, InjectOptional]
    public OverheadConveyorCartSpawner overheadConveyorCartSpawner;
    [CanBeNull, InjectOptional]
    public MapSizeInfo mapSize;
    [CanBeNull, InjectOptional]
    public DayNight dayNight;
    [CanBeNull, InjectOptional]
    public WeatherController weatherController;
    [CanBeNull, InjectOptional]
    public InputUtil inputUtil;
    [CanBeNull, InjectOptional]
    public MapInfo mapInfo;
    [CanBeNull, InjectOptional]
    public ProductionTargetCalculator productionTargetCalculator;
    [CanBeNull, InjectOptional]
    public TaskTypeRepo taskCollection;
    [CanBeNull, InjectOptional]
    public SelectionController selectionController;
    [CanBeNull, InjectOptional]
    public FogOfWarController fogOfWarController;
    [CanBeNull, InjectOptional]
    public NameRepository nameRepository;
    [CanBeNull, InjectOptional]
    public CampaignProgress campaignProgress;

    /// <summary>
    /// Makes a new VoxelModel on each call rather than reusing one, so two calls for the same
    /// component return two separate models, each set up for that component's GameObject.
    /// </summary>
    [NotNull]
    public VoxelModel VoxelModel([NotNull] Component monoBehaviour)
    {
        // Unity's overloaded equality also makes a destroyed component compare equal to null. A
        // destroyed component is therefore rejected here with ArgumentNullException, not when
        // gameObject is read below.
        if (monoBehaviour == null) throw new ArgumentNullException(nameof(monoBehaviour));
        
        // Creating the model through the container rather than with new means Zenject injects the
        // model's own dependencies before Instantiate returns.
        var vm = diContainer.Instantiate<VoxelModel>();
        var go = monoBehaviour.gameObject;

        // Init runs only after injection has finished, so whatever Init does can already rely on
        // the model's injected members. Swapping these two steps would run Init on a model whose
        // injected members are not yet set.
        vm.Init(go);

        return vm;
    }

    /// <summary>
    /// Uses none of the injected fields, so unlike VoxelModel it does not depend on this instance
    /// having been injected.
    /// </summary>
    [NotNull]
    public ModelInfo ModelInfo([NotNull]Component c)
    {
        // The same Unity null rule applies: both a null component and a destroyed one throw here
        // before gameObject is touched.
        if (c == null) throw new ArgumentNullException(nameof(c));
        // The object type returned for the GameObject is used without a null check. What happens
        // for a GameObject with no object type therefore depends on GetObjectType, and this method
        // adds no handling of its own.
        return c.gameObject.GetObjectType().modelInfo;
    }

}
