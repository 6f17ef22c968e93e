/*
 * Coroutine wait that ends when the predicate turns true or the time limit passes, whichever comes
 * first; on timeout it logs an error naming the caller.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

public class WaitUntilWithTimeout : CustomYieldInstruction
{
    private readonly float timeoutat;

    [NotNull]
    private readonly Func<bool> m_Predicate;

    [NotNull]
    private readonly string caller;

    public override bool keepWaiting
    {
        get
        {
            if (Time.time > timeoutat)
            {
                Debug.LogError($"Timeout reached: {caller}");
                return false;
            }

            return !m_Predicate.Invoke();
        }
    }

    public WaitUntilWithTimeout([NotNull] Func<bool> predicate, [NotNull]string _caller, float timeout = 10f)
    {
        caller = _caller ?? throw new ArgumentNullException(nameof(_caller));
        m_Predicate = predicate ?? throw new ArgumentNullException(nameof(predicate));
        // Measured in Time.time: created at 5 s with the default of 10 s, it gives up after 15 s
        // of game time.
        timeoutat = Time.time + timeout;
    }
}
