// Stand-in for Cinemachine's virtual cameras (CinemachineVirtualCamera, CinemachineMixingCamera), the orbital
// transposer pipeline component with its AxisState (turned each frame by its input axis), and the brain
// (CinemachineBrain) on the engine camera. A virtual camera's state is its Follow target's position plus the
// transposer's offset turned by its heading, looking at its LookAt target; a mixing camera's state blends its child
// cameras' states by their weights. After the frame's Update the brain puts its camera where the live camera (the
// first active one that is no other camera's child) is. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    /// <summary>An input-driven axis: its value, the input axis that moves it and its maximum speed.</summary>
    [Serializable]
    public struct AxisState
    {
        public float Value;
        public float m_MaxSpeed;
        public string m_InputAxisName;
        public float m_InputAxisValue;

        /// <summary>Drops any pending input.</summary>
        public void Reset()
        {
            m_InputAxisValue = 0f;
        }

        /// <summary>Takes the input axis's value (else keeps the value set) and turns Value by it, at up to m_MaxSpeed
        /// degrees a second.</summary>
        public void Update(float deltaTime)
        {
            if (!string.IsNullOrEmpty(m_InputAxisName))
                m_InputAxisValue = Input.GetAxis(m_InputAxisName);
            Value += m_InputAxisValue * m_MaxSpeed * deltaTime;
        }
    }

    /// <summary>A stage of a virtual camera's pipeline; it lives on the virtual camera's GameObject or below it.</summary>
    public abstract class CinemachineComponentBase : MonoBehaviour
    {
    }

    public class CinemachineOrbitalTransposer : CinemachineComponentBase
    {
        public Vector3 m_FollowOffset = new Vector3(0f, 0f, -10f);
        public AxisState m_XAxis = new AxisState { m_MaxSpeed = 300f, m_InputAxisName = "Mouse X" };

        // Each frame, before the brain places its camera; in real time, so that the view also turns while paused.
        void Update() => m_XAxis.Update(Time.unscaledDeltaTime);
    }

    /// <summary>A camera that the brain can put its engine camera at: the active ones are listed.</summary>
    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        internal static readonly List<CinemachineVirtualCameraBase> s_Active = new List<CinemachineVirtualCameraBase>();

        void OnEnable() => s_Active.Add(this);

        void OnDisable() => s_Active.Remove(this);

        /// <summary>Where this camera would put the engine camera.</summary>
        internal abstract void GetState(out Vector3 position, out Quaternion rotation);
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public Transform m_Follow;
        public Transform m_LookAt;

        public Transform Follow
        {
            get => m_Follow;
            set => m_Follow = value;
        }

        public Transform LookAt
        {
            get => m_LookAt;
            set => m_LookAt = value;
        }

        /// <summary>The pipeline component of type T on this camera's GameObject or its children, or null.</summary>
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponentInChildren<T>();

        internal override void GetState(out Vector3 position, out Quaternion rotation)
        {
            position = transform.position;
            rotation = transform.rotation;
            if (m_Follow != null)
            {
                var transposer = GetCinemachineComponent<CinemachineOrbitalTransposer>();
                position = m_Follow.position;
                if (transposer != null)
                    position += Quaternion.Euler(0f, transposer.m_XAxis.Value, 0f) * transposer.m_FollowOffset;
            }
            if (m_LookAt != null)
                rotation = Quaternion.LookRotation(m_LookAt.position - position);
        }
    }

    /// <summary>Blends up to four child cameras by weight.</summary>
    public class CinemachineMixingCamera : CinemachineVirtualCameraBase
    {
        public float m_Weight0 = 0.5f;
        public float m_Weight1 = 0.5f;
        public float m_Weight2 = 0.5f;
        public float m_Weight3 = 0.5f;

        // The weighted mean of the active child cameras' states, the n-th child camera by m_Weight<n>.
        internal override void GetState(out Vector3 position, out Quaternion rotation)
        {
            position = transform.position;
            rotation = transform.rotation;
            float[] weights = { m_Weight0, m_Weight1, m_Weight2, m_Weight3 };
            Vector3 sum = Vector3.zero;
            float total = 0f;
            int n = 0;
            foreach (Transform child in transform)
            {
                var camera = child.GetComponent<CinemachineVirtualCameraBase>();
                if (camera == null || !camera.isActiveAndEnabled || n >= weights.Length) continue;
                float weight = weights[n++];
                if (weight <= 0f) continue;
                camera.GetState(out Vector3 p, out Quaternion r);
                total += weight;
                sum += p * weight;
                rotation = total == weight ? r : Quaternion.Slerp(rotation, r, weight / total);
            }
            if (total > 0f)
                position = sum / total;
        }
    }

    /// <summary>On the engine camera: after the frame's Update it puts the camera where the live camera is.</summary>
    public class CinemachineBrain : MonoBehaviour
    {
        void LateUpdate()
        {
            foreach (CinemachineVirtualCameraBase camera in CinemachineVirtualCameraBase.s_Active)
            {
                Transform parent = camera.transform.parent;
                if (parent != null && parent.GetComponent<CinemachineVirtualCameraBase>() != null) continue;
                camera.GetState(out Vector3 position, out Quaternion rotation);
                transform.position = position;
                transform.rotation = rotation;
                return;
            }
        }
    }
}

namespace Cinemachine.Utility
{
    /// <summary>Holds Cinemachine's vector helpers; the game imports the namespace but calls none of them.</summary>
    public static class UnityVectorExtensions
    {
    }
}
