// Stand-in for UnityEngine.Experimental.Rendering: src only names the namespace; GraphicsFormat is its texture format enum.
namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0,
    }
}
