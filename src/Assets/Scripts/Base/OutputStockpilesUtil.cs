/*
 * Averages the fill state of output stockpiles that have tiles, giving 1 when none do: fills 0.5
 * and 1 give 0.75.
 */
using System.Linq;

public static class OutputStockpilesUtil {
	public static float Fulfillment(IOutputStockpiles ios) {
		var outstock = ios.OutputStockpiles.Where(o => o.GetTiles().Any());

		if (!outstock.Any()) {
			return 1;
		}

		return outstock.Average(o => o.FillState());
	}
}
