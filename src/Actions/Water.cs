/*
 * Action that waters one farmland tile within a single coroutine step. When this is the last
 * watering it removes the given water object. It then adds one unit of water to the farmland, with
 * a smoke cloud and a sound. Init sets the farmland, the water object and the last flag. The
 * farmland and water references are saved as strings and resolved in OnDelayedDeserialize.
 */
using JetBrains.Annotations;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Signal;
using Zenject;

namespace Actions
{
    [Serializable]
    public class Water : AbstractAction, ISerializationCallbackReceiver
    {
        [Inject] [NotNull] private ObjectDestroyer objectDestroyer;
        [Inject] [NotNull] private SmokeCloudEvent smokeCloudEvent;
        [Inject] [NotNull] private SoundEvent soundEvent;
        
        [NotNull] public FarmLandCC farmLand;
        [NotNull] public GameObject water;
        public bool last;
        
        /// <summary>
        /// Holds the farmland's string form despite its name.
        /// </summary>
        [SerializeField] private string _tile;
        [SerializeField] private string _water;
        
        public override float Duration => 4;
        public override string Animation => "Work";
        
        public override Vector3 GizmoPosition
        {
            get
            {
                // A destroyed farmland gives Vector3.zero rather than throwing.
                if (!farmLand)
                    return Vector3.zero;
                return farmLand.gameObject.GetTile();
            }
        }

        public override void InjectFrom(InjectionFastPath injectionFastPath)
        {
            objectDestroyer = injectionFastPath.objectDestroyer;
            smokeCloudEvent = injectionFastPath.smokeCloudEvent;
            soundEvent = injectionFastPath.soundEvent;
        }
        
        [NotNull]
        public Water Init([NotNull] FarmLandCC __tile, [NotNull] GameObject __water, bool _last)
        {
            if (!__tile)
                throw new ArgumentNullException(nameof(__tile));
            farmLand = __tile;
            if (!__water)
                throw new ArgumentNullException(nameof(__water));
            water = __water;
            this.last = _last;
            
            return this;
        }

        public override void RequestResources(List<object> Resources)
        {
            Resources.Add(farmLand);
            // The water object is requested only while it still exists.
            if (water != null)
                Resources.Add(water);
        }
        
        public override IEnumerator TaskExecute(ActorCC actor, float level, float successChance, float critChance)
        {
            // destroy outdated water
            if (water != null && last)
                objectDestroyer.Destroy(water);
            
            // The water removal above runs before this check, so it happens even when the farmland
            // is gone.
            if (!farmLand)
                yield break;
            
            if (actor == null)
                throw new NullReferenceException(nameof(actor));
            
            smokeCloudEvent.Fire(farmLand.gameObject.GetTile(), 0, "WaterCloud");
            // Adds a single unit per action, and the coroutine ends without waiting.
            farmLand.AddWater(1);
            soundEvent.Fire("Till", actor.gameObject);
            yield break;
        }
        
        /// <summary>
        /// Both references are turned into strings so they can be found again after loading.
        /// </summary>
        public void OnBeforeSerialize()
        {
            SerializationUtil.MonoBehaviourToString(farmLand, ref _tile);
            SerializationUtil.GameObjectToString(water, ref _water);
        }
        
        public override void OnDelayedDeserialize()
        {
            SerializationUtil.StringToGameObject(_water, ref water);
            SerializationUtil.StringToMonoBehaviour(_tile, ref farmLand);
        }
    }
}
