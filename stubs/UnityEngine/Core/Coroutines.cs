// Stand-in for UnityEngine's coroutines and yield instructions: Coroutine, YieldInstruction, WaitForSeconds,
// WaitForEndOfFrame, WaitUntil, CustomYieldInstruction, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate)
        {
            m_Predicate = predicate;
        }

        public override bool keepWaiting => !m_Predicate();
    }

    // An operation that finishes in a later frame (scene loads, web requests).
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Only isDone is kept here, set by Complete; Unity's AsyncOperation also has progress,
        /// allowSceneActivation, priority and a completed event.
        /// </summary>
        public bool isDone { get; private set; }

        internal void Complete()
        {
            if (isDone) return;
            isDone = true;
        }
    }

    // A running coroutine. It holds the stack of nested IEnumerators and what the innermost one waits for.
    public sealed class Coroutine : YieldInstruction
    {
        private enum Wait { NextFrame, Seconds, EndOfFrame, Custom, Coroutine, Operation }

        internal readonly MonoBehaviour m_Owner;
        internal bool m_Done;
        internal Exception m_Error;
        private readonly List<IEnumerator> m_Stack = new List<IEnumerator>(2);
        private Wait m_Wait;
        private object m_WaitFor;
        private double m_Until;
        // The first frame whose coroutine phase may resume the routine: this frame's when it yielded before Update.
        private int m_ResumeFrame;
        private Coroutine m_Waiter;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Stack.Add(routine);
        }

        internal void Finish()
        {
            if (m_Done) return;
            m_Done = true;
            m_Stack.Clear();
            EngineLoop.s_NeedsCompact = true;
            if (m_Owner != null) m_Owner.m_RunningCoroutines--;
        }

        // A routine that waits for this one goes on as soon as this one ends.
        private void ResumeWaiter()
        {
            Coroutine waiter = m_Waiter;
            m_Waiter = null;
            if (waiter != null && !waiter.m_Done && waiter.m_WaitFor == this) waiter.Step();
        }

        internal bool ShouldResume(bool endOfFrame)
        {
            if (m_Wait == Wait.EndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            switch (m_Wait)
            {
                case Wait.NextFrame:
                    return Time.s_Frame >= m_ResumeFrame;
                case Wait.Seconds:
                    return Time.s_Frame >= m_ResumeFrame && Time.s_Time >= m_Until - 1e-6;
                case Wait.Custom:
                    if (Time.s_Frame < m_ResumeFrame) return false;
                    try
                    {
                        return !((CustomYieldInstruction)m_WaitFor).keepWaiting;
                    }
                    catch (Exception e)
                    {
                        Fail(e);
                        return false;
                    }
                case Wait.Coroutine:
                    return ((Coroutine)m_WaitFor).m_Done;
                default:
                    return ((AsyncOperation)m_WaitFor).isDone;
            }
        }

        // Runs the routine up to its next wait, entering nested IEnumerators and leaving finished ones.
        internal void Step()
        {
            m_WaitFor = null;
            while (!m_Done)
            {
                IEnumerator top = m_Stack[m_Stack.Count - 1];
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Fail(e);
                    return;
                }
                if (!more)
                {
                    m_Stack.RemoveAt(m_Stack.Count - 1);
                    if (m_Stack.Count == 0)
                    {
                        Finish();
                        ResumeWaiter();
                    }
                    continue;
                }
                if (Yield(top.Current)) return;
            }
        }

        // Records what the routine yielded; returns false when it needs no waiting and the routine goes on at once.
        private bool Yield(object current)
        {
            m_ResumeFrame = EngineLoop.s_UpdateDone ? Time.s_Frame + 1 : Time.s_Frame;
            switch (current)
            {
                case null:
                    m_Wait = Wait.NextFrame;
                    return true;
                case WaitForSeconds w:
                    m_Wait = Wait.Seconds;
                    m_Until = Time.s_Time + w.m_Seconds;
                    return true;
                case WaitForEndOfFrame _:
                    m_Wait = Wait.EndOfFrame;
                    return true;
                case CustomYieldInstruction custom:
                    bool wait;
                    try
                    {
                        wait = custom.keepWaiting;
                    }
                    catch (Exception e)
                    {
                        Fail(e);
                        return true;
                    }
                    m_Wait = Wait.Custom;
                    m_WaitFor = custom;
                    return wait;
                case Coroutine other:
                    m_Wait = Wait.Coroutine;
                    m_WaitFor = other;
                    if (other.m_Done) return false;
                    other.m_Waiter = this;
                    return true;
                case AsyncOperation operation:
                    m_Wait = Wait.Operation;
                    m_WaitFor = operation;
                    return !operation.isDone;
                case IEnumerator nested:
                    m_Stack.Add(nested);
                    return false;
                default:
                    m_Wait = Wait.NextFrame;
                    return true;
            }
        }

        private void Fail(Exception e)
        {
            if (m_Owner != null) Debug.LogException(e, m_Owner);
            else m_Error = e;
            Finish();
        }
    }
}
