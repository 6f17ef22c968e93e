// Stand-in for UnityEngine.Assertions: src only names the namespace and aliases its Assert class.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
