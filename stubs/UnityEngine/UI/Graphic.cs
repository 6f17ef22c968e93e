// Stand-in for UnityEngine.UI.Graphic, MaskableGraphic, Image, RawImage and Text: they keep their
// colour, texture and text; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        protected virtual void Awake() => UIUtility.RequireRectTransform(gameObject);

        public virtual Color color
        {
            get => m_Color;
            // Only stores the colour; Unity's setter also marks the graphic's vertices dirty for
            // redraw.
            set => m_Color = value;
        }

        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture
        {
            get => m_Texture;
            set => m_Texture = value;
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }
    }
}
