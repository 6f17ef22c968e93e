// Stand-in for UnityEngine.Camera, Screen and ScreenCapture: real projection maths (perspective or orthographic,
// world, viewport and screen conversions, rays) on a fixed 1920x1080 screen. Nothing is drawn; the render pass
// only sends OnPreRender/OnPostRender to the enabled cameras' scripts.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace UnityEngine
{
    public enum RenderingPath
    {
        UsePlayerSettings = -1,
        VertexLit = 0,
        Forward = 1,
    }

    public static class Screen
    {
        private static int s_Width = 1920, s_Height = 1080;

        public static int width => s_Width;
        public static int height => s_Height;
        public static bool fullScreen { get; set; } = true;
    }

    public static class ScreenCapture
    {
        // Nothing is drawn, so the screenshot is a blank (black) image of the screen's size, written as PNG.
        public static void CaptureScreenshot(string filename)
        {
            var pixels = new Color32[Screen.width * Screen.height];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color32(0, 0, 0, 255);
            System.IO.File.WriteAllBytes(filename, PngCodec.Encode(Screen.width, Screen.height, pixels));
        }
    }

    public class Camera : Behaviour
    {
        // Enabled cameras on active GameObjects, in the order they were enabled.
        private static readonly List<Camera> s_Active = new List<Camera>();
        private static readonly List<Camera> s_RenderList = new List<Camera>();
        private static readonly Dictionary<Type, Action<Component>[]> s_RenderMessages = new Dictionary<Type, Action<Component>[]>();
        private static Camera s_Rendering;

        private float m_Aspect = -1f;

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float depth { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public RenderTexture targetTexture { get; set; }

        // The first enabled camera tagged MainCamera, else the first enabled camera.
        public static Camera main
        {
            get
            {
                foreach (Camera c in s_Active)
                    if (c.CompareTag("MainCamera")) return c;
                return s_Active.Count > 0 ? s_Active[0] : null;
            }
        }

        // The camera being rendered; between render passes, the main camera.
        public static Camera current => s_Rendering != null ? s_Rendering : main;

        private void OnEnable() => s_Active.Add(this);
        private void OnDisable() => s_Active.Remove(this);

        public float aspect
        {
            get => m_Aspect > 0f ? m_Aspect : (float)pixelWidth / pixelHeight;
            set => m_Aspect = value;
        }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        private Vector3 Position => transform != null ? transform.position : Vector3.zero;
        private Quaternion Rotation => transform != null ? transform.rotation : Quaternion.identity;

        // x and y in pixels from the bottom left, z the distance in front of the camera along its forward axis.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(Rotation) * (position - Position);
            float depthAhead = local.z;
            float nx, ny;
            if (orthographic)
            {
                nx = local.x / (orthographicSize * aspect);
                ny = local.y / orthographicSize;
            }
            else
            {
                float tan = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
                // A point exactly on the camera plane has no projection; Unity gives a huge value there too.
                float z = Math.Abs(depthAhead) < 1e-7f ? 1e-7f : depthAhead;
                nx = local.x / (z * tan * aspect);
                ny = local.y / (z * tan);
            }
            return new Vector3((nx + 1f) * 0.5f, (ny + 1f) * 0.5f, depthAhead);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f, z = position.z;
            Vector3 local;
            if (orthographic)
            {
                local = new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, z);
            }
            else
            {
                float tan = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
                local = new Vector3(nx * z * tan * aspect, ny * z * tan, z);
            }
            return Position + Rotation * local;
        }

        public Ray ScreenPointToRay(Vector3 position) =>
            ViewportPointToRay(new Vector3(position.x / pixelWidth, position.y / pixelHeight, 0f));

        // The ray starts on the near plane and runs away from the camera through the point.
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 direction = orthographic ? Rotation * Vector3.forward : origin - Position;
            return new Ray(origin, direction);
        }

        public void RenderDontRestore() { }

        // One render pass: each enabled camera, by depth, sends OnPreRender and OnPostRender to the enabled
        // scripts on its GameObject. The frame loop calls this after LateUpdate.
        internal static void RenderAll()
        {
            s_RenderList.Clear();
            s_RenderList.AddRange(s_Active);
            s_RenderList.Sort((a, b) => a.depth.CompareTo(b.depth));
            foreach (Camera cam in s_RenderList)
            {
                if (cam.m_Destroyed || !cam.isActiveAndEnabled) continue;
                s_Rendering = cam;
                try
                {
                    SendRenderMessage(cam, 0);
                    SendRenderMessage(cam, 1);
                }
                finally
                {
                    s_Rendering = null;
                }
            }
            s_RenderList.Clear();
        }

        private static void SendRenderMessage(Camera cam, int kind)
        {
            GameObject go = cam.gameObject;
            if (go == null) return;
            foreach (Component c in go.GetComponents<Component>())
            {
                if (!(c is Behaviour b) || !b.isActiveAndEnabled) continue;
                Action<Component> message = RenderMessages(c.GetType())[kind];
                if (message != null && cam.isActiveAndEnabled) EngineLoop.Call(message, c);
            }
        }

        private static Action<Component>[] RenderMessages(Type type)
        {
            if (!s_RenderMessages.TryGetValue(type, out Action<Component>[] messages))
            {
                messages = new[] { FindMessage(type, "OnPreRender"), FindMessage(type, "OnPostRender") };
                s_RenderMessages.Add(type, messages);
            }
            return messages;
        }

        private static Action<Component> FindMessage(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
            {
                MethodInfo method = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                if (method == null || method.IsGenericMethodDefinition) continue;
                ParameterExpression p = Expression.Parameter(typeof(Component), "c");
                Expression call = Expression.Call(Expression.Convert(p, t), method);
                return Expression.Lambda<Action<Component>>(Expression.Block(typeof(void), call), p).Compile();
            }
            return null;
        }
    }
}
