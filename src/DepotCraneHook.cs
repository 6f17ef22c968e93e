/*
 * Animates a crane hook's height toward a target, stretches the hook's Y scale, and keeps any
 * transported good hanging just below it. Callers set the target, and each Update call advances
 * the hook by one frame's time.
 */
using JetBrains.Annotations;
using UnityEngine;

public class DepotCraneHook
{
    private float speed;
    private float targetHeight;
    private float heightMin = 0.45f;
    private float heightSpan = 0.75f;
    private float maxspeed = 1;

    public float heightBias = 0;
    private float height = 1;

    [NotNull]
    private readonly GameObject gameObject;

    private readonly DepotCrane crane;

    public DepotCraneHook([NotNull] GameObject hookObject, [NotNull] DepotCrane crane)
    {
        gameObject = hookObject;
        this.crane = crane;
        SetTargetHeightRelative(1);
    }

    public void SetTargetHeightRelative(float f)
    {
        // The top is always heightMin plus heightSpan, which is 1.2. heightBias raises only the
        // bottom: bias 0.25 with f=0 gives 0.7 instead of 0.45.
        targetHeight = heightMin + heightBias + (heightSpan - heightBias) * Mathf.Clamp01(f);
    }

    public void Update()
    {
        if (Mathf.Abs(targetHeight - height) < 0.05f)
        {
            height = targetHeight;
        }
        else
        {
            // The hook moves at maxspeed units per second and snaps once it is within 0.05 of the
            // target.
            height += Mathf.Sign(targetHeight - height) * maxspeed * Time.deltaTime;
        }


        // Scale runs from 1 at the lowest height of 0.45 down to the floor of 0.2 at 1.2, giving
        // offsets of 0.25 and 1.26.
        float distanceFromZeroToOne = Mathf.Max(0.2f, 1 - (height - heightMin) / heightSpan);
        float offset = height - distanceFromZeroToOne * 0.325f + 0.125f;

        if (this == null || gameObject == null)
        {
            return;
        }

        if (gameObject.transform != null)
        {
            gameObject.transform.localPosition = Vector3.up * offset;
            gameObject.transform.localScale = new Vector3(1, distanceFromZeroToOne, 1);
        }

        if (crane.goodBeingTransported != null && crane.goodBeingTransported.transform != null)
        {
            crane.goodBeingTransported.transform.position = gameObject.transform.position + Vector3.up * (-4f / 12);
        }
    }
}
