/*
 * Draws a box of four corner objects around MouseController's hover rectangle. It is shown only
 * while the UI is active and an input action is set, and this is rechecked on action changes and
 * UI toggles. On each frame it centres on the rectangle. During a build it resizes to the building
 * footprint and shows the invalid colour where the building cannot go.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class SelectionBoxController : MonoBehaviour
{
    public Material material;

    public float diff = 0.5f;

    [NotNull] [CheckInjection] public GameObject mm;

    [NotNull] [CheckInjection] public GameObject mp;

    [NotNull] [CheckInjection] public GameObject pp;

    [NotNull] [CheckInjection] public GameObject pm;

    [Inject] [NotNull] private MouseController mouseController;
    [Inject] [NotNull] private InputManager inputManager;
    [Inject] [NotNull] private UIRepo uiRepo;
    [Inject] [NotNull] private Signal.ToggleUIVisibility toggleUI;
    [Inject] [NotNull] private Signal.UIActionChanged uIActionChanged;

    private void Start()
    {
        // Every corner renderer gets the same material, so SetColor recolours all of them at once.
        foreach (var go in new[] {pp, mm, mp, pm})
        foreach (Transform t in go.transform.NN())
            t.GetComponentNotNull<MeshRenderer>().material = material;


        CheckVisibility();

        uIActionChanged.Listen(CheckVisibility);
        toggleUI.Listen(_ => CheckVisibility());
        InjectionChecker.CheckInjection(this);
    }

    private void CheckVisibility()
    {
        if (this == null) throw new NullReferenceException("this");
        if (gameObject == null) throw new System.NullReferenceException(nameof(gameObject));
        // An inactive GameObject gets no Update calls, so the box stays put while hidden.
        gameObject.SetActive(InputManager.UIActive && inputManager.currentAction != null);
    }

    private void Update()
    {
        if (this == null) throw new System.NullReferenceException("this");
        if (transform == null) throw new System.NullReferenceException(nameof(transform));
        // The rectangle's y maps to world z. For example, a rect at (3, 4) with size (2, 2) gives
        // local position (3.5, 0, 4.5).
        transform.localPosition = new Vector3(
            mouseController.hoverRect.position.x + mouseController.hoverRect.size.x / 2f - .5f,
            0f,
            mouseController.hoverRect.position.y + mouseController.hoverRect.size.y / 2f - .5f);

        var size = mouseController.hoverRect.size;
        var color = uiRepo.colorHighlighted;

        if (inputManager.currentAction is DoBuild doBuild && doBuild.type != null)
        {
            // The footprint is Size by Size unless SizeWidth is set. In that case rotations 0 and
            // 180 use (Size, SizeWidth) and other rotations swap them; Size 3, SizeWidth 1 at
            // rotation 90 gives (1, 3).
            size = Vector3.one * doBuild.type.baseInfo.Size;
            if (doBuild.type.baseInfo.SizeWidth != 0)
            {
                if (doBuild.rotation == 0 || doBuild.rotation == 180)
                    size = new Vector3(doBuild.type.baseInfo.Size, doBuild.type.baseInfo.SizeWidth, 0);
                else
                    size = new Vector3(doBuild.type.baseInfo.SizeWidth, doBuild.type.baseInfo.Size, 0);
            }

            transform.localPosition += doBuild.buildUtil.EvenOffset(doBuild.type);
            if (!doBuild.CanBuild(mouseController.hoverRect))
                color = uiRepo.ColorInvalid;
        }

        SetColor(color);

        if (mm == null) throw new System.NullReferenceException(nameof(mm));
        if (mp == null) throw new System.NullReferenceException(nameof(mp));
        if (pm == null) throw new System.NullReferenceException(nameof(pm));
        if (pp == null) throw new System.NullReferenceException(nameof(pp));
        // Corners sit half the size plus diff out from the centre; size (2, 2) with diff 0.5 puts
        // them at ±1.5 on x and z.
        mm.transform.NN().localPosition = new Vector3(-size.x / 2f - diff, 0, -size.y / 2f - diff);
        mp.transform.NN().localPosition = new Vector3(-size.x / 2f - diff, 0, size.y / 2f + diff);
        pp.transform.NN().localPosition = new Vector3(size.x / 2f + diff, 0, size.y / 2f + diff);
        pm.transform.NN().localPosition = new Vector3(size.x / 2f + diff, 0, -size.y / 2f - diff);
    }

    private void SetColor(Color color)
    {
        if (material == null) throw new System.NullReferenceException(nameof(material));
        material.color = color;
    }
}
