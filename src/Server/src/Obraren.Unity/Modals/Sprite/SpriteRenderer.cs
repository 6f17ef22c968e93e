/*
 * Reveals fog of war around an object once it is built. Check runs at Start and after delayed
 * deserialization and reveals only when no ConstructionJobCC remains; otherwise the reveal waits
 * for OnFinalize.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
[Documentation("Extends vision around when built.", DocumentationAttribute.EInfoType.Building)]
public class VisionExtenderInfo : ComponentInfo
{
    public override Type InstantiationType => typeof(VisionExtenderCC);
    
    [Documentation("How many tiles far can the thing see.", DocumentationAttribute.EInfoType.Unspecified)]
    public int VisionRange = 10;
}

[Serializable]
public class VisionExtenderCC : WorldObjectController<VisionExtenderInfo>, IFinalizationCallbackReceiver
{
    [CanBeNull]
    FogOfWarController fogOfWarController;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        fogOfWarController = injectionFastPath.fogOfWarController;
    }
    
    void Start()
    {
        Check();
    }

    void Check()
    {
        if (this == null) throw new NullReferenceException("this");
        if (gameObject == null) throw new NullReferenceException(nameof(gameObject));

        // A ConstructionJobCC still present means the building is unfinished, so nothing is
        // revealed yet.
        if (gameObject.GetComponent<ConstructionJobCC>() == null)
            OnFinalize();
    }
    
    public override void OnDelayedDeserialize()
    {
        base.OnDelayedDeserialize();
        Check();
    }
    
    public void OnFinalize()
    {
        if (this == null) throw new NullReferenceException("this");
        if (gameObject == null) throw new NullReferenceException(nameof(gameObject));
        
        // The controller is optional; one injection retry is made, and if it is still null no
        // reveal happens.
        if (fogOfWarController == null)
            ExtInjection.Inject(this);
        if (fogOfWarController != null)
            fogOfWarController.Reveal(gameObject, type.VisionRange);
    }
}
