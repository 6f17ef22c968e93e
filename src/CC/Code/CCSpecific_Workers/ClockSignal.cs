/*
 * A UnityEvent<long> that records the last invoked value through its own listener, and offers
 * coroutines that wait until that counter reaches a target.
 */
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

/** Special UnityEvent emitting a Clock signal. */
public class ClockSignal : UnityEvent<long> {
  long count;

  /// <summary>
  /// Registered in the constructor, so count follows every Invoke even as other listeners come and
  /// go.
  /// </summary>
  public ClockSignal() { base.AddListener(SetCounter); }

  void SetCounter(long _count) { count = _count; }

  public IEnumerator WaitForFrame() {
    var waituntil = count + 1;
    yield return new WaitUntil(() => count >= waituntil);
  }

  public IEnumerator WaitForSync(int steps) {
    var waituntil = count + steps;
    // Rounds down to a multiple of steps, which must be nonzero. With count 5 and steps 4: 9 - 1 =
    // 8.
    waituntil -= waituntil % steps;
    yield return new WaitUntil(() => count >= waituntil);
  }

   [NotNull]
   public IEnumerator WaitForFrameFramewise() {
    // Same target as WaitForFrame, but checked each step with a null yield instead of a WaitUntil
    // object.
    var waituntil         = count +                                             1;
    while(count < waituntil) yield return null;
  }

  [NotNull] public IEnumerator WaitForSyncFramewise(int steps) {
    var waituntil = count + steps;
    waituntil -= waituntil % steps;
    while(count < waituntil) yield return null;
  }
}
