/*
 * Answers whether a train may start moving or must halt, from its locomotive state, the curve
 * manager's position and track readiness, and red semaphores ahead. The two public checks use
 * different look-ahead and arrival margins (5 and 2 versus 2 and -1), so their answers are not
 * simple opposites.
 */
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true)]
public class TrainMoveChecker
{
    private const int preBrakeDistance = 3;
    
    public bool ShouldDrive([NotNull] in Train train)
    {
        if (train == null) { throw new System.NullReferenceException("GetCurveManager()");}

        if (train.locomotive == null) { throw new System.NullReferenceException("train.locomotive"); }
        if (train.locomotive.active == false || train.locomotive.waitAtStation) { return false; }
        
        if (train.curveManager == null) { throw new System.NullReferenceException("train.curveManager"); }
        if (!train.curveManager.CanAdvance(train.locomotive.relativePosition)) { return false; }

        if (RedSemaphoreAhead(train, 5)) { return false; }
        
        var currentTrack = train.curveManager.CurrentTrack();
        if (currentTrack == null) { return false; }
        if (currentTrack.built == false) { return false; }
        
        return train.curveManager.Arrived(train.locomotive.relativePosition, 2) == false;
    }

    public bool ShouldStop([CanBeNull] in Train train)
    {
        if (train == null) { return true; }

        // Unlike ShouldDrive, only the null train itself is guarded here; a non-null train is
        // assumed to have a curve manager and locomotive.
        if (RedSemaphoreAhead(train, 2)) { return true; }
        
        if (train.curveManager.Arrived(train.locomotive.relativePosition, -1)) { return true; }

        return false;
    }

    private bool RedSemaphoreAhead([NotNull] in Train train, int lookAhead)
    { return train.curveManager.NextSemaphoreRed(lookAhead);}
}
