/*
 * Swaps the materials of a game object's mesh renderers, and by default those of its children, for
 * shared materials from ObjectMaterialCombiner.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true)]
public class TransparencyManager {
    [Inject] [NotNull] ObjectMaterialCombiner objectMaterialCombiner;

    public void MakeTransparent([NotNull] GameObject go, in float alpha = 0.3f, in bool includeChildren = true) {
        if (go == null) {
            throw new ArgumentNullException(nameof(go));
        }

        var componentsInChildren = includeChildren ? go.GetComponentsInChildren<MeshRenderer>() : go.GetComponents<MeshRenderer>();
        if (componentsInChildren == null) {
            throw new ArgumentNullException(nameof(componentsInChildren));
        }

        foreach (var r in componentsInChildren) {
            // alpha only picks the material: below 0.99, including the default 0.3, renderers get
            // the transparent material, and otherwise the standard one.
            if (alpha < 0.99f) {
                r.material = objectMaterialCombiner.GetMaterial(EShader.Transparent);
            } else {
                r.material = objectMaterialCombiner.GetMaterial(EShader.Standard);
            }
        }
    }
}
