/*
 * Pushes the values in PlayerSettings into the running scene: post-processing, audio volumes, fog,
 * cloud shadows, camera rotation speed, FPS display, UI scale, light shadows, the recommendation
 * panel and the language. ApplyAll runs once through nextFrameManager5 and again on every
 * GameSettingsChanged signal. Scene objects injected as optional may be absent, so each step
 * checks for them and skips what is missing. Fog, bevel and virtual cameras are found by scene
 * search each time.
 */
using System;
using Cinemachine;
using EntroPi;
using JetBrains.Annotations;
using Recommendations;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using VolumetricFogAndMist;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, 15, false)]
public class PlayerSettingsWatchdog
{
	[Inject]
	[NotNull]
	private PlayerSettings s;

	[Inject]
	[NotNull]
	private LocalizationRepo localization;

	[Inject]
	[NotNull]
	private GameObjectManager gameObjectManager;

	[Inject]
	[NotNull]
	private DiContainer diContainer;

	[InjectOptional]
	private Canvas canvas;

	[InjectOptional]
	private FPSDisplay fpsDisplay;

	[InjectOptional]
	private MusicPlayer musicPlayer;

	[InjectOptional]
	private AmbienceInitialiser ambienceInitialiser;

	[InjectOptional]
	private DayNight dayNight;

	[InjectOptional]
	private CameraController cameraController;

	[InjectOptional]
	private RecommendationSystemDisplay recommendationSystemDisplay;

	[InjectOptional]
	private MapInfo mapInfo;

	[Inject]
	private void Init([NotNull] Signal.GameSettingsChanged gameSettingsChanged, [NotNull] NextFrameManager5 nextFrameManager5)
	{
		gameSettingsChanged.Listen(ApplyAll);
		nextFrameManager5.Register(ApplyAll);
	}

	public void ApplyAll()
	{
		ApplyPostProcessing();
		if (musicPlayer != null)
		{
			musicPlayer.SetVolume(s.Music.value);
		}
		if (ambienceInitialiser != null)
		{
			ambienceInitialiser.UpdateVolume();
		}
		if (ColonistAmbienceWatcher.instance != null)
		{
			ColonistAmbienceWatcher.instance.Update();
		}
		ApplyFog();
		ApplyLight();
		ApplyCameraRotation();
		if (fpsDisplay != null)
		{
			fpsDisplay.gameObject.SetActive(s.FPS);
		}
		ApplyUIScale();
		ApplyShadows();
		ApplyRecommendationSystem();
		diContainer.TryResolve<UserModRepo>();
		localization.ApplyLanguage(s);
	}

	private void ApplyRecommendationSystem()
	{
		if (recommendationSystemDisplay != null && recommendationSystemDisplay.Container != null)
		{
			// The panel is hidden only when map info exists and carries
			// DisableRecommendationsInfo. With no map info it stays visible.
			bool active = mapInfo == null || !mapInfo.HasCI<DisableRecommendationsInfo>(out DisableRecommendationsInfo _);
			recommendationSystemDisplay.Container.SetActive(active);
		}
	}

	private void ApplyCameraRotation()
	{
		foreach (CinemachineVirtualCamera obj in UnityEngine.Object.FindObjectsOfType<CinemachineVirtualCamera>().NN("?"))
		{
			CinemachineOrbitalTransposer cinemachineComponent = obj.GetCinemachineComponent<CinemachineOrbitalTransposer>();
			if (cinemachineComponent != null)
			{
				// The speed grows with the square of the setting: the default 15 gives 180, 25
				// gives 500, and 1 gives 0.8.
				cinemachineComponent.m_XAxis.m_MaxSpeed = 180f * Mathf.Pow((float)s.RotateSpeed.value / 15f, 2f);
			}
		}
	}

	private void ApplyFog()
	{
		// The Fog setting is passed as a bool here, and so are the other on/off settings below.
		UnityEngine.Object.FindObjectOfType<VolumetricFog>()?.SetEnabled(s.Fog);
	}

