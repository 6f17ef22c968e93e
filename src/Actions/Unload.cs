/*
 * Action that unloads one cargo entry of a given object type and quality from the ship onto a
 * tile. RequestResources reserves the tile and marks the matching cargo-hold entry as planned for
 * unloading, and Cancel withdraws that mark. TaskExecute waits, plays a sound and asks the ship
 * for the follow-up unload task, which it queues on the actor. The type is saved by name and the
 * tile by position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using Signal;
using UnityEngine;
using Zenject;

namespace Actions
{
    [Serializable]
    public class Unload : AbstractAction, ISerializationCallbackReceiver
    {
        [NotNull] private ObjectType type;
        [NotNull] private Tile unloadTile;
        public int quality;

        /// <summary>
        /// Serialized so that the planned-unload mark is placed just once per action, even across a
        /// save and load.
        /// </summary>
        [SerializeField] private bool marked;

        [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;
        [Inject] [NotNull] private SoundEvent soundEvent;

        [SerializeField] private string _type;
        [SerializeField] private Vector3 _unloadtile;

        public override void InjectFrom(InjectionFastPath injectionFastPath)
        {
            objectTypeRepo = injectionFastPath.objectTypeRepo;
            soundEvent = injectionFastPath.soundEvent;
        }

        public override float Duration => 1f;
        public override string Animation => "Work";
        public override GameObject GizmoObject => null;

        public Unload Init([NotNull] ObjectType __type, [NotNull] Tile _unloadTile, int _quality)
        {
            type = __type ?? throw new ArgumentNullException(nameof(__type));
            marked = false;
            quality = _quality;
            unloadTile = _unloadTile ?? throw new ArgumentNullException(nameof(_unloadTile));
            return this;
        }

        public override void RequestResources(List<object> Resources)
        {
            Resources.Add(unloadTile);

            if (!marked)
            {
                if (ShipCC.instance)
                {
                    // Skipped when no ship instance exists, but marked is still set so later calls
                    // do not try again.
                    ShipCC.instance.cargoHold.Get(type, quality).MarkUnloadAsPlanned();
                }

                marked = true;
            }
        }

        public override void Cancel()
        {
            if (ShipCC.instance)
            {
                ShipCC.instance.cargoHold.Get(type, quality).CancelMarkUnloadAsPlanned();
            }
        }

        public override IEnumerator TaskExecute(ActorCC actor, float level, float successChance, float critChance)
        {
            // Duration divided by level: level 2 waits 0.5 s, while a level of 0 gives an infinite
            // deadline.
            var waitUntil = Time.time + Duration / level;
            while (Time.time < waitUntil)
                yield return null;

            if (!actor)
                yield break;

            soundEvent.Fire("Unload", actor.gameObject);

            if (ShipCC.instance)
            {
                // The actor's current task is passed along; a null result means nothing is queued.
                var unloadTask = ShipCC.instance.TryUnloadCargo(actor, type, quality, unloadTile, actor.workSystem.task);
                if (unloadTask != null)
                {
                    actor.workSystem.QueueTask(unloadTask);
                }
            }

            yield return null;
        }

        public void OnBeforeSerialize()
        {
            _type = type.name;
            _unloadtile = unloadTile;
        }

        public override void OnDelayedDeserialize()
        {
            base.OnDelayedDeserialize();

            // A missing type name is rejected before the repository lookup.
            if (_type == null)
                throw new NullReferenceException(nameof(_type));
                
            type = objectTypeRepo.Get(_type);
            unloadTile = TileManager.GetNotNull(_unloadtile);
        }
    }
}
