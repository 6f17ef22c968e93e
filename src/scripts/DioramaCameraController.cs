/*
 * Orbits this object around center at Distance, bobbing its height along a sine wave, and turns it
 * each frame to face center.
 */
using System;
using UnityEngine;
using Zenject;
using JetBrains.Annotations;

/// <summary>
/// Sets up a camera view to slowly rotate around the specified center point.
/// </summary>
[Bind(Bind.From.ComponentInHierarchy, Bind.As.Single)]
public class DioramaCameraController : MonoBehaviour
{
    public float RotationSpeed;

    public float Height;

    public float Distance;

    public float HeightAmplitude;

    public float HeightFrequency;

    public float rot;
    
    float dheight;
    
    public Vector3 center = new Vector3(4f,0f,4f);
    
    [NotNull]
    Transform cachedTransform;
    
    public bool rotate = true;

    void Start()
    {
        if (this == null) throw new NullReferenceException("this");
        if (this.transform == null) throw new NullReferenceException("transform");
    
        cachedTransform = this.transform;
    }
    
    void Update()
    {
        // rot is in radians because it feeds Sin and Cos, so RotationSpeed is radians per second;
        // it keeps growing without wrapping.
        if(rotate)
            rot += Time.deltaTime * RotationSpeed;

        // Uses Time.time even when rotate is false, so the height keeps bobbing while the orbit is
        // paused.
        dheight = HeightAmplitude * Mathf.Sin(HeightFrequency * Time.time);
        
        // Null until Start has run, so frames before that only advance rot.
        if (this.cachedTransform != null)
        {
            // At rot 0 the offset is (0, 0, Distance), placing the camera on the +z side of
            // center.
            this.cachedTransform.position = center 
                                            + (Height + dheight) * Vector3.up
                                            + Distance * new Vector3(Mathf.Sin(rot), 0, Mathf.Cos(rot));

            this.cachedTransform.rotation = Quaternion.LookRotation(center - this.cachedTransform.position, Vector3.up);
        }
    }
}
