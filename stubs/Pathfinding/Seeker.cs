// Stand-in for the A* Pathfinding Project 4.x Seeker component: requests paths from the active AstarPath, applies
// its start and end modifier to each computed path and hands it to pathCallback (the movement script listens there).
using Pathfinding;
using UnityEngine;

/// <summary>
/// Unlike the library's Seeker, StartPath has no callback overload; results reach only
/// pathCallback.
/// </summary>
public class Seeker : MonoBehaviour
{
    public StartEndModifier startEndModifier = new StartEndModifier();

    // Called with every path of this seeker once it is computed (or has failed).
    public OnPathDelegate pathCallback;

    // The latest request.
    Path path;

    // Requests a path; any earlier request still pending is cancelled. The path is computed in the next Update of AstarPath.
    public Path StartPath(Vector3 start, Vector3 end)
    {
        CancelCurrentPathRequest();
        path = new Path(start, end, this);
        if (AstarPath.active == null)
        {
            path.Fail("There is no active AstarPath to compute the path");
            OnPathComplete(path);
        }
        else
        {
            AstarPath.active.Enqueue(path);
        }
        return path;
    }

    // Cancels the pending request, if any: it is marked as failed and never handed back.
    public void CancelCurrentPathRequest()
    {
        if (path != null && !path.IsDone()) path.Fail("Cancelled by script");
    }

    // Lets go of the latest path handed back: paths are not pooled here, so there is nothing to give back.
    public void ReleaseClaimedPath()
    {
    }

    internal void OnPathComplete(Path p)
    {
        if (p != path) return;
        if (!p.error) startEndModifier.Apply(p);
        pathCallback?.Invoke(p);
    }

    void OnDestroy()
    {
        CancelCurrentPathRequest();
    }
}
