/*
 * Road-building step of the builder tool: it hands RoadBuildManager to the base class as the path
 * finder, turns each path tile into a RoadPart, previews parts as blueprint children of a preview
 * object, and builds the real road objects. Road parts are never high, and the rotation passed
 * along the path is stored but not changed here. When the path ends, control goes back to
 * DoRoadBuildStart unless ContinueAfterBuild is false.
 */
using System;
using System.Collections.Generic;
using BuildTools;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

// ReSharper disable once CheckNamespace
public class DoRoadBuildExecute : AbstractDoBuilderExecute<DoRoadBuildExecute.RoadPart, RoadNode> {
	[Inject][NotNull] private RoadBuildManager buildManager;
	[Inject][NotNull] private ObjectDestroyer objectDestroyer;
	[InjectOptional][CanBeNull] private RoadLayer roadLayer;

	public bool ContinueAfterBuild = true;

	protected override void OnFinishNoNextNode() {
		// With ContinueAfterBuild false nothing happens here, so no new start action is set.
		if (ContinueAfterBuild) inputManager.SetAction<DoRoadBuildStart>();
	}

	/// <summary>
	/// Rounds the cursor's world x and z to the nearest tile, with z serving as tile y; for
	/// example, cursor (3.6, 0, 7.2) gives tile (4, 7).
	/// </summary>
	protected override Tile MouseBiasTile() {
		float x = Mathf.Round(MouseController.cursorpos.x);
		float y = Mathf.Round(MouseController.cursorpos.z);
		return TileManager.Get(x, y);
	}

	protected override bool CanBuild(Tile tile) {
		return buildabilityChecker.CanBuildRoad(tile);
	}

	protected override IPathFinder<RoadNode> GetPathFinder() {
		return buildManager;
	}

	protected override bool PreventOverlapOnNextTile() {
		return false;
	}


	/// <summary>
	/// Roads need no shape choice per step, so each path tile becomes one part with the rotation as
	/// it stands, and rot and high are left untouched.
	/// </summary>
	protected override void ProcessPathNode(Tile tile,Tile nextnode, List<RoadPart> ret,ref int rot,ref bool high) {
		ret.Add(new RoadPart(tile, rot));
	}

	protected override void BuildBlueprint(RoadPart p, [NotNull] GameObject preview) {
		// Without a RoadLayer no blueprint is shown, though BuildNode still builds a MudRoad.
		if (roadLayer != null) {
			GameObject gameObject = objectFactory.Create(roadLayer.GetRoadType(), p.tile.x, p.tile.y, null);
			gameObject.AddComponent<IsBlueprint>();
			gameObject.SetParent(preview, true);
		}
	}

	public override void ClearBlueprint([CanBeNull] GameObject preview) {
		if (preview != null && preview.transform != null) {
			// Children are copied to a list first, because destroying them while walking the
			// transform could change the collection being enumerated.
			List<GameObject> gameObjectsToDestroy = new List<GameObject>();
			foreach (Transform item in preview.transform) {
				gameObjectsToDestroy.Add(item.gameObject);
			}

			foreach (var item in gameObjectsToDestroy) {
				objectDestroyer.Destroy(item, true);
			}
		}
	}

	[NotNull]
	protected override GameObject BuildNode ([NotNull] RoadPart tp) {
		// The road type comes from the RoadLayer when present; otherwise the repo's MudRoad type
		// is used.
		if(roadLayer!=null) {
			DoDebugBuild.LogSpawn(roadLayer.GetRoadType().name, tp.tile.x, tp.tile.y, 0, 0);
			return objectFactory.Create(roadLayer.GetRoadType(), tp.tile.x, tp.tile.y, null);
		}
		else {
			return objectFactory.Create(objectTypeRepo.Get("MudRoad"), tp.tile.x, tp.tile.y, null);
		}
	}

	/// <summary>
	/// One road tile to build, with the rotation it had on the path; GetHigh is always false.
	/// </summary>
	public class RoadPart : AbstractBuildPart {
		[NotNull] public Tile tile;
		public readonly int rot;

		public RoadPart([NotNull]Tile tile, int rot) {
			this.tile = tile ?? throw new ArgumentNullException(nameof(tile));
			this.rot = rot;
		}

		public override Tile GetTile() {
			return tile;
		}

		public override bool GetHigh() {
			return false;
		}
	}
}
