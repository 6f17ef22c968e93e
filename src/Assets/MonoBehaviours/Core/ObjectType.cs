/*
 * Builds one game object definition from its attached info components and derives the flags other
 * code reads. PostInit must run before these fields and flags are used. It first caches typed
 * references to the components, adding default BaseInfo and ModelInfo when they are missing. Next
 * it sets the item and visibility tags, then computes selectability, tile registration, collision,
 * debug panel and demo availability from those tags. InitStrings and InitTooltip are called
 * separately to fill display text, and GetIcon asks an optional icon generator to load a texture
 * on first use.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

#endregion

public class ObjectType : InfoCollection, IComparable<ObjectType>
{
    /// <summary>
    /// Component types that lock this object type out of the demo. They are matched by exact
    /// runtime type in InitDerivedProperties, so a subclass of a listed type does not lock it.
    /// </summary>
    [NotNull] private readonly Type[] TypesLockedInDemo = {typeof(DepotInfo), typeof(InserterInfo),
            typeof(HarbourInfo), typeof(TrainFactoryInfo), typeof(TrainStationInfo), typeof(ZeppelinDepotInfo),
            typeof(ZeppelinStationInfo), typeof(DepotInfo), typeof(AutoFarmInfo), typeof(HouseInfo),
            typeof(AutomaticWorkshopInfo), typeof(FilterInserterInfo), typeof(OverheadConveyorInfo),
            typeof(ConveyorBeltInfo), typeof(FoundationInfo)
        };

    /// <summary>
    /// Like modelInfo, this is non-null after InitComponents, because missing base and model
    /// components are added there before they are read.
    /// </summary>
    [NotNull] public BaseInfo baseInfo;
    [CanBeNull] public BirdInfo birdInfo;

    [CanBeNull] public BuildingInfo buildingInfo;

    /// <summary>
    /// May be absent when no generator is bound; GetIcon checks for null before using it.
    /// </summary>
    [CanBeNull] [InjectOptional] private Zenject.Lazy<InGameIconGenerator> inGameIconGenerator;

    [Inject] [NotNull] private DiContainer diContainer;


    [CanBeNull] public BuildingRecipeInfo buildingRecipeInfo;
    [CanBeNull] public CargoShipInfo cargoShipInfo;

    [CanBeNull] public ClaimInfo claimInfo;
    [CanBeNull] public ActorInfo actorInfo;
    [CanBeNull] public CarriageInfo carriageInfo;

    [CanBeNull] public ConnectedDecorationInfo connectedDecorationInfo;

    [CanBeNull] public DecorationInfo decorationInfo;

    [CanBeNull] public DepotInfo depotInfo;

    public bool IsItem;
    public bool IsDrink;
    public bool IsFood;

    public bool IsSelectable;

    [CanBeNull] public FarmLandInfo farmLandInfo;

    [CanBeNull] public FoundationInfo foundationInfo;

    [CanBeNull] public HouseInfo houseInfo;

    [Inject] [NotNull] private KeyWordProcessor keyWordProcessor;

    [CanBeNull] public InserterInfo inserterInfo;

    [CanBeNull] public ItemInfo itemInfo;

    [Inject] [NotNull] private Localization localization;

    [NotNull] public string localizedName;
    [NotNull] public string localizedDesc;
    [NotNull] public string localizedDescStripped;

    /// <summary>
    /// Language value that InitStrings last applied. It starts null, so the first call fills the
    /// strings unless the language value itself is null.
    /// </summary>
    private string appliedLanguage;

    [CanBeNull] public LocomotiveInfo locomotiveInfo;

    [CanBeNull] public ManualWorkshopInfo manualWorkshopInfo;
    [CanBeNull] public UpgradeWorkshopInfo upgradeWorkshopInfo;
    [CanBeNull] public AutomaticWorkshopInfo automaticWorkshopInfo;
    [CanBeNull] public AbstractWorkshopInfo abstractWorkshopInfo;

    [CanBeNull] public MineableInfo mineableInfo;

    [NotNull] public ModelInfo modelInfo;

    [CanBeNull] public MountainInfo mountainInfo;

    [CanBeNull] public BuildingRecipeInfo recipeInfo;

    [CanBeNull] public NaturalResourceInfo naturalResourceInfo;

    [CanBeNull] public PastureAnimalInfo pastureAnimalInfo;

    [CanBeNull] public PlantInfo plantInfo;

    [CanBeNull] public ProjectileInfo projectileInfo;

    [CanBeNull] public RoadInfo roadInfo;

    public bool InvisibleToUser;

    public bool AddedToStuffOnTile;

    public bool NeedsCollisionBox;

    public bool ShowInDebugBuildPanel;

    [CanBeNull] public SemaphoreInfo semaphoreInfo;

    public bool AvailableInDemo;

    [CanBeNull] public VisibilityUpdaterInfo visibilityUpdaterInfo;

    [CanBeNull] public SpawnerInfo spawnerInfo;
    [CanBeNull] public TileInfo tileInfo;
    [CanBeNull] public BackerRaftInfo backerRaftInfo;

    [NotNull] public List<string> tooltipTexts = new List<string>();

    [CanBeNull] public ToolInfo toolInfo;

    [CanBeNull] public TrackInfo trackInfo;
    public UserModInfoCollection mod;

    public ObjectType([NotNull] string basefilename, [NotNull] string name) : base(basefilename, name)
    {
    }

    /// <summary>
    /// Checks only baseInfo.InvisibleToUser, not the wider InvisibleToUser flag. A tile or
    /// projectile without overhang can therefore still need an icon.
    /// </summary>
    public bool NeedsIcon => string.IsNullOrEmpty(modelInfo.Overhang) && !baseInfo.InvisibleToUser;


    [CanBeNull]
    public Texture2D GetIcon()
    {
        // Types needing no icon share the buffered "Empty" texture.
        if (!NeedsIcon) return IconTextureBuffer.Get("Empty");
        // The icon counts as loaded only when its ToString names Texture2D; otherwise the
        // generator, if injected, is asked to load one for this type.
        if (modelInfo.icon == null || !modelInfo.icon!.ToString().Contains("Texture2D"))
            if (inGameIconGenerator != null)
                inGameIconGenerator.Value.LoadFromFile(this);
 
        // The same test is repeated after the generator runs. If the icon is still not a texture,
        // or no generator exists, a warning is logged and "Empty" is returned.
        if (modelInfo.icon == null || !modelInfo.icon!.ToString().Contains("Texture2D"))
        {
            Debug.LogWarning($"No texture for {name} {modelInfo.icon}");
            return IconTextureBuffer.Get("Empty");
        }

        return modelInfo.icon;
    }

    /// <summary>
    /// Reads flags that PostInit sets, so it is only meaningful after PostInit.
    /// </summary>
    public bool NeedsLocalization =>
        (IsSelectable ||
         (tileInfo != null && tileInfo.Fertile)) && !InvisibleToUser;


    /// <summary>
    /// Ordinal comparison gives the same order in every culture. For example, "Zebra" sorts before
    /// "apple" because uppercase letters have lower code points.
    /// </summary>
    public int CompareTo([NotNull] ObjectType obj) => string.Compare(name, obj.name, StringComparison.Ordinal);

    /// <summary>
    /// Order matters: InitTags reads the fields cached by InitComponents, and InitDerivedProperties
    /// reads IsItem and InvisibleToUser set by InitTags.
    /// </summary>
    public override void PostInit()
    {
        base.PostInit();
        InitComponents();
        InitTags();
        InitDerivedProperties();
    }

    /// <summary>
    /// Replaces the list with a new one built from the text info rather than appending to it.
    /// </summary>
    public void InitTooltip([NotNull] ObjectTypeTextInfo objectTypeTextInfo) =>
        tooltipTexts = objectTypeTextInfo.GetTooltipTexts(this).ToList();

    public void InitStrings()
    {
        // Strings are rebuilt only when the language changed since the last call, so repeated
        // calls are cheap.
        if (appliedLanguage != localization.Get("language"))
        {
            appliedLanguage = localization.Get("language");
            // Falls back to the raw name with a question mark; for example, a missing entry for
            // "Tree" shows "Tree?".
            localizedName = localization.SafeGet($"ObjectType.{name}") ?? name + "?";
            localizedDesc = localization.Get($"ObjectType.{name}.Desc");
            // The stripped description is the processor's output text; the extracted keywords are
            // not kept.
            var processedkeywords = keyWordProcessor.Process(localizedDesc, out var keywords);
            localizedDescStripped = processedkeywords;
        }
    }

    private void InitDerivedProperties()
    {
        // Any one of these components makes the type selectable; buildings count unless they are
        // tracks.
        IsSelectable = mineableInfo != null || baseInfo.Selectable ||
                       (buildingInfo != null && buildingInfo is not TrackInfo) || actorInfo != null ||
                       this.CI<VeinInfo>() != null || this.CI<CarriageInfo>() != null || claimInfo != null ||
                       itemInfo != null ||
                       naturalResourceInfo != null || backerRaftInfo != null ||
                       locomotiveInfo != null || inserterInfo != null;

        // Applied after the combined test, so a TrackInfo component overrides baseInfo.Selectable
        // and every other reason.
        if (this.CI<TrackInfo>() != null) IsSelectable = false;

        // True only for registered objects without overhang, terrain-like parts (road, tile, farm
        // land, foundation) or moving things such as actors, birds and vehicles.
        AddedToStuffOnTile = modelInfo.Overhang == null && !baseInfo.IgnoreFogOfWar &&
                             !baseInfo.IsAutoRemoveScenery && roadInfo == null && tileInfo == null &&
                             farmLandInfo == null && foundationInfo == null && actorInfo == null &&
                             birdInfo == null && this.CI<LocomotiveInfo>() == null && this.CI<TrainWagonInfo>() == null &&
                             this.CI<CarriageInfo>() == null && this.CI<OverheadConveyorCartInfo>() == null &&
                             this.CI<ZeppelinInfo>() == null &&
                             cargoShipInfo == null && baseInfo.RegisterToRepository;

        // Depends on IsItem, which InitTags has already set.
        NeedsCollisionBox = IsSelectable || IsItem;
        ShowInDebugBuildPanel = !InvisibleToUser && modelInfo.Overhang == null && tileInfo == null;
        // True when no non-null element has a locked type; for example, any element of type
        // InserterInfo makes this false.
        AvailableInDemo = elements.None(e => e != null && TypesLockedInDemo.Contains(e.GetType()));
    }

    [NotNull]
    public string Category()
    {
        // The building category wins, so a building that is also an item reports its building
        // category.
        if (buildingInfo != null)
            return buildingInfo.Category;

        if (IsItem) return "Item";

        if (actorInfo != null) return "Actor";

        return "None";
    }

    private void InitTags()
    {
        IsItem = itemInfo != null;
        IsDrink = itemInfo?.IsDrink ?? false;
        IsFood = itemInfo?.IsFood ?? false;
        // Tiles, projectiles and overhang models are hidden even when baseInfo does not mark them
        // invisible.
        InvisibleToUser = tileInfo != null || projectileInfo != null || modelInfo.Overhang != null ||
                          baseInfo.InvisibleToUser;
    }

    private void InitComponents()
    {
        // Default components come from the DI container so they receive injection, and CINN below
        // can rely on them existing.
        if (this.CI<BaseInfo>() == null) Add(diContainer.Instantiate<BaseInfo>());
        if (this.CI<ModelInfo>() == null) Add(diContainer.Instantiate<ModelInfo>());


        baseInfo = this.CINN<BaseInfo>();
        modelInfo = this.CINN<ModelInfo>();
        connectedDecorationInfo = this.CI<ConnectedDecorationInfo>();

        itemInfo = this.CI<ItemInfo>();

        buildingInfo = this.CI<BuildingInfo>();

        mineableInfo = this.CI<MineableInfo>();

        recipeInfo = this.CI<BuildingRecipeInfo>();
        foundationInfo = this.CI<FoundationInfo>();

        // Holds the same lookup as recipeInfo; both fields stay in use for readers of either name.
        buildingRecipeInfo = this.CI<BuildingRecipeInfo>();
        claimInfo = this.CI<ClaimInfo>();
        actorInfo = this.CI<ActorInfo>();
        carriageInfo = this.CI<CarriageInfo>();
        naturalResourceInfo = this.CI<NaturalResourceInfo>();
        backerRaftInfo = this.CI<BackerRaftInfo>();
        locomotiveInfo = this.CI<LocomotiveInfo>();
        trackInfo = this.CI<TrackInfo>();
        pastureAnimalInfo = this.CI<PastureAnimalInfo>();
        inserterInfo = this.CI<InserterInfo>();
        tileInfo = this.CI<TileInfo>();
        birdInfo = this.CI<BirdInfo>();
        farmLandInfo = this.CI<FarmLandInfo>();
        projectileInfo = this.CI<ProjectileInfo>();
        mountainInfo = this.CI<MountainInfo>();
        cargoShipInfo = this.CI<CargoShipInfo>();
        roadInfo = this.CI<RoadInfo>();
        visibilityUpdaterInfo = this.CI<VisibilityUpdaterInfo>();
        manualWorkshopInfo = this.CI<ManualWorkshopInfo>();
        upgradeWorkshopInfo = this.CI<UpgradeWorkshopInfo>();
        automaticWorkshopInfo = this.CI<AutomaticWorkshopInfo>();
        abstractWorkshopInfo = this.CI<AbstractWorkshopInfo>();
        plantInfo = this.CI<PlantInfo>();
        spawnerInfo = this.CI<SpawnerInfo>();
        depotInfo = this.CI<DepotInfo>();
        toolInfo = this.CI<ToolInfo>();

        houseInfo = this.CI<HouseInfo>();
        decorationInfo = this.CI<DecorationInfo>();
        semaphoreInfo = this.CI<SemaphoreInfo>();
    }

    public override string ToString() => "Object type: " + name;
}
