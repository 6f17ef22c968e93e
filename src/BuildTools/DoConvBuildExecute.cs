/*
 * Turns a conveyor path into placed belt pieces. ProcessPathNode is called once per tile with its
 * successor and picks a straight belt, high belt, ramp or distributor. It carries the heading and
 * height from call to call through ref arguments. BuildBlueprint shows each planned part as an
 * arrow, and BuildNode clears the tile and creates the part. The path comes from the injected
 * ConvBuildManager.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace BuildTools
{
	public class DoConvBuildExecute : AbstractDoBuilderExecute<ConvPart, ConvNode>
	{
		[Inject]
		[NotNull]
		private ObjectDestroyer objectDestroyer;

		[Inject]
		[NotNull]
		protected ConvBuildManager buildManager;

		public override bool MakeTransparent
		{
			get { return false; }
		}
		[NotNull]
		[CheckInjection]
		private ObjectType convType;

		[Inject]
		private void Init()
		{
			convType = objectTypeRepo.Get("ConveyorBeltStraight");
			InjectionChecker.CheckInjection(this, "");
		}

		protected override void OnFinishNoNextNode()
		{
			inputManager.SetAction<DoConvBuildStart>();
		}

		protected override bool CanBuild(Tile tile)
		{
			return buildabilityChecker.CanBuild(convType, tile, 0, true, true);
		}

		protected override IPathFinder<ConvNode> GetPathFinder()
		{
			return buildManager;
		}

		protected override GameObject BuildNode([NotNull] ConvPart tp)
		{
			// Iterates a copy of the tile's contents while destroying. A conveyor at the other
			// height is kept, so a high belt can pass over a low one.
			foreach (var o in tp.tile.stuffOnTile.ToList())
			{
				var destroy = true;
				var conv = o.GetComponent<ConveyorBeltCC>();
				if (conv != null && !SameHeight(tp.high, conv))
					destroy = false;
				if (destroy)
					objectDestroyer.Destroy(o, true);
			}

			var go = objectFactory.Create(objectTypeRepo.Get(tp.type), tp.tile.x, tp.tile.y, null, 0, tp.rot);
			return go;
		}

		protected override void ProcessPathNode(Tile tile, Tile nextnode, List<ConvPart> ret, ref int lastrot,
			ref bool high)
		{
			// The heading is the yaw of the step toward the next tile, from 0 to 360. After the
			// first part, if the signed turn from it to lastrot is over 100 degrees, the old
			// heading is kept: rot 270 with lastrot 90 gives DeltaAngle 180, so rot becomes 90.
			var rot = (int) Quaternion.LookRotation((Vector3) nextnode - (Vector3) tile, Vector3.up).eulerAngles.y;
			if (Mathf.DeltaAngle(rot, lastrot) > 100 && ret.Any())
				rot = lastrot;


			// A ramp is placed only when the requested height differs and the heading is
			// unchanged; the ramp part itself is flagged low.
			if (sollHigh != high && lastrot == rot)
			{
				if (sollHigh)
				{
					ret.Add(new ConvPart(tile, "ConveyorBeltRampUp", rot, false));
				}
				else
				{
					ret.Add(new ConvPart(tile, "ConveyorBeltRampDown", rot, false));
				}

				high = sollHigh;
			}
			else
			{
				// Only the first object on the tile is inspected. An existing belt at the same
				// height that has outputs becomes a distributor.
				var down = tile.stuffOnTile
					.Select(s => s.GetComponent<ConveyorBeltCC>()).FirstOrDefault();
				if (down != null && down.outs.Any() && SameHeight(high, down))
				{
					ret.Add(new ConvPart(tile, high ? "ConveyorDistributorHigh" : "ConveyorDistributor", rot,
						high));
				}
				else
					ret.Add(new ConvPart(tile, high ? "ConveyorBeltHigh" : "ConveyorBeltStraight", rot, high));
			}

			// Stored for the next call, which compares its heading against this one.
			lastrot = rot;
		}

		protected override void BuildBlueprint(ConvPart p, GameObject preview)
		{
			var o = simpleObjectCreator.Create(objectTypeRepo.Get("IndicationArrow"), p.tile.x,
				p.tile.y, p.high ? 1f : 0.2f, p.rot);
			o.SetParent(preview, true);
		}

		public override void ClearBlueprint(GameObject preview)
		{
			preview.ClearChildren();
		}

		/// <summary>
		/// A HeightIn of exactly 0.5 matches neither level.
		/// </summary>
		private static bool SameHeight(bool high, [NotNull] ConveyorBeltCC conv)
		{
			return high && conv.type.HeightIn > 0.5f || (!high && conv.type.HeightIn < 0.5f);
		}
	}
}
