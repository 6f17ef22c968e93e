/*
 * Supplies the world map on demand: GetWorldMap returns the map already held in globalInfo, or
 * else loads it from a saved game when a filename is set, or else generates a fresh one.
 * Generation creates a WorldMap and islands through the DI container and places the islands at
 * spread-out random points. It gives each island terrain modifier names and a size by its rank
 * along the map's diagonal, then has the map build island links.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy)]
public class WorldMapGenerator : MonoBehaviour {
	[Zenject.Inject][NotNull]GlobalInfo globalInfo;
	[Zenject.Inject][NotNull]private DiContainer           diContainer;
	[Zenject.Inject][NotNull]private MapModifierRepo        mapModifierRepo;
	
	[NotNull]private const string Names = "Adelberga,Adelfrieda,Adelgund,Adelheid,Adelinde,Alrun,Almut,Alsuna,Alwina,Amalberga,Amalhilde,Amelinde,Arnfriede,Arnhild,Asbirg,Astrid,Baldegund,Baltrun,Bathilde,Bernhild,Berta,Bertrun,Berthild,Bilhildis,Brigitte,Blidhilde,Blitgard,Borghild,Bothilde,Brunhilde,Burghilde,Dagmar,Dagny,Daglind,Dankrun,Dietberga,Dietgund,Diethilde,Dietlind,Dietmute,Dietrun,Edburga,Edelgard,Edeltraud,Edigna,Edlinde,Eghilt,Eldrid,Elfgard,Elfleda,Elfriede,Elfrun,Elke,Erdmuthe,Erkhild,Erkengard,Erlfriede,Erlgard,Erltrud,Ermenhild,Ermlinde,Ernfriede,Erngart,Erntrud,Farhilde,Fehild,Ferun,Fladhild,Folkhilde,Frankhild,Frauke,Fredegard,Freya,Friedburg,Friedegund,Friederike,Friederun,Friedhilde,Friedlinde,Frodelinde,Frodegard,Fulberta,Gefion,Gelsa,Gerhild,Gerlinde,Gertrud,Gesa,Gisela,Giselberta,Giselheid,Gislinde,Gismara,Giseltraud,Godelind,Godberta,Godehild,Gudrun,Gudula,Gunborg,Gundberta,Gundlinde,Gunhild,Hadberta,Hadmut,Hagarun,Hallgard,Hedwig,Hede,Helgard,Heidrun,Heike,Heilrun,Heilswint,Heilwig,Helmburg,Helga,Helgard,Hella,Helmtraud,Herlinde,Hermintrud,Herrada,Herta,Hildburg,Hildegard,Hildegund,Hildrun,Hiltrud,Hilke,Hulda,Iduna,Ingeborg,Ingrid,Inghild,Ingrun,Irmela,Irmgard,Irmhild,Irmina,Irmlinde,Irmintrud,Isantrud,Klothilde,Kriemhild,Kunheide,Kunigunde,Kunna,Kunrada,Landerun,Lanthild,Liebgard,Lidwina,Lindbrun,Lindgard,Lioba,Luitberga,Luithilde,Lykke,Marada,Margard,Margund,Mathilde,Medegund,Meinhild,Merlinde,Mildburga,Mildred,Minnegard,Nanna,Northild,Nortrud,Nortrun,Norwiga,Notburga,Oda,Odarike,Ortlind,Ortrun,Ortrud,Osgard,Osrun,Ostara,Otberga,Othilde,Radegund,Ragnhild,Ragangardis,Ragelind,Raskild,Ratlind,Reimut,Reinswind,Richlind,Rigmor,Richardis,Rinelda,Rodegard,Rodehild,Romilda,Rosalinde,Rosamunde,Roswitha,Rotraud,Runhild,Salgard,Sarhild,Saskia,Saxhild,Schwanhilde,Siegberta,Siglinde,Sieghild,Sigrid,Signe,Sigrun,Silke,Sisgard,Siv,Solveigh,Stilla,Sunhild,Svea,Swanewit,Swidgard,Swingard,Tanka,Teuderun,Thorgard,Thora,Thrasolde,Thusnelda,Tilrun,Trudhild,Ulfhild,Ulrike,Ursula,Uta,Valborga,Volkhilde,Vrederun,Walburga,Waldegund,Waltraud,Waltrun,Wernhild,Wibke,Wigberta,Widogard,Wilarda,Wilburga,Wilfrieda,Wilgard,Wiltrud,Wintrud,Wisgard,Wolfhild,Wunna";

	[NotNull]public WorldMap GetWorldMap() {
		if (globalInfo == null) {
			throw new NullReferenceException(nameof(globalInfo));
		}
		// The map is only loaded or generated while none is held, so repeated calls return the
		// same instance.
		if (globalInfo.worldMap == null) {
			Debug.Log($"globalInfo.filename = {globalInfo.filename}");
			if (globalInfo.filename != null) {
				SerializableRepresentationOfGameState serializableRepresentationOfGameState = globalInfo.DeserializeGameState();
				if (serializableRepresentationOfGameState == null) {
					throw new NullReferenceException(nameof(serializableRepresentationOfGameState));
				}
				// Draining the enumerator runs every deserialization step at once; the map is then
				// expected in globalInfo.worldMap, checked below.
				var enumerator = serializableRepresentationOfGameState.Deserialize();
				while (enumerator.MoveNext()) {
				}
				// Cleared so that if the map is later nulled, the next call generates a new map
				// instead of reloading the same file.
				globalInfo.filename = null;
			} else {
				Generate();	
			}
		}
		if (globalInfo.worldMap == null) {
			throw new NullReferenceException("globalInfo.worldMap");
		}
		return globalInfo.worldMap.NN("globalInfo.GetWorldMap()");
	}

	private void Generate() {
		globalInfo.filename   = null;
		globalInfo.worldMap = diContainer.Instantiate<WorldMap>();
		GenerateIslands(globalInfo.worldMap);
		globalInfo.worldMap.GenerateIslandLinks();
	}

	/// <summary>
	/// Maps f to a terrain modifier name, with the modifiers ordered by the sum of their
	/// PositionInWorld; e.g. with 4 modifiers, f = 0.5 gives floor(0.5*4) = 2, the third, and f = 1
	/// is clamped to 0.999, giving index 3, the last.
	/// </summary>
	[NotNull]private string TypeAt(float f) {
		if (mapModifierRepo.TerrainModifiers == null) {
			throw new NullReferenceException("mapModifierRepo.TerrainModifiers");
		}
		var x = mapModifierRepo.TerrainModifiers
			.Where(e => e != null)
			.OrderBy(tt => tt.CI<TerrainInfo>()?.PositionInWorld.Sum())
			.ToList();
		
		var i = Mathf.FloorToInt(Mathf.Clamp(f, 0, 0.999f)*x.Count);
		return x.ElementAt(i).NN("?").name;
	}

	private void GenerateIslands([NotNull] WorldMap wm) {
		// Sorting by x + y ranks islands along the diagonal, so the terrain and size strata below
		// progress across the map.
		List<Vector2> spawnpositions =
				GenerateSpawnPositions(globalInfo.IslandCount, 1000)
			.OrderBy(i => i.x + i.y)
			.ToList();

		// Island i of n gets the names at i/n and (i+1)/n; Distinct leaves one name when both land
		// on the same modifier.
		var stratifiedTypes = spawnpositions.Count.Times(i => new[] { TypeAt((float)i / spawnpositions.Count), TypeAt((float)(i + 1) / spawnpositions.Count)    }.Distinct().ToArray() );
		
		var sizes =  new string[] { "MapSizeTiny", "MapSizeSmall" , "MapSizeNormal", "MapSizeBig", "MapSizeHuge"};
		// Size index is floor(i/n*5), capped at 4; e.g. n = 10, i = 3 gives 1.5, so
		// "MapSizeSmall".
		var stratifiedSizes = spawnpositions.Count.Times(i => { return sizes[(int) Mathf.Min(i / (float) (spawnpositions.Count)*sizes.Length, sizes.Length-1)];}).ToArray();
		var j = 0;
		// Both sequences have one entry per position, so Zip pairs every island; j is the island
		// index passed to Init and used for sizes.
		foreach (var (pos, ter) in spawnpositions.Zip(stratifiedTypes, (pos, ter) => (pos, ter))) {
			var type   = stratifiedSizes[j].NN("stratifiedSizes");
			var island = diContainer.Instantiate<Island>();
			island.Init(j, pos,  ter, type);
			island.name = Names.CommaSplit().RandomOrDefault() + " island";
			Debug.Log($"{j}: {island.modifiers.Select(m => m.name).Cat("\n")} ");
			wm.islands.Add(island);
			j ++;
		}
	}
	
	[NotNull]
	private IEnumerable<Vector2> GenerateSpawnPositions(int n, int tries = 1000) {
		var points = new List<Vector2>() { RandomVector() };
		while(points.Count < n) {
			Vector2 best  = Vector2.zero;
			float   _best = 0;
			for (int tri = 0; tri < tries; tri++) {
				Vector2 attempt = RandomVector();
				float min = points.Min(v => (v-attempt).sqrMagnitude);
				// A _best near zero counts as no candidate yet, so the first attempt is always
				// taken.
				if (Math.Abs(_best) < 0.0001f || min > _best) {
					best = attempt;
					_best = min;
				}
			}
			points.Add(best);
		}
		return points;
	}

	private Vector2 RandomVector() {
		// x spans 0 to 2 and y spans 0 to 1, giving a map twice as wide as it is tall.
		return new Vector2(UnityEngine.Random.value * 2, UnityEngine.Random.value);
	}
}
