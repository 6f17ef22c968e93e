// Stand-in for UnityEngine.Cursor: there is no cursor to show here, so setting its texture changes nothing.
namespace UnityEngine
{
    public enum CursorMode { Auto }

    public static class Cursor
    {
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
        }
    }
}
