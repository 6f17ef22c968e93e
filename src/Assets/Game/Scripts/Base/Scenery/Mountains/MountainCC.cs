/*
 * Mountain component. Its InjectFrom is empty and does not call the base, so it takes no
 * dependencies.
 */
using System;

[Serializable]
public class MountainCC : WorldObjectController<MountainInfo>
{
    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
    }
}
