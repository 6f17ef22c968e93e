/*
 * Queues actions to run later, and Execute runs them in FIFO order until the queue is empty. Each
 * action's exception is logged and the remaining actions still run, and actions queued during
 * Execute also run in the same call.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public static class DelayedDeserializationBehaviour
{
    [NotNull] private static readonly ConcurrentQueue<Action> actions = new ConcurrentQueue<Action>();

    public static void Execute()
    {
        while (actions.Any())
        {
            try
            {
                if (actions.TryDequeue(out var action))
                {
                    action.Invoke();
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Error in delayed deserialization behavior: {e}");
            }
        }
    }

    public static void Schedule([NotNull] Action a)
    {
        if (a == null) throw new ArgumentNullException(nameof(a));
        actions.Enqueue(a);
    }
}
