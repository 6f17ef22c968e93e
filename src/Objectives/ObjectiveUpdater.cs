/*
 * Drives the UI line for one objective. Init wires a click handler that moves the camera to the
 * objective's target and adds a tooltip when a canvas is present. It then fades the line in and
 * starts a coroutine that, about once per second, calls the objective's Update, rewrites the
 * bullet text and disables itself once the objective is done. A clear-world request also disables
 * the component. The static GotoUsed flag records that any line was clicked, and ObjClickHelp
 * reads it.
 */
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Zenject;

namespace Objectives {
    public class ObjectiveUpdater : MonoBehaviour {
        [NotNull] public AbstractObjective objective;

        [Inject, NotNull]
        DiContainer Container = null;

        [Inject, NotNull]
        Signal.ClearWorldRequest clearWorldRequest;

        [InjectOptional]
        CameraTarget cameraTarget;

        [InjectOptional]
        Canvas canvas;

        [InjectOptional]
        SelectionController selectionController;

        [CanBeNull]
        public TextMeshProUGUI text;

        /// <summary>
        /// Static, so it is shared by all instances; nothing here resets it.
        /// </summary>
        public static bool GotoUsed;

        public void Init([NotNull] AbstractObjective _objective) {
            if (_objective == null) {
                throw new System.ArgumentNullException(nameof(_objective));
            }

            objective = _objective;
            text = this.GetComponent<TextMeshProUGUI>();

            this.CheckInjection();

            var button = gameObject.AddComponentNotNull<WelmeraButton>();
            button.activeColor = Color.white;

            // Objectives without a target still receive a no-op UI action.
            if(objective.HasTarget()) {
                gameObject.UIAction(Goto);
            }
            else {
                gameObject.UIAction(() => { });
            }

            clearWorldRequest.Listen(() => {
                // The listener may run after this component was destroyed, hence the Unity null
                // check.
                if(this != null) {
                    this.enabled = false;
                }
            });

            LateInit();

            // When there is no TextMeshProUGUI, OnDone returns without disabling anything, so an
            // already-done objective stays enabled.
            if(objective.done || objective.Done()) {
                OnDone();
            }

            StartCoroutine(CheckEverySecond());
        }

        System.Collections.IEnumerator CheckEverySecond() {
            // The loop ends once the component is destroyed, through Unity's overloaded null
            // check.
            while (this != null) {
                // Unscaled time keeps the one-second cadence while the game is paused or
                // time-scaled.
                var lastCheckTime = Time.unscaledTime;
                ExecuteUpdate();
                if(text != null) {
                    // CheckDone matters only when there is a text, since OnDone does nothing
                    // without one.
                    CheckDone();
                }
                // Yields frame by frame until a second has passed since this check began.
                while (Time.unscaledTime < lastCheckTime + 1) {
                    yield return null;
                }
            }
        }

        void Goto() {
            GotoUsed = true;
            var target = objective.Target();

            Debug.Log($"target = {target}");

            // A null target or a missing CameraTarget leaves both the camera and the selection
            // unchanged.
            if (target != null && cameraTarget != null) {
                if (selectionController != null) {
                    selectionController.SelectObject(target);
                }
                cameraTarget.Follow(target);
            }
            
        }

        [CanBeNull]
        ToolTipInfo GenTooltip() {
            var s = objective.TextGen();
            // A null TextGen result produces no tooltip at all.
            return s == null ? null : new ToolTipInfo(s, objective.DescGen());
        }

        void LateInit() {
            if(canvas != null) {
                Container.InstantiateComponent<ToolTipShower>(gameObject)
                    .Init(GenTooltip, "Help");
            }
            WelmeraThreadDispatcher.Register(Util.FadeIn(gameObject));
            // Runs an update at once so the text is filled before the first coroutine tick.
            ExecuteUpdate();
        }

        void CheckDone() {
            if (this != null && objective.done) {
                OnDone();
            }
        }

        void OnDone() {
            if(text == null) {
                return;
            }
            var mb = text.GetComponent<WelmeraButton>();
            if(mb != null) {
                mb.hasAction = false;
                mb.SetButtonEnabled(false);
            }
            enabled = false;
        }

        void ExecuteUpdate() {
            // Once OnDone or a clear-world request has disabled the component, the objective is no
            // longer updated and the text no longer changes.
            if(!enabled) {
                return;
            }
            objective.Update();
            
            if (text != null) {
                // The text is wrapped in a bullet and a TextMeshPro indent tag, so that wrapped
                // lines align after the bullet.
                text.text = "• <indent=0.7ex>" + objective.TextGen() + "</indent>";
            }
        }
    }
}
