/*
 * Draws a fading thought bubble with an icon above an actor. Init runs after Zenject injection. It
 * registers Check with the every-fifth-second manager and listens for this actor's fail and crit
 * events, which queue a facepalm or a happy icon. Each Check picks a warning: a queued icon first,
 * otherwise the icon of a randomly chosen critical need, unless the actor is fighting in the
 * current enemy claim. OnGUI fades alpha toward 1 while a warning is set and toward 0 otherwise,
 * and draws the bubble with lastwarning while alpha is above 0.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class ThoughtBubbleSpawnerCC : MonoBehaviour {
    [CanBeNull] private string warning;
    [CanBeNull] private string lastwarning;
    [Zenject.Inject, NotNull] private PlayerSettings playerSettings;
    [Inject] [NotNull] private EveryFifthSecondManager everyFifthSecond;
    [Inject] [NotNull] private Signal.FailEvent failEvent;
    [Inject] [NotNull] private Signal.CritEvent critEvent;
    private ActorCC actor;
    private float alpha;
    private string enqueued;
    [Inject] [NotNull] private RallySystem rallySystem;
    private float probability = 0.25f;

    [Inject]
    private void Init() {
        everyFifthSecond.Register(Check, gameObject, "ThoughtBubbleSpawner");
        actor = GetComponent<ActorCC>();
        failEvent.Listen((e) => {
            if (e == actor) {
                EnQueue("Facepalm");
            }
        });
        critEvent.Listen((e) => {
            if (e == actor) {
                EnQueue("Happy");
            }
        });
    }

    /// <summary>
    /// Only one icon is held, so a later call replaces an earlier one that has not been shown yet.
    /// </summary>
    public void EnQueue([CanBeNull] string icon) {
        enqueued = icon;
    }

    private void Check() {
        // The warning is cleared on every check, so a bubble stays only while each check sets it
        // again; otherwise it fades out.
        warning = null;
        if (actor != null) {
            if (enqueued != null) {
                warning = enqueued;
                enqueued = null;
            } else {
                EnemyClaimCC enemyClaim = rallySystem.enemyClaim;
                if (enemyClaim != null) {
                    if (enemyClaim.AttackingColonists.Contains(actor) || enemyClaim.AttackingEnemies.Contains(actor)) {
                        return;
                    }
                }

                // Each critical need has a 25% chance per check. A later hit overwrites an earlier
                // one, so with several hits the last one wins, and with no hit no warning is set.
                foreach (Need need in actor.needCollection.needs) {
                    if (need.IsCritical && Random.value < probability) {
                        warning = need.needtype.icon;
                    }
                }
            }
        }
    }

    private void OnGUI() {
        if (Camera.main != null && this != null && transform != null && InputManager.UIActive) {
            if (warning != null) {
                // lastwarning keeps the icon so that it can still be drawn while the bubble fades
                // after the warning is cleared.
                lastwarning = warning;
                // At 2 per second, a full fade in or out takes half a second.
                alpha += 2 * Time.deltaTime;
                if (alpha > 1) {
                    alpha = 1;
                }
            } else {
                alpha -= 2 * Time.deltaTime;
                if (alpha < 0) {
                    alpha = 0;
                }
            }

            if (alpha > 0) {
                GUI.depth = 10;
                // GUI coordinates start at the top left while screen points start at the bottom
                // left, hence Screen.height - pos.y below.
                Vector2 pos = Camera.main.WorldToScreenPoint(transform.position + 1 * Vector3.up);
                // Example: a screen 1600 wide with UIScale 10 gives 1600/40 × 1.25 × 1 = 50 px for
                // the bubble, and 40 px for the icon after the division by 1.25.
                float size = (Screen.width / 40f) * 1.25f * playerSettings.UIScale.value / 10;
                UnityEngine.GUI.DrawTexture(
                    new Rect(pos.x - (size / 2) + (2f * size / 6), Screen.height - pos.y - size, size, size),
                    IconTextureBuffer.Get("speechbubble"), ScaleMode.ScaleToFit, true, alpha, UIRepo.COLORSELECTED,
                    0f, 0f);
                size /= 1.25f;
                UnityEngine.GUI.DrawTexture(
                    new Rect(pos.x - (size / 2) + (2f * size / 5), Screen.height - pos.y - size - (size / 5), size,
                        size), IconTextureBuffer.Get(lastwarning), ScaleMode.ScaleToFit, true, alpha,
                    UIRepo.COLORIMPOSSIBLE, 0f, 0f);
            }
        }
    }
}
