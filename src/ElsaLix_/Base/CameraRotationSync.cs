/*
 * Keeps several Cinemachine orbital cameras at the same horizontal angle. Each instance registers
 * in the static list and runs a per-frame coroutine. The master turns its axis while the middle
 * mouse button is dragged, if the RightDrag setting is on, and publishes the value through the
 * static rotation; the other cameras copy that value. Unscaled time keeps the turning working
 * while game time is paused.
 */
using JetBrains.Annotations;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using Zenject;

public class CameraRotationSync : MonoBehaviour
{
    public CinemachineOrbitalTransposer cam;
    public bool master;
    [Inject, NotNull]
    private PlayerSettings settings;

    [NotNull]
    public static List<CameraRotationSync> instances = new List<CameraRotationSync>();
    public static float rotation;
    /// <summary>
    /// Static and set by every Start, so it holds the starting angle of the last camera that
    /// started.
    /// </summary>
    public static float startrot;
    private float dampenedXAxis;
    public bool HasRotated => cam != null && Mathf.Abs(cam.m_XAxis.Value - startrot) > 0.1f;
    void Start()
    {
        cam = GetComponent<CinemachineVirtualCamera>()?.GetCinemachineComponent<CinemachineOrbitalTransposer>();
        if (cam == null)
            throw new System.NullReferenceException(nameof(cam));
        startrot = cam.m_XAxis.Value;

        instances.Add(this);
        StartCoroutine(UpdateIndependentOfTime());
    }

    public void ForceUpdate(float rot)
    {
        if (cam != null)
            cam.m_XAxis.Value = rot;
    }

    private IEnumerator UpdateIndependentOfTime()
    {
        // The loop ends once Unity destroys the component, because the destroyed object then
        // compares equal to null.
        while (this != null)
        {
            if (cam == null)
                yield break;

            if (master)
            {
                if (settings != null && settings.RightDrag && Input.GetMouseButton(2))
                {
                    var xAxis = Input.GetAxis("Mouse X");
                    // Smooths the mouse input at 0.3 per frame: with steady input 1 the value goes
                    // 0, 0.3, 0.51.
                    dampenedXAxis = Mathf.Lerp(dampenedXAxis, xAxis, 0.3f);
                    cam.m_XAxis.Value += dampenedXAxis * Time.unscaledDeltaTime * 100;
                }
                else
                {
                    dampenedXAxis = 0;
                }                

                rotation = cam.m_XAxis.Value;
            }
            else
            {
                cam.m_XAxis.Value = rotation;
            }

            yield return null;
        }
    }
}
