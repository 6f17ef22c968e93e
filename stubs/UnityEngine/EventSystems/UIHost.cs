// Host API of the UI stand-in: how the launcher and the tests act on the UI as a player would.
//   UIHost.Find(name)          the active GameObject with that name (or path, as GameObject.Find), else null.
//   UIHost.Click(go[, button]) moves the pointer over go (enter events) and presses and releases the
//                              button on it: pointer down, up and click handlers on go or its nearest
//                              parent that handles them, as the EventSystem delivers them. True when
//                              some handler took the press or the click; false when none did, or go is
//                              missing, inactive, or under a CanvasGroup that blocks raycasts.
//   UIHost.Hover(go)           pointer enter events on go and its parents (exit events on those left);
//                              EventSystem.IsPointerOverGameObject() is then true while go stays active
//                              and the mouse (Input.mousePosition) stays where it was, until Unhover.
//   UIHost.Unhover()           pointer exit events; the pointer is no longer over the UI.
//   UIHost.Type(go, text)      selects the TMP_InputField in go (or its children), sets its text
//                              (onValueChanged) and ends the edit (onEndEdit, onDeselect). False when
//                              there is none or it is not interactable.
using System;
using System.Collections.Generic;
using TMPro;

namespace UnityEngine.EventSystems
{
    public static class UIHost
    {
        private static readonly List<GameObject> entered = new List<GameObject>();
        private static GameObject hovered;
        private static Vector3 hoverMouse;

        public static GameObject Find(string name) => GameObject.Find(name);

        public static bool Click(GameObject go, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            if (!CanReceive(go)) return false;
            Hover(go);
            var eventSystem = EventSystem.current;
            var data = new PointerEventData(eventSystem)
            {
                button = button,
                position = Input.mousePosition,
                pointerEnter = go,
                clickCount = 1,
            };
            // A press elsewhere than on the selected object (or its selectable parent) clears the selection.
            if (eventSystem != null && GetEventHandler<ISelectHandler>(go) != eventSystem.currentSelectedGameObject)
                eventSystem.SetSelectedGameObject(null, data);

            var pressed = ExecuteHierarchy<IPointerDownHandler>(go, handler => handler.OnPointerDown(data));
            var clickTarget = GetEventHandler<IPointerClickHandler>(go);
            data.pointerPress = pressed != null ? pressed : clickTarget;
            Execute<IPointerUpHandler>(data.pointerPress, handler => handler.OnPointerUp(data));
            if (clickTarget != null && clickTarget == data.pointerPress)
                Execute<IPointerClickHandler>(clickTarget, handler => handler.OnPointerClick(data));
            data.pointerPress = null;
            return pressed != null || clickTarget != null;
        }

        public static bool Hover(GameObject go)
        {
            if (!CanReceive(go)) return false;
            var chain = new List<GameObject>();
            for (var t = go.transform; t != null; t = t.parent) chain.Add(t.gameObject);
            var data = new PointerEventData(EventSystem.current) { position = Input.mousePosition, pointerEnter = go };
            foreach (var old in entered)
                if (!chain.Contains(old))
                    Execute<IPointerExitHandler>(old, handler => handler.OnPointerExit(data));
            foreach (var now in chain)
                if (!entered.Contains(now))
                    Execute<IPointerEnterHandler>(now, handler => handler.OnPointerEnter(data));
            entered.Clear();
            entered.AddRange(chain);
            hovered = go;
            hoverMouse = Input.mousePosition;
            return true;
        }

        public static void Unhover()
        {
            var data = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
            hovered = null;
            var left = entered.ToArray();
            entered.Clear();
            foreach (var old in left) Execute<IPointerExitHandler>(old, handler => handler.OnPointerExit(data));
        }

        public static bool Type(GameObject go, string text)
        {
            var field = go != null ? go.GetComponentInChildren<TMP_InputField>() : null;
            if (field == null || !CanReceive(field.gameObject) || !field.IsInteractable()) return false;
            var eventSystem = EventSystem.current;
            if (eventSystem != null) eventSystem.SetSelectedGameObject(field.gameObject);
            else field.OnSelect(new BaseEventData(null));
            field.text = text;
            if (eventSystem != null && eventSystem.currentSelectedGameObject == field.gameObject) eventSystem.SetSelectedGameObject(null);
            else field.OnDeselect(new BaseEventData(eventSystem));
            return true;
        }

        internal static bool PointerOverUI => hovered != null && hovered.activeInHierarchy && Input.mousePosition == hoverMouse;

        // Called each frame by the current EventSystem: the pointer leaves once the mouse moves or the object goes,
        // and a mouse press over no UI object clears the selection.
        internal static void UpdatePointer(EventSystem eventSystem)
        {
            if (entered.Count > 0 && !PointerOverUI) Unhover();
            if (!PointerOverUI && (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2)))
                eventSystem.SetSelectedGameObject(null);
        }

        // Runs the handler on every enabled component of go that implements T (an exception in one is logged, as
        // the EventSystem does); false if none does.
        internal static bool Execute<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler
        {
            if (go == null) return false;
            var handled = false;
            foreach (var component in go.GetComponents<Component>())
            {
                if (component is T handler && IsEnabled(component))
                {
                    handled = true;
                    try
                    {
                        call(handler);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e, component);
                    }
                }
            }
            return handled;
        }

        // The nearest of go and its parents that handles T, or null.
        internal static GameObject GetEventHandler<T>(GameObject go) where T : class, IEventSystemHandler
        {
            for (var t = go != null ? go.transform : null; t != null; t = t.parent)
                foreach (var component in t.GetComponents<Component>())
                    if (component is T && IsEnabled(component)) return t.gameObject;
            return null;
        }

        private static GameObject ExecuteHierarchy<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler
        {
            var target = GetEventHandler<T>(go);
            Execute(target, call);
            return target;
        }

        private static bool IsEnabled(Component component) =>
            component != null && (!(component is Behaviour behaviour) || behaviour.isActiveAndEnabled);

        // Active, and no CanvasGroup on it or above it (up to one that ignores its parents) blocks raycasts.
        private static bool CanReceive(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            for (var t = go.transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group == null || !group.enabled) continue;
                if (!group.blocksRaycasts) return false;
                if (group.ignoreParentGroups) break;
            }
            return true;
        }
    }
}
