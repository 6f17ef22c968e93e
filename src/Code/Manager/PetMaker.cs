/*
 * Turns an actor into a pet by destroying its ActorCC, removing it from the shared actor list, and
 * adding a PetCC through the container so its injections run.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false)]
public class PetMaker {
    [Inject] [NotNull] [ItemNotNull] private List<ActorCC> actors;
    [Inject] [NotNull] private DiContainer diContainer;

    public void Apply([NotNull] GameObject go) {
        if (go == null) {
            throw new ArgumentNullException(nameof(go));
        }
        ActorCC actorCC = go.GetComponentNotNull<ActorCC>();
        UnityEngine.Object.Destroy(actorCC);
        actors.Remove(actorCC);

        diContainer.InstantiateComponent<PetCC>(go);
    }
}
