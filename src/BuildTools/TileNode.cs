/*
 * Graph node for track paths: wraps one tile and keeps the adjacency list that the track manager
 * fills.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace BuildTools
{
	public class TileNode : IDijkstraNode<TileNode>, ITileNodeContainer
	{
		[NotNull]
		public Tile tile;

		public Tile GetTile()
		{
			return tile;
		}

		[NotNull]
		public List<TileNode> connectedNodes = new List<TileNode>();


		public TileNode([NotNull] Tile tile)
		{
			this.tile = tile ?? throw new ArgumentNullException(nameof(tile));
		}

		public IEnumerable<TileNode> ConnectedNodes()
		{
			return connectedNodes;
		}

		public bool Connected([NotNull] TileNode tn)
		{
			// Excludes itself and accepts tiles whose Dist2 is at most 1.1, so 1 qualifies and 2
			// does not.
			return tn != this && tn.tile.Dist2(tile) <= 1.1f;
		}
	}
}
