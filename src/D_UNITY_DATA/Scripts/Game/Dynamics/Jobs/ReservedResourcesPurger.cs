using System;
using Signal;
using Util;
using Zenject;

[Bind(asType: Bind.As.Single, fromType: Bind.From.New)]
public class ReservedResourcesPurger
{
    [Inject]
    private void Init([NotNull] ClearWorldRequest clear) => clear.Listen(ReservedResources.Clear);
}
