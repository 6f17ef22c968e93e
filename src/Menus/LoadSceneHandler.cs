/*
 * Scene-loader step that forces a garbage collection on injection and registers Load with
 * NextFrameManager. Load collects again and loads the main scene in single mode with the buffered
 * shared bindings attached.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

public class LoadSceneHandler : MonoBehaviour
{
	[Inject, NotNull] private ZenjectSceneLoader sceneLoader;

	[Inject]
	private void Init([NotNull] NextFrameManager nextFrameManager)
	{
		GC.Collect();
		nextFrameManager.Register(Load);
	}

	private void Load()
	{
		GC.Collect();
		Debug.Log("LoadSceneHandler start Load");

		CodeReflectionBinder.BufferSharedBindings();
		sceneLoader.LoadSceneAsync(SceneNames.MainScene,
		    loadMode: LoadSceneMode.Single,
		    extraBindings: ExtraBindings);
	}

	private void ExtraBindings([NotNull] DiContainer c)
	{
		CodeReflectionBinder.AttachSharedBindings(c);
	}
}
