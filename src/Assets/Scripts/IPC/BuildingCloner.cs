/*
 * When a selection change arrives while the alt key reads as pressed, the selected building is
 * placed again through the same build action a player uses, then given the original's settings.
 * CloneBuilding skips objects without metadata or recipe info, and demo-locked types while in demo
 * mode. It then schedules next-frame work that activates DoBuild with the type and variation. Once
 * DoBuild reports the placed object, LateClone lets each ICloneableBuilding component copy from
 * the original.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, Bind.SceneMain, false)]
public class BuildingCloner {
    [Inject, NotNull] private InputUtil inputUtil;
    [Inject, NotNull] private InputManager inputManager;
    [Inject, NotNull] private NextFrameManager5 nextFrameManager5;
    [Inject, NotNull] private SelectionController selectionController;

    [Inject]
    private void Init([NotNull] Signal.SelectionChanged selectionChanged)
    {
        // The three listener arguments are ignored, because the current selection is read from
        // selectionController instead.
        selectionChanged.Listen((a, b, c) => { this.OnSelect(); });
    }

    private void OnSelect()
    {
        if (inputUtil.alt()
            && selectionController.SelectedObject != null)
        {
            CloneBuilding(selectionController.SelectedObject);
        }
    }

    public void CloneBuilding([CanBeNull] GameObject original)
    {
        if (original == null)
        {
            return;
        }

        if (!original.HasMeta())
        {
            return;
        }

        var type = original.GetObjectType();

        if (type.recipeInfo == null)
        {
            return;
        }

        // To construct another building, we mimic the process of a player placing a building
        if (type.AvailableInDemo || !DemoState.DEMO)
        {
            nextFrameManager5.Register(() =>
            {
                var doBuild = inputManager.SetAction("DoBuild") as DoBuild;
                if (doBuild == null) throw new System.ArgumentNullException(nameof(doBuild));

                // The callback receives the placed object, so copying happens only after placement
                // completes.
                doBuild.SetType(type, o => { LateClone(original, o); });
                doBuild.variation = original.Meta().prefabNum;
            });
        }
    }

    private void LateClone([CanBeNull] GameObject original, [CanBeNull] GameObject clone)
    {
        // A Unity object destroyed before placement finishes compares equal to null, so it is
        // skipped here.
        if (original == null || clone == null)
        {
            return;
        }

        foreach (var c1 in clone.GetComponents<ICloneableBuilding>().NN("?"))
        {
            c1.CloneBuildingFrom(original);
        }
    }
}
