/*
 * Supplies the injected list of overhead conveyors, returned as the same list object, as the
 * collection the generic four-way look processing works on.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll)]
public class FourWayLookProcessorOC : FourWayLookProcessor<OverheadConveyorCC>
{
    [NotNull]
    [ItemNotNull]
    [Inject] List<OverheadConveyorCC> overheadConveyors;


    public override IEnumerable<OverheadConveyorCC> GetCollection()
    {
        return overheadConveyors;
    }
}
