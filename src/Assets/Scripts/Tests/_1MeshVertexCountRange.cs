using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

namespace Tests
{

	/// <summary>
	/// These tests only warn if something goes wrong, they do never fail.
	/// Adjust them for more aggressive warnings, make it fail and add a 300 ms timeout to test explicitly.
	/// </summary>
	public class _1MeshVertexCountRange : AbstractMapBasedTest
	{
		[UnityTest]
        public IEnumerator CheckMeshVertexCount()
        {
	        // The loop passes silently when the repo is empty, so the count is logged to show what
	        // was checked.
	        Debug.Log($"objectTypeRepo.All.Count() = {objectTypeRepo.All.Count()}");
                foreach (var o in objectTypeRepo.All)
                {
	                if (o.actorInfo != null)
	                    continue; //actor prefabs can be really large, since the can differ a lot
	                if (o.carriageInfo != null)
		                continue; //carriage prefabs can be really large, since the can differ a lot
	                if (!o.modelInfo.DrawShadows)
		                continue; //no shadows no harm
	                // Only the first prefab of the first entry is checked.
	                var pref = o.modelInfo.Prefabs.FirstOrDefault();
	                if (pref == null || pref.Length == 0)
		                continue; //invalid model
	                var p = pref[0];
	                if (p.shadowMesh != null)
		                continue ;//no issue if shadow exists

	                // Vertices are spread over the square footprint by integer division. A size-2
	                // object with 2400 vertices gives 600 per tile and logs an error, while 1200
	                // gives 300 and only a warning.
	                var vertexCountPerTile = p.mesh.vertexCount / o.baseInfo.Size / o.baseInfo.Size;
                    //500 is just a guess, its just something that i came up with, no evidence behind this number
	                if (vertexCountPerTile > 500)
		                Debug.LogError($"{o.name} size={o.baseInfo.Size} verts={p.mesh.vertexCount}");
	                else if (vertexCountPerTile > 250)
		                Debug.LogWarning($"{o.name} size={o.baseInfo.Size} verts={p.mesh.vertexCount}");
                }
                yield break;
        }
        
        [UnityTest]
        public IEnumerator CheckMeshVertexCountForItems()
        {
	        Debug.Log($"objectTypeRepo.All.Count() = {objectTypeRepo.All.Count()}");
	        foreach (var o in objectTypeRepo.All)
	        {
		        if (o.itemInfo == null)
			        continue; //only items
		        if (!o.modelInfo.DrawShadows)
			        continue; //no shadows no harm
		        var pref = o.modelInfo.Prefabs.FirstOrDefault();
		        if (pref == null || pref.Length == 0)
			        continue; //invalid model
		        var p = pref[0];
		        var vertexCount = p.mesh.vertexCount;
		        // Unlike the check above, which skips objects with a shadow mesh, here the shadow
		        // mesh count replaces the model count when present.
		        if (p.shadowMesh != null)
			        vertexCount = p.shadowMesh.vertexCount;
                    
		        // Scaled to a full stack: 50 vertices with StackCount 10 gives 500 and logs an
		        // error, while 35 gives 350 and a warning. The log still prints the model's own
		        // count.
		        var vertexCountForStack = vertexCount * o.itemInfo.StackCount;
		        if (vertexCountForStack > 450)
			        Debug.LogError($"{o.name} size={o.itemInfo.StackCount} verts={p.mesh.vertexCount} vertsPerStack={vertexCountForStack} ");
		        else if (vertexCountForStack > 300)
			        Debug.LogWarning($"{o.name} size={o.itemInfo.StackCount} verts={p.mesh.vertexCount} vertsPerStack={vertexCountForStack} ");
	        }
	        yield break;
        }
        
	}
}
