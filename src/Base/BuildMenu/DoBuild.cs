/*
 * Input action that places a chosen object type: SetType must run first to set the type, a random
 * variation and the buildable overlay, then UpdateBlueprint and UpdateBlueprintPosition track
 * rotation, variation and the snapped cursor position. OnSelect builds on each valid selected
 * tile, or on the cursor tile for a single click, through BuildOnTile, which either toggles off an
 * identical existing object or calls Create. Create spawns the object, clears the covered tiles
 * and adds a construction job unless the recipe builds instantly, and every build queues an undo
 * step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UI.BuildingEvaluators;
using UnityEngine;
using Zenject;
using Random = UnityEngine.Random;

/// <summary> Performs building building </summary>
public class DoBuild : AbstractDo
{
    /// <summary>
    /// Degrees, kept in the range 0 to 270 in steps of 90 by the rotate keys.
    /// </summary>
    public int rotation;

    [NotNull] [Inject] private ObjectFactory objectFactory;
    [NotNull] [Inject] private ObjectDestroyer objectDestroyer;
    [NotNull] [Inject] private BuildabilityChecker buildabilityChecker;
    [NotNull] [Inject] private BuildCursorGenerator cursorGenerator;
    [NotNull] [Inject] private DiContainer diContainer;
    [NotNull] [Inject] private TileUtil tileUtil;
    [NotNull] [Inject] public BuildUtil buildUtil;
    [NotNull] [Inject] private Signal.BuildingRotated buildingRotated;
    [NotNull] [Inject] protected InjectionFastPath injectionFastPath;
    [InjectOptional] private MouseController mouseController;
    [InjectOptional] private BlueprintManager blueprintManager;
    /// <summary>
    /// Optional callback supplied to SetType and handed each object that Create spawns.
    /// </summary>
    private System.Action<GameObject> lateCall;

    public int variation;
    public ObjectType type;

    public override bool UseCorrectedMousePosition() => false;
    public override Texture2D CursorIcon() => cursorRepo.construct;
    public override Texture2D Icon() => type?.GetIcon();

    public virtual bool Valid([CanBeNull] Tile tile) =>
        tile != null && type != null && buildabilityChecker.Valid(type, tile, rotation);

    [Pure]
    private bool CanBuild([CanBeNull] Tile t)
        => buildabilityChecker.CanBuild(type, t, rotation, true, true);

    public bool CanBuild(Rect rect)
    {
        // Reads the rect's position as tile coordinates and checks only the tile at that corner.
        Tile tile = TileManager.Get(rect.position.x, rect.position.y);
        return tile != null && type != null && buildabilityChecker.Valid(type, tile, rotation);
    }

    [NotNull]
    public override GameObject CreateCursorObject()
    {
        if (type == null) throw new NullReferenceException("type");

        return (cursorGenerator.Create(type, variation, rotation));
    }

    public void SetType([NotNull] ObjectType t, [CanBeNull] System.Action<GameObject> _lateCall = null)
    {
        type = t;

        lateCall = _lateCall;

        // Picks a random starting model variation within ModelVariations for the new type.
        variation = Mathf.FloorToInt(Random.value * type.modelInfo.ModelVariations);

        // The blueprint is cleared so it is rebuilt for the new type with the current rotation.
        if (blueprintManager != null)
        {
            blueprintManager.SetRotation(rotation);
            blueprintManager.Clear();
        }

        ActivateOverlay();
    }

    public override void UpdateBlueprint(GameObject blueprint)
    {
        if (blueprint == null) throw new ArgumentNullException("blueprint");

        if (type == null) return;
        if (Input.GetButtonDown("RotateRight"))
        {
            rotation += 90;
            // Wraps around, e.g. 270 + 90 = 360 becomes 0; rotating left from 0 gives -90, which
            // becomes 270.
            if (rotation >= 360)
                rotation -= 360;
            if (blueprintManager != null)
                blueprintManager.SetRotation(rotation);
            buildingRotated.Fire();
        }

        if (Input.GetButtonDown("RotateLeft"))
        {
            rotation -= 90;
            if (rotation < 0)
                rotation += 360;
            if (blueprintManager != null)
                blueprintManager.SetRotation(rotation);
            buildingRotated.Fire();
        }

        if (Input.GetButtonDown("CycleVariation"))
        {
            variation++;
            // Cycling wraps to 0 after the last prefab, so with 3 prefabs the order is 0, 1, 2, 0.
            if (variation >= type.modelInfo.Prefabs.Count)
                variation = 0;
            if (blueprintManager != null)
            {
                blueprintManager.Clear();
                blueprintManager.SetRotation(rotation);
            }
        }
    }

    public override void UpdateBlueprintPosition([CanBeNull] GameObject blueprint, Vector3 pos)
    {
        if (blueprint != null)
        {
            Transform blueprintTransform = blueprint.transform;
            if (blueprintTransform == null) throw new ArgumentNullException("blueprintTransform");
            blueprintTransform.position = buildUtil.ToActualPosition(pos, type);
        }
    }

    [NotNull]
    public virtual GameObject Create([NotNull] Tile tile)
    {
        if (type == null) throw new NullReferenceException("type");
        if (tile == null) throw new ArgumentNullException("tile");
        // The even-size offset is applied to the tile coordinates, so a 2-wide building lands 0.49
        // below each coordinate, matching the blueprint placement.
        var retVal = objectFactory.Create(type, tile.x + buildUtil.EvenOffset(type).x,
            tile.y + buildUtil.EvenOffset(type).z,
            null, 0, rotation, variation, Faction.Player);

        lateCall?.Invoke(retVal);

        DoDebugBuild.LogSpawn(type.name, tile.x + buildUtil.EvenOffset(type).x, tile.y + buildUtil.EvenOffset(type).z,
            rotation, variation);
        // Every tile under the rotated footprint is cleared, not only the clicked tile.
        foreach (Tile tile1 in buildabilityChecker.TilesCoveredByBuilding(type, tile, rotation))
            tileUtil.Clear(tile1);

        // Without a recipe, or with InstaBuild, the object is returned finished; otherwise a
        // construction job is attached and initialized from the recipe.
        if (type.recipeInfo != null && !type.recipeInfo.InstaBuild)
        {
            var constructionJobCC = diContainer.InstantiateComponent<ConstructionJobCC>(retVal);
            constructionJobCC.InjectFrom(injectionFastPath);
            constructionJobCC.Init(type.recipeInfo, type);
        }

        return retVal;
    }

    /// <summary>
    /// ClaimRange2 is a squared range compared against Dist2 from the hovered tile; tiles the
    /// player already owns never count as extendable.
    /// </summary>
    private bool CanExtend([CanBeNull] Tile t, int ClaimRange2)
    {
        if (t == null) return false;
        if (mouseController == null) return false;
        if (mouseController.hovertile == null) return false;
        if (t.faction == Faction.Player) return false;
        return mouseController.hovertile.Dist2(t) < ClaimRange2;
    }

    private bool CanDecorate([CanBeNull] Tile t, int ClaimRange2)
    {
        if (t == null) return false;
        if (mouseController == null) return false;
        if (mouseController.hovertile == null) return false;
        return mouseController.hovertile.Dist2(t) < ClaimRange2;
    }

    private void ActivateOverlay()
    {
        if (buildableOverlay != null)
        {
            ClaimInfo claimInfo = type?.claimInfo;
            DecorationInfo decorationInfo = type?.decorationInfo;
            if (claimInfo != null && mouseController != null)
            {
                // Squares the claim range minus one, so a ClaimRange of 5 gives 16.
                int cr2 = (claimInfo.ClaimRange - 1) * (claimInfo.ClaimRange - 1);
                buildableOverlay.Activate(CanBuild, t => CanExtend(t, cr2));
            }
            else if (decorationInfo != null && mouseController != null)
            {
                // Squares the decoration range and rounds it, e.g. a Range of 3.5 gives 12.25,
                // rounded to 12.
                int range = Mathf.RoundToInt(decorationInfo.Range * decorationInfo.Range);
                buildableOverlay.Activate(t => DecoOverlayColor(buildableOverlay, t, range));
            }
            else
                buildableOverlay.Activate(CanBuild, null);
        }
    }

    /// <summary>
    /// Red when the tile cannot be built on, green when it is within decoration range of the
    /// hovered tile, and a warning color when it can be built but is out of range.
    /// </summary>
    private Color DecoOverlayColor([NotNull] BuildableOverlay overlay, Tile t, int range)
    {
        if (t == null) return overlay.UnBuildable;
        if (!CanBuild(t)) return overlay.UnBuildable;
        if (CanDecorate(t, range)) return overlay.Buildable;
        return overlay.WarnBuildable;
    }

    public override void Deactivate()
    {
        if (buildableOverlay != null) buildableOverlay.Deactivate();

        if (blueprintManager != null)
            blueprintManager.Clear();
    }

    public override void OnSelect(GameObject _go, IEnumerable<Tile> tiles)
    {
        // A drag over several tiles builds on every valid one; a single click ignores the passed
        // tile and uses the snapped mouse cursor position instead.
        if (tiles.Count() > 1)
            foreach (Tile tile in tiles.Where(Valid))
                BuildOnTile(tile);
        else
        {
            Tile t = TileManager.Get(buildUtil.ToActualPosition(MouseController.cursorpos, type));
            if (t != null && Valid(t))
                BuildOnTile(t);
        }
    }

    private void BuildOnTile([NotNull] Tile tile)
    {
        if (type == null) return;
        bool toggle = type.recipeInfo != null && type.recipeInfo.ToggleBuild;
        soundEvent.Fire("Paper", null);
        // An existing object counts as a match only if it has the same type and its yaw is within
        // one degree of the current rotation.
        GameObject existing = tile.stuffOnTile.FirstOrDefault(e =>
            e != null && e.transform != null && e.GetObjectType() == type &&
            Mathf.Abs(e.transform.rotation.eulerAngles.y - rotation) < 1);

        // For toggle-build types, clicking a matching object removes it instead of placing a
        // second one.
        if (toggle && existing != null)
        {
            objectDestroyer.Destroy(existing);
            return;
        }

        GameObject go = Create(tile);
        go.GetComponent<ActorCC>()?.Activate();
        go.GetComponent<PlayerClaimCC>()?.GuessColor();
        // Holding control skips setting the object to the player's faction.
        if (!inputUtil.control())
            go.SetFaction(Faction.Player);

        // Copied into a local so the undo step still refers to this type after a later SetType
        // call.
        ObjectType _type = type;
        if (undoQueue != null && _type != null)
            undoQueue.Enqueue(() => UndoAction(go, _type));
    }

    private void UndoAction([CanBeNull] GameObject go, [NotNull] ObjectType objectType)
    {
        // Objects without a recipe are never removed by undo.
        if (objectType.recipeInfo != null && go != null)
        {
            // so we do not try to undo consumption as that has not taken place yet (has not gotten to it yet)
            if (objectType.recipeInfo.InstaBuild || !go.HasComponent<ConstructionJobCC>())
                objectDestroyer.Destroy(go);
        }
    }
}
