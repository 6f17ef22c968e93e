/*
 * Turns each MessageInfo raised through the EventHappened or TutorialMessage signal into a panel.
 * The prefab is instantiated through the DI container as a child of this object and given the icon
 * if there is one. It is then initialised through MessagePanelController, and the matching jingle
 * is fired as a sound event.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy)]
public class MessageSystem : MonoBehaviour
{
    public GameObject prefab;
    [Inject] [NotNull] private DiContainer DiContainer;
    [Inject] [NotNull] private Signal.SoundEvent soundEvent;
    [Inject] [NotNull] private Signal.EventHappened eventHappened;
    [Inject] [NotNull] private Signal.TutorialMessage tutorialMessage;

    [Inject]
    void Init()
    {
        eventHappened.Listen(Add);
        tutorialMessage.Listen(Add);
    }
    private void Add([NotNull] MessageInfo m)
    {
        // Unity null check: once this system is destroyed, it ignores messages that the signals
        // still deliver.
        if (this == null) { return; }
        if (m == null)
        {
            throw new ArgumentNullException(nameof(m));
        }

        GameObject go = DiContainer.InstantiatePrefab(prefab, transform);
        if (m.icon != null)
        {
            go.UIIcon(m.icon);
        }
        // The same text is passed both for display and for the tooltip.
        go.GetComponentNotNull<MessagePanelController>().Init(m.text, m.text, m.go, m.place, m.autodestroy);
        FitterRemover.Setup(gameObject);
        switch (m.jingle)
        {
            case MessageInfo.EJingle.Neutral: soundEvent.Fire("JingleMessage", null); break;
            case MessageInfo.EJingle.Positive: soundEvent.Fire("JinglePositiveMessage", null); break;
            case MessageInfo.EJingle.Negative: soundEvent.Fire("JingleNegativeMessage", null); break;
            case MessageInfo.EJingle.Won: soundEvent.Fire("JingleMapComplete", null); break;
            case MessageInfo.EJingle.Expand: soundEvent.Fire("JingleExpand", null); break;
            case MessageInfo.EJingle.None: break;
            default:
                // Reached only by values outside the declared EJingle members.
                throw new ArgumentOutOfRangeException();
        }
    }
}
