/*
 * Creates a floating text popup at a world position. A new empty GameObject is placed there, and a
 * DamagePopup is added through the Zenject container so that its injected members are filled, then
 * initialised with the colour and text.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class PopupFactory {
    [Inject] [NotNull] private readonly DiContainer diContainer;

    public void Create(Vector3 position, Color color, [NotNull] string text) {
        if (text == null) {
            throw new System.ArgumentNullException("text");
        }

        GameObject go = new GameObject("RegenPopup");
        if (go == null) {
            throw new NullReferenceException("go");
        }

        Transform goTransform = go.transform;
        if (goTransform == null) {
            throw new System.ArgumentNullException("goTransform");
        }

        goTransform.position = position;
        // InstantiateComponent adds the component and injects it in one step; a plain AddComponent
        // would leave its [Inject] members empty.
        diContainer.InstantiateComponent<DamagePopup>(go).Init(color, text);
    }
}
