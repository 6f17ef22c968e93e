/*
 * Holds one game setting as a clamped integer or a string. By default the left and right actions
 * step the value by one through Set. Each Set fires the injected settings-changed signal, which
 * the constructor fills by calling Inject before anything else.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class Setting
{
	public enum SettingType
	{
		Binary,
		Number,
		String
	}

	public readonly string name;

	public readonly string category;

	public int value;

	public int min;

	public int max;

	public string valueString;

	public bool OnlyMainMenu;

	public SettingType type;

	[NotNull]
	public Action OnLeft;

	[NotNull]
	public Action OnRight;

	[CanBeNull]
	public Func<int, string, Localization, string> display;

	[Inject]
	[NotNull]
	private Signal.GameSettingsChanged gameSettingsChanged;

	/// <summary>
	/// A setting reads as true only when value is exactly 1, so 2 on a wider range reads false.
	/// </summary>
	public static implicit operator bool([NotNull] Setting s)
	{
		return s.value == 1;
	}

	public Setting([NotNull] string _category, [NotNull] string _name, int defaultvalue, SettingType _type = SettingType.Binary, int min = 0, int max = 1, [CanBeNull] Func<int, string, Localization, string> display = null, bool onlyMainMenu = false, [CanBeNull] Action _OnLeft = null, [CanBeNull] Action _onRight = null)
	{
		if (_category == null)
		{
			throw new ArgumentNullException("_category");
		}
		if (_name == null)
		{
			throw new ArgumentNullException("_name");
		}
		this.Inject();
		this.min = min;
		this.max = max;
		this.display = display;
		name = _name;
		type = _type;
		category = _category;
		value = defaultvalue;
		OnlyMainMenu = onlyMainMenu;
		OnLeft = _OnLeft ?? new Action(delegate
		{
			Add(-1);
		});
		OnRight = _onRight ?? new Action(delegate
		{
			Add(1);
		});
	}

	public void Toggle()
	{
		// For a 0/1 setting this swaps 0 and 1. It goes through Set, so clamping and the signal
		// still apply.
		Set((1 - value).ToString());
	}

	private void Add(int diff)
	{
		Set((value + diff).ToString());
	}

	public void Set([NotNull] string newval)
	{
		switch (type)
		{
		case SettingType.Binary:
		case SettingType.Number:
			// For example, with min 0 and max 1, the input "5" becomes 1 and "-3" becomes 0.
			value = Mathf.Min(Mathf.Max(newval.ToInt(), min), max);
			valueString = value.ToString();
			break;
		case SettingType.String:
			// String settings keep the text as given and leave value unchanged.
			valueString = newval;
			break;
		}
		gameSettingsChanged.Fire();
	}
}
