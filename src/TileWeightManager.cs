using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Picks the type of the next track tile from FetchTileWeights' tables: roof and yard tiles from
/// their own tables, road tiles from the distance band the runner has reached (0, 250, 500 ... 5000
/// metres). A band's "ringBalance" variable sets how many ring rows stay in the middle lane.
/// </summary>
public class TileWeightManager
{
	public static TileWeightManager _instance = new TileWeightManager();

	/// <summary>
	/// Percent of ring rows left in the middle lane; the rest RingGroup shifts a lane aside.
	/// </summary>
	public int ringBalance = 100;

	private static readonly int[] bands = { 0, 250, 500, 750, 1000, 1500, 2000, 2500, 3000, 4000, 5000 };

	public static Tile.BuildInfo GetTile(TileGenerator.TileSet tileSet, Tile.TileFormat format, bool allowTurns, bool prevTileWasObstacle = false)
	{
		TileGenerator.TileSet pathSet = PathSet(tileSet);
		Tile.BuildInfo picked;
		switch (format)
		{
		case Tile.TileFormat.terrain:
			picked = new Tile.BuildInfo(Tile.TileType.TerrainTile, TerrainSet(pathSet));
			break;
		case Tile.TileFormat.straight:
			picked = new Tile.BuildInfo(Tile.TileType.Straight, pathSet);
			break;
		case Tile.TileFormat.turn:
			picked = new Tile.BuildInfo(Tile.TileType.Turn, pathSet);
			break;
		case Tile.TileFormat.pit:
		case Tile.TileFormat.trench:
			// Pits and trenches are both pit rows; a trench is a pit row whose tile sets trench.
			picked = new Tile.BuildInfo(Tile.TileType.PitRow, pathSet);
			break;
		default:
			picked = new Tile.BuildInfo(_instance.PickWeighted(pathSet, allowTurns, prevTileWasObstacle), pathSet);
			break;
		}

		WeightingProfiler.instance.Count(picked);
		return picked;
	}

	/// <summary>
	/// Types that stand in the runner's way; after one of them only a free tile may follow.
	/// </summary>
	public static bool IsObstacleType(Tile.TileType type)
	{
		switch (type)
		{
		case Tile.TileType.JumpAvoidDeath:
		case Tile.TileType.JumpLeanAvoidDeath:
		case Tile.TileType.JumpSlideAvoidDeath:
		case Tile.TileType.CarRow:
		case Tile.TileType.SlideAvoidDeath:
		case Tile.TileType.StumbleCenter:
		case Tile.TileType.StumbleSide:
		case Tile.TileType.PitRow:
			return true;
		}
		return false;
	}

	static bool IsTurnType(Tile.TileType type)
	{
		return type == Tile.TileType.Turn || type == Tile.TileType.FastTurn;
	}

	Tile.TileType PickWeighted(TileGenerator.TileSet pathSet, bool allowTurns, bool prevTileWasObstacle)
	{
		Dictionary<string, int> variables;
		Dictionary<Tile.TileType, int> weights = WeightsFor(pathSet, out variables);

		if (variables != null && variables.ContainsKey("ringBalance"))
		{
			ringBalance = variables["ringBalance"];
		}
		if (weights == null)
		{
			UtilScript.LogError("No tile weights for " + pathSet + ", laying a straight");
			return Tile.TileType.Straight;
		}

		List<Tile.TileType> candidates = new List<Tile.TileType>();
		List<int> candidateWeights = new List<int>();
		int total = 0;
		foreach (KeyValuePair<Tile.TileType, int> entry in weights)
		{
			Tile.TileType type = entry.Key;
			// Terrain and excluded tiles never make up the path.
			if (entry.Value <= 0 || type == Tile.TileType.TerrainTile || type == Tile.TileType.Exclude)
			{
				continue;
			}
			if ((!allowTurns && IsTurnType(type)) || (prevTileWasObstacle && IsObstacleType(type)))
			{
				continue;
			}
			candidates.Add(type);
			candidateWeights.Add(entry.Value);
			total += entry.Value;
		}
		if (total == 0)
		{
			return Tile.TileType.Straight;
		}

		int roll = Random.Range(0, total);
		for (int i = 0; i < candidates.Count; i++)
		{
			roll -= candidateWeights[i];
			if (roll < 0)
			{
				return candidates[i];
			}
		}
		return candidates[candidates.Count - 1];
	}

	/// <summary>
	/// Roof and yard have their own tables; the road, and a set whose table is missing, uses the
	/// highest distance band the runner has passed that the weights file fills.
	/// </summary>
	Dictionary<Tile.TileType, int> WeightsFor(TileGenerator.TileSet pathSet, out Dictionary<string, int> variables)
	{
		variables = null;
		FetchTileWeights tables = FetchTileWeights.GetInstance;
		if (tables == null)
		{
			return null;
		}
		if (pathSet == TileGenerator.TileSet.Roof && tables.weightsRoof != null)
		{
			variables = tables.variablesRoof;
			return tables.weightsRoof;
		}
		if (pathSet == TileGenerator.TileSet.Yard && tables.weightsYard != null)
		{
			variables = tables.variablesYard;
			return tables.weightsYard;
		}

		float distance = PlayerController.GetInstance != null ? PlayerController.GetInstance.Distance : 0f;
		Dictionary<Tile.TileType, int> weights = null;
		foreach (int band in bands)
		{
			if (band > distance && weights != null)
			{
				break;
			}
			Dictionary<string, int> bandVariables;
			Dictionary<Tile.TileType, int> bandWeights = BandWeights(tables, band, out bandVariables);
			if (bandWeights != null)
			{
				weights = bandWeights;
				variables = bandVariables;
			}
		}
		return weights;
	}

	static Dictionary<Tile.TileType, int> BandWeights(FetchTileWeights tables, int band, out Dictionary<string, int> variables)
	{
		switch (band)
		{
		case 0: variables = tables.variables0; return tables.weights0;
		case 250: variables = tables.variables250; return tables.weights250;
		case 500: variables = tables.variables500; return tables.weights500;
		case 750: variables = tables.variables750; return tables.weights750;
		case 1000: variables = tables.variables1000; return tables.weights1000;
		case 1500: variables = tables.variables1500; return tables.weights1500;
		case 2000: variables = tables.variables2000; return tables.weights2000;
		case 2500: variables = tables.variables2500; return tables.weights2500;
		case 3000: variables = tables.variables3000; return tables.weights3000;
		case 4000: variables = tables.variables4000; return tables.weights4000;
		default: variables = tables.variables5000; return tables.weights5000;
		}
	}

	/// <summary>
	/// The path set a request belongs to; terrain sets map back to their path set.
	/// </summary>
	public static TileGenerator.TileSet PathSet(TileGenerator.TileSet tileSet)
	{
		switch (tileSet)
		{
		case TileGenerator.TileSet.Roof:
		case TileGenerator.TileSet.RoofTerrain:
			return TileGenerator.TileSet.Roof;
		case TileGenerator.TileSet.Yard:
		case TileGenerator.TileSet.YardTerrain:
			return TileGenerator.TileSet.Yard;
		default:
			return TileGenerator.TileSet.Road;
		}
	}

	public static TileGenerator.TileSet TerrainSet(TileGenerator.TileSet tileSet)
	{
		switch (PathSet(tileSet))
		{
		case TileGenerator.TileSet.Roof:
			return TileGenerator.TileSet.RoofTerrain;
		case TileGenerator.TileSet.Yard:
			return TileGenerator.TileSet.YardTerrain;
		default:
			return TileGenerator.TileSet.RoadTerrain;
		}
	}
}
