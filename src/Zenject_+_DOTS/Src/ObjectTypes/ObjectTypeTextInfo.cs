/*
 * Assembles the tooltip lines for an object type. GetTooltipTexts starts with the localized
 * description and lets the injected production helper append its lines. It then runs a fixed
 * sequence of Add* helpers, each adding text only when the type carries the matching info, so call
 * order is display order. Any failure is logged through the type's mod when there is one, then
 * rethrown wrapped with the type name. ConstructedFrom and MinedFrom are repository lookups that
 * are also public for other callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true)]
public class ObjectTypeTextInfo
{
	[NotNull] [Inject] ObjectTypeRepo objectTypeRepo;
	[NotNull] [Inject] Localization localization;
	[NotNull] [Inject] RecipieUtil recipieUtil;
	[NotNull] [Inject] TaskGroupRepo taskGroupRepo;
	[NotNull] [Inject] ObjectTypeTextInfoProduction productionTextInfo;

	[NotNull]
	public IEnumerable<string> GetTooltipTexts([NotNull] ObjectType type)
	{
		var TooltipTexts = new List<string>();
		try
		{
			TooltipTexts.Add(type.localizedDesc);
			productionTextInfo.AddTexts(TooltipTexts, type);

			AddMinedFromText(TooltipTexts, type);
			AddRecipieText(TooltipTexts, type);
			AddWorkshopText(TooltipTexts, type);
			AddDecorationText(TooltipTexts, type);
			AddHousingText(TooltipTexts, type);
			AddSocialText(TooltipTexts, type);
			AddPlantText(TooltipTexts, type);
			AddMinableText(TooltipTexts, type);
			AddActorText(TooltipTexts, type);
			AddAnimalText(TooltipTexts, type);
			AddLocomotiveText(TooltipTexts, type);
			AddClaimText(TooltipTexts, type);
			AddToolText(TooltipTexts, type);
			AddItemText(TooltipTexts, type);
			AddRoadText(TooltipTexts, type);
		}
		catch (Exception e)
		{
			if (type.mod != null)
			{
				type.mod.LogError("Error creating tooltips for " + type.name + ":\n" + e);
			}

			// Wrapping keeps the original as the inner exception, and callers get no partial list.
			throw new Exception("Error creating tooltips for " + type.name, e);
		}

		return TooltipTexts;
	}

	[NotNull]
	public IEnumerable<ObjectType> ConstructedFrom([NotNull] ObjectType type)
	{
		// Distinct removes repeated ingredient names before lookup, so an ingredient listed twice
		// gives one entry; the Distinct and the repository lookups are deferred and run again on
		// each enumeration.
		return Util.ParseRecipieString(type.recipeInfo?.Ingredients).Distinct().Select(n => objectTypeRepo.Get(n));
	}

	public void AddToolText([NotNull] List<string> TooltipTexts, [NotNull] ObjectType type)
	{
		if (type.HasCI(out ToolInfo pi))
		{
			// HasCI returning true is not taken to guarantee a non-null component; a null one
			// throws here with the variable name.
			if (pi == null) throw new NullReferenceException(nameof(pi));
			TooltipTexts.Add("#stats " +
			                 localization.Get("UI.ToolTaskType", localization.Get("TaskGroup." + pi.TaskType)));
			TooltipTexts.Add("#stats " + localization.Get("UI.ToolBaseEffect", pi.BaseEffect.ToString()));
		}
	}

	public void AddClaimText([NotNull] List<string> TooltipTexts, [NotNull] ObjectType type)
	{
		if (type.claimInfo != null)
		{
			TooltipTexts.Add("#product " + localization.Get("UI.ClaimRange", type.claimInfo.ClaimRange.ToString()));
		}
	}

	public void AddItemText([NotNull] List<string> TooltipTexts, [NotNull] ObjectType type)
	{
		if (type.HasCI(out ItemInfo ii))
		{
			if (ii == null) throw new NullReferenceException(nameof(ii));
			string s = localization.Get("UI.ItemInfo") + "\n";
			if (ii.IsFood) s += "  ##Food.\n";
			if (ii.IsDrink) s += "  ##Drink.\n";
			// Stack size is read from type.itemInfo rather than ii, and is shown only when more
			// than one fits in a stack.
			if (type.itemInfo != null && type.itemInfo.StackCount > 1)
				s += "  " + localization.Get("UI.Stack", type.itemInfo.StackCount.ToString()) + "\n";

			// Weight 0.75 or less is Light, 1.5 or more is Heavy, and anything between, such as
			// 1.0, stays Normal; the two ranges cannot both match.
			var weigth = localization.Get("UI.Weight.Normal");
			if (ii.Weight <= 0.75f) weigth = localization.Get("UI.Weight.Light");
			if (ii.Weight >= 1.5f) weigth = localization.Get("UI.Weight.Heavy");
			s += "  " + localization.Get("UI.Weight", weigth);
			TooltipTexts.Add(s);
		}
	}

	public void AddRoadText([NotNull] List<string> TooltipTexts, [NotNull] ObjectType type)
	{
		if (type.HasCI(out RoadInfo ri))
		{
			if (ri == null) throw new NullReferenceException(nameof(ri));
			TooltipTexts.Add(localization.Get("UI.SpeedBonus", (ri.SpeedBonus * 100).ToString()));
		}
	}

	public void AddPlantText([NotNull] List<string> TooltipTexts, [NotNull] ObjectType type)
	{
		if (type.HasCI(out PlantInfo pi))
		{
			if (pi == null) throw new NullReferenceException(nameof(pi));
			string s = localization.Get("UI.PlantInfo") + "\n";
			s += "  " + localization.Get("UI.GrowTime", pi.GrowTime.ToString()) + "\n";
			// Rates are fractions shown as whole percents, so 0.456 becomes 46.
			s += "  " + localization.Get("UI.GrowthRateDay", Mathf.RoundToInt(pi.GrowthRateDay*100).ToString()) + "\n";
			s += "  " + localization.Get("UI.GrowthRateNight", Mathf.RoundToInt(pi.GrowthRateNight*100).ToString()) + "\n";
			s += "  " + localization.Get("UI.WaterUsage", Mathf.RoundToInt(pi.WaterUsage*100).ToString()) + "\n";
			// Only fertile tiles are listed. An empty GrowsOnTile allows every fertile tile;
			// otherwise a tile matches when its name appears anywhere inside that string.
			string s1 = objectTypeRepo.All.Where(e => e.tileInfo != null && e.tileInfo.Fertile
			                                          && (string.IsNullOrEmpty(pi.GrowsOnTile) ||
			                                              pi.GrowsOnTile.Contains(e.name)))
				.Select(o => "  #" + o.name + "# " + o.localizedName).Cat("\n");
			s += "  " + localization.Get("UI.GrowsOn") + ":\n" + s1;
			TooltipTexts.Add(s);
		}
	}

	private void AddMinableText([NotNull] List<string> TooltipTexts, [NotNull] ObjectType type)
	{
		if (type.mineableInfo != null)
		{
			var minesTo = Util.ParseRecipieString(type.mineableInfo.MinesTo).Select(n => objectTypeRepo.Get(n));
			if (minesTo.Any())
			{
				// Repeated results are counted, so a type listed three times in MinesTo gives one
				// line starting "3x", and names the repository cannot resolve are dropped.
				string s1 = minesTo.Where(e => e != null).GroupBy(e => e).Select(e => (e.Key, e.Count()))
					.Select(o => $"  {o.Item2}x #{o.Item1.name}# {o.Item1.localizedName}").Cat("\n");
				TooltipTexts.Add(localization.Get("UI.CanBeMined") + ":\n" + s1);
			}
		}
	}

	public void AddLocomotiveText([NotNull] List<string> TooltipTexts, [NotNull] ObjectType type)
	{
		if (type.locomotiveInfo != null)
		{
			TooltipTexts.Add("#product " + localization.Get("UI.MaxSpeed", type.locomotiveInfo.MaxSpeed.ToString()));
			TooltipTexts.Add("#product " + localization.Get("UI.Acceleration", type.locomotiveInfo.Acceleration.ToString()));
		}
	}

	void AddWorkshopText([NotNull] ICollection<string> TooltipTexts, [NotNull] ObjectType type)
	{
		if (type.HasCI(out AbstractWorkshopInfo wi))
		{
			//skip upgrades
			if (wi is UpgradeWorkshopInfo) return;

			// A null wi fails the upgrade test above, because `is` is false for null, and is
			// caught here.
			if (wi == null) throw new NullReferenceException(nameof(wi));
			TooltipTexts.Add(localization.Get("UI.ProducedHere") + ":<br>" + wi.producedHere);
		}
	}

	string ToText([NotNull] ObjectType _type)
	{
		// Gives the same "  #name# localized" line shape that the plant and mineable lists build
		// inline.
		return "  #" + _type.name + "# " + _type.localizedName;
	}

	void AddMinedFromText([NotNull] ICollection<string> TooltipTexts, [NotNull] ObjectType type)
	{
		List<ObjectType> l = MinedFrom(type);

		if (l.Any())
		{
			string s = localization.Get("UI.MinedFrom") + ":\n" + l.Select(ToText).Cat("\n");
			TooltipTexts.Add(s);
		}
	}

	[NotNull]
	public List<ObjectType> MinedFrom([NotNull] ObjectType type)
	{
		// Scans every type; `== true` treats a missing mineableInfo or MinesTo as no match.
		return objectTypeRepo.All.Where(e => e.mineableInfo?.MinesTo?.Contains(type.name) == true).ToList();
	}

	void AddRecipieText([NotNull] ICollection<string> TooltipTexts, [NotNull] ObjectType type)
	{
		if (type.HasCI(out BuildingRecipeInfo ri))
		{
			if (ri == null) throw new NullReferenceException(nameof(ri));
			var s = localization.Get("UI.BuiltFrom") + ":\n" + recipieUtil.BuiltFromLocalized(ri);

			// The multibuild line appears only when one build yields more than one object.
			if (ri.MultiBuild > 1)
				s += "\n" + localization.Get("UI.BuiltFrom.Multibuild", ri.MultiBuild.ToString());

			TooltipTexts.Add(s);
		}
	}

	public void AddSocialText([NotNull] ICollection<string> TooltipTexts, [NotNull] ObjectType type)
	{
		if (type.HasCI(out SocialBuildingInfo _))
		{
			TooltipTexts.Add(localization.Get("UI.SocialBuilding"));
		}
	}

	public void AddHousingText([NotNull] ICollection<string> TooltipTexts, [NotNull] ObjectType type)
	{
		if (type.HasCI(out HouseInfo ri))
		{
			if (ri == null) throw new NullReferenceException("house");
			// A null lookup result is replaced by an empty string, so no null entry reaches the
			// list.
			TooltipTexts.Add(localization.Get("UI.HousingValue", ri.HousingQuality.ToString(), ri.HousingCapacity.ToString()) ?? "");
		}
	}

	public void AddDecorationText([NotNull] ICollection<string> TooltipTexts, [NotNull] ObjectType type)
	{
		if (type.HasCI(out DecorationInfo di))
		{
			if (di == null) throw new NullReferenceException("deco");
			// The value is rounded to one decimal and the range to a whole number, so 2.345 and
			// 3.6 show as 2.3 and 4.
			TooltipTexts.Add("#happy " + localization.Get("UI.DecorationValue", (Mathf.Round(di.Value * 10) / 10f).ToString(),
				                 Mathf.RoundToInt(di.Range).ToString()));
		}
	}

	public void AddActorText([NotNull] List<string> TooltipTexts, [NotNull] ObjectType type)
	{
		if (type.HasCI(out ActorInfo ai))
		{
			if (ai == null) throw new NullReferenceException(nameof(ai));
			string s = localization.Get("UI.ActorInfo") + "\n";
			s += "  " + localization.Get("UI.MovementSpeed", ai.Speed.ToString()) + "\n";
			// Unarmed damage is shown only for actors that have the Combat task group.
			if (ai.TaskGroups.Contains("Combat"))
				s += "  " + localization.Get("UI.DamageUnarmed", ai.UnarmedMeleeAttack.ToString()) + "\n";
			if (type.HasCI(out HitpointInfo hi))
				s += "  " + localization.Get("UI.HitpointMax", hi.MaxHitpoints.ToString()) + "\n";
			s += "  " + localization.Get("UI.TaskGroups",
				     ai.TaskGroups.Select(taskGroupRepo.Get).Where(tg => tg != null && tg.Selectable)
					     .Select(tg => tg.LocalizedName).Cat(", ")) + "\n";
			if (ai.Eats != null)
				s += "  " + localization.Get("UI.Eats",
					     ai.Eats.Where(e => e != null).Select(n => objectTypeRepo.Get(n).localizedName).Cat(", ")) + "\n";
			if (ai.Drinks != null)
				s += "  " + localization.Get("UI.Drinks",
					     ai.Drinks.Where(e => e != null).Select(n => objectTypeRepo.Get(n).localizedName).Cat(", ")) + "\n";
			// Trim removes the trailing newline left by the last appended line.
			TooltipTexts.Add(s.Trim());
		}
	}

	void AddAnimalText([NotNull] List<string> TooltipTexts, [NotNull] ObjectType type)
	{
		if (type.HasCI(out PastureAnimalInfo pi))
		{
			// A null info or an empty Yield adds nothing, instead of throwing like the other
			// helpers.
			if (pi != null && !string.IsNullOrEmpty(pi.Yield))
			{
				ObjectType ot = objectTypeRepo.Get(pi.Yield);
				string ot_text = "#" + ot.name + "# " + ot.localizedName;
				TooltipTexts.Add(localization.Get("UI.PastureYield", ot_text, pi.YieldInterval.ToString()));
			}
		}
	}
}
