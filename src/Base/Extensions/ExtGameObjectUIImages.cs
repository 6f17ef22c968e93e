/*
 * Fluent GameObject extensions that set color and texture on RawImage components and return the
 * same object for chaining. Overloads that take a generator run it once right away. They then pass
 * a callback to each ISignal's Listen, so later signals run the generator again. Those callbacks
 * test objects with Unity's != null, which is also false for destroyed objects, so callbacks left
 * over after destruction do nothing.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public static class ExtGameObjectUIImages
{
    [NotNull]
    public static GameObject UIColorImage([NotNull] this GameObject gameObject, Color color)
    {
        gameObject.GetComponentInChildrenNotNull<RawImage>().color = color;
        return gameObject;
    }
    [NotNull]
    public static GameObject UIColorImage([NotNull] this GameObject gameObject, [NotNull] Func<Color> colorgen,
        [NotNull] [ItemNotNull] params ISignal[] updateTriggerSignals)
    {
        // The button is looked up on this object only, not on its children. When it is present,
        // each signal also copies the generated color into its activeColor.
        WelmeraButton mb = gameObject.GetComponent<WelmeraButton>();
        if (mb != null)
        {
            foreach (var updateTriggerSignal in updateTriggerSignals)
                updateTriggerSignal.Listen(() =>
                {
                     var color = colorgen();
                     if (mb != null)
                         mb.activeColor = color;
                });
        }
        // Every RawImage in the hierarchy gets its own listener on every signal, so three images
        // and two signals register six callbacks, each calling colorgen. A write is skipped when
        // the color is unchanged.
        foreach (var ri in (gameObject.GetComponentsInChildren<RawImage>()).NN("?"))
        {
            ri.color = colorgen();

            foreach (var updateTriggerSignal in updateTriggerSignals)
                updateTriggerSignal.Listen(() =>
                {
                    var color = colorgen();
                    if (gameObject != null && ri != null && color != ri.color)
                        ri.color = color;
                });
        }

        return gameObject;
    }

    [NotNull]
    public static GameObject UIIconName([NotNull] this GameObject gameObject, [NotNull] Func<string> texturegen,
        [NotNull] [ItemNotNull] params ISignal[] updateTriggerSignals)
    {
        var ri = gameObject.GetComponentInChildrenNotNull<RawImage>();
        // Textures come through the name-keyed IconTextureBuffer cache, so repeated names reuse a
        // single load.
        ri.texture = IconTextureBuffer.Get(texturegen());

        foreach (var updateTriggerSignal in updateTriggerSignals)
            updateTriggerSignal.Listen(() =>
            {
                if (gameObject != null && ri != null)
                    ri.texture = IconTextureBuffer.Get(texturegen());
            });

        return gameObject;
    }

    [NotNull]
    public static GameObject UIIconSize([NotNull] this GameObject gameObject, int size)
    {
        var ri = gameObject.GetComponentInChildrenNotNull<RawImage>();
        // Sets a square size: size 32 gives sizeDelta (32, 32).
        ri.GetComponentNotNull<RectTransform>().sizeDelta = Vector2.one * size;
        return gameObject;
    }

    [NotNull]
    public static GameObject UIIcon([NotNull] this GameObject gameObject, [CanBeNull] string iconname)
    {
        // A null name leaves the current texture untouched.
        if (iconname != null)
            gameObject.GetComponentInChildrenNotNull<RawImage>().texture = IconTextureBuffer.Get(iconname);
        return gameObject;
    }

    [NotNull]
    public static GameObject UIIcon([NotNull] this GameObject gameObject, [CanBeNull] Texture icon)
    {
        // Unlike the other methods, a missing RawImage is tolerated here and the call does
        // nothing. A null icon clears the texture.
        var ri = gameObject.GetComponentInChildren<RawImage>();
        if (ri != null)
            ri.texture = icon;
        return gameObject;
    }

    [NotNull]
    public static GameObject UIIconTex([NotNull] this GameObject gameObject, [NotNull] Func<Texture> texturegen,
        [NotNull] [ItemNotNull] params ISignal[] updateTriggerSignals)
    {
        var ri = gameObject.GetComponentInChildrenNotNull<RawImage>();
        // The RawImage's own GameObject is captured so the callback can skip the update once it is
        // destroyed. texturegen still runs before that check.
        var rigo = ri.gameObject;
        ri.texture = texturegen();

        foreach (var updateTriggerSignal in updateTriggerSignals)
            updateTriggerSignal.Listen(() =>
            {
                var tex = texturegen();
                if (rigo != null && ri != null)
                    ri.texture = tex;
            });

        return gameObject;
    }

    [NotNull]
    public static GameObject UIRawImageColoring([NotNull] this GameObject gameObject, bool active = true)
    {
        gameObject.GetComponentInChildrenNotNull<WelmeraButton>().colorRawImage = active;
        return gameObject;
    }
}
