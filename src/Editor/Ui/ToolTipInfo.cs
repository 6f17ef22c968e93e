/*
 * Builds tooltip content as a main line plus a list of additional lines, from plain text, an
 * object type with quality, a recipe, a mod description or a tier's cargo targets. The type,
 * recipe and mod constructors call this.Inject() before reading localized strings, relying on it
 * to fill the required Localization field and whichever optional services are bound. The
 * object-type tooltip adds production, stock and trade lines only for services that were injected.
 * Lines carry inline markup such as #name# tags, <br>, <i> and color tags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;


public class ToolTipInfo
{
	public string tooltipTextMain;
	[NotNull] public List<string> tooltipTextAdditional;
	public string localizationBaseKey;
	/// <summary>
	/// Read right after this.Inject() in the type, recipe and mod constructors; the targets
	/// constructor takes its Localization as a parameter instead.
	/// </summary>
	[Inject, NotNull] Localization localization;
	
	/// <summary>
	/// Optional services stay null when not bound, and each is checked before use, so the type
	/// tooltip just leaves out that section.
	/// </summary>
	[InjectOptional, CanBeNull] InventoryTracker inventoryTracker;
	[InjectOptional, CanBeNull] ItemInfoTool itemInfoTool;
	[InjectOptional, CanBeNull] TagRepo tagRepo;
	[InjectOptional, CanBeNull] ProductionTargetCalculator productionTargetCalculator;
	[InjectOptional, CanBeNull] ProductionTargetTracker productionTargetTracker;

	public ToolTipInfo([CanBeNull] string text, [NotNull] params string[] additional)
	{
		if (additional == null) throw new ArgumentNullException(nameof(additional));

		// A null main text shows as a question mark; the additional strings are copied into a new
		// list.
		tooltipTextMain = text ?? "?";
		tooltipTextAdditional = additional.ToList();
	}
	
	/// <summary>
	/// Generate a tooltip from an object type, including its quality, production targets, stock
	/// and trade prices.
	/// </summary>
	public ToolTipInfo([NotNull] ObjectType type, int quality = 0)
	{
		if (type == null) throw new ArgumentNullException(nameof(type));

		// Must run before localization is read below.
		this.Inject();
		tooltipTextMain = type.localizedName;
		if (type.toolInfo != null)
		{
			// Tools get a quality suffix from the key Quality.Level plus the number, e.g. quality
			// 2 reads Quality.Level2.
			tooltipTextMain += " (" + localization.Get("Quality.Level" + quality) + ")";
			
			
			// A tool above base quality shows its description and its previous quality level as
			// the source, then returns early, skipping the production, stock and price lines.
			if (quality != 0)
			{
				tooltipTextAdditional = new List<string>();
				tooltipTextAdditional.Add(type.localizedDesc);
				// The cited level is quality minus one, so quality 2 cites Quality.Level1.
				var prev = "  #" + type.name + "# " + type.localizedName + " (" + localization.Get("Quality.Level" + (quality - 1)) +
				           ")";
				tooltipTextAdditional.Add(localization.Get("UI.ProducedFrom") + ":<br>" + prev + "<br>" + prev);
				return;
			}
		}

		// ToList makes a new list, so appending below leaves the type's own texts unchanged; a
		// null source gives an empty list.
		tooltipTextAdditional = type.tooltipTexts?.ToList() ?? new List<string>();
		if (type.IsItem)
		{
			if (!(productionTargetCalculator is null))
			{
				var acrossData = productionTargetCalculator.GetTarget(type, type, 0);
				
				var p = localization.Get("UI.ProductionTarget.TooltipTitle") + "\n";
				// The per-island line appears only when this type has a tracked target; progress
				// is a fraction shown as a rounded percentage, e.g. 0.456 becomes 46.
				if (!(productionTargetTracker is null) && productionTargetTracker.targets.ContainsKey(type))
				{
					p += "  " + localization.Get("UI.ThisIsland",
						$"{productionTargetTracker.targets[type]}",
						$"{Mathf.RoundToInt(productionTargetTracker.progress * 100)}") + "\n";
				}
				// The across-islands figure is rounded up to a multiple of five, e.g. 12 gives
				// ceil(2.4) = 3, shown as 15, while 10 stays 10.
				p += "  " + localization.Get("UI.AcrossIslands", $"{Mathf.CeilToInt(acrossData / 5f) * 5}") + "\n";


				if (!(inventoryTracker is null))
				{
					try
					{
						// Stock is the inventory amount plus matching items in constructions plus
						// the ship's cargo hold when a ship instance exists.
						var currentInStock = inventoryTracker.GetCurrentAmount(type);
						if (!(tagRepo is null))
						{
							currentInStock += tagRepo.GetItemsInConstructions().Count(e => e == type);
						}
						
						if (ShipCC.instance != null)
						{
							currentInStock += ShipCC.instance.cargoHold.Count(type);
						}

						p += "  " + localization.Get("UI.CurrentlyInStock", currentInStock.ToString());
					}
					catch (Exception e)
					{
						// A failure while counting stock is logged and only the stock line is
						// dropped; the target lines are still added below.
						Debug.LogError($"Error adding inv string for {type}: {e}");
					}
				}

				tooltipTextAdditional.Add(p);
			}

			if (!(itemInfoTool is null))
			{
				// Import shows double the item price, e.g. price 10 shows 20 for import and 10 for
				// export.
				if (itemInfoTool.CanBeImported(type))
				{
					tooltipTextAdditional.Add(localization.Get("UI.Item.Import",
						(itemInfoTool.Price(type) * 2).ToString()));
				}

				if (itemInfoTool.CanBeExported(type))
				{
					tooltipTextAdditional.Add(localization.Get("UI.Item.Export", itemInfoTool.Price(type).ToString()));
				}
			}
		}
	}

	public ToolTipInfo([NotNull] string text)
	{
		if (text == null) throw new ArgumentNullException(nameof(text));
		// Only the key is stored; this constructor sets neither the main nor the additional texts.
		localizationBaseKey = text;
	}

	/// <summary>
	/// Create a recipe tooltip with a more complex tooltip, including all the materials that are consumed, and what objects are created, including their amounts.
	/// </summary>
	public ToolTipInfo([NotNull] Recipe recipe)
	{
		if (recipe == null) throw new ArgumentNullException(nameof(recipe));

		this.Inject();
		tooltipTextAdditional = new List<string>();
		if (recipe.outputs != null && recipe.outputs.Any())
		{
			// The first output is the headline product, and its repeat count sets the amount, e.g.
			// outputs [plank, plank, sawdust] give 2x plank.
			var typemain = recipe.outputs.FirstOrDefault();
			if (typemain != null)
			{
				var amount = recipe.outputs.Count(e => e == typemain);
				tooltipTextMain = $"{amount}x {typemain.localizedName}";
				var tooltips = new List<string>();
				if (recipe.inputs.Any())
				{
					// Inputs are grouped by type so duplicates merge into one line with an (Nx)
					// suffix; single items get no suffix.
					tooltips.Add(localization.Get("UI.Recipe.Inputs") + "\n" +
					             recipe.inputs.Where(e => !(e is null)).GroupBy(e => e, e => e)
						             .Where(e => !(e.Key is null))
						             .Select(e => "#" + e.Key.name + "# " + e.Key.localizedName + " " +
						                          (e.Count() > 1 ? "(" + e.Count() + "x)" : ""))
						             .Cat("\n"));
				}

				// This section appears only when some output differs from the headline one, and it
				// groups the outputs after the first entry.
				if (recipe.outputs.Where(e => e != typemain).Any())
				{
					tooltips.Add(localization.Get("UI.Recipe.AdditionalOutputs") + "\n" +
					             recipe.outputs.Skip(1).Where(e => !(e is null)).GroupBy(e => e, e => e)
						             .Where(e => !(e.Key is null))
						             .Select(e => "#" + e.Key.name + "# " + e.Key.localizedName + " " +
						                          (e.Count() > 1 ? "(" + e.Count() + "x)" : ""))
						             .Cat("\n"));
				}

				tooltips.AddRange(typemain.tooltipTexts);
				tooltips.Add(localization.Get("UI.RecipieHint"));
				// Replaces the empty list set at the start; with no outputs the tooltip keeps that
				// empty list and no main text.
				tooltipTextAdditional = tooltips;
			}
		}
	}

	public ToolTipInfo([NotNull] UserModInfoCollection modInfoCollection)
	{
		if (modInfoCollection == null) throw new ArgumentNullException(nameof(modInfoCollection));

		this.Inject();
		// A mod with both info and authors gets the full description; otherwise it is shown by its
		// directory with a leading ! and an error line.
		if (modInfoCollection.modinfo != null && modInfoCollection.authors != null)
		{
			tooltipTextMain = localization.Get($"Mod.{modInfoCollection.modinfo.ModName}");
			var contains = modInfoCollection.thingsAdded.Cat(", ");
			tooltipTextAdditional = new List<string>()
			{
				"<i>" + localization.Get($"Mod.{modInfoCollection.modinfo.ModName}.Desc") + "</i><br>",
				localization.Get("Mod.MadeBy") + ": " +
				modInfoCollection.authors.Where(a => !(a is null)).Select(a => a.AuthorName).Cat(", "),
				localization.Get("Mod.Version") + ": " + modInfoCollection.modinfo.Version,
				localization.Get("Mod.Requires") + ": " + modInfoCollection.modinfo.Required?.Cat(", "),
				localization.Get("Mod.Contains") + ": " + contains,
			};
			// The last line depends on the own flag, falling back to an empty string if the lookup
			// returns null.
			tooltipTextAdditional.Add(localization.Get(modInfoCollection.own ? "Mod.Owned" : "Mod.Steam") ?? "");
			if (modInfoCollection.ErrorMessages != null)
			{
				tooltipTextAdditional.Add("#unhappy Errors: " + modInfoCollection.ErrorMessages);
			}
		}
		else
		{
			tooltipTextMain = "!" + modInfoCollection.Directory;
			tooltipTextAdditional = new List<string>()
			{
				"#unhappy Error loading mod.",
				modInfoCollection.ErrorMessages
			};
		}
	}

	public ToolTipInfo([NotNull] Dictionary<ObjectType, int> targets,
		[NotNull] List<ValueTuple<ObjectType, int>> cargo,
		int tier,
		Localization localization)
	{
		if (targets is null) throw new ArgumentNullException(nameof(targets));

		var t = "";
		foreach (var target in targets)
		{
			// Targets with a zero amount or a null type are skipped.
			if (target.Value == 0 || target.Key is null)
			{
				continue;
			}

			var count = cargo.Count(e => e.Item1 == target.Key);
			// A target whose cargo count reaches the goal is greyed out, e.g. 3 of 5 shows 3/5
			// normally while 5 of 5 shows in grey.
			if (count < target.Value)
			{
				t += $" #{target.Key.name}# {target.Key.localizedName}: {count}/{target.Value}\n";
			}
			else
			{
				t += $" #{target.Key.name}# <color=#777777>{target.Key.localizedName}: {count}/{target.Value}</color>\n";
			}
		}

		if (localization is null) throw new NullReferenceException(nameof(localization));

		tooltipTextMain = localization.Get("UI.TargetsForTier", tier.ToString());
		// TrimEnd removes the trailing newline left by the last target line.
		tooltipTextAdditional = new List<string>()
		{
			t.TrimEnd(),
		};
	}
}
