using System.Collections.Generic;
using System.Text;

/// <summary>
/// Counts the tiles the weight manager picks, per tile set and type, so the share each type
/// really gets can be compared with the weights.
/// </summary>
public class WeightingProfiler
{
	public static WeightingProfiler instance = new WeightingProfiler();

	private Dictionary<string, int> counts = new Dictionary<string, int>();
	private int total;

	public void Count(Tile.BuildInfo picked)
	{
		string key = picked._tileSet + "/" + picked._type;
		int count;
		counts.TryGetValue(key, out count);
		counts[key] = count + 1;
		total++;
	}

	public string Report()
	{
		StringBuilder report = new StringBuilder("Tiles picked: " + total);
		List<string> keys = new List<string>(counts.Keys);
		keys.Sort();
		foreach (string key in keys)
		{
			report.Append("\n  " + key + ": " + counts[key] + " (" + (100 * counts[key] / total) + "%)");
		}
		return report.ToString();
	}
}
