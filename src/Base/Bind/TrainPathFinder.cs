/*
 * Plans and replans a train's route to the platforms of the station its schedule targets, via the
 * track network manager. The public entry points drop null trains and forward to the private
 * overloads: a fresh path is built only when none exists, and a replan happens only when one does.
 * Both store train.path and re-seed the curve manager from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Signal;
using UnityEngine;
using Zenject;
using Object = System.Object;

[Bind(Bind.From.New, Bind.As.Single, true, scene: 9)]
public class TrainPathFinder
{
	[Inject, NotNull]
	private Localization localization;
	
	[Inject, NotNull]
	private TrackNetworkManager trackNetworkManager;
	
	[Inject, NotNull]
	private EventHappened eventHappened;
	
	[Inject, NotNull]
	private TrackSegmentManager segmentManager;
	
	public void RepathIfBlocked([CanBeNull] in Train train)
	{
		if (train != null && train.path != null)
		{ RepathIfBlocked(train); }
	}
	
	public void GenerateNewPath([CanBeNull] in Train train)
	{
		if (train != null && train.path == null && train.GetSchedule().Any())
		{ GenerateNewPath(train); }
	}
	/// <summary>
	/// Platforms are tried in schedule order, stopping at the first one that yields any way; if
	/// none does, SkipStation advances the target. An unready curve manager returns without
	/// skipping.
	/// </summary>
	private void GenerateNewPath([NotNull] Train train)
	{
		if (CanGoToNextStation(train))
		{
			var nextStation = train.GetSchedule()[train.targetStationIndex];
			if (train.locomotive == null) { throw new NullReferenceException("locomotive"); }
			if (nextStation == null) { throw new NullReferenceException("nextStation"); }
			if (nextStation.platforms == null) { throw new NullReferenceException("nextStation.platforms "); }
			if (!train.curveManager.ready) { return; }
			foreach (var platform in nextStation.platforms)
			{
				var allPaths = new List<List<TrackCC>>();
				foreach (var start in new[] { train.currentStartTrackStart, train.currentStartTrackEnd })
				{
					foreach (var target in platform.Endpoints())
					{
						var w = trackNetworkManager.FindWay(start, target, platform.Midpoint());
						if (w != null) { allPaths.Add(w); }
					}
				}

				if (allPaths.Any())
				{
					// Picks the way with the most tracks, breaking ties by the greatest Dist2 from
					// its first track to the locomotive; for example, ways of 7 and 9 tracks yield
					// the 9-track one.
					train.path = ExtGameObjectComponents.NN(allPaths.Where(p => p != null).OrderByDescending(p => p.Count)
						.ThenByDescending(p =>
							ExtGameObjectComponents.NN(p.First(), "fp").Dist2(train.locomotive))
						.First(), "?");
					if (train.locomotive == null) { throw new NullReferenceException("locomotive"); }
					train.curveManager.InitializeFromPath(train.path, train.locomotive);
					return;
				}
			}
			SkipStation(train);
		}
	}
	
	private static bool CanGoToNextStation([NotNull] in Train train)
	{
		// Both start tracks must be set, and a train whose target index equals its current station
		// index gets no path.
		return train.currentStartTrackStart != null && train.currentStartTrackEnd != null &&
		       train.targetStationIndex != train.currentStationIndex;
	}
	
	private void RepathIfBlocked([NotNull] Train train)
	{
		// Replanning runs only when some segment from NextSegments(3, 1) is reserved by another
		// train.
		if (train.curveManager.NextSegments(3, 1).Any(s => s != null && s.ReservedByOtherTrain(train)) == false) { return; }
		if (CanGoToNextStation(train))
		{
			if (train.targetStationIndex >= train.GetSchedule().Count) { return; }
			var nextStation = train.GetSchedule()[train.targetStationIndex];
			if (nextStation == null) { throw new NullReferenceException("nextStation"); }
			if (nextStation.platforms == null) { throw new NullReferenceException("nextStation.platforms "); }
			if (!train.curveManager.ready) { return; }
			foreach (var platform in nextStation.platforms)
			{
				foreach (var target in platform.Endpoints())
				{
					if (train.locomotive == null) { throw new NullReferenceException("locomotive"); }
					// The search starts from the track 5 units behind the locomotive's relative
					// position. Every way found is assigned, so the last platform endpoint with a
					// way sets the final path.
					var start = train.curveManager.curvePoints.LastTrack(train.locomotive.relativePosition-5);
					if (start != null)
					{
						var w = trackNetworkManager.FindWay(start, target, platform.Midpoint(), e => OnUsableSegment(in e, train));
						if (w != null)
						{
							train.path = w;
							if (train.locomotive == null) { throw new NullReferenceException("locomotive"); }
							train.curveManager.InitializeFromPath(train.path, train.locomotive);
						}	
					}
				}
			}	
		}
	}

	private void SkipStation([NotNull] in Train train)
	{
		if (train == null) { throw new ArgumentNullException(nameof(train));}
		// The warning fires at most once per 60 seconds of game time per train, but the target
		// always advances; for example, index 2 of a 3-stop schedule wraps to 0.
		if (Time.time > train.lastWarning + 60f)
		{
			eventHappened.Fire(new MessageInfo(localization.Get("Message.TrainRouteFail",
					ExtGameObjectComponents.NN(train.GetSchedule()[train.targetStationIndex], "?").GetName()), "Logistics",
				train.locomotive != null ? train.locomotive.gameObject : null, train.locomotive != null ? train.locomotive.GetTile() : null, MessageInfo.EJingle.Neutral, true));
			train.lastWarning = Time.time;
		}

		train.targetStationIndex = (train.targetStationIndex + 1) % train.GetSchedule().Count;
	}

	private bool OnUsableSegment([CanBeNull] in TrackNode arg, [NotNull] in Train train)
	{
		if (arg == null) { return false; }
		
		var argTrack = arg.track;
		var segment = segmentManager.GetSegment(argTrack);

		if (segment == null) {  return true; }
		// A segment not found among the segments two connection steps away counts as usable;
		// otherwise it is usable only while no other train reserves it.
		if (segmentManager.ConnectedSegments(segment).SelectMany(segmentManager.ConnectedSegments)
		    .Contains(segment) == false) { return true;}
		
		return segment.ReservedByOtherTrain(train) == false;
	}
}
