/// <summary>
/// Behaviorless marker; modal panels toggle every GameObject carrying it as the dark background.
/// </summary>
public class ModalPanelBackgroundMarker : UnityEngine.MonoBehaviour
{

}
