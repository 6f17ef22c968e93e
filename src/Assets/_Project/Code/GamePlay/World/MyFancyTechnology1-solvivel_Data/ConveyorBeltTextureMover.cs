/*
 * Scrolls a material's main texture vertically over time to animate the belt surface. OnFinalize
 * takes the renderer's material, and Start checks that a material was injected.
 */
using JetBrains.Annotations;
using UnityEngine;

public class ConveyorBeltTextureMover : MonoBehaviour, IFinalizationCallbackReceiver
{
    static readonly int MainTex = Shader.PropertyToID("_MainTex");
    public float speed;
    [NotNull]
    [CheckInjection]
    public Material material;

    void Start()
    {
        InjectionChecker.CheckInjection(this);
    }

    void Update()
    {
        // The horizontal offset stays at 0.25 and the vertical offset is −time × speed. With speed
        // 2, at 3 seconds it is −6.
        material.SetTextureOffset(MainTex, new Vector2(0.25f, -Time.time * speed ));
    }

    public void OnFinalize()
    {
        // Renderer.material gives this renderer its own material instance, so the scrolling
        // affects only this belt.
        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
        if(meshRenderer != null && meshRenderer.material != null)
            material = meshRenderer.material;
    }
}
