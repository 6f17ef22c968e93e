using UnityEngine;

namespace BuildTools{
    
    /// <summary>
    /// Repräsentiert ein Bauteil, das verlegt werden soll
    /// </summary>
    public abstract class AbstractBuildPart
    {
        /// <summary>
        /// Holds no state; subclasses supply both the tile and the flag.
        /// </summary>
        public abstract Tile GetTile();
        public abstract bool GetHigh();
    }
}
