using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// Manages all hotkeys that are not modal
/// </summary>
[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, false, null, null, Bind.SceneAll, false)]
public class GeneralHotkeyManager : MonoBehaviour
{
    [Inject] [NotNull] private InputUtil inputUtil;

    private void Update()
    {
        // GetKeyDown is true only on the frame Enter is pressed, so holding it toggles once.
        if (inputUtil.alt() && Input.GetKeyDown(KeyCode.Return))
        {
            // Toggle Alt + Enter for fullscreen.
            Screen.fullScreen = !Screen.fullScreen;
        }
    }
}
