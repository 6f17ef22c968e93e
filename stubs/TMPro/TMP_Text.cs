// Stand-in for TextMesh Pro's TMP_Text and TextMeshProUGUI: they keep their text and settings and
// draw nothing. preferredHeight is estimated: rich-text tags are left out, a
// character is half the font size wide, a line 1.2 font sizes high, and with word wrapping a line
// breaks at the width of the rect (less the margins).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private const float CharacterWidth = 0.5f;
        private const float LineHeight = 1.2f;

        [SerializeField] private string m_text = "";
        [SerializeField] private float m_fontSize = 36f;
        [SerializeField] private Vector4 m_margin;
        [SerializeField] private bool m_enableWordWrapping = true;
        [SerializeField] private float m_paragraphSpacing;
        [SerializeField] private bool m_autoSizeTextContainer;
        [SerializeField] private TMP_SpriteAsset m_spriteAsset;

        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? "";
        }

        // The alpha of the colour.
        public float alpha
        {
            get => color.a;
            set
            {
                var c = color;
                c.a = value;
                color = c;
            }
        }

        // Left, top, right, bottom.
        public virtual Vector4 margin
        {
            get => m_margin;
            set => m_margin = value;
        }

        public bool enableWordWrapping
        {
            get => m_enableWordWrapping;
            set => m_enableWordWrapping = value;
        }

        public float paragraphSpacing
        {
            get => m_paragraphSpacing;
            set => m_paragraphSpacing = value;
        }

        public virtual bool autoSizeTextContainer
        {
            get => m_autoSizeTextContainer;
            set => m_autoSizeTextContainer = value;
        }

        public TMP_SpriteAsset spriteAsset
        {
            get => m_spriteAsset;
            set => m_spriteAsset = value;
        }

        public float preferredHeight
        {
            get
            {
                var lines = 0;
                var paragraphs = 0;
                var perLine = CharactersPerLine();
                foreach (var line in VisibleLines())
                {
                    paragraphs++;
                    lines += perLine > 0 && line > perLine ? (line + perLine - 1) / perLine : 1;
                }
                return lines * m_fontSize * LineHeight + Mathf.Max(0, paragraphs - 1) * m_paragraphSpacing
                    + m_margin.y + m_margin.w;
            }
        }

        // How many characters fit on a line when wrapping, or 0 when a line never breaks.
        private int CharactersPerLine()
        {
            var rectTransform = this.rectTransform;
            if (!m_enableWordWrapping || rectTransform == null || m_fontSize <= 0f) return 0;
            var width = rectTransform.rect.width - m_margin.x - m_margin.z;
            return width > 0f ? Mathf.Max(1, (int)(width / (m_fontSize * CharacterWidth))) : 0;
        }

        // The visible length of each line of the text, rich-text tags left out.
        private System.Collections.Generic.IEnumerable<int> VisibleLines()
        {
            var length = 0;
            var inTag = false;
            foreach (var c in m_text)
            {
                if (c == '\n')
                {
                    yield return length;
                    length = 0;
                    inTag = false;
                }
                else if (c == '<') inTag = true;
                else if (c == '>' && inTag) inTag = false;
                else if (!inTag) length++;
            }
            yield return length;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
