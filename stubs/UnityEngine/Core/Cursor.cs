// Stand-in for UnityEngine.Cursor: the cursor texture is kept; nothing is shown.
namespace UnityEngine
{
    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        internal static Texture2D s_Texture;

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            s_Texture = texture;
        }
    }
}
