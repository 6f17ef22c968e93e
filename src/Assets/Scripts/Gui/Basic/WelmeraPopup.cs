/*
 * Popup that destroys its GameObject on a left click not over any UI element, or when the Cancel
 * button is pressed. The event system is captured in Start.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;

/**
 * Ein Popup, das beim Anklicken von woanders wieder verschwindet (KeyDown).
 */
public class WelmeraPopup : MonoBehaviour
{
    [NotNull]
    private EventSystem eventSystem;

    void Start()
    {
        eventSystem = ExtGameObjectComponents.NN(EventSystem.current, "eventSystem");
    }

    public void Close()
    {
        Destroy(gameObject);
    }

    public void Update()
    {
        // IsPointerOverGameObject is true over any UI element, so clicking other UI does not close
        // the popup.
        if (Input.GetMouseButtonDown(0) && !eventSystem.IsPointerOverGameObject())
        {
            Close();
        }
        if (Input.GetButtonDown("Cancel"))
        {
            Close();
        }
    }
}
