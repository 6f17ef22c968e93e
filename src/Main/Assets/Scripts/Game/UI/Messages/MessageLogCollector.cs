/*
 * Appends each message delivered by the EventHappened signal to a public list, oldest first.
 * Nothing here removes entries.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false)]
public class MessageLogCollector
{
	[NotNull] public readonly List<MessageInfo> events = new List<MessageInfo>();

	[Inject]
	void Init([NotNull] Signal.EventHappened eventHappened)
	{
		eventHappened.Listen(events.Add);
	}
}
