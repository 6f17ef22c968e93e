// Stand-in for UnityEngine.Rendering's enums that the game sets: shadow casting, ambient lighting and blend modes.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        ShadowsOnly = 3,
    }

    public enum AmbientMode
    {
        Skybox = 0,
        Flat = 3,
    }

    public enum BlendMode
    {
        Zero = 0,
        SrcAlpha = 5,
        OneMinusSrcAlpha = 10,
    }
}
