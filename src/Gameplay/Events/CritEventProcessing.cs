/*
 * Subscribes to the crit signal when injected and reacts by firing a smoke cloud event named
 * "CritCloud" at the actor's position. Null actors, or actors whose transform is null, are
 * ignored.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false)]
public class CritEventProcessor
{
    [Inject, NotNull] Signal.SmokeCloudEvent smokeCloudEvent;

    [Inject]
    void Init([NotNull] Signal.CritEvent critEvent)
    {
        critEvent.Listen((OnCrit));
    }

    void OnCrit([CanBeNull] ActorCC actor)
    {
        if (actor != null)
        {
            if (actor.transform != null)
            {
                // for now just spawn a small cloud
                smokeCloudEvent.Fire(actor.SafePosition(), 0, "CritCloud");
            }
        }
    }
}
