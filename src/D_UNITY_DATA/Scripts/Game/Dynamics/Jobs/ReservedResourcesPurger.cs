/*
 * Empties ReservedResources whenever a ClearWorldRequest fires, subscribing once on injection.
 */
using System;
using JetBrains.Annotations;
using Signal;
using Zenject;

[Bind(bindAs: Bind.As.Single, bindFrom: Bind.From.New, lazy: false)]
public class ReservedResourcesPurger
{
    [Inject]
    private void Init([NotNull] ClearWorldRequest clear) => clear.Listen(ReservedResources.Clear);
}
