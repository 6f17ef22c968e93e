// Stand-in for UnityEngine.Experimental.Rendering: src only names the namespace; GraphicsFormat is its texture format enum.
namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0,
        R8G8B8A8_UNorm = 8
    }
}
