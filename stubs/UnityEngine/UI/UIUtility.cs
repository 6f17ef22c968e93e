// Part of the UI stand-in: what Unity's [RequireComponent(typeof(RectTransform))] on the UI
// components does, a RectTransform in place of the plain Transform when one is added.
namespace UnityEngine.UI
{
    internal static class UIUtility
    {
        internal static void RequireRectTransform(GameObject gameObject)
        {
            // Unity adds the RectTransform as soon as the component is added; here it waits for
            // the component's Awake.
            if (!(gameObject.transform is RectTransform)) gameObject.AddComponent<RectTransform>();
        }
    }
}
