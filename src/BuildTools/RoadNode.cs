/*
 * Graph node for road paths: wraps one tile and keeps the adjacency list that the road manager
 * fills.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace BuildTools
{
	public class RoadNode : IDijkstraNode<RoadNode>, ITileNodeContainer
	{
		[NotNull]
		public Tile tile;

		public Tile GetTile()
		{
			return tile;
		}

		[NotNull]
		public List<RoadNode> connectedNodes = new List<RoadNode>();


		public RoadNode([NotNull] Tile tile)
		{
			this.tile = tile ?? throw new ArgumentNullException(nameof(tile));
		}

		public IEnumerable<RoadNode> ConnectedNodes()
		{
			return connectedNodes;
		}

		public bool Connected([NotNull] RoadNode tn)
		{
			// Excludes itself and accepts tiles whose Dist2 is at most 1.1, so 1 qualifies and 2
			// does not.
			return tn != this && tn.tile.Dist2(tile) <= 1.1f;
		}
	}
}
