// Stand-in for UnityEngine's immediate-mode GUI (GUI, GUIStyle, GUIStyleState, Event, EventType, ScaleMode) and Gizmos:
// styles and GUI state are kept; drawing calls do nothing. Event.current is null, as outside OnGUI.
namespace UnityEngine
{
    public enum ScaleMode
    {
        StretchToFill = 0,
        ScaleToFit = 2,
    }

    public enum EventType
    {
        MouseDown = 0,
        Repaint = 7,
    }

    public sealed class Event
    {
        public static Event current { get; internal set; }

        public EventType type { get; set; }
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { }

        /// <summary>
        /// Copies only the name, font size and normal state, which are all this stub keeps; the
        /// copy gets its own state object, as Unity's copy does.
        /// </summary>
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name;
            fontSize = other.fontSize;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
        }

        public string name { get; set; } = "";
        public int fontSize { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public static class GUI
    {
        public static int depth { get; set; }
        public static Color color { get; set; } = Color.white;

        public static void Label(Rect position, string text, GUIStyle style) { }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect,
            Color color, float borderWidth, float borderRadius) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawSphere(Vector3 center, float radius) { }

        public static void DrawGUITexture(Rect screenRect, Texture texture) { }
    }
}
