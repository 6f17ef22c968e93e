// Stand-in for UnityEngine.Canvas, RenderMode and CanvasGroup, and UnityEngine.UI.CanvasScaler and
// GraphicRaycaster: they keep their settings; a CanvasScaler sets its canvas's scaleFactor each frame
// from the screen size; a CanvasGroup's blocksRaycasts and interactable are honoured by UIHost and
// Selectable. Nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>
    /// Unity's RenderMode also has ScreenSpaceCamera, with value 1 between these two; this stub has
    /// no such value, so no canvas here can render through a camera.
    /// </summary>
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        WorldSpace = 2,
    }

    public sealed class Canvas : Behaviour
    {
        [SerializeField] private RenderMode m_RenderMode;
        [SerializeField] private float m_ScaleFactor = 1f;

        private void Awake() => UI.UIUtility.RequireRectTransform(gameObject);

        public RenderMode renderMode
        {
            get => m_RenderMode;
            set => m_RenderMode = value;
        }

        public float scaleFactor
        {
            get => m_ScaleFactor;
            set => m_ScaleFactor = value > 0f ? value : m_ScaleFactor;
        }

        // True when no parent holds a Canvas.
        public bool isRootCanvas
        {
            get
            {
                for (var t = transform.parent; t != null; t = t.parent)
                    if (t.GetComponent<Canvas>() != null) return false;
                return true;
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;
        [SerializeField] private bool m_IgnoreParentGroups;

        public float alpha
        {
            get => m_Alpha;
            set => m_Alpha = Mathf.Clamp01(value);
        }

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        public bool blocksRaycasts
        {
            get => m_BlocksRaycasts;
            set => m_BlocksRaycasts = value;
        }

        public bool ignoreParentGroups
        {
            get => m_IgnoreParentGroups;
            set => m_IgnoreParentGroups = value;
        }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        /// <summary>
        /// Unity's ScaleMode also has ConstantPhysicalSize; this stub offers only these two modes,
        /// and its ScaleWithScreenSize has no screen match mode beyond blending width and height.
        /// </summary>
        public enum ScaleMode
        {
            ConstantPixelSize = 0,
            ScaleWithScreenSize = 1,
        }

        [SerializeField] private ScaleMode m_UiScaleMode;
        [SerializeField] private float m_ScaleFactor = 1f;
        [SerializeField] private Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] private float m_MatchWidthOrHeight;

        public ScaleMode uiScaleMode
        {
            get => m_UiScaleMode;
            set => m_UiScaleMode = value;
        }

        public Vector2 referenceResolution
        {
            get => m_ReferenceResolution;
            set => m_ReferenceResolution = value;
        }

        protected virtual void Update()
        {
            var canvas = GetComponent<Canvas>();
            // A world-space canvas is left untouched here, whereas Unity's CanvasScaler sets its
            // scaleFactor from dynamicPixelsPerUnit.
            if (canvas == null || !canvas.isRootCanvas || canvas.renderMode == RenderMode.WorldSpace) return;
            canvas.scaleFactor = m_UiScaleMode == ScaleMode.ScaleWithScreenSize ? ScreenSizeFactor() : m_ScaleFactor;
        }

        // Blends (in log space) the width ratio and the height ratio of the screen to the reference.
        private float ScreenSizeFactor()
        {
            if (m_ReferenceResolution.x <= 0f || m_ReferenceResolution.y <= 0f) return 1f;
            var logWidth = Mathf.Log(Screen.width / m_ReferenceResolution.x, 2f);
            var logHeight = Mathf.Log(Screen.height / m_ReferenceResolution.y, 2f);
            return Mathf.Pow(2f, Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight));
        }
    }

    /// <summary>
    /// Empty in this stub: unlike Unity's GraphicRaycaster, it finds no Graphics under a pointer
    /// and sends no raycast results.
    /// </summary>
    public class GraphicRaycaster : UIBehaviour
    {
    }
}
