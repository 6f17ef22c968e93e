using JetBrains.Annotations;
using UnityEngine;

namespace Recommendations {
    /// <summary>
    /// Something the player should build or do next. The recommendation system calculates all of them regularly,
    /// ranks those that can be built by their priority and shows the best; the player executes one by clicking it,
    /// the AI build service executes it for the player.
    /// </summary>
    public abstract class AbstractRecommendation {
        /// <summary>Name for the log.</summary>
        [NotNull]
        public abstract string Name();

        /// <summary>Icon of the recommendation's button.</summary>
        [CanBeNull]
        public abstract Texture Texture();

        /// <summary>
        /// Tooltip of the recommendation's button; may be null. Implementations here build it from
        /// a localization key or from an object type.
        /// </summary>
        [CanBeNull]
        public abstract ToolTipInfo ToolTip();

        /// <summary>Whether it can be followed now (as of the last <see cref="Calculate"/>).</summary>
        public abstract bool CanBuild();

        /// <summary>Rank among the recommendations (as of the last <see cref="Calculate"/>): higher is more urgent.</summary>
        public abstract float Priority();

        /// <summary>Updates priority and buildability; progress grows while there is little to recommend.</summary>
        public abstract void Calculate(float progress);

        /// <summary>Helps the player follow it: starts the build action, or shows where to act.</summary>
        public abstract void Execute();

        /// <summary>Follows it for the player.</summary>
        /// <returns>The tile where something was done, null if nothing could be done.</returns>
        [CanBeNull]
        public abstract Tile AIExecute();

        /// <summary>Whether it is shown to the player (or only followed by the AI).</summary>
        public virtual bool VisibleToUser() => true;
    }
}
