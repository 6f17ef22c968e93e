/*
 * Finds which injected output-stockpile owners list a given good container among their output
 * stockpiles, skipping null owners; the result is evaluated lazily.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind]
public class GoodContainerUtil
{
    [Inject, NotNull] public List<IOutputStockpiles> outputStockpileOwners;

    [NotNull]
    public IEnumerable<IOutputStockpiles> DeliveringTo([NotNull] IGoodContainer gc)
    {
        return this.outputStockpileOwners.Where(oso => oso != null && oso.OutputStockpiles.Contains(gc));
    }
}
