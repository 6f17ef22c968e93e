/*
 * Coroutine action that tills one tile. The actor repeats rounds of five timed steps with smoke
 * and sound until a success roll passes. It then spawns a Farmland object on the tile, provided
 * the tile still lies in a farm zone. Init sets the tile, which is the only resource requested.
 * The tile is saved as its position and looked up again through TileManager after loading.
 */
using JetBrains.Annotations;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Signal;
using Zenject;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace Actions
{
    [Serializable]
    public class Till : AbstractAction, ISerializationCallbackReceiver
    {
        [Inject] [NotNull] private ObjectFactory objectFactory;
        [Inject][NotNull] private SmokeCloudEvent smokeCloudEvent;
        [Inject] [NotNull] private SoundEvent soundEvent;
        [Inject] [NotNull] private FailEvent failEvent;
        
        [NotNull] public Tile tile;
        
        [SerializeField] private Vector3 _tile;
        
        public override float Duration => 12;
        public override string Animation => "Work";
        /// <summary>
        /// Tile converts implicitly to Vector3 here and in OnBeforeSerialize.
        /// </summary>
        public override Vector3 GizmoPosition => tile;

        public override void InjectFrom(InjectionFastPath injectionFastPath)
        {
            objectFactory = injectionFastPath.objectFactory;
            smokeCloudEvent = injectionFastPath.smokeCloudEvent;
            soundEvent = injectionFastPath.soundEvent;
            failEvent = injectionFastPath.failEvent;
        }
        
        public Till Init([NotNull] Tile __tile)
        {
            if (__tile == null)
                throw new ArgumentNullException(nameof(__tile));
                
            tile = __tile;
            
            return this;
        }

        public override void RequestResources(List<object> Resources)
        {
            Resources.Add(tile);
        }
        
        public override IEnumerator TaskExecute(ActorCC actor, float level, float successChance, float critChance)
        {
            do
            {
                for (int step = 0; step < 5; ++step)
                {
                    if (!actor)
                    {
                        Debug.LogWarning("actor == null");
                        yield break;
                    }

                    // A tile with no zone ends the action early with a warning, just as a
                    // destroyed actor does.
                    if (!tile.zone)
                    {
                        Debug.LogWarning("tile.zone");
                        yield break;
                    }
                        
                    smokeCloudEvent.Fire(tile, 0, "TillCloud");
                    soundEvent.Fire("Till", actor.gameObject);
                
                    // A tenth of EffectiveDuration(level) per step, so each five-step round takes
                    // half of it.
                    var waitUntil = Time.time + EffectiveDuration(level) / 10.0f;
                    while (Time.time < waitUntil)
                        yield return null;
                }
                
                // Success ends the retry loop; a failure fires FailEvent and repeats all five
                // steps.
                if (Random.value < successChance)
                    break;
                
                failEvent.Fire(actor);
            } while (true);
            
            // till it
            smokeCloudEvent.Fire(tile, 0, "TillCloud");
            // The zone is checked again because it could have changed during the waits. Only a
            // FarmZoneCC zone yields farmland, which is created at the tile's x and y.
            if (tile.zone && tile.zone is FarmZoneCC && actor && actor.gameObject)
            {
                soundEvent.Fire("Till", actor.gameObject);
                objectFactory.Create("Farmland", tile.x, tile.y);
            }
        }

        public void OnBeforeSerialize()
        {
            _tile = tile;
        }

        public override void OnDelayedDeserialize()
        {
            tile = TileManager.GetNotNull(_tile);
        }
    }
}
