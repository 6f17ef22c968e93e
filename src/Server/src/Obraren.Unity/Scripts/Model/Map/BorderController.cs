/*
 * Keeps each tile's owning claim and the border markers in step with the claim controllers. A
 * borders-changed or claim-color-changed signal reassigns tiles around the sending claim to the
 * best enabled claim. Newly player-owned tiles then get deferred particles and, once the world is
 * finished, a message. A later callback destroys every stored marker and rescans the map, spawning
 * a marker on each border tile. The bordermarkers list is the state shared by the removal and
 * creation passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, 9, false)]
public partial class BorderController
{
    [Inject] [NotNull] TileEnumerator tileEnumerator;
    [Inject] [NotNull] MapSizeInfo mapSize;
    [Inject] [NotNull] Localization localization;
    [Inject] [NotNull] DiContainer diContainer;
    [Inject] [NotNull] SimpleObjectCreator simpleObjectCreator;
    [Inject] [NotNull] ObjectTypeRepo objectTypeRepo;
    [Inject] [NotNull] UniversalVoxelModelUpdater voxelUpdater;
    [Inject] [NotNull] [ItemNotNull] List<PlayerClaimCC> playerClaimControllers;
    [Inject] [NotNull] [ItemNotNull] List<EnemyClaimCC> enemyClaimControllers;
    [Inject] [NotNull] Signal.BordersChanged bordersChanged;
    [Inject] [NotNull] Signal.ParticleColorEvent particleEvent;
    [Inject] [NotNull] Signal.ClaimColorChangedWithSource claimColorChanged;
    [Inject] [NotNull] Signal.EventHappened eventHappened;
    [Inject] [NotNull] NextFrameManager nextFrameManager;
    [Inject] [NotNull] NextFrameManager2 nextFrameManager2;
    [InjectOptional] WorldController worldController;

    [NotNull] readonly List<GameObject> bordermarkers = new List<GameObject>();

    [NotNull]
    [ItemNotNull]
    IEnumerable<ClaimCC> claimControllers => playerClaimControllers.Concat<ClaimCC>(enemyClaimControllers);
    
    [Inject]
    void Init()
    {
        // Each signal updates ownership at once and registers a marker rebuild with
        // nextFrameManager2, so markers are built after ownership has changed.
        bordersChanged.Listen(UpdateClaimsAround);
        bordersChanged.Listen(_ => nextFrameManager2.Register(UpdateClaimsAroundLate));
        claimColorChanged.Listen(UpdateClaimsAround);
        claimColorChanged.Listen(_ => nextFrameManager2.Register(UpdateClaimsAroundLate));
    }
    
    void UpdateClaimsAroundLate()
    {
        // The rebuild starts from scratch, and removal must come first or old markers would stack
        // under the new ones.
        RemoveOldMarkers();
        CreateMarkers();
    }
    
    void UpdateClaimsAround([CanBeNull] ClaimCC cc)
    {
        if (cc == null)
            return;
        var claimInfo = cc.type;
        if (claimInfo == null) throw new ArgumentNullException(nameof(claimInfo));
        
        // The extra two tiles reach past the claim radius, so tiles this claim no longer covers
        // are reassigned too. For example, ClaimRange 5 scans radius 7.
        var tiles = tileEnumerator.TilesAround(cc.gameObject, claimInfo.ClaimRange + 2);
        UpdateFactionControl(tiles, cc);
    }
    
    /// <summary>
    /// A claim counts only while it is enabled and has no enabled ConstructionJobCC on the same
    /// object.
    /// </summary>
    static bool CCEnabled([NotNull] ClaimCC cc)
    {
        var job = cc.GetComponent<ConstructionJobCC>();
        return cc.enabled && (job == null || !job.enabled);
    }
    
    /// <summary>
    /// Squared distance is compared with squared range, so no square root is needed. A range of 3
    /// accepts a Dist2 of up to 9.
    /// </summary>
    public bool TileInRangeOfClaim([NotNull] Tile tile, [NotNull] ClaimCC claimCc)
        => tile.Dist2(claimCc) <= claimCc.type.ClaimRange * claimCc.type.ClaimRange;
    
    int ClaimPriority([NotNull] ClaimCC arg) => arg.type.ClaimPriority;

    /// <summary>
    /// Among the claims that reach the tile, the lowest ClaimPriority wins and the nearest breaks
    /// ties. When no claim reaches the tile it gets null, which clears its claim.
    /// </summary>
    [CanBeNull]
    ClaimCC GetClaimOfTile([NotNull] Tile tile, [NotNull] [ItemNotNull] IEnumerable<ClaimCC> claims)
        => claims.Where(c => TileInRangeOfClaim(tile, c)).OrderBy(ClaimPriority).ThenBy(c => tile.Dist2(c)).FirstOrDefault();
    
    void UpdateFactionControl(
        [NotNull] IEnumerable<Tile> tiles, 
        [NotNull] ClaimCC center)
    {
        // This snapshot of player tiles is taken before reassignment, so the diff below can find
        // the tiles that were gained.
        var factionTiles = tiles.Where(t => t is { faction: Faction.Player }).ToList();
        var claimControllers = this.claimControllers.Where(CCEnabled).ToList();

        foreach (var tile in tiles.Where(t => t != null))
        {
            var claim = GetClaimOfTile(tile, claimControllers);
            tile.claim.Set(in claim);
        }
        
        // The query is lazy, so it is evaluated anew by each consumer, including the deferred
        // particle callback.
        var diff = tiles.Where(t => t is { faction: Faction.Player } && !factionTiles.Contains(t));
        CreateExpansionParticles(center, diff);
        
        CreateExpansionMessage(diff); 
    }

    void CreateExpansionMessage([NotNull] IEnumerable<Tile> tilesWon)
    {
        // The message fires only for a non-empty gain while a WorldController is injected and
        // reports IsFinished. It points at the first tile won.
        if (tilesWon.Any() && worldController != null && worldController.IsFinished)
        eventHappened.Fire(
            new MessageInfo(localization.Get("Message.AreaExpanded"), 
                "Compass",
                null,
                tilesWon.First(),
                MessageInfo.EJingle.Positive,
                true));
    }
    
    public void CreateExpansionParticles([NotNull] ClaimCC center, [NotNull] IEnumerable<Tile> diff)
    {
        // The particles are deferred through nextFrameManager, and the callback checks center for
        // null again when it runs.
        nextFrameManager.Register(() =>
        {
            _CreateExpansionParticles(center, diff);
        });
    }

    void _CreateExpansionParticles([CanBeNull] ClaimCC center, [NotNull] IEnumerable<Tile> diff)
    {
        if (center == null) return;
        foreach (var tile in diff)
            particleEvent.Fire("ExpansionParticles", (Vector3) tile, Quaternion.identity, center.GetObjectType());
    }

    /// <summary>
    /// A tile is on a border when left and right neighbours differ in faction, or it differs from
    /// its right neighbour; the same checks apply vertically. Missing tiles give a null faction.
    /// The out claim is the first non-null neighbour claim, checked left, right, y+1, then y-1. The
    /// method returns true only for tiles that are not player-owned.
    /// </summary>
    bool OnBorder(int x, int y, [CanBeNull] ref ClaimCC claim)
    {
        var onBorder = TileManager.Get(x - 1, y)?.faction != TileManager.Get(x + 1, y)?.faction ||
                       TileManager.Get(x, y)?.faction != TileManager.Get(x + 1, y)?.faction ||
                       TileManager.Get(x, y - 1)?.faction != TileManager.Get(x, y + 1)?.faction ||
                       TileManager.Get(x, y)?.faction != TileManager.Get(x, y + 1)?.faction;
        if (!onBorder)
            return false;

        claim = (ClaimCC) TileManager.Get(x - 1, y)?.claim;
        if (claim == null)
            claim = (ClaimCC) TileManager.Get(x + 1, y)?.claim;
        if (claim == null)
            claim = (ClaimCC) TileManager.Get(x, y + 1)?.claim;
        if (claim == null)
            claim = (ClaimCC) TileManager.Get(x, y - 1)?.claim;

        var tile = TileManager.Get(x, y);
        return tile == null || tile.faction != Faction.Player;
    }

    void CreateMarkers()
    {
        ClaimCC claim = null;
        // The outer row and column are skipped so that x±1 and y±1 stay inside the map. For
        // example, mapSize 64 scans indices 1 to 62.
        for (var x = 1; x < (int) mapSize - 1; x++)
        for (var y = 1; y < (int) mapSize - 1; y++)
        {
            if (!OnBorder(x, y, ref claim))
                continue;
            if (claim == null)
                continue;
            
            var objectType = objectTypeRepo.Get(claim.type.BorderMarkerPrefab);
            var tile       = TileManager.Get(x, y);
            if (tile == null)
                continue;

            // Markers sit at height 2 on mountains and at the tile type's ChildHeight elsewhere.
            var go = simpleObjectCreator.Create(objectType, x, y, tile.hasMountain ? 2 : tile.type.ChildHeight, 0);
            tile.marker = go;
            // A marker on a tile that is not visible starts with its renderer hidden.
            if (!tile.visible)
            {
                var meshRenderer = go.GetComponent<MeshRenderer>();
                if (meshRenderer != null)
                    meshRenderer.enabled = false;
            }

            bordermarkers.Add(go);

            if (objectType.modelInfo.ModelVariations > 0)
            {
                // The last prefab for the claim's color is applied to the marker.
                var pf = objectType.modelInfo.GetPrefabs(claim.color).Last();
                if (pf == null) throw new ArgumentNullException(nameof(pf));
                
                voxelUpdater.Apply(go, null, pf);
            }

            var visibilityUpdaterInfo = objectType.visibilityUpdaterInfo;
            if (visibilityUpdaterInfo != null)
            {
                // The component is created through diContainer so that its injected fields are
                // filled.
                var visibilityUpdater = diContainer.InstantiateComponent<VisibilityUpdater>(go);
                visibilityUpdater.Init(visibilityUpdaterInfo, objectType);
            }
        }
    }

    void RemoveOldMarkers()
    {
        // Null entries are skipped. The list is then cleared so it holds only the markers that are
        // currently live.
        foreach (var obj in bordermarkers.NotNull())
            UnityEngine.Object.Destroy(obj);
        bordermarkers.Clear();
    }
    
    /// <summary>
    /// Removes the markers and sets every tile's claim to Player. It fires no signal and rebuilds
    /// no markers.
    /// </summary>
    public void ClaimAll()
    {
        RemoveOldMarkers();
        
        var all = TileManager.tiles;
        // The loops take the array's own lower and upper bounds, so they cover every index
        // whatever the bounds are.
        var upperBound0 = all.GetUpperBound(0);
        var upperBound1 = all.GetUpperBound(1);
        for (var index0 = all.GetLowerBound(0); index0 <= upperBound0; index0++)
        for (var index1 = all.GetLowerBound(1); index1 <= upperBound1; index1++)
            all[index0, index1].claim.Set(Faction.Player);
    }
}
