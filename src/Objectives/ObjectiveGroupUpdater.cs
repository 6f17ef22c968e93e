/*
 * Watches an objective group and, once every objective in it is marked done, runs a finishing
 * sequence once. The sequence plays a jingle, marks the group complete and notifies the watchdog,
 * dims the text, posts the outro message, fades the object out after a delay and reports a
 * tutorial step to Unity Analytics. Init must be called after injection, because it registers a
 * once-per-second check with the EverySecondManager, tied to this gameObject. The finished flag
 * keeps the sequence from repeating on later ticks.
 */
using JetBrains.Annotations;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using Zenject;

namespace Objectives {
    public class ObjectiveGroupUpdater : MonoBehaviour {
        [CheckInjection, NotNull]
        public ObjectiveGroup objectiveGroup;

        [Inject, NotNull]
        Localization localization;

        [Inject, NotNull]
        ObjectiveWatchdog watchdog;

        [Inject, NotNull] Signal.SoundEvent soundEvent;

        [Inject, NotNull]
        Signal.EventHappened eventHappened;

        [Inject, NotNull]
        EverySecondManager everySecondManager;

        /// <summary>
        /// Set on the first AllFinished call; later ticks still see every objective done, so
        /// without this flag the jingle, messages and watchdog calls would repeat every second.
        /// </summary>
        bool finished;

        public void Init([NotNull] ObjectiveGroup og) {
            if (og == null) {
                throw new System.ArgumentNullException(nameof(og));
            }

            objectiveGroup = og;

            // The check reads each objective's done field rather than calling Done(). An empty
            // objective list satisfies All and finishes on the first tick.
            everySecondManager.Register(
                () => {
                    if (objectiveGroup.objectives.All(o => o.done)) {
                        AllFinished();
                    }
                },
                gameObject,
                "ObjectiveGroupUpdater"
                );

            this.CheckInjection();
        }

        void AllFinished() {
            if (finished) return;
            finished = true;
            soundEvent.Fire("JingleObjectiveComplete", null);
            // PublishFinish runs before CloseUI, so the group is marked complete and the watchdog
            // notified even if ShowTextField later throws for a missing text field.
            PublishFinish();
            CloseUI();
            TrackTutorials();
        }

        void CloseUI() {
            ShowTextField();
            DisplayOutroText();
            // FadeOut runs 1.5 seconds later through a DelayedExecutor added to this object; the
            // object may be gone by then, which FadeOut checks.
            gameObject.AddComponentNotNull<DelayedExecutor>().Init(1.5f, FadeOut);
        }

        void FadeOut() {
            // The explicit this != null test relies on Unity's overloaded equality to detect a
            // destroyed component.
            if(this != null && transform != null && gameObject != null) {
                WelmeraThreadDispatcher.Register(Util.FadeOut(gameObject));    
            }
        }

        void ShowTextField() {
            var textfield = GetComponentInChildren<TextMeshProUGUI>();
            if (textfield == null) {
                throw new System.NullReferenceException("textfield");
            }
            // Half-transparent white marks the finished group's text.
            textfield.color = new UnityEngine.Color(1f, 1f, 1f, 0.5f);
        }

        void DisplayOutroText() {
            if (objectiveGroup == null) {
                throw new System.NullReferenceException("objectiveGroup");
            }

            if (objectiveGroup.info.OutroText != null) {
                var msg = new MessageInfo(localization.Get(objectiveGroup.info.OutroText), null, null, null,
                    MessageInfo.EJingle.Positive);
                eventHappened.Fire(msg);
            }
        }

        void TrackTutorials() {
            if (objectiveGroup == null) {
                throw new System.NullReferenceException("objectiveGroup");
            }
            // A TutorialNum of -1 means the group is not a tutorial step, so no analytics event is
            // sent.
            if (objectiveGroup.info.TutorialNum != -1) {
                AnalyticsEvent.TutorialStep(objectiveGroup.info.TutorialNum, objectiveGroup.info.GroupID);
            }
        }

        void PublishFinish() {
            if (objectiveGroup == null) {
                throw new System.NullReferenceException("objectiveGroup");
            }
            objectiveGroup.complete = true;
            watchdog.StartDelay();
            watchdog.OnGroupDone(objectiveGroup);
        }
    }
}
