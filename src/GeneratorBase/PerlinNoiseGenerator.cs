/*
 * Turns a 2D coordinate in 0..1 into a value in 0..1 by averaging several Perlin octaves and
 * shaping the result through the inspector curves, then maps that value to an integer category
 * through the injected quantizer. UpdateCutoffs samples the whole size×size grid into a histogram
 * so the quantizer can choose cutoffs that match target shares. It needs seed and size set first,
 * and category results depend on it having run. The octave list is built on first evaluation and
 * kept in the layers field.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class PerlinNoiseGenerator : MonoBehaviour
{
    public int size = 1024;

    public float seed = 4534;

    public bool drawgizmo = true;

    [NotNull]
    public AnimationCurve equalizer = AnimationCurve.Linear(0, 1, 1, 1);
    [NotNull]
    public AnimationCurve tonecurvepre = AnimationCurve.Linear(0, 0, 1, 1);

    [NotNull]
    public AnimationCurve gradientx = AnimationCurve.Linear(0, 1, 1, 1);
    [NotNull]
    public AnimationCurve gradienty = AnimationCurve.Linear(0, 1, 1, 1);
    [NotNull]
    public AnimationCurve gradientradial = AnimationCurve.Linear(0, 1, 1, 1);

    [NotNull]
    public AnimationCurve tonecurvepost = AnimationCurve.Linear(0, 0, 1, 1);
    
    public Color c0 = Color.black;
    public Color c1 = Color.black;
    public Color c2 = Color.HSVToRGB(0f, 0f, 0.25f);
    public Color c3 = Color.HSVToRGB(0f, 0f, 0.5f);
    public Color c4 = Color.HSVToRGB(0f, 0f, 0.75f);
    public Color c5 = Color.white;

    [Inject, NotNull]
    private PerlinNoiseQuantizer quantizer;

    public bool cutoff = false;
    
    [NotNull]
    private List<int> layers = new List<int>();

    [NotNull]
    private List<int> GenLayers()
    {
        List<int> retval = new List<int>();
        for (int i = (int) (Mathf.Log(size) / Mathf.Log(2)), k = 1; k < i; k++)
        {
            retval.Add((int) (Mathf.Pow(2, k)));
        }
        return retval;
    }

    private float EvaluateFloat(float px, float py)
    {
        float v = EvaluateBase(px, py);
        v = tonecurvepre.Evaluate(Mathf.Clamp01(v));
        v *= Mathf.Max(0, gradientx.Evaluate(Mathf.Clamp01(px)));
        v *= Mathf.Max(0, gradienty.Evaluate(Mathf.Clamp01(py)));
        // Distance from the map centre is about 0.71 at a corner, so the radial curve is read over
        // roughly 0..0.71.
        float r = Mathf.Sqrt(Mathf.Pow(px - 0.5f, 2) + Mathf.Pow(py - 0.5f, 2));
        v *= Mathf.Max(0, gradientradial.Evaluate(Mathf.Clamp01(r)));
        return Mathf.Clamp01(tonecurvepost.Evaluate(Mathf.Clamp01(v)));
    }

    private float EvaluateBase(float px, float py)
    {
        // The list is built once, on first use, and a later change to size leaves it as it is.
        if (layers.Count == 0)
        {
            layers = GenLayers();
        }

        float v = 0;
        float som = 0;
        for (int i = 0; i < layers.Count; i++)
        {
            int layer = layers[i];
            // Each octave's weight is the equalizer read at its position from 0 (lowest frequency)
            // to 1 (highest), floored at zero.
            float w = Mathf.Max(0, equalizer.Evaluate(Mathf.Clamp01(i / (float) (layers.Count - 1))));
            // The seed shifts only the x sample coordinate.
            v += Mathf.PerlinNoise(px * layer + seed, py * layer) * w;
            som += w;            
        }
        // Dividing by the weight sum makes the result a weighted mean. A near-zero sum returns 0.
        if (Math.Abs(som) > 0.001f)
        {
            return v / som;
        }

        return 0;
    }
    
    public int EvaluateCategory(float px, float py)
    {
        float r = EvaluateFloat(px, py);
        return quantizer.Quantize(r);
    }

    /// <summary>
    /// When targets is given, it replaces the quantizer's target shares before the cutoffs are
    /// recomputed from a fresh density sample.
    /// </summary>
    public void UpdateCutoffs([CanBeNull] float[] targets = null)
    {
        if (targets != null)
        {
            quantizer.target = targets;
        }
        quantizer.UpdateCutoffsBasedOnDensity(SampleDensities());
    }

    [NotNull]
    private float[] SampleDensities()
    {
        // The 10001 bins give a resolution of 0.0001 over the clamped 0..1 range. Each sample adds
        // 1/size², so the bins sum to 1.
        float[] density = new float[10001];
        for (int i = 0; i < size; i++)
        {
            for (int k = 0; k < size; k++)
            {
                float r = EvaluateFloat(i / (float) size, k / (float) size);
                int rs = Mathf.RoundToInt(r * 10000);
                density[rs] += 1.0f / size / size;
            }
        }

        return density;
    }
}
