/*
 * Finds road paths with the inherited Dijkstra solver, over a graph rebuilt on each FindWay call
 * from road-buildable tiles around the start. Neighbouring tiles are linked unless both carry
 * track, so a road may enter a track tile but not run along track. FindWay returns null when an
 * end tile is outside the graph or holds an object with a TrackCC component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UI.BuildingEvaluators;
using UnityEngine;
using Zenject;

namespace BuildTools
{
	[Bind(Bind.From.New, Bind.As.Single)]
	public class RoadBuildManager : DijkstraSolver<RoadNode>, IPathFinder<RoadNode>
	{
		[Inject]
		[NotNull]
		private TileEnumerator enumerator;

		[Inject]
		[NotNull]
		private BuildabilityChecker buildabilityChecker;

		private List<Tile> tiles;
		private Dictionary<Tile, RoadNode> nodes;

		private void Init([NotNull] Tile startTile)
		{
			tiles = enumerator.TilesAroundSquare(startTile, 30).Where(buildabilityChecker.CanBuildRoad).ToList();
			if (tiles == null)
				throw new NullReferenceException("tiles");
			nodes = tiles.Where(t => t != null).ToDictionary(t => t, t => new RoadNode(t));
			// An edge is dropped only when both of its tiles report HasTrack; a single tracked
			// tile can still be reached from an untracked neighbour.
			foreach (var n in nodes.Values)
				n.connectedNodes.AddRange(
					nodes.Values.Where(l => l != null && n.Connected(l) && (!n.tile.HasTrack || !l.tile.HasTrack)));
		}

		public override List<RoadNode> GetNodes()
		{
			return ExtGameObjectComponents.NN(nodes, "nodes").Values.ToList();
		}

		public List<RoadNode> FindWay(Tile start, Tile targetTile,
			IEnumerable<Tile> except)
		{
			if (start == null)
				throw new ArgumentNullException(nameof(start));
			if (targetTile == null)
				throw new ArgumentNullException(nameof(targetTile));
			Init(start);
			if (nodes == null)
				throw new NullReferenceException("nodes");

			RoadNode nodeStart, nodeTarget;

			if (nodes.ContainsKey(start) == false)
				return null;
			if (nodes.ContainsKey(targetTile) == false)
				return null;

			// These checks run after Init, so the graph is rebuilt even when the call then returns
			// null.
			if (start.stuffOnTile.Any(s => s.GetComponent<TrackCC>() != null))
				return null;
			if (targetTile.stuffOnTile.Any(s => s.GetComponent<TrackCC>() != null))
				return null;
			nodeStart = ExtGameObjectComponents.NN(nodes[start], "start node");
			nodeTarget = ExtGameObjectComponents.NN(nodes[targetTile], "to node");

			return FindWay(nodeStart, nodeTarget);
		}
	}
}
