/*
 * Panel that shows one button per object type that has road info. Pressing a button stores that
 * type and switches input to the road-building start action. GetRoadType passes the chosen type to
 * later steps and throws until a button has been pressed.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

namespace BuildTools
{
    [Bind(Bind.From.ComponentInHierarchy, Bind.As.Single, true)]
    public class RoadLayer : ModalPanel
    {
        [NotNull]
        public GameObject container;

        [CanBeNull]
        private ObjectType roadType;

        [Inject]
        [NotNull]
        private ObjectTypeRepo objectTypeRepo;

        [Inject]
        [NotNull]
        private Signal.TrackLayerStateChanged trackLayerStateChanged;

        public override bool DeactivateKeys => false;

        public override string ButtonID => "Road";

        public override bool DarkBackground => false;

        public void Start()
        {
            if (container == null)
                container = gameObject;

            foreach (var type in objectTypeRepo.All.Where(t => t.roadInfo != null))
            {
                // Copies the loop variable so each button's closure keeps its own type.
                var _type = type;
                ExtGameObjectUIMisc.UIAction(uiRepo.ButtonObjectType(container, _type), () =>
				{
					StartNewRoad(_type);
				});
            }
        }

        public void StartNewRoad([NotNull] ObjectType type)
        {
            roadType = type;
            if (inputManager != null)
                inputManager.SetAction<DoRoadBuildStart>();
            // Fires the track-layer signal on every start, even when there is no input manager.
            trackLayerStateChanged.Fire();
        }

        [NotNull]
        public ObjectType GetRoadType()
        {
            if (roadType == null)
                throw new NullReferenceException("roadType");
            return roadType;
        }
    }
}
