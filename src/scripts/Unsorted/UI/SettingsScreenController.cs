/*
 * Rebuilds the settings screen as a grid of controls grouped by category. UpdateUI clears
 * mainPanel, and AddCategory then writes each category's label and one control per setting.
 * FillRow pads with empty labels so that each category fills whole rows of columncount cells.
 * Binary settings become toggle buttons, while Number and String settings become buttons with left
 * and right arrows that call OnLeft and OnRight. The controls' text, icon, color and enabled state
 * are bound to gameSettingsChanged, which UpdateUI fires once the grid is built.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

public class SettingsScreenController : ModalPanel
{
    [Inject, NotNull] private Signal.GameSettingsChanged gameSettingsChanged;
    [Inject, NotNull] private PlayerSettings playerSettings;
    [NotNull] public GameObject mainPanel;
    public int columncount = 5;
    /// <summary>
    /// When false, settings flagged OnlyMainMenu are disabled.
    /// </summary>
    public bool mainMenu = true;

    public override string ButtonID => null;

    void Awake()
    {
        if (mainPanel == null)
        {
            throw new NullReferenceException(nameof(mainPanel));
        }
    }

    public override void UpdateUI()
    {
        mainPanel.ClearChildren();
        Debug.Log("Setting.AllSettings.Count() = " + playerSettings.AllSettings().Count());
        // Each category appears once, in the order of its first setting; null settings are
        // skipped.
        foreach (string unused in playerSettings.AllSettings().Where(e => e != null)
            .Select(s => s.category).Distinct())
        {
            AddCategory(unused);
        }

        gameSettingsChanged.Fire();
    }

    private void AddCategory([NotNull] string cat)
    {
        // Starts at 1 because the category label fills the first cell of its row.
        int i = 1;
        uiRepo.Label(mainPanel).UIText(localization.Get("Settings.Category." + cat) + ":").UITextMargin(
            new Vector4(10, 15, 0, 0));
        FillRow(ref i);
        foreach (Setting setting in playerSettings.AllSettings().Where(s => s != null && s.category == cat))
        {
            CreateSettingButton(setting);
            i++;
        }

        FillRow(ref i);
    }

    /// <summary>
    /// Adds empty labels until i is a multiple of columncount. With 5 columns, the label row takes
    /// i from 1 to 5, and three settings then take i to 8, which is padded to 10. columncount must
    /// be positive, because zero makes the modulo throw.
    /// </summary>
    private void FillRow(ref int i)
    {
        while (i % columncount != 0)
        {
            uiRepo.Label(mainPanel).UIText("");
            i++;
        }
    }

    private void CreateSettingButton([NotNull] Setting _setting)
    {
        Setting setting = _setting;
        switch (setting.type)
        {
            case Setting.SettingType.Binary:

                uiRepo.ButtonLabelIcon(mainPanel)
                    .UIText(() => localization.Get("Settings." + setting.name), gameSettingsChanged)
                    .UITooltip("Settings." + setting.name)
                    .UIEnabled(() => mainMenu || !setting.OnlyMainMenu, gameSettingsChanged)
                    .UIIconName(() => setting.value == 1 ? "Check" : "Close", gameSettingsChanged)
                    .UIAction(() => setting.Toggle())
                    .UIColorImage(() => setting.value == 1 ? uiRepo.ColorSelected : uiRepo.ColorNormal, gameSettingsChanged);

                break;
            case Setting.SettingType.Number:
                // Number and String settings must supply display, which formats value and
                // valueString with the current localization. A missing display throws while the
                // screen is being built.
                Func<int, string, Localization, string> display = setting.display ?? throw new NullReferenceException("display");
                uiRepo.ButtonLabelWithTwoIcons(mainPanel, () => setting.OnLeft(), () => setting.OnRight())
                    .UIEnabled(() => mainMenu || !setting.OnlyMainMenu, gameSettingsChanged)
                    .UIText(() => localization.Get("Settings." + setting.name) + ": " + display(setting.value, setting.valueString, localization), gameSettingsChanged)
                    .UITooltip("Settings." + setting.name);

                break;
            case Setting.SettingType.String:
                Func<int, string, Localization, string> display2 = setting.display ?? throw new NullReferenceException("display");
                uiRepo.ButtonLabelWithTwoIcons(mainPanel, () => setting.OnLeft(), () => setting.OnRight())
                    .UIEnabled(() => mainMenu || !setting.OnlyMainMenu, gameSettingsChanged)
                    .UIText(() => localization.Get("Settings." + setting.name) + ": " + display2(setting.value, setting.valueString, localization), gameSettingsChanged)
                    .UITooltip("Settings." + setting.name);

                break;
            // Other setting types get no control.
            default:
                return;
        }
    }
}
