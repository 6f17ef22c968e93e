// Stand-in for UnityEngine.EventSystems.UIBehaviour: the base of the UI components.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        // True while the component is enabled and its GameObject is active in the hierarchy.
        public virtual bool IsActive() => isActiveAndEnabled;
    }
}
