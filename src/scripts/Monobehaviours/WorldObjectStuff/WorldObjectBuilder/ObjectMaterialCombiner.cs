/*
 * Packs the textures of every prefab variation of every object type into one atlas of at most 4096
 * pixels and records each template's rectangle in it. Two materials are built on that atlas: index
 * 0 opaque and index 1 alpha-blended. UpdateMesh later moves a template's UVs into its rectangle,
 * and the static CheckPresent tests membership through the instance stored at injection.
 * Initialize has to run before these lookups, because until then positions and materials are
 * empty.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

#endregion

[Bind(Bind.From.New, Bind.As.Single, false, null, null, Bind.SceneAll, true)]
public class ObjectMaterialCombiner
{
    [NotNull] [ItemNotNull] private          List<Material> materials        = new List<Material>();
    [NotNull] private readonly Dictionary<VoxTemplate, Rect> positions        = new Dictionary<VoxTemplate, Rect>();
    private const              int                                 size = 4096;
    private                    Texture2D                           atlasTexture;
    [Inject] [NotNull] private ObjectTypeRepo                      objectTypeRepo;
    /// <summary>
    /// Set by the injected Init, so CheckPresent throws NullReferenceException if called before
    /// injection.
    /// </summary>
    private static             ObjectMaterialCombiner              instance;

    [Inject]
    private void Init() { instance = this; }

    public void Initialize()
    {
        CreateAtlas();
        CreateStandardMaterial();
        CreateTransparentMaterial();
    }

    public void UpdateMesh([NotNull] VoxTemplate voxtemp)
    {
        if (voxtemp == null) { throw new NullReferenceException(nameof(voxtemp)); }

        // Templates not in the atlas are left untouched without error. Otherwise each UV is mapped
        // through the template's atlas rectangle and the mesh is flagged as updated.
        if (positions.ContainsKey(voxtemp)) {
            var r = positions[voxtemp];

            voxtemp.mesh.uv = voxtemp.mesh.uv.NN().Select(v => ExtGeometry.ApplyTransform(r, v)).ToArray();
            voxtemp.mesh.RecalculateNormals();
            voxtemp.meshUpdated = true;
        }
    }

    private void CreateAtlas()
    {
        // Rebuilding destroys the previous atlas first.
        if (atlasTexture != null) { UnityEngine.Object.Destroy(atlasTexture); }

        atlasTexture = new Texture2D(size, size) {
            filterMode = FilterMode.Point,
            anisoLevel = 1,
            mipMapBias = -0.5f,
            wrapMode   = TextureWrapMode.Clamp
        };

        atlasTexture.name = "Atlas";

        // Prefabs holds groups of templates, hence the double flattening. Null templates are
        // dropped here, so textures[i] belongs to prefabs[i].
        VoxTemplate[] prefabs
            = objectTypeRepo
             .All.SelectMany(ot => ot.modelInfo.Prefabs)
             .SelectMany(pff => pff)
             .Where(e => e != null)
             .ToArray();

        Texture2D[] textures = prefabs
                          .Where(pf => pf != null)
                          .Select(pf => pf.texture)
                          .ToArray();

        // PackTextures, with 2 pixels of padding and a 4096 limit, returns one normalized
        // rectangle per input texture in input order, which the index loop relies on. A template
        // that appears twice makes positions.Add throw.
        var rects = atlasTexture.PackTextures(textures, 2, size);
        if (rects == null) { throw new ArgumentNullException(nameof(rects)); }

        for (var i = 0; i < prefabs.Length; i++) {
            var prefab = prefabs[i];
            if (prefab == null) { throw new NullReferenceException(nameof(prefab)); }

            var rect = rects[i];
            positions.Add(prefab, rect);
        }

        // Source textures are destroyed once their pixels are copied into the atlas.
        foreach (var t in textures) { UnityEngine.Object.Destroy(t); }

        Resources.UnloadUnusedAssets();
    }

    internal static void CheckPresent([NotNull] VoxTemplate p)
    {
        // Only logs; the caller still proceeds.
        if (instance.positions.ContainsKey(p) == false) { Debug.LogError("Texture not in atlas for " + p.name); }
    }

    private void CreateTransparentMaterial()
    {
        // Alpha-blended variant with tint alpha 0.55, SrcAlpha/OneMinusSrcAlpha blending, no depth
        // writes and render queue 3000. It is added second, so it is index 1.
        var m = new Material(Shader.Find("Standard")) {
            mainTexture       = atlasTexture
          , enableInstancing  = true
          , color             = new Color(1f, 1f, 1f, 0.55f)
        };

        m.SetFloat("_Smoothness", 0.7f);
        m.SetFloat("_Metallic", 0.7f);
        m.SetInt("_SpecularHighlights", 1);
        m.SetInt("_GlossyReflections", 1);
        m.SetFloat("_Mode", 2f);
        m.SetInt("_SrcBlend", (int) UnityEngine.Rendering.BlendMode.SrcAlpha);
        m.SetInt("_DstBlend", (int) UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        m.SetInt("_ZWrite", 0);
        m.DisableKeyword("_ALPHATEST_ON");
        m.EnableKeyword("_ALPHABLEND_ON");
        m.DisableKeyword("_ALPHAPREMULTIPLY_ON");
        m.renderQueue = 3000;
        materials.Add(m);
    }

    private void CreateStandardMaterial()
    {
        // Opaque material, added first, so it is index 0 and GetMaterial's default.
        var m = new Material(Shader.Find("Mobile/Diffuse")) {
            mainTexture      = atlasTexture
        , enableInstancing = true
        };

        m.SetFloat("_Glossiness", 0.25f);
        m.SetInt("_SpecularHighlights", 0);
        m.SetInt("_GlossyReflections", 0);
        materials.Add(m);
    }

    /// <summary>
    /// Any index outside the list throws ArgumentOutOfRangeException, including every index before
    /// Initialize runs.
    /// </summary>
    public Material GetMaterial(int num = 0) => materials[num];
}
