/*
 * Checks semaphore placement against the track pieces on a tile and gives the height a semaphore
 * sits at.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

[Bind(Bind.From.New, Bind.As.Single)]
public class SemaphorePlacementEvaluator : BuildingPlacementEvaluator {
	public bool Evaluate([CanBeNull] Tile tile, int rotation) {
		if(tile==null) return false;
		var objsOnTile = tile.stuffOnTile.Where(s => s.GetComponent<TrackCC>() != null);
		if (!objsOnTile.Any()) return false;
		// Every track on the tile must allow semaphores; the first track's rounded y rotation must
		// then equal rotation or differ from it by 180, so a track at 270 fits rotation 90.
		if(objsOnTile.Any(t=>t.GetComponentNotNull<TrackCC>().type.CanPlaceSemaphore==false)) return false;
		TrackCC cc = objsOnTile.First()?.GetComponent<TrackCC>();
		if (cc != null && cc.type.CanPlaceSemaphore) {
			int rot = Mathf.RoundToInt(cc.SafeRotation().eulerAngles.y);
			if (rot == rotation || rot == rotation + 180 || rot == rotation - 180) {
				return true;
			}
		}

		return false;
	}
	
	public float GetHeight([CanBeNull] Tile tile, float rotation) {
		if(tile==null) return 0;
		var objsOnTile = tile.stuffOnTile.Where(s => s.GetComponent<TrackCC>() != null);
		if (!objsOnTile.Any()) return 0;
		if (objsOnTile.Count() > 1) return 0;//enough is enough. no more checks
		// Picks the track whose y rotation is within one degree of rotation modulo 360; a raised
		// first connection puts the semaphore at 0.9166.
		TrackCC cc = objsOnTile.FirstOrDefault(t => Math.Abs((float) ((t.SafeRotation().eulerAngles.y-rotation)%360))<1)?.GetComponent<TrackCC>();
		if(cc==null) return 0;//nullCheck
		
		if(cc.type.Connections[0].y>0.5f) return 0.9166f;
		
		return 0;
	}
}
