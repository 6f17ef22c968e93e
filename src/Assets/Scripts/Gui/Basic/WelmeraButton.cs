/*
 * Custom UI button that tints its images and child text from state flags and fires its actions on
 * pointer down. Awake finds which images to tint. GetColor picks one color by priority: warning,
 * then disabled, hovering, highlighted, active, and finally normal. Every setter and pointer
 * handler calls UpdateColor to reapply it. A click plays a sound, invokes onClicked and can also
 * send an input broadcast. Injection is deferred to the first click.
 */
using System;
using JetBrains.Annotations;
using Signal;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

public class WelmeraButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    public bool highlighted;
    public bool colorRawImage = true;
    public bool warning;
    public bool active = true;
    /// <summary>
    /// This field hides the inherited Behaviour.enabled, so it only drives the button's state and
    /// colors, not whether Unity runs the component.
    /// </summary>
    public bool enabled = true;


    private bool hovering;

    [NotNull]
    private CanvasGroup canvasGroup;

    private Image image;
    private Image selecthighlightimage;
    private RawImage rawimage;

    public Color activeColor;

    /// <summary>
    /// Only gates the hover tint; clicks work without it.
    /// </summary>
    public bool hasAction = false;

    /// <summary>
    /// Optional. Send an input broadcast with the text ...
    /// </summary>
    [CanBeNull]
    public string BroadcastMessageOnClick = null;

    [NotNull]
    public UnityEvent onClicked = new UnityEvent();

    [CanBeNull] public string Identifier;


    /**Sound to be played on button press*/
    [Inject]
    [NotNull]
    private SoundEvent soundEvent;

    [Inject]
    [NotNull]
    private InputBroadcast inputBroadcast;

    private bool injected = false;
    /// <summary>
    /// Injects at most once, on the first enabled click, before the injected fields are used.
    /// </summary>
    private void RequireInjection()
    {
        if (!injected)
        {
            injected = true;
            this.Inject();
        }
    }


    void Awake()
    {
        canvasGroup = gameObject.AddSingleComponent<CanvasGroup>();
        if (canvasGroup == null) throw new System.NullReferenceException(nameof(canvasGroup));
        canvasGroup.alpha = 1;
        if (this == null) throw new System.NullReferenceException("this");
        if (transform == null || transform.Equals(null)) throw new System.NullReferenceException(nameof(gameObject.transform));

        var icon = transform.Find("Icon");


        if (icon != null)
        {
            image = icon.GetComponent<Image>();
        }

        var hlt = transform.Find("Highlight");

        // The image to tint is chosen in order: this object's own Image, then a child named
        // Highlight, then any Image in the children.
        if (GetComponent<Image>() != null)
        {
            selecthighlightimage = GetComponent<Image>();
        }
        else if (hlt != null)
        {
            selecthighlightimage = hlt.GetComponent<Image>();
        }
        else if (GetComponentInChildren<Image>() != null)
        {
            selecthighlightimage = GetComponentInChildren<Image>();
        }


        rawimage = GetComponentInChildren<RawImage>();

        UpdateColor();
    }

    void Start()
    {
        // Overwrites any inspector value at startup, so activeColor only differs from
        // COLORSELECTED if it is changed later.
        activeColor = UIRepo.COLORSELECTED;
        SetButtonEnabled(enabled);
    }


    /// <summary>
    /// The first matching flag wins. A disabled button with a warning shows the warning color, and
    /// a highlighted button being hovered shows the hover color.
    /// </summary>
    Color GetColor(bool forImage)
    {
        if (warning)
        {
            return UIRepo.COLORWARNING;
        }
        else if (!enabled)
        {
            return UIRepo.COLORIMPOSSIBLE;
        }
        else if (hovering)
        {
            return UIRepo.COLORHOVERING;
        }
        else if (highlighted)
        {
            return UIRepo.COLORHIGHLIGHTED;
        }
        else if (active)
        {
            // Only the active case differs between images and text: images use activeColor, text
            // always uses COLORSELECTED.
            if (forImage)
            {
                return activeColor;
            }
            return UIRepo.COLORSELECTED;
        }
        else
        {
            return UIRepo.COLORNORMAL;
        }
    }
    void UpdateColor()
    {
        if (rawimage != null && colorRawImage)
        {
            Color c = GetColor(true);
            rawimage.color = c;
        }

        if (image != null)
        {
            Color c = GetColor(true);
            image.color = c;
        }

        if (selecthighlightimage != null)
        {
            Color c = GetColor(true);
            selecthighlightimage.color = c;
        }

        // The text is looked up on every update, so a label added later is tinted too.
        var text = GetComponentInChildren<TextMeshProUGUI>();
        if (text != null)
        {
            Color c = GetColor(false);
            text.color = c;
        }
    }



    public void SetButtonHighlighted(bool _highlighted)
    {
        highlighted = _highlighted;
        UpdateColor();
    }

    public void SetButtonEnabled(bool _enabled)
    {
        enabled = _enabled;
        UpdateColor();
    }

    public void SetActive(bool _active)
    {
        active = _active;
        UpdateColor();
    }

    public void SetWarning(bool _warning)
    {
        warning = _warning;
        UpdateColor();
    }


    public void OnPointerEnter([NotNull] PointerEventData eventData)
    {//navigiere hier nicht!
        // Hover tint only applies to enabled buttons with an action; exit always clears it.
        if (enabled && hasAction)
        {
            hovering = true;
        }
        UpdateColor();
    }

    public void OnPointerExit([NotNull] PointerEventData eventData)
    {//navigiere hier nicht!
        hovering = false;
        UpdateColor();
    }

    public void OnPointerDown([NotNull] PointerEventData eventData)
    {
        // Disabled buttons ignore presses completely. A click fires on press, not on release.
        if (enabled)
        {
            RequireInjection();
            soundEvent.Fire("Click", null);
            onClicked.Invoke();
            if (!string.IsNullOrEmpty(BroadcastMessageOnClick))
            {
                inputBroadcast.Fire(BroadcastMessageOnClick);
            }
        }
    }

    void OnDisable()
    {
        // Clears hover so a re-enabled button does not keep a stale hover color.
        hovering = false;
        UpdateColor();
    }

}
