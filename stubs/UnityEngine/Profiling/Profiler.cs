// Stand-in for UnityEngine.Profiling: src only names the namespace; nothing is measured.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
    }
}
