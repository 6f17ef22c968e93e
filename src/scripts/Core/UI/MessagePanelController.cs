/*
 * Shows one in-game message as a clickable panel. Init renders the text with sprite icons,
 * attaches a tooltip holding the raw text, and can schedule Close after TimeToAutoDestroy. After
 * that, OnPointerDown handles clicks: a left click centers the optional camera on the message's
 * tile and selects its object, and a right click closes the panel when destroyOnClick is set.
 * MessageInfo is the data record that carries such a message to the panel.
 */
using System;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using Object = System.Object;

public sealed class MessagePanelController : MonoBehaviour, IPointerDownHandler
{
    [Inject] [NotNull] private SpriteSheetUpdater spriteSheetUpdater;
    [Inject] [NotNull] private IconParser iconParser;
    [InjectOptional] [CanBeNull] private CameraTarget cameraTarget;
    [InjectOptional] [CanBeNull] private SelectionController selectionController;

    private const int TimeToAutoDestroy = 30;
    public bool destroyOnClick = true;
    private Tile place;
    private GameObject go;

    /// <summary>
    /// Call this once after the panel is created. place and go stay null unless they are given, and
    /// then the left-click actions do nothing.
    /// </summary>
    public void Init([NotNull] string message, [NotNull] string uncut, [CanBeNull] GameObject _go, [CanBeNull] Tile _place, bool _autodestroy)
    {
        if (message == null)
        {
            throw new ArgumentNullException(nameof(message));
        }
        // Runs before spriteSheetUpdater and iconParser are read below, because both are fields
        // filled by injection.
        this.Inject();
        place = _place;
        go = _go;
        TextMeshProUGUI tmp = gameObject.GetComponentInChildrenNotNull<TextMeshProUGUI>();
        tmp.spriteAsset = spriteSheetUpdater.GetSpriteAsset();
        tmp.text = iconParser.Parse(message);
        gameObject.UITooltip(() => new ToolTipInfo(uncut));
        if (_autodestroy)
        {
            // The executor is added to the panel's own GameObject and is given Close as its
            // callback.
            gameObject.AddComponentNotNull<DelayedExecutor>().Init(TimeToAutoDestroy, Close);
        }

    }

    public void OnPointerDown([NotNull] PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            if (place != null && cameraTarget != null)
            {
                cameraTarget.Set(place.x, place.y);
            }

            if (selectionController != null && go != null)
            {
                selectionController.SelectObject(go);
            }
        }

        if (eventData.button == PointerEventData.InputButton.Right)
        {
            if (destroyOnClick)
            {
                Close();
            }
        }
    }

    private void Close()
    {
        // Unity's overloaded null check is false once the component is destroyed, so a late timer
        // or click does not start a fade on a dead object.
        if (this!=null)
        {
            WelmeraThreadDispatcher.Register(Util.FadeOut(gameObject));
        }
    }
}


public class MessageInfo
{
    [NotNull]
    public readonly string text;
    public enum EJingle
    {
        None,
        Neutral,
        Positive,
        Negative,
        Won,
        Expand,
    }

    [CanBeNull] public string icon;
    [CanBeNull] public Tile place;
    [CanBeNull] public GameObject go;
    public EJingle jingle;
    public bool autodestroy;

    /// <summary>
    /// By default a message plays a neutral jingle, closes automatically, and has no icon, tile or
    /// object.
    /// </summary>
    public MessageInfo([NotNull] string text, [CanBeNull] string icon = null, [CanBeNull] GameObject go = null, [CanBeNull] Tile place = null, EJingle jingle = EJingle.Neutral, bool autodestroy = true)
    {
        this.text = text;
        this.icon = icon;
        this.go = go;
        this.place = place;
        this.jingle = jingle;
        this.autodestroy = autodestroy;
    }
}
