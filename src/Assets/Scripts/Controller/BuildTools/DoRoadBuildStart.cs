/*
 * Start step of road building: it checks road buildability and allows a simple multi-build, which
 * places a road of the RoadLayer's type on every non-null buildable tile and then has
 * RoadNetworkManager clean duplicate roads. The cursor object previews the layer's road type, or
 * is null without a RoadLayer.
 */
using System.Linq;
using BuildTools;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

// ReSharper disable once CheckNamespace
// ReSharper disable once InconsistentNaming
public class DoRoadBuildStart : AbstractDoBuilderStart<DoRoadBuildExecute, DoRoadBuildExecute.RoadPart, RoadNode> {
	[InjectOptional] [CanBeNull] private RoadLayer roadLayer;
	[Inject] [NotNull] private ObjectFactory objectFactory;
	[Inject] [NotNull] private RoadNetworkManager roadNetworkManager;

	protected override bool CanBuild(Tile tile) {
		return buildabilityChecker.CanBuildRoad(tile);
	}

	public override bool AllowSimpleMultiBuild() {
		return true;
	}

	
	public override void ExecuteSimpleMultiBuild(System.Collections.Generic.IEnumerable<Tile> tiles) {
		if (roadLayer != null) {
			foreach (Tile tile in tiles.Where(t => t != null).Where(buildabilityChecker.CanBuildRoad)) {
				objectFactory.Create(roadLayer.GetRoadType().name, tile.x, tile.y, null);
			}
		}

		roadNetworkManager.CleanDuplicateRoads();
	}

	[CanBeNull]
	public override GameObject CreateCursorObject() {
		return roadLayer != null ? simpleObjectCreator.Create(roadLayer.GetRoadType(), 0, 0, 0, 0) : null;
	}
}
