/*
 * Base for modal panels; the static currentPanel tracks which one is open. ActivatePanel toggles
 * the panel. Opening first closes the current panel through DeactivateAll, which calls
 * ActivatePanel on it and so toggles it off. It then shows this panel, rebuilds it through
 * UpdateUI, shows the dark background markers, locks keys if required and records the panel as
 * current. Closing reverses these steps. After each toggle, the button named by ButtonID is
 * highlighted to match the panel's new active state.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public abstract class ModalPanel : MonoBehaviour
{
    /// <summary>
    /// Shared by all subclasses, so opening any panel closes the one open before it.
    /// </summary>
    public static ModalPanel currentPanel = null;
    /// <summary>
    /// Null means no toolbar button is highlighted for this panel.
    /// </summary>
    [CanBeNull] public abstract string ButtonID { get; }

    public virtual bool DeactivateKeys => true;
    public virtual bool DarkBackground => true;

    [Inject]
    [NotNull]
    private WelmeraButtonLockerHighlighter highlighter;

    [Inject]
    [NotNull]
    protected UIRepo uiRepo;

    [Inject]
    [NotNull]
    protected Localization localization;


    [InjectOptional]
    [CanBeNull]
    protected InputManager inputManager;

    [InjectOptional]
    [CanBeNull]
    protected KeyLockManager lockManager;

    public virtual void UpdateUI()
    {
        //hook
    }

    public void ActivatePanel()
    {
        if (this == null) throw new System.NullReferenceException("this");
        if (gameObject == null)
        {
            return;
        }

        if (gameObject.activeSelf)
        {
            MakeInactive();
        }
        else
        {
            MakeActive();
        }
        UpdateButtonHighlight();
    }

    protected virtual void MakeActive()
    {
        if (inputManager != null)
        {
            // Cancels any running input action before the panel takes over.
            inputManager.DeactivateCurrentAction();
        }

        DeactivateAll();

        if (this == null) throw new System.NullReferenceException("this");
        if (gameObject != null)
        {
            gameObject.SetActive(true);
        }

        UpdateUI();
        SetBackgroundPanelActive(true);
        if (lockManager != null && DeactivateKeys)
        {
            lockManager.SetKeysLocked(true);
        }
        // Set last, after the previous panel was closed and this one shown.
        currentPanel = this;
    }
    void MakeInactive()
    {

        if (this == null) throw new System.NullReferenceException("this");
        gameObject.SetActive(false);
        SetBackgroundPanelActive(false);
        // Cleared unconditionally, whichever panel was recorded.
        currentPanel = null;
        if (lockManager != null && DeactivateKeys)
        {
            lockManager.SetKeysLocked(false);
        }
    }

    void SetBackgroundPanelActive(bool active)
    {
        if (DarkBackground)
        {
            // FindObjectsOfTypeAll also returns inactive objects, so hidden backgrounds can be
            // found and shown again.
            var background_panels = Resources.FindObjectsOfTypeAll<ModalPanelBackgroundMarker>().NN("?");
            foreach (var bg in background_panels)
            {
                if (bg == null) throw new System.NullReferenceException(nameof(bg));
                bg.gameObject.SetActive(active);
            }
        }
    }

    void UpdateButtonHighlight()
    {
        var identifier = ButtonID;
        if (identifier != null)
        {
            if (this == null) throw new System.NullReferenceException("this");
            if (gameObject == null) throw new System.NullReferenceException(nameof(gameObject));
            // Passes the state after the toggle: highlighted when the panel is now open.
            highlighter.SetButtonHighlighted(identifier, gameObject.activeSelf);
        }
    }

    public static void DeactivateAll()
    {
        if (currentPanel != null)
        {
            // Calling ActivatePanel on an open panel toggles it closed.
            currentPanel.ActivatePanel();
        }
    }

    public void Deactivate()
    {
        // Closes whichever panel is current, not necessarily this one.
        DeactivateAll();
    }
}
