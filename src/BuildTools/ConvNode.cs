/*
 * Graph node for tile path searches: it wraps one tile and the nodes reachable from it, and
 * Connected accepts any other node whose tile distance by Dist2 is at most 1.1.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;

using UnityEngine;

namespace BuildTools {
    public class ConvNode : IDijkstraNode<ConvNode>, ITileNodeContainer{
        [NotNull]
        public Tile tile;
        public Tile GetTile() => tile;
        [NotNull]
        public List<ConvNode> connectedNodes = new List<ConvNode>();
        
        public ConvNode([NotNull] Tile tile) {
            this.tile = tile ?? throw new ArgumentNullException(nameof(tile));
        }
            
        public IEnumerable<ConvNode> ConnectedNodes() {
            return connectedNodes;
        }

        public bool Connected([NotNull] ConvNode tn) => tn != this && tn.tile.Dist2(tile) <= 1.1f;
    }
}
