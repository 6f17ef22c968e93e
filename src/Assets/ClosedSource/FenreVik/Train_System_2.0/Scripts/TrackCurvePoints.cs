/*
 * Keeps an ordered list of track points along a path, together with each point's running distance
 * from the start, and answers questions about a given distance: which track controller it falls
 * on, and the position, tangent and rotation there. Adding points builds up the running distance
 * from straight-line gaps between points, and every lookup uses that same distance scale. Between
 * any three neighbouring points, position and direction come from a quadratic Bezier curve.
 * Because Unity cannot store the point list or the dictionary directly, they are turned into
 * parallel JSON and float arrays before serializing and rebuilt after loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using ModestTree;
using UnityEngine;
using Zenject;

[Serializable]
[Bind(Bind.From.New, Bind.As.Transient, true)]
public class TrackCurvePoints : ISerializationCallbackReceiver
{
    /// <summary>
    /// Not stored by Unity; OnAfterDeserialize rebuilds it from _points.
    /// </summary>
    [NotNull]
    [NonSerialized]
    [ItemNotNull]
    public List<TrackPoint> points = new List<TrackPoint>();

    [SerializeField]
    public float length;

    [SerializeField]
    private string[] _points;

    /// <summary>
    /// Running distance for each entry in points, in the same order, so the binary search can use
    /// it.
    /// </summary>
    [NotNull]
    [NonSerialized]
    public List<float> distances = new List<float>();

    [NotNull]
    [NonSerialized]
    public Dictionary<TrackPoint, float> distance = new Dictionary<TrackPoint, float>();

    [SerializeField]
    private float[] _distances;

    /// <summary>
    /// Looks up a slightly larger distance (0.1 more) and returns the controller of the dictionary
    /// entry found at the resulting index. Returns null when there are no points.
    /// </summary>
    [CanBeNull]
    public TrackCC CurrentTrack(float distanceOnPath)
    {
        if (points is null || points.IsEmpty()) return null;
        var searchDistance = distanceOnPath + 0.1f;
        var index = SearchUtil.BinarySearch(in distances, in searchDistance);
        var keyValuePair = distance.ElementAt(index);
        var trackPoint = keyValuePair.Key.NN("key1");
        return trackPoint.trackController;
    }

    /// <summary>
    /// Each new point's distance is the previous total plus the straight-line gap to the last
    /// point. Gaps under 0.01 are rejected so later interpolation never divides by zero. Adding the
    /// same point twice fails in Dictionary.Add.
    /// </summary>
    public void AddPoint([NotNull] TrackPoint p)
    {
        if (p == null) throw new ArgumentNullException(nameof(p));

        if (points.Count == 0)
        {
            distance.Add(p, length);
            distances.Add(length);
        }
        else
        {
            var last = points.Last();
            var diff = (p.pos - last).magnitude;
            if (Math.Abs(diff) < 0.01f)
                throw new Exception("Diff 0");

            length += diff;

            distance.Add(p, length);
            distances.Add(length);
        }

        points.Add(p);
    }

    public void Clear()
    {
        length = 0;
        points = new List<TrackPoint>();
        distances = new List<float>();
        distance = new Dictionary<TrackPoint, float>();
    }

    /// <summary>
    /// Returns the controller of the first point whose running distance is past the given distance,
    /// or null if no point is.
    /// </summary>
    [CanBeNull]
    public TrackCC LastTrack(float relativePosition)
    {
        return points.FirstOrDefault(p => distance[p] > relativePosition)?.trackController;
    }

    public Quaternion GetRotation(float x)
    {
        return Quaternion.LookRotation(GetTangent(x), Vector3.up);
    }

    /// <summary>
    /// Clamps x to [0, length]. With points at running distances 0, 4 and 10 and x = 5, rx = 0.5,
    /// so the result is 0.25·p1 + 0.5·p2 + 0.25·p3. The middle point bends the curve but is not
    /// passed through.
    /// </summary>
    public Vector3 GetPosition(float x)
    {
        if (x < 0) x = 0;
        if (x > length) x = length;

        switch (points.Count)
        {
            case 0:
                throw new Exception("Empty Point list");
            case 1:
                return points[0];
            case 2:
                return Vector3.Lerp(points[0], points[1], x / length);
        }

        var i = FindMiddlePoint(x);

        //middle point
        var p1 = points[i - 1];
        var p2 = points[i];
        var p3 = points[i + 1];

        if (p1 == null) throw new NullReferenceException("p1");
        if (p3 == null) throw new NullReferenceException("p3");
        if (p2 == null) throw new NullReferenceException("p2");

        var d1 = distance[p1];
        var d2 = distance[p2];
        var d3 = distance[p3];
        var rx = (x - d1) / (d3 - d1);

        // Allows a small rounding margin around the [0, 1] curve parameter.
        if (rx < -0.01f || rx > 1.01f)
            throw new Exception($"Invalid rx {rx}, {x} {d1} {d2} {d3} m{i} l{length}");

        //Formel: https://upload.wikimedia.org/wikipedia/commons/b/bf/Bezier_curve_2.png
        var a = 1f - rx;
        return a * a * p1.pos + 2 * a * rx * p2.pos + rx * rx * p3.pos;
    }

    /// <summary>
    /// finds the currently moving track element
    /// </summary>
    /// <param name="x">distance on the path</param>
    /// <returns>track element currently moving</returns>
    public int FindMiddlePoint(float x)
    {
        var index = SearchUtil.BinarySearch(in distances, in x);
        if (index < 1) index = 1;
        if (index >= points.Count - 2) index = points.Count - 2;
        return index;
    }

    /// <summary>
    /// This is the derivative of the same Bezier curve with respect to rx. It is not normalized, so
    /// its length depends on how far apart the points are.
    /// </summary>
    public Vector3 GetTangent(float x)
    {
        if (x < 0) x = 0;
        if (x > length) x = length;

        switch (points.Count)
        {
            case 0:
                throw new Exception("Empty Point list");
            case 1:
                return Vector3.forward;
            case 2:
                return points[1].pos - points[0].pos;
        }

        int i = FindMiddlePoint(x);

        //middle point
        var p1 = points[i - 1];
        var p2 = points[i];
        var p3 = points[i + 1];

        var d1 = distance[p1];
        var d2 = distance[p2];
        var d3 = distance[p3];
        var rx = (x - d1) / (d3 - d1);

        if (rx < -0.01f || rx > 1.01f)
            throw new Exception($"Invalid rx {rx}, {x} {d1} {d2} {d3} m{i} l{length}");

        //Formel: https://upload.wikimedia.org/wikipedia/commons/b/bf/Bezier_curve_2.png
        return 2f * (1 - rx) * (p2.pos - p1.pos) + 2f * rx * (p3.pos - p2.pos);
    }

    /// <summary>
    /// Stores points and their distances as parallel arrays with matching indexes.
    /// </summary>
    public void OnBeforeSerialize()
    {
        if (points is null) return;
        _points = new string[points.Count];
        _distances = new float[points.Count];
        for (var i = 0; i < points.Count; i++)
        {
            var p = points[i];
            _points[i] = JsonUtility.ToJson(p);
            _distances[i] = distance[p];
        }
    }

    /// <summary>
    /// Appends the rebuilt points to the current lists rather than replacing them.
    /// </summary>
    public void OnAfterDeserialize()
    {
        this.Inject();
        if (_points is null || _distances is null) return;
        for (var i = 0; i < _points.Length; i++)
        {
            var tp = JsonUtility.FromJson<TrackPoint>(_points[i]);
            if (tp == null) throw new ArgumentNullException(nameof(tp));

            points ??= new List<TrackPoint>();
            points.Add(tp);

            distance ??= new Dictionary<TrackPoint, float>();
            distance.Add(tp, _distances[i]);
            distances.Add(_distances[i]);
        }
    }

    public void DrawGizmo()
    {
    }
}
