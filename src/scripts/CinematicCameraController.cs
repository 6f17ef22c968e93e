/*
 * A key press toggles a camera flight that moves the camera target, height and rotation along a
 * curve through the three stored positions s1, s2 and s3. Begin raises the run counter and
 * registers Move as a coroutine. Move stops when progress reaches 1, when active is cleared, or
 * when a newer run has started.
 */
using System;
using System.Collections;
using UnityEngine;
using Zenject;
using JetBrains.Annotations;

/// <summary>
/// Moves between specified camera positions.
/// </summary>
[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, scene: Bind.SceneMain)]
public class CinematicCameraController : MonoBehaviour
{
    [Inject, NotNull]
    CameraController cameraController;
    [Inject, NotNull]
    CameraTarget cameraTarget;
    [Inject, NotNull]
    ScreenPositionManager pm;
    [Inject, NotNull]
    InputUtil inputUtil;
    bool active;
    int run;
    float progress;
    
    /// <summary>
    /// Curve through a, b and c. With a=0, b=10, c=0 and progress 0.5, ab=5 and bc=5, so the result
    /// is 5.
    /// </summary>
    float i(float a, float b, float c)
    {
        float ab = Mathf.Lerp(a,b,progress);
        float bc = Mathf.Lerp(b,c,progress);
        return Mathf.Lerp(ab,bc,progress);
    }
    /// <summary>
    /// Same curve, but LerpAngle takes the shorter way around, so the rotation does not spin the
    /// long way across 360.
    /// </summary>
    float iangle(float a, float b, float c)
    {
        float ab = Mathf.LerpAngle(a,b,progress);
        float bc = Mathf.LerpAngle(b,c,progress);
        return Mathf.LerpAngle(ab,bc,progress);
    }

    IEnumerator Move(float speed)
    {   
        // Captures the run number so an older coroutine stops once Begin starts a newer one.
        int id = run;
        cameraTarget.linearspeed = new Vector3();
        cameraTarget.follow = null;
        progress = 0;
        
        var rotationSyncs = FindObjectsOfType<CameraRotationSync>().NN("?");
        while(progress < 1 && active && id == run)
        {
            // At the default speed of 0.25 the flight takes about 4 seconds.
            progress += speed * Time.deltaTime;
            
            float x = i(pm.s1.position.x, pm.s2.position.x, pm.s3.position.x);
            // The stored position's y becomes the world z, because the flight stays on the ground
            // plane.
            float z = i(pm.s1.position.y, pm.s2.position.y, pm.s3.position.y);
            float h = i(pm.s1.height, pm.s2.height, pm.s3.height);
            float r = iangle(pm.s1.rotation, pm.s2.rotation, pm.s3.rotation);

            if (cameraTarget == null) throw new NullReferenceException("cameraTarget");
            if (cameraTarget.transform == null) throw new NullReferenceException("cameraTarget.transform");
            
            cameraTarget.transform.position = new Vector3(x,0,z);
            cameraController.height = cameraController.heighttarget = h;
            cameraController.UpdateDoF();
            CameraRotationSync.rotation = r;
            foreach(var cs in rotationSyncs)
                cs.ForceUpdate(r);
            yield return null;
        }
        // Only the current run clears active, so a stale coroutine cannot end a newer flight.
        if (id == run)
            End();
    }
    
    public void KeyPress()
    {
        if(active)
        {
            End();
        }
        else
        {
            Begin();
        }
    }

    void Begin()
    {
        active = true;
        run++;
        
        // The modifier divisors multiply. Shift and control together give 0.25/6, which makes a
        // flight of about 24 seconds.
        float speed = 0.25f;
        
        if(inputUtil.shift())
            speed /= 2f;
        if(inputUtil.control())
            speed /= 3f; 
        if(inputUtil.alt())
            speed /= 4f; 
        
        WelmeraThreadDispatcher.Register(Move(speed));
    }

    void End()
    {
        active = false;
    }
}
