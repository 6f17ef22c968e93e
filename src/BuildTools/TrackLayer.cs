/*
 * Panel with three buttons. One switches input to the track-building start action and fires the
 * track-layer signal. The other two put the generic DoBuild action into semaphore mode, each with
 * its own semaphore type. An indication arrow object is created once in Start and is shown or
 * hidden as the panel is enabled or disabled.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace BuildTools
{
	[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, true,
		scene: Bind.SceneAll)]
	public class TrackLayer : ModalPanel
	{
		[NotNull]
		public GameObject container;

		[Inject]
		[NotNull]
		private ObjectFactory objectFactory;

		[Inject]
		[NotNull]
		private ObjectTypeRepo objectTypeRepo;

		[Inject]
		[NotNull]
		private Signal.TrackLayerStateChanged trackLayerStateChanged;


		[NotNull]
		private GameObject IndicationArrow;

		public override bool DeactivateKeys => false;

		public override string ButtonID => "Track";

		public override bool DarkBackground => false;

		public void Start()
		{
			// Created only once. OnEnable can run before Start, which is why both toggles guard
			// against null.
			if (IndicationArrow == null)
				IndicationArrow = objectFactory.Create(objectTypeRepo.Get("IndicationArrow"));
			if (IndicationArrow == null)
				throw new NullReferenceException("IndicationArrow");

			if (container == null)
				container = gameObject;

			ExtGameObjectUIMisc.UITooltip(ExtGameObjectUIMisc.UIAction(uiRepo.ButtonIcon(container).UIIcon("tracksGen"), StartNewTrack),
				"UI.TrackLayer.Start");
			ExtGameObjectUIMisc.UITooltip(ExtGameObjectUIMisc.UIAction(uiRepo.ButtonIcon(container).UIIcon("tracksSemaphore"), GoSemaphore),
				"UI.TrackLayer.Semaphore1");
			// Both semaphore buttons share an icon and differ only in their tooltip and the object
			// type they select.
			ExtGameObjectUIMisc.UITooltip(ExtGameObjectUIMisc.UIAction(uiRepo.ButtonIcon(container).UIIcon("tracksSemaphore"), GoSemaphorePre),
				"UI.TrackLayer.Semaphore2");
		}

		private void OnDisable()
		{
			if (IndicationArrow != null) IndicationArrow.SetActive(false);
		}

		private void OnEnable()
		{
			if (IndicationArrow != null) IndicationArrow.SetActive(true);
		}

		private void GoSemaphore()
		{
			if (inputManager != null)
			{
				// SetAction by name must yield a DoBuild; otherwise this throws before any type is
				// set.
				var doBuild = inputManager.SetAction(nameof(DoBuild)) as DoBuild;
				if (doBuild == null)
					throw new ArgumentNullException(nameof(doBuild));
				doBuild.SetType(objectTypeRepo.Get("TracksSemaphore"));
			}
		}

		private void GoSemaphorePre()
		{
			if (inputManager != null)
			{
				var doBuild = inputManager.SetAction(nameof(DoBuild)) as DoBuild;
				if (doBuild == null)
					throw new ArgumentNullException(nameof(doBuild));
				doBuild.SetType(objectTypeRepo.Get("TracksSemaphorePre"));
			}
		}

		private void StartNewTrack()
		{
			if (inputManager != null)
				inputManager.SetAction<DoTrackBuildStart>();
			// Fired even when there is no input manager.
			trackLayerStateChanged.Fire();
		}
	}
}
