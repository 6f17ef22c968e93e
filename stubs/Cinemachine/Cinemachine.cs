// Stand-in for Cinemachine's virtual cameras (CinemachineVirtualCamera, CinemachineMixingCamera), the orbital
// transposer pipeline component and its AxisState. They keep their settings, targets and weights; nothing is drawn
// and the engine camera is not moved by them.
using System;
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
    }

    /// <summary>A stage of a virtual camera's pipeline; it lives on the virtual camera's GameObject or below it.</summary>
    public abstract class CinemachineComponentBase : MonoBehaviour
    {
    }

    public class CinemachineOrbitalTransposer : CinemachineComponentBase
    {
        public Vector3 m_FollowOffset = new Vector3(0f, 0f, -10f);
        public AxisState m_XAxis = new AxisState { m_MaxSpeed = 300f, m_InputAxisName = "Mouse X" };
    }

    public class CinemachineVirtualCamera : MonoBehaviour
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
    }

    /// <summary>Blends up to four child cameras by weight.</summary>
    public class CinemachineMixingCamera : MonoBehaviour
    {
        public float m_Weight0 = 0.5f;
        public float m_Weight1 = 0.5f;
        public float m_Weight2 = 0.5f;
        public float m_Weight3 = 0.5f;
    }
}

namespace Cinemachine.Utility
{
    /// <summary>Holds Cinemachine's vector helpers; the game imports the namespace but calls none of them.</summary>
    public static class UnityVectorExtensions
    {
    }
}
