/*
 * Defers actions by whole ticks, where a tick is every interval-th Update. Register queues an
 * action into nextFrame, and each tick runs thisFrame and then moves nextFrame into it.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

public abstract class AbstractNextFrameManager : MonoBehaviour
{
    [NotNull] private List<Action> thisFrame = new List<Action>();
    [NotNull] private List<Action> nextFrame = new List<Action>();
    private int frame;
    public virtual int interval => 1;

    public void Register([NotNull] Action action)
    {
        if (action == null) throw new ArgumentNullException(nameof(action));
        
        nextFrame.Add(action);
    }

    private void Update()
    {
        frame++;

        // An action registered before tick N is moved at N and runs at tick N+1.
        if (frame % interval == 0)
        {
            foreach (Action a in thisFrame) a();
            thisFrame.Clear();
            thisFrame.AddRange(nextFrame);
            nextFrame.Clear();
        }
    }
}
