using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>Extended building menu for debugging purposes.</summary>
public class DebugBuildPanel : BuildPanel
{
    public static bool DebugBuildUsed;
    [NotNull] [Inject] private ObjectTypeRepo objectTypeRepo;
    [NotNull] [Inject] private InputUtil inputUtil;

    public override IEnumerable<ObjectType> types()
    {
        return objectTypeRepo.All
            .Where(ot => (inputUtil.alt() || ot.ShowInDebugBuildPanel) && (!DemoState.DEMO || ot.AvailableInDemo))
            .OrderBy(t => t.localizedName);
    }

    public override bool Buildable(ObjectType type) { return true; }

    public override void CreateBuildDo(ObjectType _type)
    {
        // we don't really care what it is, our base class has done a null check  
        if (inputManager != null)
        {
            DoDebugBuild doDebugBuild = inputManager.SetAction<DoDebugBuild>();
            DebugBuildUsed = true;
            doDebugBuild.SetType(_type);
        }
    }
}
