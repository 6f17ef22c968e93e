/*
 * Track-building step: for each path tile it picks a track piece from where the next tile lies
 * relative to the current heading. It updates rot and high by reference, so the next call sees the
 * turned heading. When the height must change to sollHigh, a straight pair is swapped for a ramp
 * pair. Blueprints become children of the preview object, and when the path ends control returns
 * to DoTrackBuildStart.
 */
using System.Collections.Generic;
using System.Linq;
using BuildTools;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

// ReSharper disable once CheckNamespace
public class DoTrackBuildExecute : AbstractDoBuilderExecute<DoTrackBuildExecute.TrackPart, TileNode> {
	[Inject][NotNull] protected TrackBuildManager buildManager;

	protected override void OnFinishNoNextNode() {
		inputManager.SetAction<DoTrackBuildStart>();
	}

	protected override bool CanBuild(Tile tile) {
		return buildabilityChecker.CanBuildTrack(tile);
	}

	protected override IPathFinder<TileNode> GetPathFinder() {
		return buildManager;
	}

	protected override void ProcessPathNode(Tile tile, Tile nextnode, List<TrackPart> ret, ref int rot, ref bool high) {
		string type = "TracksCurve";
		// forw, right and left are the neighbour tiles ahead and to either side for the current
		// heading; for example, rot 90 makes forw the tile at x+1.
		Vector3 forw = tile + (Quaternion.Euler(0, rot, 0) * Vector3.forward);
		Vector3 right = tile + (Quaternion.Euler(0, rot, 0) * Vector3.right);
		Vector3 left = tile + (Quaternion.Euler(0, rot, 0) * Vector3.left);
		int rotAdd = 0;

		if (nextnode == forw) {
			type = high ? "TracksBridge" : "TracksStraight";
		}
		else if (nextnode == right) {
			rot += 90;
			rotAdd = 270;
			type = high ? "TracksBCurve" : "TracksCurve";
		}
		else if (nextnode == left) {
			rot -= 90;
			rotAdd = 180;
			type = high ? "TracksBCurve" : "TracksCurve";
		}
		else {
			type = high ? "TracksBridge" : "TracksStraight";
		}
		

		// Heights are changed only when high differs from sollHigh and a previous part exists to
		// pair with this one.
		if (high != sollHigh && ret.Any()) {
			TrackPart l = ret.Last().NN("?");

			//replace straight with slope
			if (type == "TracksStraight" && l.type == objectTypeRepo.Get("TracksStraight") ||
			    type == "TracksBridge" && l.type == objectTypeRepo.Get("TracksBridge")) {
				// Going up, the previous piece becomes Ramp1 and this one Ramp2; going down, the
				// previous piece becomes Ramp2 turned 180 degrees and this one becomes Ramp1, also
				// turned 180.
				if (sollHigh) {
					l.type = objectTypeRepo.Get("TracksRamp1");
					type = "TracksRamp2";
					high = sollHigh;
				}
				else {
					l.type = objectTypeRepo.Get("TracksRamp2");
					l.rot += 180;
					rotAdd += 180;
					type = "TracksRamp1";
					high = sollHigh;
				}
			}
		}

		ret.Add(new TrackPart(tile,objectTypeRepo.Get(type), rot + rotAdd, high));
	}

	protected override void BuildBlueprint(TrackPart p, GameObject preview) {
		GameObject gameObject = simpleObjectCreator.Create(p.type, p.tile.x, p.tile.y, 0, p.rot);
		gameObject.AddComponent<IsBlueprint>();
		gameObject.SetParent(preview, true);
	}

	public override void ClearBlueprint(GameObject preview) {
		preview.ClearChildren();
	}

	[NotNull] protected override GameObject BuildNode ([NotNull] TrackPart tp) {
		return objectFactory.Create(tp.type, tp.tile.x, tp.tile.y, null, 0, tp.rot);
	}

	/// <summary>
	/// rot, type and high stay mutable because ProcessPathNode rewrites the previous part when it
	/// inserts a ramp.
	/// </summary>
	public class TrackPart : AbstractBuildPart {
		[NotNull] public Tile tile;
		[NotNull] public ObjectType type;
		public int rot;
		public bool high;

		public TrackPart([NotNull]Tile tile, [NotNull]ObjectType type, int rot, bool high) {
			this.tile = tile ?? throw new System.ArgumentNullException(nameof(tile));
			this.type = type ?? throw new System.ArgumentNullException(nameof(type));
			this.rot = rot;
			this.high = high;
		}
		
		public override Tile GetTile() {
			return this.tile;
		}

		public override bool GetHigh() {
			return high;
		}
	}
}
