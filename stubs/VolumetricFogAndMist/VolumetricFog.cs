// Stand-in for Kronnect's Volumetric Fog & Mist (VolumetricFog, VolumetricFogProfile, FOG_AREA_FOLLOW_MODE).
// The fog keeps its settings and its fog-of-war clearings; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace VolumetricFogAndMist
{
    public enum FOG_AREA_FOLLOW_MODE
    {
        FULL_XYZ,
        RESTRICT_TO_XZ_PLANE,
    }

    /// <summary>A fog preset asset.</summary>
    public class VolumetricFogProfile : ScriptableObject
    {
    }

    public class VolumetricFog : MonoBehaviour
    {
        public VolumetricFogProfile profile;
        public float alpha = 1f;
        public GameObject fogAreaCenter;
        public FOG_AREA_FOLLOW_MODE fogAreaFollowMode;
        public float fogAreaRadius;
        public float fogVoidRadius;
        public float fogVoidFallOff = 1f;

        /// <summary>
        /// Each call is only appended here; the real fog paints the alpha into its fog-of-war
        /// texture.
        /// </summary>
        private readonly List<(Vector3 position, float radius, float alpha)> fogOfWar = new List<(Vector3, float, float)>();

        /// <summary>Makes the whole fog of war opaque again.</summary>
        public void ResetFogOfWar() => fogOfWar.Clear();

        /// <summary>Sets the fog of war's alpha within the radius around a world position.</summary>
        public void SetFogOfWarAlpha(Vector3 worldPosition, float radius, float fogNewAlpha) =>
            fogOfWar.Add((worldPosition, radius, fogNewAlpha));
    }
}
