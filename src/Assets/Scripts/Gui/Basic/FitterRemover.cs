/*
 * Lets a ContentSizeFitter size a RectTransform to its preferred size once and then freezes that
 * size. Setup adds a fitter if there is none, plus this component. Start registers Remove with
 * NextFrameManager2. Remove keeps the computed size, strips the fitter and then removes itself.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Stoppt den Content-Size-Fitter, nachdem er berechnet wurde (ein Frame).
/// </summary>
public class FitterRemover : MonoBehaviour
{
    [Inject, NotNull] private NextFrameManager2 nextFrameManager2;

    void Start()
    {
        // Injection happens here, because nextFrameManager2 is used on the next line.
        this.Inject();
        nextFrameManager2.Register(Remove);
    }

    void Remove()
    {
        if (this == null || transform == null || gameObject == null) return;
        var rt = gameObject.GetComponent<RectTransform>();
        if (rt == null) return;
        // The size is saved before the fitter is removed and written back afterwards, so the
        // computed size remains.
        var s1 = rt.sizeDelta;

        gameObject.SafeRemoveComponent<ContentSizeFitter>();
        rt.sizeDelta = s1;

        Destroy(this);
    }

    internal static void Setup([NotNull] GameObject gameObject)
    {
        if (gameObject == null) throw new System.ArgumentNullException(nameof(gameObject));
        // A fitter that already exists is kept with its own fit modes.
        if (gameObject.GetComponent<ContentSizeFitter>() == null)
        {
            var csf = gameObject.AddComponent<ContentSizeFitter>();
            if (csf == null) throw new System.ArgumentNullException(nameof(csf));
            csf.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        }

        gameObject.AddComponentNotNull<FitterRemover>();
    }
}
