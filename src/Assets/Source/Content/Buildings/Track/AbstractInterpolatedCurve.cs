/*
 * Turns elapsed frame time into an eased progress value for a move between a stored start and end.
 * Callers advance the time once per frame, then read progress, which is clamped to the 0–1 range
 * and shaped by a four-key animation curve that moves slowly near both ends.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public abstract class AbstractInterpolatedCurve<T>
{
    [SerializeField] protected T from;

    [SerializeField] protected T to;

    [SerializeField] private float totaltime;

    [SerializeField] private float time;

    [SerializeField] [NotNull] private AnimationCurve curve;

    [SerializeField] private float acc = .2f;

    protected AbstractInterpolatedCurve([NotNull] T from, [NotNull] T to, float totaltime)
    {
        this.from = from;
        this.to = to;
        this.totaltime = totaltime;
        curve = new AnimationCurve();
        curve.AddKey(0, 0);
        // With acc at 0.2 the keys are (0,0), (0.2,0.1), (0.8,0.9) and (1,1), so progress trails
        // time early and catches up late.
        curve.AddKey(acc, acc / 2);
        curve.AddKey(1 - acc, 1 - acc / 2);
        curve.AddKey(1, 1);
    }

    internal bool Finished()
    {
        return time >= totaltime;
    }

    public void MoveOneFrameForward()
    {
        time += Time.deltaTime;
    }

    public float GetProgress()
    {
        return GetProgress(Mathf.Clamp01(time / totaltime));
    }

    private float GetProgress(float ntime)
    {
        return curve.Evaluate(ntime);
    }
}
