/*
 * Subscribes to the fail signal when injected and fires a "FailCloud" smoke event at the failing
 * actor's position, ignoring null actors or transforms.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false)]
public class FailEventProcessor
{
	[NotNull, Inject]
	Signal.SmokeCloudEvent smokeCloudEvent;


	[Inject]
	void Init([NotNull] Signal.FailEvent failEvent)
	{
		failEvent.Listen(OnFail);
	}

	void OnFail([CanBeNull] ActorCC actor)
	{
		if (actor != null && actor.transform != null)
		{
			smokeCloudEvent.Fire(actor.SafePosition(), 0, "FailCloud");
		}
	}
}
