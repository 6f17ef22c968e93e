/*
 * Holds every player option as a public readonly Setting field, each with its section, key,
 * default value and, for numeric options, a function that formats the value for display. Injection
 * stores this object and the container in static fields, because the language options' step
 * callbacks sit in field initializers and cannot reach the instance. A callback registered with
 * nextFrameManager5 then finishes the language option from LocalizationRepo. PlayerSettingsLoader
 * and PlayerSettingsWatchdog read the same fields through AllSettings and directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, Bind.SceneAll, false)]
public class PlayerSettings
{
	/// <summary>
	/// Set in Init and read by the static ChangeLanguage, which throws if Init has not run yet.
	/// </summary>
	[NotNull]
	private static DiContainer diContainer;

	[NotNull]
	private static PlayerSettings instance;

	[Inject]
	[NotNull]
	private Zenject.Lazy<LocalizationRepo> localizationRepo;

	/// <summary>
	/// Formats a language option by looking up the "language" entry in that language's dictionary.
	/// For example, arg2 "de" returns allDicts["de"]["language"]. A null code, an unknown code or a
	/// missing entry each give "?".
	/// </summary>
	[CanBeNull]
	private string LanguageDisplay(int arg1, [CanBeNull] string arg2, [CanBeNull] Localization arg3)
	{
		if (arg2 != null && localizationRepo.Value.allDicts.ContainsKey(arg2))
		{
			Dictionary<string, string> dictionary = localizationRepo.Value.allDicts[arg2];
			if (dictionary != null && dictionary.ContainsKey("language"))
			{
				return dictionary["language"];
			}
		}
		return "?";
	}

	[Inject]
	private void Init([NotNull] DiContainer container, [NotNull] PlayerSettingsLoader a, [NotNull] NextFrameManager5 nextFrameManager5)
	{
		instance = this;
		diContainer = container;
		// LateInit is not run during injection but through the callback given to
		// nextFrameManager5, and it resolves LocalizationRepo from the container at that point.
		nextFrameManager5.Register(delegate
		{
			LateInit(container);
		});
	}

	private void LateInit([NotNull] DiContainer container)
	{
		LocalizationRepo localizationRepo = container.Resolve<LocalizationRepo>();
		if (localizationRepo == null)
		{
			throw new ArgumentNullException("localization");
		}
		// The Language field is declared with range 0..1 and no formatter, so both are replaced
		// here: with four available languages, max becomes 3.
		Language.max = localizationRepo.AvailableLanguages.Count - 1;
		Language.display = LanguageDisplay;
	}

	[NotNull]
	public IEnumerable<Setting> AllSettings()
	{
		// Reflection returns the public fields, so every public field must be a Setting or this
		// cast throws. The private static fields are not included.
		return from f in GetType().GetFields()
			select (Setting)f.GetValue(this);
	}

	/// <summary>
	/// Moves the current language by diff within AvailableLanguages and clamps the result to the
	/// list's ends. For example, with [en, de, fr] and current "fr", diff +1 stays at "fr" and diff
	/// -1 gives "de". A current value that is not in the list restarts at index 0.
	/// </summary>
	private static void ChangeLanguage(int diff)
	{
		UnityEngine.Debug.Log($"ChangeLanguage diff = {diff}");
		if (diContainer == null)
		{
			throw new NullReferenceException("diContainer");
		}
		if (instance == null)
		{
			throw new NullReferenceException("instance");
		}
		LocalizationRepo localizationRepo = diContainer.Resolve<LocalizationRepo>();
		if (localizationRepo == null)
		{
			throw new ArgumentNullException("localization");
		}
		string str = instance.Language.valueString;
		UnityEngine.Debug.Log("cur = " + str);
		int num = localizationRepo.AvailableLanguages.IndexOf(str);
		if (num != -1)
		{
			num += diff;
			if (num < 0)
			{
				num = 0;
			}
			if (num >= localizationRepo.AvailableLanguages.Count)
			{
				num = localizationRepo.AvailableLanguages.Count - 1;
			}
		}
		else
		{
			num = 0;
		}
		string text = localizationRepo.AvailableLanguages[num];
		UnityEngine.Debug.Log("newlanguage = " + text);
		if (text == null)
		{
			throw new NullReferenceException("newlanguage");
		}
		instance.Language.Set(text);
		ObjectTypeRepo objectTypeRepo = diContainer.Resolve<ObjectTypeRepo>();
		// After the language changes, ObjectTypeRepo's strings are initialised again if that repo
		// resolves.
		objectTypeRepo?.InitStrings();
	}

	[NotNull]
	public readonly Setting Antialiasing = new Setting("Graphics", "AA", 2, Setting.SettingType.Number, 0, 2, (int x, string a, Localization b) => x switch
	{
		1 => "FXAA", 
		0 => "Off", 
		_ => "TAA", 
	});

	[NotNull]
	public readonly Setting Bloom = new Setting("Graphics", "Bloom", 1);

	[NotNull]
	public readonly Setting DepthOfField = new Setting("Graphics", "DOF", 1);

	[NotNull]
	public readonly Setting Bevel = new Setting("Graphics", "Bevel", 1);

	[NotNull]
	public readonly Setting Fog = new Setting("Graphics", "Fog", 1);

	[NotNull]
	public readonly Setting Lights = new Setting("Graphics", "Lights", 1);

	/// <summary>
	/// Stored in tenths, so -15..15 displays as "-1.5" to "1.5".
	/// </summary>
	[NotNull]
	public readonly Setting Brightness = new Setting("Graphics", "Brightness", 0, Setting.SettingType.Number, -15, 15, (int x, string a, Localization b) => "" + (float)x / 10f);

	[NotNull]
	public readonly Setting AO = new Setting("Graphics", "AO", 2, Setting.SettingType.Number, 0, 2, (int x, string _, Localization l) => x switch
	{
		1 => l?.Get("Setting.AO.Medium", Array.Empty<string>()), 
		0 => l?.Get("Setting.AO.Off", Array.Empty<string>()), 
		_ => l?.Get("Setting.AO.High", Array.Empty<string>()), 
	});

	[NotNull]
	public readonly Setting FPS = new Setting("Graphics", "FPS", 0, Setting.SettingType.Binary);

	/// <summary>
	/// Stored as tenths of full size: 5..14 displays as 50%..140%, and the default 10 is 100%.
	/// </summary>
	[NotNull]
	public readonly Setting UIScale = new Setting("Graphics", "UIScale", 10, Setting.SettingType.Number, 5, 14, (int x, string a, Localization b) => x * 10 + "%");

	[NotNull]
	public readonly Setting HitAnimations = new Setting("Graphics", "Hit", 1);

	[NotNull]
	public readonly Setting Shadows = new Setting("Graphics", "Shadows", 2, Setting.SettingType.Number, 0, 2, (int x, string _, Localization l) => x switch
	{
		1 => l.Get("Setting.Shadows.Hard", Array.Empty<string>()), 
		0 => l.Get("Setting.Shadows.Off", Array.Empty<string>()), 
		_ => l.Get("Setting.Shadows.Soft", Array.Empty<string>()), 
	});

	[NotNull]
	public readonly Setting Music = new Setting("Audio", "Music", 8, Setting.SettingType.Number, 0, 10, (int x, string a, Localization b) => x * 10 + "%");

	[NotNull]
	public readonly Setting Ambience = new Setting("Audio", "Ambience", 10, Setting.SettingType.Number, 0, 10, (int x, string a, Localization b) => x * 10 + "%");

	[NotNull]
	public readonly Setting VoiceAmbience = new Setting("Audio", "VoiceAmbience", 10, Setting.SettingType.Number, 0, 10, (int x, string a, Localization b) => x * 10 + "%");

	[NotNull]
	public readonly Setting Sound = new Setting("Audio", "Sound", 10, Setting.SettingType.Number, 0, 10, (int x, string a, Localization b) => x * 10 + "%");

	[NotNull]
	public readonly Setting RightDrag = new Setting("Gameplay", "RightDrag", 1);

	[NotNull]
	public readonly Setting AssistMode = new Setting("Other", "AssistMode", 1);

	[NotNull]
	public readonly Setting ShowMarkers = new Setting("Gameplay", "ShowMarkers", 1);

	[NotNull]
	public readonly Setting BorderScroll = new Setting("Gameplay", "Scroll", 0, Setting.SettingType.Binary);

	[NotNull]
	public readonly Setting ScrollSpeed = new Setting("Gameplay", "ScrollSpeed", 7, Setting.SettingType.Number, 1, 15, (int x, string a, Localization b) => "x" + x);

	[NotNull]
	public readonly Setting RotateSpeed = new Setting("Gameplay", "RotateSpeed", 15, Setting.SettingType.Number, 1, 25, (int x, string a, Localization b) => "x" + x);

	[NotNull]
	public readonly Setting Clouds = new Setting("Graphics", "Clouds", 1);

	[NotNull]
	public readonly Setting Weather = new Setting("Graphics", "Weather", 1);

	/// <summary>
	/// Each step is three minutes: 2 displays "6m", and 0 displays "off".
	/// </summary>
	[NotNull]
	public readonly Setting Autosave = new Setting("Other", "Autosave", 1, Setting.SettingType.Number, 0, 5, (int x, string a, Localization b) => (x != 0) ? (x * 3 + "m") : "off");

	/// <summary>
	/// A String setting whose steps call ChangeLanguage(-1) and ChangeLanguage(+1) instead of
	/// counting. Its max and display are filled in later by LateInit.
	/// </summary>
	[NotNull]
	public readonly Setting Language = new Setting("Other", "Language", 0, Setting.SettingType.String, 0, 1, null, onlyMainMenu: true, delegate
	{
		ChangeLanguage(-1);
	}, delegate
	{
		ChangeLanguage(1);
	});

	[NotNull]
	public readonly Setting Debug = new Setting("Other", "Debug", 1);

	[NotNull]
	public readonly Setting Tooltips = new Setting("Other", "Tooltips", 1);

	[NotNull]
	public readonly Setting StreamDeck = new Setting("Other", "StreamDeck", 0);

	[NotNull]
	public readonly Setting PauseOnDefocus = new Setting("Other", "PauseOnDefocus", 1);

	[NotNull]
	public readonly Setting LocalizationHelp = new Setting("Other", "LocalizationHelp", 0);

	[NotNull]
	public readonly Setting Surveys = new Setting("Other", "Surveys", 1);
}
