/*
 * Tracks an object's hit points, shows damage and miss popups, and handles death and regeneration
 * while sleeping. Init fills hitpoints to MaxHitpoints, and Start finds the ActorCC and pushes the
 * value once through ChangeHitpoints. Every later change goes through that method, so the
 * HitpointsChanged signal and the actor's "Health" need stay in step. Damage registers Heal with
 * EverySecondManager, and Heal unregisters itself at full health. Die is only reached for
 * non-player factions at zero hitpoints.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
[Documentation("Things with hitpoints can get hurt and die.", DocumentationAttribute.EInfoType.Actor)]
public class HitpointInfo : ComponentInfo {
    public override Type InstantiationType => typeof(HitpointCC);
    [Documentation("HP when at full health.")]
    public int MaxHitpoints = 50;
    [Documentation("Regeneration while sleeping in hp/s")]
    public int RegenPerSecond = 1;
}

[Serializable]
public class HitpointCC : WorldObjectController<HitpointInfo> {
    public int hitpoints;
    [Inject] [NotNull] private ObjectDestroyer objectDestroyer;
    [Inject] [NotNull] private PopupFactory popupFactory;
    [Inject] [NotNull] private DiContainer diContainer;
    [Inject] [NotNull] private PlayerSettings playerSettings;
    [Inject] [NotNull] private Localization localization;
    [Inject] [NotNull] private EverySecondManager everySecondManager;
    [Inject] [NotNull] private Signal.ActorDied actorDied;
    [Inject] [NotNull] private Signal.EventHappened eventHappened;
    [Inject] [NotNull] private Signal.SmokeCloudEvent smokeCloudEvent;
    [Inject] [NotNull] private Signal.HitpointsChanged hitpointsChanged;
    [CanBeNull] private ActorCC actor;

    public override void InjectFrom(InjectionFastPath injectionFastPath) {
        objectDestroyer = injectionFastPath.objectDestroyer;
        popupFactory = injectionFastPath.popupFactory;
        diContainer = injectionFastPath.diContainer;
        playerSettings = injectionFastPath.playerSettings;
        localization = injectionFastPath.localization;
        everySecondManager = injectionFastPath.everySecondManager;
        actorDied = injectionFastPath.actorDied;
        eventHappened = injectionFastPath.eventHappened;
        smokeCloudEvent = injectionFastPath.smokeCloudEvent;
        hitpointsChanged = injectionFastPath.hitpointsChanged;
    }

    /// <summary>
    /// The float cast avoids integer division; 25 of 50 hp gives 0.5.
    /// </summary>
    public float Health => (float) hitpoints / type.MaxHitpoints;

    public override void Init(HitpointInfo _type, ObjectType _objectType) {
        base.Init(_type, _objectType);
        hitpoints = type.MaxHitpoints;
    }

    private void Start() {
        if (type == null) throw new NullReferenceException(nameof(type));
        actor = GetComponent<ActorCC>();
        // A zero change leaves hitpoints as they are but fires the signal and syncs the Health
        // need, which needs actor set on the line above.
        ChangeHitpoints(0);
    }

    private void Heal() {
        // While registered this runs periodically; the Unity null checks stop it once the object
        // is gone, and below max it adds nothing while the actor is awake.
        if (this != null && actor != null && gameObject != null) {
            if (hitpoints < type.MaxHitpoints) {
                if (actor.IsSleeping) ChangeHitpoints(type.RegenPerSecond);
            } else {
                everySecondManager.Unregister(Heal, gameObject, nameof(HitpointCC.Heal));
            }
        }
    }

    public void Damage(int damage, bool crit = false) {
        if (this == null || actor == null || transform == null || gameObject == null) return;

        // Zero damage counts as a miss and shows only the localized miss text, with the two popup
        // colors swapped relative to the damage popup.
        if (damage == 0) {
            popupFactory.Create(transform.position, actor.faction == Faction.Player ? UIRepo.COLORSELECTED : UIRepo.COLORWARNING, localization.Get("UI.Attack.Miss"));
            return;
        }

        smokeCloudEvent.Fire(gameObject.SafePosition(), 0f, null);

        if (playerSettings.HitAnimations) WelmeraThreadDispatcher.Register(HitAnimation());
        if (transform == null) throw new NullReferenceException(nameof(transform));
        if (actor == null) throw new NullReferenceException(nameof(actor));
        popupFactory.Create(transform.position, actor.faction == Faction.Player ? UIRepo.COLORWARNING : UIRepo.COLORSELECTED, damage.ToString());
        ChangeHitpoints(-damage);
        if (actor == null) throw new NullReferenceException(nameof(actor));
        // Hitpoints are clamped to zero, but only non-player actors die here; player actors stay
        // at zero and can still regenerate.
        if (hitpoints <= 0 && !actor.dead) {
            hitpoints = 0;
            if (actor.faction != Faction.Player) Die();
        }

        // This runs after every hit that lands, so regeneration can start from any damage.
        everySecondManager.RegisterOnce(Heal, gameObject, nameof(HitpointCC.Heal));
    }

    private void ChangeHitpoints(int change) {
        hitpoints += change;
        hitpointsChanged.Fire();

        if (actor != null) {
            Need fulfillment = actor.needCollection.SafeGet("Health");
            // Scales to 0–100, so 25 of 50 hp gives 50.
            if (fulfillment != null) fulfillment.fulfillment = 100 * hitpoints / (float)type.MaxHitpoints;
        }
    }

    private void Die() {
        if (this == null || transform == null || gameObject == null) return;

        smokeCloudEvent.Fire(gameObject.SafePosition(), 0f, null);
        smokeCloudEvent.Fire(gameObject.SafePosition(), 0f, null);
        ActorCC a = GetComponent<ActorCC>();
        // Actors that already have a DeathController are not killed again.
        if (a != null && a.GetComponent<DeathController>() == null) {
            a.Kill();
            if (a.faction == Faction.Enemy) {
                eventHappened.Fire(new MessageInfo(localization.Get("Message.ActorDied", gameObject.Meta().givenname ?? gameObject.name), "Enemy", gameObject, TileManager.Get(gameObject)));
            }
            
            // The decay rate is 5 / sqrt(MaxHitpoints), so tougher actors decay slower: 100 hp
            // gives 0.5 and 25 hp gives 1.
            diContainer.InstantiateComponent<DeathController>(gameObject).deathPerSecond = 1f / Mathf.Sqrt(type.MaxHitpoints) * 5f;
            actorDied.Fire();
            Destroy(this);
        }

        if (GetComponent<EnemySpawnerCC>() != null) {
            eventHappened.Fire(new MessageInfo("Enemy building destroyed.", "Fight", gameObject, TileManager.Get(gameObject), MessageInfo.EJingle.Positive));
            objectDestroyer.Destroy(gameObject);
        }
    }

    private IEnumerator HitAnimation() {
        yield return null;
        // This scales the transform to 11/12 for 0.125 s and then back by 12/11, a net change of
        // none if nothing else rescales it in between.
        if (this != null && transform != null) transform.localScale *= 0.9166667f;
        float time = Time.time + 0.125f;
        while (Time.time < time) yield return null;
        if (this != null && transform != null) transform.localScale *= 1.09090909f;
    }

    public override void OnDelayedDeserialize() {
        base.OnDelayedDeserialize();
        // Damage is the only other place that registers Heal, so damaged objects are re-registered
        // here after loading.
        if (Health < 1f) everySecondManager.RegisterOnce(Heal, gameObject, nameof(HitpointCC.Heal));
    }
}
