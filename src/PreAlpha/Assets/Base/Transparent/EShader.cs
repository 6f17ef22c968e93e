/// <summary>
/// Indices of the shared object materials (see ObjectMaterialCombiner.GetMaterial).
/// </summary>
public static class EShader
{
    /// <summary>Opaque material, created first.</summary>
    public const int Standard = 0;

    /// <summary>Alpha blended material for previews and buildings under construction.</summary>
    public const int Transparent = 1;
}
