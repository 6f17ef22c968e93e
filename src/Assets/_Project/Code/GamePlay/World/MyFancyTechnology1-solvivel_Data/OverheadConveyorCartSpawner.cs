using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

/// <summary>
/// Puts a cart onto every overhead conveyor network that has none.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single, false, scene: 9)]
public class OverheadConveyorCartSpawner
{
    [NotNull] [Inject] private OverheadConveyorNetworkManager networkManager;
    [NotNull] [Inject] private ObjectFactory objectFactory;
    [NotNull] [Inject] private NextFrameManager2 nextFrameManager;
    [NotNull] [Inject] private Signal.OverheadConveyorBuilt overheadConveyorBuilt;
    [NotNull] [ItemNotNull] [Inject] private List<OverheadConveyorCartCC> carts;
    [NotNull] [ItemNotNull] [Inject] private List<OverheadConveyorCC> nodes;

    [Inject]
    private void Init()
    {
        // The rails join their new neighbours on the next frame: look for networks without a cart after that.
        overheadConveyorBuilt.Listen(() => nextFrameManager.Register(SpawnMissingCarts));
    }

    private void SpawnMissingCarts()
    {
        foreach (var network in networkManager.GetNetworks())
        {
            if (network.First().Cart != null) continue;

            // The cart starts at the rail built last.
            var node = nodes.Last(network.Contains);

            var cart = objectFactory.Create("OverheadConveyorCart", node.tile.x, node.tile.y)
                .GetComponentNotNull<OverheadConveyorCartCC>();
            cart.id = carts.Where(c => c != null && c != cart).Select(c => c.id).DefaultIfEmpty(0).Max() + 1;
        }
    }
}
