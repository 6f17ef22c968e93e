/*
 * Sorts a float sample into one of six bins using five ascending thresholds. These thresholds
 * start at fixed tenths and can be rebuilt from a density array, with each density entry adding
 * 0.0001 to a bin's width.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(
 bindFrom: Bind.From.New,
 bindAs: Bind.As.Transient,
 lazy: true, prefab: null,
 arguments: null)]
public class PerlinNoiseQuantizer
{
    private float cutoff0 = 0.1f;
    private float cutoff1 = 0.2f;
    private float cutoff2 = 0.3f;
    private float cutoff3 = 0.4f;
    private float cutoff4 = 0.5f;

    [NotNull]
    public float[] target = 
        {0.16666667f, 0.16666667f, 0.16666667f, 0.16666667f, 0.16666667f, 0.16666667f};

    /// <summary>
    /// Returns the index of the first cutoff above r. With the default cutoffs, r = 0.25 passes 0.1
    /// and 0.2 and returns 2; any r at or above cutoff4 returns 5.
    /// </summary>
    public int Quantize(float r)
    {
        if (r < cutoff0)
        {
            return 0;
        }
        else
        if (r < cutoff1)
        {
            return 1;
        }
        else 
        if (r < cutoff2)
        {
            return 2;
        }
        else
        if (r < cutoff3)
        {
            return 3;
        }
        else 
        if (r < cutoff4)
        {
            return 4;
        }
        return 5;
    }

    public void UpdateCutoffsBasedOnDensity([NotNull] float[] density)
    {
        // Each density entry counts as a 0.0001-wide step of input range.
        float CUTOFF = 0.0001f;

        float[] current = new float[5] { 0, 0, 0, 0, 0 };
        cutoff0 = cutoff1 = cutoff2 = cutoff3 = cutoff4 = 0;
        // Once the first five bins reach their targets, later entries change nothing and fall into
        // bin 5.
        foreach (float d in density)
        {
            if (current[0] < target[0])
            {
                current[0] += d;
                cutoff0 += CUTOFF;
            }
            else if (current[1] < target[1])
            {
                current[1] += d;
                cutoff1 += CUTOFF;
            }
            else if (current[2] < target[2])
            {
                current[2] += d;
                cutoff2 += CUTOFF;
            }
            else if (current[3] < target[3])
            {
                current[3] += d;
                cutoff3 += CUTOFF;
            }
            else if (current[4] < target[4])
            {
                current[4] += d;
                cutoff4 += CUTOFF;
            }
        }
        // This turns the widths into running upper bounds; for example, widths 0.02 and 0.03 give
        // cutoff1 = 0.05.
        cutoff1 += cutoff0;
        cutoff2 += cutoff1;
        cutoff3 += cutoff2;
        cutoff4 += cutoff3;
    }
}
