// Stand-in for UnityEngine.EventSystems.EventSystem: the current event system, the selected object
// (select and deselect handlers run when it changes) and whether the pointer is over the UI
// (as UIHost tracks it). Its Update sends the exit events once the mouse has left the hovered object,
// and clears the selection on a mouse press over no UI object.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();

        [NonSerialized] private GameObject selected;
        [NonSerialized] private bool selecting;

        // The first enabled event system; assigning an enabled one makes it the first.
        public static EventSystem current
        {
            get
            {
                while (systems.Count > 0 && systems[0] == null) systems.RemoveAt(0);
                return systems.Count > 0 ? systems[0] : null;
            }
            set
            {
                if (value == null || !systems.Remove(value)) return;
                systems.Insert(0, value);
            }
        }

        public GameObject currentSelectedGameObject => selected;

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (selecting)
            {
                Debug.LogError("Attempting to select " + (selected != null ? selected.name : "null") + " while already selecting an object.");
                return;
            }
            if (selected == this.selected) return;
            selecting = true;
            try
            {
                UIHost.Execute<IDeselectHandler>(this.selected, handler => handler.OnDeselect(pointer));
                this.selected = selected;
                UIHost.Execute<ISelectHandler>(selected, handler => handler.OnSelect(pointer));
            }
            finally
            {
                selecting = false;
            }
        }

        // True while the pointer is over an active UI object (see UIHost.Hover).
        public bool IsPointerOverGameObject() => UIHost.PointerOverUI;

        protected virtual void OnEnable()
        {
            if (!systems.Contains(this)) systems.Add(this);
        }

        protected virtual void OnDisable()
        {
            systems.Remove(this);
        }

        protected virtual void Update()
        {
            if (current == this) UIHost.UpdatePointer(this);
        }
    }
}
