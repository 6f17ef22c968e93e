/*
 * Rebuilds the volumetric fog-of-war mask for the world map by resetting the fog and then clearing
 * a circle of radius 3.5 around each island the map reports visible, or around every island when
 * reveal is true.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class WMFogOfWarController : MonoBehaviour
{
    public void Initialise(bool reveal = false)
    {


        var worldMapGenerator = FindObjectOfType<WorldMapGenerator>();
        if (worldMapGenerator == null)
            throw new ArgumentNullException(nameof(worldMapGenerator));

        var wm = worldMapGenerator.GetWorldMap();

        if (wm == null)
            throw new ArgumentNullException(nameof(wm));

        //Remove and recreate FoW Mask
        var vf = FindObjectOfType<VolumetricFogAndMist.VolumetricFog>();
        if (vf == null)
            throw new NullReferenceException(nameof(vf));

        vf.ResetFogOfWar();

        //Mask out visited and next-visitable islands
        foreach (var island in wm.islands.Where(i => wm.Visible(i) || reveal))
        {
            // Grid to world: an island at (2, 3) gives x = 16 - 9 = 7 and z = 21 - 3.5 = 17.5.
            var x = island.position.x * 8 - 4 - 5;
            var z = island.position.y * 7 - 3.5f;

            vf.SetFogOfWarAlpha(new Vector3(x, 0, z), 3.5f, 0f);
        }
    }
}
