/*
 * Clears a dragged area, with one path for normal play and one for debug. Normally it removes the
 * tiles from zones, destroys construction jobs on them, and deconstructs buildings. A multi-tile
 * drag affects every deconstructable there, while a single click affects only the hovered object
 * that the preview shows; CycleVariation chooses among stacked objects. Some deletions are refused
 * with a message: tracks that are reserved, stations or factories holding reserved tracks, and the
 * last active player claim. In debug mode with alt held, everything on the tiles is destroyed at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class DoRemoveZone : AbstractDo {
    [Inject] [NotNull] private List<RoadCC> roadCCs;
    [Inject] [NotNull] private List<PlayerClaimCC> playerClaims;
    [Inject] [NotNull] private List<ConstructionJobCC> constructionControllers;
    [Inject] [NotNull] private List<AutoConstructionJobCC> autoConstructionJobs;
    [Inject] [NotNull] private List<ActorCC> actors;
    [Inject] [NotNull] private List<IDeconstructable> DeconstructableStuff;
    [Inject] [NotNull] private DiContainer diContainer;
    [Inject] [NotNull] private ObjectDestroyer objectDestroyer;
    [Inject] [NotNull] private Localization localization;
    [Inject] [NotNull] private DebugModeState debugModeState;
    [Inject] [NotNull] private ZoneManager zoneManager;
    [Inject] [NotNull] private Signal.EventHappened eventHappened;
    [Inject] [NotNull] private MouseController mouseController;
    
    /// <summary>
    /// Index into the list of deconstructables on the hovered tile; it is reduced modulo that
    /// list's size when used.
    /// </summary>
    private int variation;
    /// <summary>
    /// Makes sure the track-reserved message appears at most once per selection.
    /// </summary>
    private bool reservedTrainMessageFired;

    public override string IconName() {
        return "RemoveZone";
    }

    public override string ButtonID() {
        return "ClearZone";
    }

    public override void OnSelect(GameObject go, IEnumerable<Tile> tiles) {
        soundEvent.Fire("PlaceZone", null);
        // Reset for each selection, so a new drag can report again.
        reservedTrainMessageFired = false;
        // Materialized once because the tiles are searched many times below.
        var tilesEnum = tiles as Tile[] ?? tiles.ToArray();
        // In debug mode with alt held, objects, scenery, actors and roads are destroyed without
        // deconstruction. Each set is deduplicated and snapshotted with ToList before destruction
        // begins.
        if (inputUtil.alt() && (bool) debugModeState) {
            // removes all objects on the tiles
            foreach (var o in tilesEnum.SelectMany(t => t?.stuffOnTile).Distinct().ToList()) {
                objectDestroyer.Destroy(o);
            }
            foreach (var o in tilesEnum.Select(t => t == null ? null : t.autoRemoveScenery).NotNull().Distinct().ToList()) {
                objectDestroyer.Destroy(o);
            }
            foreach (var a in actors.Where(a => a!=null && tilesEnum.Contains(TileManager.Get(a))).ToList()) {
                objectDestroyer.Destroy(a.gameObject);
            }
            foreach (var r in roadCCs.Where(r => r!=null && tilesEnum.Contains(TileManager.Get(r))).ToList()) {
                objectDestroyer.Destroy(r.gameObject);
            }
        } else {
            // The order is zones first, then pending construction, then existing buildings.
            zoneManager.RemoveTiles(tilesEnum);
            RemoveConstructionJobs(tilesEnum);
            DeleteOrCreateDeconstructjobs(tilesEnum);
        }
    }
    
    private void DeleteOrCreateDeconstructjobs([NotNull] Tile[] tiles) {
        // A single-tile selection ignores the tile passed in and uses ObjectToDelete, so what gets
        // removed is the highlighted preview object.
        if (tiles.Length > 1) {
            foreach (var toDel in DeconstructableStuff.Where(wc => wc != null && wc.DeconstuctableObject() != null && tiles.Contains(TileManager.Get(wc.DeconstuctableObject()))).ToList()) {
                DeleteObject(toDel);
            }
        } else {
            var toDel = ObjectToDelete();
            if (toDel != null) {
                DeleteObject(toDel);
            }
        }
    }

    private void DeleteObject([NotNull] IDeconstructable toDel) {
        // ReSharper disable once PossibleNullReferenceException
        var go = toDel.DeconstuctableObject();
        if (go != null) {
            var trackCC = go.GetComponent<TrackCC>();
            if (trackCC != null) {
                // Returning early skips the object entirely, so it stays in place.
                if (trackCC.IsReserved()) {
                    FireTrackErrorMessage(go);
                    return;
                } 
            }

            var trainStationCC = go.GetComponent<TrainStationCC>();
            if (trainStationCC != null)
            {
                if (trainStationCC.GetTracks().Any(t => t.IsReserved())) {
                    FireTrackErrorMessage(go);
                    return;
                }
            }
            
            var trainFactoryCC = go.GetComponent<TrainFactoryCC>();
            if (trainFactoryCC != null)
            {
                if (trainFactoryCC.GetTracks().Any(t => t.IsReserved())) {
                    FireTrackErrorMessage(go);
                    return;
                }
            }
            
            var currentClaim = go.GetComponent<PlayerClaimCC>();
            if (currentClaim != null) {
                // This counts claims that are neither under construction nor being deconstructed.
                // If the count is 1 or less, the deletion is refused. For example, with two claims
                // where one already has a DeconstructCC, the count is 1 and the deletion is
                // blocked.
                if (playerClaims.Count(c => c!=null&&c.gameObject.GetComponent<ConstructionJobCC>() == null 
                && c.gameObject.GetComponent<DeconstructCC>() == null) <= 1) {
                    FireBonfireErrorMessage(go);
                    return;
                }
            }
            
            if (go.HasMeta()) {
                var recipeInfo = go.GetObjectType().recipeInfo;
                // With no recipe, or an InstaBuild one, the object is deconstructed immediately.
                // Otherwise a DeconstructCC is added, and only if one is not already present.
                if (recipeInfo == null || recipeInfo.InstaBuild) {
                    objectDestroyer.Deconstruct(go);
                } else {
                    if (!go.HasComponent<DeconstructCC>()) {
                        diContainer.InstantiateComponent<DeconstructCC>(go);
                    }
                }
            } else {
                // Objects without meta cannot be looked up by type, so they are logged and
                // destroyed directly.
                Debug.LogError("No meta for " + go.name);
                GameObject.Destroy(go);
            }
        }
    }

    private void FireTrackErrorMessage([NotNull] GameObject go) {
        if (go == null) {
            throw new ArgumentNullException(nameof(go));
        }

        // Several reserved pieces in one drag still produce a single message.
        if (!reservedTrainMessageFired) {
            reservedTrainMessageFired = true;
            eventHappened.Fire(new MessageInfo(localization.Get("UI.Error.TrackReserved"), "tracks", go, go.GetTile(), MessageInfo.EJingle.None, true));
        }
    }
    
    private void FireBonfireErrorMessage([NotNull] GameObject go) {
        if (go == null) {
            throw new ArgumentNullException(nameof(go));
        }

        eventHappened.Fire(new MessageInfo(localization.Get("UI.Error.LastBonfire"), "Construct", go, go.GetTile(), MessageInfo.EJingle.None, true));
	      
    }


    /// <summary>
    /// Destroys both manual and automatic construction jobs standing on the selected tiles.
    /// </summary>
    private void RemoveConstructionJobs([NotNull] System.Collections.Generic.IEnumerable<Tile> tiles) {
        foreach (var toDel in constructionControllers.Where(wc => wc!=null && tiles.Contains(TileManager.Get(wc))).ToList()) {
            objectDestroyer.Destroy(toDel.gameObject);
        }
        foreach (var toDel in autoConstructionJobs.Where(wc => wc!=null && tiles.Contains(TileManager.Get(wc))).ToList()) {
            objectDestroyer.Destroy(toDel.gameObject);
        }
    }

    /// <summary>
    /// The preview is rebuilt on each update: old children are cleared and a copy of the object to
    /// delete is added.
    /// </summary>
    public override void UpdateBlueprint(GameObject blueprint) {
        base.UpdateBlueprint(blueprint);
        blueprint.ClearChildren();
        var toDel = ObjectToDelete();
        if (toDel != null) {
            AddPreviewObject(blueprint, toDel);
        }
    }

    /// <summary>
    /// Builds a red copy of the target's mesh at the same position and rotation, scaled by 1.1 so
    /// it encloses the original. The empty child is created before the early returns, so it stays
    /// under the blueprint even when no mesh is copied. Any exception is logged rather than passed
    /// on.
    /// </summary>
    private void AddPreviewObject([NotNull] GameObject blueprint, [CanBeNull] IDeconstructable deconstructable) {
        if (deconstructable == null) {
            return;
        }
        var go = new GameObject();
        go.SetParent(blueprint);
        try {
            var dgo = deconstructable.DeconstuctableObject();
            if (dgo == null) {
                return;
            }
            var sourceMeshFilter = dgo.GetComponent<MeshFilter>();
            if (sourceMeshFilter == null) {
                return;
            }

            if (go == null) {
                throw new NullReferenceException(nameof(go));
            }
            var goMeshFilter = go.AddComponentNotNull<MeshFilter>();
            goMeshFilter.mesh = sourceMeshFilter.mesh;
            var goMeshRenderer = go.AddComponentNotNull<MeshRenderer>();
            goMeshRenderer.material = new Material(Shader.Find("Standard"));
            goMeshRenderer.material.color = Color.red;

            if (go.transform == null) {
                throw new NullReferenceException($"{nameof(go)}.transform");
            }
            if (dgo.transform == null) {
                throw new NullReferenceException($"{nameof(dgo)}.transform");
            }
            go.transform.rotation = dgo.transform.rotation;
            go.transform.position = dgo.transform.position;
            go.transform.localScale = Vector3.one * 1.1f;
        } catch (Exception e) {
            Debug.LogError(e);
        }
    }

    [CanBeNull]
    private IDeconstructable ObjectToDelete() {
        var hovertile = mouseController.hovertile;
        if (hovertile != null) {
            var list = DeconstructableStuff
                .Where(wc => wc?.DeconstuctableObject()?.GetTile() == hovertile).ToList();
            if (list.Any()) {
                // The modulo wraps the counter. For example, with three objects and variation 4,
                // index 1 is chosen.
                return list[variation % list.Count];
            }
        }
        return null;
    }

    public override GameObject CreateCursorObject() {
        // Each new cursor starts again from the first object on a tile.
        variation = 0;
        return new GameObject();
    }
    
    public override void Update()
    {
        // Each press moves the preview and the single-tile deletion to the next stacked object.
        if (Input.GetButtonDown("CycleVariation")) {
            variation++;
        }
    }
}
