/*
 * Moves a single selection arrow whenever the selection changes. The arrow is created lazily and
 * reparented under the selected object, or under the zone of the first selected tile that has one;
 * otherwise it is hidden. As a child it follows its target, and its local scale is recomputed to
 * cancel the parent's scale.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, false, null, null, Bind.SceneMain, false)]
public class OutlineManager : MonoBehaviour
{
    private GameObject CurrentSelectionArrow;

    [Inject] [NotNull] private SelectionController selectionController;
    [Inject] [NotNull] private ObjectFactory objectFactory;
    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject] [NotNull] private Signal.SelectionChanged selectionChanged;

    private void Start()
    {
        selectionChanged.Listen(ProcessUpdate);
    }

    private void CreateSelectionArrowIfRequired()
    {
        if (CurrentSelectionArrow == null)
            CurrentSelectionArrow = objectFactory.Create(objectTypeRepo.Get("SelectionArrow"), 1, 1);
    }

    /// <summary>
    /// Reads the current state from selectionController, not from its arguments. A selected object
    /// takes precedence over selected tiles.
    /// </summary>
    private void ProcessUpdate([NotNull] GameObject go, [NotNull] IEnumerable<Tile> tiles,
        [NotNull] IEnumerable<ActorCC> actors)
    {
        CreateSelectionArrowIfRequired();

        if (selectionController.SelectedObject != null)
        {
            PlaceSelectionMarker(selectionController.SelectedObject);
        }
        else if (selectionController.SelectedTiles.Count > 0)
        {
            // Only the first tile with a zone counts; if no selected tile has a zone, the arrow is
            // hidden.
            var zoneTile = selectionController.SelectedTiles.FirstOrDefault(t => t != null && t.zone != null);
            if (zoneTile != null && zoneTile.zone != null)
                PlaceSelectionMarker(zoneTile.zone.transform.NN(), zoneTile.zone.GetCenter());
            else if (CurrentSelectionArrow != null) CurrentSelectionArrow.SetActive(false);
        }
        else
        {
            if (CurrentSelectionArrow != null) CurrentSelectionArrow.SetActive(false);
        }
    }

    private void PlaceSelectionMarker([NotNull] GameObject go)
    {
        if (go == null) throw new System.NullReferenceException(nameof(go));
        var height = 0f;

        // Objects not registered in MetaRepository get height 0, so the arrow sits at their
        // origin.
        if (MetaRepository.Dict.ContainsKey(go)) height = go.GetObjectType().modelInfo.Height;

        PlaceSelectionMarker(go.transform.NN(), Vector3.zero, height);
    }

    private void PlaceSelectionMarker([NotNull] Transform parent, Vector3 position, float height = 1)
    {
        if (CurrentSelectionArrow == null) throw new System.NullReferenceException(nameof(CurrentSelectionArrow));
        CurrentSelectionArrow.SetActive(true);

        // worldPositionStays false keeps the local values, which are overwritten below.
        CurrentSelectionArrow.transform.NN().SetParent(parent, false);
        CurrentSelectionArrow.transform.NN().localScale = Vector3.one;

        // With local scale at one, lossyScale equals the parent's accumulated scale. Inverting it
        // gives a world scale of one; for example, a parent scaled 2 yields a local scale of 0.5.
        var parentScale = CurrentSelectionArrow.transform.NN().lossyScale;

        CurrentSelectionArrow.transform.NN().localScale =
            new Vector3(1f / parentScale.x, 1f / parentScale.y, 1f / parentScale.z);
        // The offset is in parent space, so the parent's scale also applies to the height.
        CurrentSelectionArrow.transform.NN().localPosition = position + Vector3.up * height;
    }
}
