/*
 * Drives a text label that shows the player's current food, drink or housing total, as selected by
 * mode. Check runs on every everySecondManager tick. It samples the value, keeps the last 60
 * samples in history when showchange is set, colors the text by the fulfillment ratio, and appends
 * the change against the oldest sample. Init also gives a ToolTipShower on the parent a tooltip
 * builder for the same mode, which lists a per-type breakdown. mode must be set before injection,
 * because the tooltip is chosen only at that point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Zenject;

public class WarningController : MonoBehaviour
{
    /// <summary>
    /// Rolling window of up to 60 values from Check, oldest first. It stays empty while showchange
    /// is false.
    /// </summary>
    [NotNull] private readonly List<int> history = new List<int>();
    public UnityEngine.Color colorNormal = new Color(1, 0.6f, 0.6f);
    public UnityEngine.Color colorCritical = new Color(1, 0.6f, 0.6f);
    /// <summary>
    /// When FulfillmentRatio falls below this threshold, colorCritical is used.
    /// </summary>
    public float lowRatio = 1f;
    public bool showchange = true;
    [Inject][NotNull][ItemNotNull] private List<HouseCC> houseCollection;
    [Inject][NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject] [NotNull] private FactionUtil factionUtil;
    [Inject] [NotNull] private InventoryTracker inventoryTracker;
    [Inject] [NotNull] private Localization localization;
    [Inject] [NotNull] private EverySecondManager everySecondManager;
    public WarningMode mode;

    private TextMeshProUGUI textMeshProUGUI;

    [Inject]
    void Init()
    {
        textMeshProUGUI = GetComponent<TextMeshProUGUI>();
        everySecondManager.Register(Check, gameObject, "WarningController.Check");
        if (this == null)
        {
            throw new NullReferenceException(nameof(WarningController));
        }

        // The tooltip is attached only when the parent has a ToolTipShower; otherwise only the
        // label updates.
        if (transform != null && transform.parent != null)
        {
            var tts = transform.parent.GetComponent<ToolTipShower>();
            if (tts != null)
            {
                switch (mode)
                {
                    case WarningMode.Housing:
                        tts.Init(HousingToolTip);

                        break;

                    case WarningMode.Drink:
                        tts.Init(DrinkToolTip);
                        break;

                    case WarningMode.Food: tts.Init(FoodToolTip); break;
                }
            }
        }
    }

    private ToolTipInfo HousingToolTip()
    {
        string title = localization.Get("UI.House");
        var desc = new List<string>();
        desc.Add(localization.Get("UI.House.Desc"));
        string text = localization.Get("UI.House.ForColonists") + "\n";
        // Every object type whose house info allows colonists gets a line, even with no houses
        // built, in which case it reads 0/0. A type that allows both colonists and animals appears
        // in both lists.
        foreach (ObjectType type in objectTypeRepo.All.Where(t => t.houseInfo != null && t.houseInfo.AllowColonists))
        {
            // Totals over every house of this type. For example, two houses of capacity 4 holding
            // 3 and 2 inhabitants give 5/8.
            int capa = houseCollection.Where(e => e.objectType == type).Sum(e => e.type.HousingCapacity);
            int inhabitants = houseCollection.Where(e => e.objectType == type).Sum(e => e.inhabitants.Count);
            text += $" #{type.name}# {type.localizedName}: {inhabitants}/{capa}\n";
        }
        desc.Add(text.TrimEnd());

        string text2 = localization.Get("UI.House.ForAnimals") + "\n";
        foreach (ObjectType type in objectTypeRepo.All.Where(t => t.houseInfo != null && t.houseInfo.AllowAnimals))
        {
            int capa = houseCollection.Where(e => e.objectType == type).Sum(e => e.type.HousingCapacity);
            int inhabitants = houseCollection.Where(e => e.objectType == type).Sum(e => e.inhabitants.Count);
            text2 += $" #{type.name}# {type.localizedName}: {inhabitants}/{capa}\n";
        }
        desc.Add(text2.TrimEnd());

        return new ToolTipInfo(title, desc.ToArray());
    }

    private ToolTipInfo DrinkToolTip()
    {
        string title = localization.Get("UI.Drink");
        List<string> desc = new List<string>();
        desc.Add(localization.Get("UI.Drink.Desc"));
        string text = "";
        foreach (ObjectType type in objectTypeRepo.All.Where(t => t.itemInfo != null && t.itemInfo.IsDrink))
        {
            // Lists every drink type with its current stock, including types at 0.
            int amount = inventoryTracker.GetCurrentAmount(type);
            text += $" #{type.name}# {type.localizedName}: {amount}\n";
        }
        desc.Add(text.TrimEnd());

        return new ToolTipInfo(title, desc.ToArray());
    }


    private ToolTipInfo FoodToolTip()
    {
        string title = localization.Get("UI.Food");
        List<string> desc = new List<string>();
        desc.Add(localization.Get("UI.Food.Desc"));
        string text = "";
        foreach (ObjectType type in objectTypeRepo.All.Where(t => t.itemInfo != null && t.itemInfo.IsFood))
        {
            int amount = inventoryTracker.GetCurrentAmount(type);
            text += $" #{type.name}# {type.localizedName}: {amount}\n";
        }
        desc.Add(text.TrimEnd());
        return new ToolTipInfo(title, desc.ToArray());
    }

    private int GetCurrentValue()
    {
        switch (mode)
        {
            case WarningMode.Food: return inventoryTracker.Food;
            case WarningMode.Drink: return inventoryTracker.Drinks;
            case WarningMode.Housing:
                // Housing reports total capacity across all houses, not the number of inhabitants.
                return houseCollection.Select(hc => hc.type.HousingCapacity).Sum();
        }

        return 0;
    }

    private float FulfillmentRatio
    {
        get {
            float current = GetCurrentValue();
            // Uses float division by the number of non-null, non-animal player faction members.
            // For example, 12 food for 8 colonists gives 1.5, which with lowRatio 1 keeps
            // colorNormal.
            var result = current / factionUtil.All(Faction.Player).Where(e => e != null).Count(a => !a.type.Animal);
            return result;
        }
    }

    private Color TextColor()
    {
        if (FulfillmentRatio < lowRatio)
        {
            return colorCritical;
        }

        return colorNormal;
    }

    private int Change()
    {
        // No change is reported until the window is full. Once it is full, history[0] is the
        // sample taken 59 checks before the current one, so a fall from 100 to 97 gives -3.
        if (history.Count < 60)
        {
            return 0;
        }

        return GetCurrentValue() - history[0];
    }

    private string ChangeString()
    {
        int change = Change();
      
        
        if (change < 0)
        {
            return " (" + change + ")";
        }

        if (change > 0)
        {
            return " (+" + change + ")";
        }

        // With showchange off, history never fills, so Change returns 0 and the label gets no
        // suffix.
        if (!showchange)
        {
            return "";
        }

        return " (+0)";
    }

    private void Check()
    {
        int cur = GetCurrentValue();
        if (showchange)
        {
            // The value is added before trimming, so the list briefly reaches 61 and then the
            // oldest entry is dropped to bring it back to 60.
            history.Add(cur);
        }

        if (history.Count > 60)
        {
            history.RemoveAt(0);
        }

        if (textMeshProUGUI != null)
        {
            textMeshProUGUI.color = TextColor();
            textMeshProUGUI.NN("?").text = cur + ChangeString();
        }
    }
    public enum WarningMode
    {
        Food,
        Drink,
        Housing
    }
}
