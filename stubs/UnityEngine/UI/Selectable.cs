// Stand-in for UnityEngine.UI.Selectable, Button, Toggle and ToggleGroup: interactable state (with
// the CanvasGroups above), selection on pointer down, Button.onClick and Toggle switching on a left
// click (through UIHost.Click) when active and interactable, and a ToggleGroup keeping one toggle on.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        // Interactable itself and not made non-interactable by a CanvasGroup on it or above it.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group == null || !group.enabled) continue;
                if (!group.interactable) return false;
                if (group.ignoreParentGroups) break;
            }
            return true;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsInteractable()) return;
            var eventSystem = EventSystem.current;
            if (eventSystem != null) eventSystem.SetSelectedGameObject(gameObject, eventData);
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => m_OnClick;
            set => m_OnClick = value;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleGroup m_Group;
        [NonSerialized] private ToggleGroup registeredGroup;

        private ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        public bool isOn
        {
            get => m_IsOn;
            set => Set(value, true);
        }

        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                m_Group = value;
                if (IsActive()) JoinGroup(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        protected virtual void OnEnable() => JoinGroup(m_Group);

        protected virtual void OnDisable() => JoinGroup(null);

        private void JoinGroup(ToggleGroup newGroup)
        {
            if (registeredGroup != null) registeredGroup.Unregister(this);
            registeredGroup = newGroup;
            if (newGroup == null) return;
            newGroup.Register(this);
            if (m_IsOn && IsActive()) newGroup.NotifyToggleOn(this);
        }

        // Within an active group that does not allow switching off, the last toggle that is on stays on.
        internal void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            var grouped = registeredGroup != null && registeredGroup.IsActive() && IsActive();
            if (!value && grouped && !registeredGroup.allowSwitchOff && !registeredGroup.AnyOtherOn(this)) return;
            m_IsOn = value;
            if (value && grouped) registeredGroup.NotifyToggleOn(this, notify);
            if (notify) m_OnValueChanged.Invoke(m_IsOn);
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;
        [NonSerialized] private readonly List<Toggle> toggles = new List<Toggle>();

        public bool allowSwitchOff
        {
            get => m_AllowSwitchOff;
            set => m_AllowSwitchOff = value;
        }

        public bool AnyTogglesOn()
        {
            foreach (var toggle in toggles)
                if (toggle.isOn) return true;
            return false;
        }

        internal bool AnyOtherOn(Toggle toggle)
        {
            foreach (var other in toggles)
                if (other != toggle && other.isOn) return true;
            return false;
        }

        // Switches off every other toggle of the group.
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            foreach (var other in toggles.ToArray())
                if (other != toggle) other.Set(false, sendCallback);
        }

        internal void Register(Toggle toggle)
        {
            if (!toggles.Contains(toggle)) toggles.Add(toggle);
        }

        internal void Unregister(Toggle toggle) => toggles.Remove(toggle);
    }
}
