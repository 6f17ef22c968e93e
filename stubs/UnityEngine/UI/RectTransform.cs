// Stand-in for UnityEngine.RectTransform: a Transform with anchors, pivot and size. The rect comes
// from the size (the anchors' share of the parent's rect plus sizeDelta; a root canvas spans the
// screen), and anchoredPosition is the pivot's offset from the anchors' reference point, kept in
// step with localPosition. Changing anchors or pivot keeps anchoredPosition, as in Unity. Nothing is
// laid out: a parent's resize does not move its children.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        [SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);

        public Vector2 anchorMin
        {
            get => m_AnchorMin;
            set { var position = anchoredPosition; m_AnchorMin = value; anchoredPosition = position; }
        }

        public Vector2 anchorMax
        {
            get => m_AnchorMax;
            set { var position = anchoredPosition; m_AnchorMax = value; anchoredPosition = position; }
        }

        public Vector2 pivot
        {
            get => m_Pivot;
            set { var position = anchoredPosition; m_Pivot = value; anchoredPosition = position; }
        }

        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            set => m_SizeDelta = value;
        }

        public Vector2 anchoredPosition
        {
            get
            {
                var local = localPosition;
                var reference = AnchorReference();
                return new Vector2(local.x - reference.x, local.y - reference.y);
            }
            set
            {
                var reference = AnchorReference();
                localPosition = new Vector3(reference.x + value.x, reference.y + value.y, localPosition.z);
            }
        }

        public Vector3 anchoredPosition3D
        {
            get
            {
                var position = anchoredPosition;
                return new Vector3(position.x, position.y, localPosition.z);
            }
            set
            {
                var reference = AnchorReference();
                localPosition = new Vector3(reference.x + value.x, reference.y + value.y, value.z);
            }
        }

        // In local space, with the pivot at the origin.
        public Rect rect
        {
            get
            {
                var size = Size();
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        private Vector2 Size()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas != null && canvas.renderMode != RenderMode.WorldSpace && canvas.isRootCanvas)
                return new Vector2(Screen.width / canvas.scaleFactor, Screen.height / canvas.scaleFactor);
            if (!(parent is RectTransform parentRect)) return m_SizeDelta;
            var parentSize = parentRect.rect.size;
            return new Vector2(m_SizeDelta.x + parentSize.x * (m_AnchorMax.x - m_AnchorMin.x),
                m_SizeDelta.y + parentSize.y * (m_AnchorMax.y - m_AnchorMin.y));
        }

        // The point in the parent's rect between the anchors, placed by the pivot.
        private Vector2 AnchorReference()
        {
            if (!(parent is RectTransform parentRect)) return Vector2.zero;
            var area = parentRect.rect;
            return new Vector2(area.x + area.width * Mathf.Lerp(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x),
                area.y + area.height * Mathf.Lerp(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
        }
    }
}