	private void ApplyUIScale()
	{
		if (canvas != null)
		{
			CanvasScaler component = canvas.GetComponent<CanvasScaler>();
			if (component == null)
			{
				// The canvas must have a CanvasScaler; without one the whole ApplyAll call throws
				// at this point.
				throw new ArgumentNullException("canvasScaler");
			}
			Vector2 referenceResolution = component.referenceResolution;
			// A smaller reference width enlarges the UI. The default 10 keeps 1920, 5 gives 3840
			// (half size), and 14 gives about 1371 (140%).
			referenceResolution.x = 10f / (float)s.UIScale.value * 1920f;
			component.referenceResolution = referenceResolution;
		}
	}

	private void ApplyLight()
	{
		CloudShadows cloudShadows = ((Component)dayNight.Real())?.gameObject.GetComponent<CloudShadows>();
		if (cloudShadows != null)
		{
			cloudShadows.SetEnabled(s.Clouds);
		}
	}

	/// <summary>
	/// Bevel is only applied when a camera controller exists, because of the early return. The
	/// other post-processing effects also need both a PostProcessLayer and a profile on the camera
	/// controller.
	/// </summary>
	private void ApplyPostProcessing()
	{
		if (cameraController == null)
		{
			return;
		}
		PostProcessLayer component = cameraController.GetComponent<PostProcessLayer>();
		PostProcessProfile profile = cameraController.GetComponent<PostProcessVolume>()?.profile;
		if (profile != null && component != null)
		{
			ApplyAntiAliasing(component);
			ApplyAO(profile);
			ApplyBrightness(profile);
			Bloom setting = profile.GetSetting<Bloom>();
			if (setting != null && setting.enabled != null)
			{
				setting.enabled.value = s.Bloom;
			}
			if (cameraController != null)
			{
				cameraController.depthOfFieldEnabled = s.DepthOfField;
			}
		}
		UnityEngine.Object.FindObjectOfType<BevelShaderMB>()?.SetEnabled(s.Bevel);
	}

	private void ApplyBrightness([NotNull] PostProcessProfile ppb)
	{
		ColorGrading setting = ppb.GetSetting<ColorGrading>();
		if (setting != null && setting.postExposure != null)
		{
			// Exposure is 0.5 plus the setting in tenths: 0 gives 0.5, -15 gives -1.0, and 15
			// gives 2.0.
			setting.postExposure.value = 0.1f * (float)s.Brightness.value + 0.5f;
		}
	}

	private void ApplyAO([NotNull] PostProcessProfile ppb)
	{
		AmbientOcclusion setting = ppb.GetSetting<AmbientOcclusion>();
		if (!(setting != null))
		{
			return;
		}
		// Only 0, 1 and 2 change the effect. Any other value leaves ambient occlusion as it was.
		switch (s.AO.value)
		{
		case 0:
			if (setting.enabled != null)
			{
				setting.enabled.value = false;
			}
			break;
		case 1:
			if (setting.enabled != null)
			{
				setting.enabled.value = true;
			}
			if (setting.quality != null)
			{
				setting.quality.value = AmbientOcclusionQuality.Medium;
			}
			break;
		case 2:
			if (setting.enabled != null)
			{
				setting.enabled.value = true;
			}
			if (setting.quality != null)
			{
				setting.quality.value = AmbientOcclusionQuality.High;
			}
			break;
		}
	}

	private void ApplyAntiAliasing([NotNull] PostProcessLayer layer)
	{
		switch (s.Antialiasing.value)
		{
		case 0:
			layer.antialiasingMode = PostProcessLayer.Antialiasing.None;
			break;
		case 1:
			layer.antialiasingMode = PostProcessLayer.Antialiasing.FastApproximateAntialiasing;
			break;
		case 2:
			layer.antialiasingMode = PostProcessLayer.Antialiasing.TemporalAntialiasing;
			break;
		}
	}

	private void ApplyShadows()
	{
		try
		{
			// Errors are logged rather than rethrown, so the recommendation panel and language
			// steps of ApplyAll still run.
			foreach (Light item in gameObjectManager.GetComponentsInChildren<Light>() ?? throw new ArgumentNullException("componentsInChildren"))
			{
				if (!(item == null))
				{
					// Mapping: 2 is soft, 1 is hard, and any other value turns shadows off.
					item.shadows = ((s.Shadows.value == 2) ? LightShadows.Soft : ((s.Shadows.value == 1) ? LightShadows.Hard : LightShadows.None));
				}
			}
		}
		catch (Exception ex)
		{
			Debug.LogError(string.Format("Error applying shadows: {0}", ex));
		}
	}
}
