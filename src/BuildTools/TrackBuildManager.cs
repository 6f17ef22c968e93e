/*
 * Finds track paths with the inherited Dijkstra solver, over a graph rebuilt on every FindWay
 * call. Candidate tiles come from the area around the start, minus the except tiles, filtered to
 * track-buildable ones, and Connect decides each edge. FindWay returns null when either end tile
 * has a road or lies outside the graph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UI.BuildingEvaluators;
using Zenject;

namespace BuildTools
{
	[Bind(Bind.From.New, Bind.As.Single)]
	public class TrackBuildManager : DijkstraSolver<TileNode>, IPathFinder<TileNode>
	{
		[Inject]
		[NotNull]
		private TileEnumerator enumerator;

		[Inject]
		[NotNull]
		private BuildabilityChecker buildabilityChecker;

		private List<Tile> tiles;
		private Dictionary<Tile, TileNode> nodes;

		private void Init([NotNull] Tile startTile, [NotNull] IEnumerable<Tile> except)
		{
			tiles = enumerator.TilesAroundSquare(startTile, 30).Except(except)
				.Where(buildabilityChecker.CanBuildTrack).ToList();
			if (tiles == null)
				throw new NullReferenceException("tiles");
			nodes = tiles.Where(t => t != null).ToDictionary(t => t, t => new TileNode(t));
			foreach (var n in nodes.Values)
				n.connectedNodes.AddRange(nodes.Values.Where(l => Connect(startTile, l, n)));
		}

		/// <summary>
		/// Two tracked tiles are linked only if one of them is the start tile, so new track may
		/// branch off existing track at the start but not run along it elsewhere. Two road tiles
		/// are never linked.
		/// </summary>
		private static bool Connect([NotNull] Tile startTile, [CanBeNull] TileNode l, [NotNull] TileNode n)
		{
			if (l == null)
				return false;
			if (n.Connected(l) == false)
				return false;
			if (l.tile != startTile && n.tile != startTile && n.tile.HasTrack && l.tile.HasTrack)
				return false;
			if (n.tile.road != null && l.tile.road != null)
				return false;
			return true;
		}

		public override List<TileNode> GetNodes()
		{
			return ExtGameObjectComponents.NN(nodes, "nodes").Values.ToList();
		}

		public List<TileNode> FindWay(Tile start, Tile targetTile,
			IEnumerable<Tile> except)
		{
			if (start == null)
				throw new ArgumentNullException(nameof(start));
			if (targetTile == null)
				throw new ArgumentNullException(nameof(targetTile));
			Init(start, except);
			if (nodes == null)
				throw new NullReferenceException("nodes");

			TileNode nodeStart, nodeTarget;

			// Checked after Init, so the graph is rebuilt even for a road endpoint.
			if (start.road != null || targetTile.road != null)
				return null;
			if (nodes.ContainsKey(start) == false)
				return null;
			if (nodes.ContainsKey(targetTile) == false)
				return null;
			nodeStart = ExtGameObjectComponents.NN(nodes[start], "start node");
			nodeTarget = ExtGameObjectComponents.NN(nodes[targetTile], "to node");

			return FindWay(nodeStart, nodeTarget);
		}
	}
}
