/*
 * Shows a single yes/no confirmation panel. The static Open call stores the callbacks and text on
 * the one registered instance. Yes or No runs its callback and hides the panel.
 */
using System;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy)]
public class ConfirmationController : MonoBehaviour
{
	public TextMeshProUGUI text;

	private void Start()
	{
		// Registers the instance and hides the panel until Open is called.
		instance = this;
		gameObject.SetActive(false);
	}

	public static void Open([CanBeNull] Action _OnYes, [CanBeNull] Action _OnNo, [CanBeNull] string _text)
	{
		// Before Start has run, the action proceeds as if confirmed.
		if (instance == null)
		{
			Debug.LogWarning("Confirmation Controller not initialised");
			_OnYes?.Invoke();
			return;
		}

		instance.OnYes = _OnYes;
		instance.OnNo = _OnNo;
		if (instance.text != null)
		{
			instance.text.text = _text;
			Debug.Log("instance.text.text = " + instance.text.text);
		}

		instance.gameObject.SetActive(true);
	}

	public void Yes()
	{
		OnYes?.Invoke();

		if (this == null) throw new NullReferenceException("this");

		if (gameObject == null) throw new NullReferenceException(nameof(gameObject));
		gameObject.SetActive(false);
	}

	public void No()
	{
		OnNo?.Invoke();

		if (this == null) throw new NullReferenceException("this");

		if (gameObject == null) throw new NullReferenceException(nameof(gameObject));
		gameObject.SetActive(false);
	}

	private static ConfirmationController instance;
	private Action OnYes;
	private Action OnNo;
}
