// Stand-in for the A* Pathfinding Project 4.x movement scripts (IAstarAI, AIPath, AILerp): they take the paths that
// their GameObject's Seeker hands back and move their transform along them each frame at their speed, turning
// towards where they go. AIPath moves on the XZ plane and keeps its height; AILerp follows the path's points exactly.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public interface IAstarAI
    {
        float maxSpeed { get; set; }
        bool canMove { get; set; }
        bool isStopped { get; set; }
        bool hasPath { get; }
        bool reachedEndOfPath { get; }
    }

    public class AIPath : PathMover
    {
        // Within this distance of the end of its path the agent has reached it.
        const float endReachedDistance = 0.2f;

        public float maxSpeed = 1f;
        public float rotationSpeed = 360f;
        public float radius = 0.5f;
        public Vector3 gravity;
        public bool slowWhenNotFacingTarget = true;
        public bool constrainInsideGraph;

        public AIPath() : base(true) { }

        protected override float Speed { get => maxSpeed; set => maxSpeed = value; }
        public override bool reachedEndOfPath => hasPath && remainingDistance <= endReachedDistance;

        protected override float Turn(float from, float to) => Mathf.MoveTowardsAngle(from, to, rotationSpeed * Time.deltaTime);
    }

    public class AILerp : PathMover
    {
        public float speed = 3f;
        // How fast the agent turns: the share of the remaining turn done per second.
        public float rotationSpeed = 10f;

        public AILerp() : base(false) { }

        protected override float Speed { get => speed; set => speed = value; }
        public override bool reachedEndOfPath => hasPath && remainingDistance <= 0f;

        protected override float Turn(float from, float to) => Mathf.LerpAngle(from, to, rotationSpeed * Time.deltaTime);
    }

    // What both movement scripts do: take the Seeker's paths and move along them at their speed, turning their way.
    public abstract class PathMover : MonoBehaviour, IAstarAI
    {
        public bool canMove = true;

        readonly PathFollower follower;
        Seeker seeker;

        protected PathMover(bool planar)
        {
            follower = new PathFollower(planar);
        }

        protected abstract float Speed { get; set; }
        protected abstract float Turn(float from, float to);

        float IAstarAI.maxSpeed { get => Speed; set => Speed = value; }
        bool IAstarAI.canMove { get => canMove; set => canMove = value; }

        public bool isStopped { get; set; }
        public bool hasPath => follower.hasPath;
        public abstract bool reachedEndOfPath { get; }
        public float remainingDistance => follower.RemainingDistance(transform.position);

        void OnEnable()
        {
            seeker = GetComponent<Seeker>();
            if (seeker != null) seeker.pathCallback += OnPathComplete;
        }

        void OnDisable()
        {
            if (seeker != null) seeker.pathCallback -= OnPathComplete;
        }

        void OnPathComplete(Path p)
        {
            if (!p.error) follower.SetPath(p.vectorPath);
        }

        void Update()
        {
            if (!canMove || isStopped || !follower.hasPath) return;
            var t = transform;
            var from = t.position;
            var to = follower.Advance(from, Speed * Time.deltaTime);
            t.position = to;
            float dx = to.x - from.x, dz = to.z - from.z;
            if (dx * dx + dz * dz > 1e-10f)
                t.rotation = Quaternion.Euler(0f, Turn(t.rotation.eulerAngles.y, Mathf.Atan2(dx, dz) * Mathf.Rad2Deg), 0f);
        }
    }

    // Walks a polyline point by point, on the XZ plane (planar) or in space.
    sealed class PathFollower
    {
        readonly bool planar;
        List<Vector3> points;
        float[] lengthAfter = new float[16];
        int next;

        internal bool hasPath => points != null;

        internal PathFollower(bool planar)
        {
            this.planar = planar;
        }

        internal void SetPath(List<Vector3> path)
        {
            points = path;
            int n = path.Count;
            if (lengthAfter.Length < n) lengthAfter = new float[Math.Max(n, lengthAfter.Length * 2)];
            lengthAfter[n - 1] = 0f;
            for (int i = n - 2; i >= 0; i--) lengthAfter[i] = lengthAfter[i + 1] + Distance(path[i], path[i + 1]);
            // The first point is where the path was asked from.
            next = n > 1 ? 1 : 0;
        }

        internal float RemainingDistance(Vector3 position)
        {
            if (points == null) return float.PositiveInfinity;
            if (next >= points.Count) return 0f;
            return Distance(position, points[next]) + lengthAfter[next];
        }

        // Moves from position up to step along the path; returns the new position.
        internal Vector3 Advance(Vector3 position, float step)
        {
            while (next < points.Count)
            {
                var target = points[next];
                if (planar) target.y = position.y;
                float d = Distance(position, target);
                if (d > step)
                {
                    float f = step / d;
                    return new Vector3(position.x + (target.x - position.x) * f, position.y + (target.y - position.y) * f, position.z + (target.z - position.z) * f);
                }
                position = target;
                step -= d;
                next++;
            }
            return position;
        }

        float Distance(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x, dz = a.z - b.z, dy = planar ? 0f : a.y - b.y;
            return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }
}
