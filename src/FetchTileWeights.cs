/*
 * Loads tile weights from text, either the cached or downloaded copy handled by the FetchService
 * base or the bundled "weights" resource, and splits it into one weight dictionary and one
 * variable dictionary per labelled bucket. Awake keeps a single instance alive across scene loads.
 * Start has to build typeNames before calling Parse, because handleLine uses it to tell tile-type
 * entries from named variables. Parse cuts the text into {label} body pairs, and handleLine turns
 * each body into dictionaries and stores them in the fields matching the label. Header pairs are
 * gathered separately and only replace weightHeader once every bucket has parsed.
 */
using UnityEngine;
using System.Collections.Generic;

public class FetchTileWeights : FetchService
{
 
	/// <summary>
	/// Set by the first instance's Awake and read through GetInstance.
	/// </summary>
	private static FetchTileWeights myInstance;
	/// <summary>
	/// Each weightsN/variablesN pair is filled from the bucket labelled N, for example "{750}"
	/// fills weights750 and variables750. A label that doesn't appear leaves the pair as it was.
	/// </summary>
	public Dictionary<Tile.TileType,int> weights0;
	public Dictionary<string,int> variables0;
	public Dictionary<Tile.TileType,int> weights250;
	public Dictionary<string,int> variables250;
	public Dictionary<Tile.TileType,int> weights500;
	public Dictionary<string,int> variables500;
	public Dictionary<Tile.TileType,int> weights750;
	public Dictionary<string,int> variables750;
	public Dictionary<Tile.TileType,int> weights1000;
	public Dictionary<string,int> variables1000;
	public Dictionary<Tile.TileType,int> weights1500;
	public Dictionary<string,int> variables1500;
	public Dictionary<Tile.TileType,int> weights2000;
	public Dictionary<string,int> variables2000;
	public Dictionary<Tile.TileType,int> weights2500;
	public Dictionary<string,int> variables2500;
	public Dictionary<Tile.TileType,int> weights3000;
	public Dictionary<string,int> variables3000;
	public Dictionary<Tile.TileType,int> weights4000;
	public Dictionary<string,int> variables4000;
	public Dictionary<Tile.TileType,int> weights5000;
	public Dictionary<string,int> variables5000;
	
	/// <summary>
	/// Filled from buckets labelled "Yard" and "Roof".
	/// </summary>
	public Dictionary<Tile.TileType,int> weightsYard;
	public Dictionary<string,int> variablesYard;
	public Dictionary<Tile.TileType,int> weightsRoof;
	public Dictionary<string,int> variablesRoof;
	
	/// <summary>
	/// Maps each enum name, as given by ToString, to its value, so a name in the file can be
	/// matched exactly (case-sensitive).
	/// </summary>
	public Dictionary<string,Tile.TileType> typeNames;
	/// <summary>
	/// Pairs from the "Header" bucket, replaced as a whole only when a Parse call succeeds.
	/// </summary>
	public Dictionary<string,string> weightHeader;
	
	public static FetchTileWeights GetInstance {get {return myInstance;}}
	
	protected override string BaseKeyString()
	{
		return "FetchTileWeights";
	}
	
	protected override string RemoteFile()
	{
		return "weights.txt";
	}
	
	protected override string ResourcesPath()
	{
		return "weights";
	}
	
	protected override string LocalCacheFile()
	{
		return "weights.txt";
	}
	
	/// <summary>
	/// Returns false, so downloads stay enabled and ReadCachedContents defers to the base class.
	/// </summary>
	bool ForceDefaultWeights()
	{
		return false;
	}
	
	
	protected override bool DisableDownload ()
	{
		return ForceDefaultWeights();
	}
	
	protected override string ReadCachedContents()
	{
		if( ForceDefaultWeights() )
		{
			TextAsset defaultWeightText = (TextAsset)Resources.Load( ResourcesPath(),typeof(TextAsset));
			return defaultWeightText.text;
		}
		return base.ReadCachedContents();
	}
		
    protected override void Awake ()
    {
		// A later copy destroys its own game object, so the first instance and its data survive.
		if ( myInstance != null )
		{
			Destroy(gameObject);
			return;
		}
		
		myInstance = this;
		DontDestroyOnLoad(gameObject);
    }

	protected override void Start ()
	{
		typeNames = new Dictionary<string, Tile.TileType>();
		
		// This must run before Parse, since handleLine looks up every entry name here.
		foreach (Tile.TileType tileType in System.Enum.GetValues(typeof(Tile.TileType)))
		{
			typeNames.Add( tileType.ToString(),tileType);
		}
		
		// Starts empty so weightHeader is never null, even when no cached contents exist.
		weightHeader = new Dictionary<string, string>();
							
		string contents = ReadCachedContents();
		if( contents != null )
		{
			Parse( contents );
		}
		
		base.Start();
	}
		
	public void ApplyDefaultWeights()
	{
		UtilScript.LogError( "Reverting to default weights, likely because cached or network weights are broken!" );
		// Parses the bundled resource in place of the current data. Parse catches its own errors,
		// so a broken resource only logs.
		TextAsset defaultWeightText = (TextAsset)Resources.Load( ResourcesPath(),typeof(TextAsset));
		Parse( defaultWeightText.text );
		
	}

		
    /// <summary>
    /// Finds the first "*name*=" and returns the text after it up to the next '\n'. Only the
    /// no-newline case is trimmed, so a '\r' before the newline stays in the result. It returns
    /// null when the key is absent.
    /// </summary>
    string getProperty( string contents, string name)
    {
        // Traverses the file looking for name value pairs delimited by an equal sign

        string s = "*" + name + "*=";
        int startIndex = contents.IndexOf(s);
        if( startIndex >= 0 )
        {
            int start = startIndex + s.Length;
            int index = contents.IndexOf( "\n", start );
			
            if( index < 0 )
            {
                //no \n, get the rest of the string
				
                return contents.Substring(start).Trim();
            }
            else
            {
                //return contents up to \n
                return contents.Substring( start, index-start );
            }
        }
        return null;
    }

	protected override void Parse (string contents)
	
	{
		// Any exception from splitting, Dictionary.Add or int.Parse skips the lines below and
		// leaves this true. Buckets handled before the failure keep their new dictionaries.
		bool failed = true;
		
		// well its pretty simple, basically its string.spliting stuff
		
		try
		{
			Dictionary<string,string> tmpHeader = new Dictionary<string, string>();
			
			// "{0}*A*[5]{250}*B*[7]" splits into ["", "0", "*A*[5]", "250", "*B*[7]"], so odd
			// indexes hold labels and the next index holds that label's body. A trailing '{' or
			// '}' makes i+1 run past the end, which throws.
			string[] buckets = contents.Split('{','}');
			
			// note we stepping through the bucket two at a time
			for (int i = 1; i < buckets.Length; i+= 2)
			{
 				Dictionary<Tile.TileType,int> weightDict = new Dictionary<Tile.TileType, int>();
				Dictionary<string,int> variableDict = new Dictionary<string, int>();
				
				string label = buckets[i];
				string body = buckets[i+1];
				
				handleLine(tmpHeader, weightDict, variableDict, label, body);
				
			}

			// Swapped in only after every bucket has parsed.
			weightHeader = tmpHeader;
			failed = false;
			
			if(VersionNo.GetInstance != null)
				VersionNo.GetInstance.SetText();
			
		}
		catch{ }
		
		if (failed) UtilScript.LogError("Error while trying to apply weights");
	}	
	
	/// <summary>
	/// Scans each line of body for words wrapped in '*...*' or '[...]'. Lines holding exactly two
	/// words become entries, and any other line is ignored.
	/// </summary>
	void handleLine( Dictionary<string,string> tmpHeader, Dictionary<Tile.TileType,int> weightDict, Dictionary<string,int> variableDict, string label, string body)
	{

		string word = string.Empty;
		
		// Declared outside the line loop, so a word left open at a line break carries on into the
		// next line's text.
		bool adding = false;
		
		string[] lineList = body.Split(new char[]{'\n','\r'});
		
		foreach(string line in lineList)
		{
		
			char[] chars = line.ToCharArray();
			List<string> delimitedList = new List<string>();
				
			// line checking, parses / ignores stars
			// square brackets will be used to flag chance factors
			for( int i = 0; i < line.Length; i++)
			{
				// An opening mark is only seen while no word is open. While a word is open, '*' or
				// ']' closes it instead.
				if( chars[i] == '*' || chars[i] == '[')
				{
					if( !adding )
					{
						adding = true;
						word = string.Empty;
						continue;
					}
				}
				
				if(chars[i] == '*' || chars[i] == ']' )
				{
					if( adding )
					{
					
						adding = false;
						
						delimitedList.Add( word );
						word = string.Empty;
						continue;
					}
				}
				// '!' ends the line, so anything after it is a comment.
				if(chars[i] == '!')
					break;
				
				if( adding ) 
				{	
					word += chars[i];				
				}
			}
			
			// For "*Name*[40]": if Name is a tile-type name, it becomes weightDict[type] = 40.
			// Otherwise it becomes variableDict["Name"] = 40. A name of "Exclude" leaves type as
			// Exclude, so the entry goes into variableDict under an empty key.
			if( delimitedList.Count == 2 && label != "Header" )
			{
				
				Tile.TileType type = Tile.TileType.Exclude;
				string variable = string.Empty;
				
				if( typeNames.ContainsKey(delimitedList[0]) )
				{
					type = typeNames[delimitedList[0]];
				}
				else
				{
					variable = delimitedList[0];
				}
				
				// A value that isn't a number throws FormatException, and a repeated name makes
				// Add throw. Parse catches both.
				int weight = int.Parse( delimitedList[1] );
				if( type != Tile.TileType.Exclude)
				{
					weightDict.Add( type, weight );
				}
				else
				{
					variableDict.Add( variable, weight );
				}
					
			}
			else if( label== "Header" && delimitedList.Count == 2)
			{
				// A repeated header key throws, and Parse catches it.
				tmpHeader.Add(delimitedList[0], delimitedList[1] );
			}
		}
		
		
		
		// "Header" and any unlisted label match nothing here, so their weight and variable
		// dictionaries are dropped.
		if (label == "0")
		{
			weights0 = weightDict;
			variables0 = variableDict;
			}
		else if (label == "250")
		{
		   	weights250 = weightDict;
			variables250 = variableDict;
			}
		else if (label == "500")
		{
			weights500 = weightDict;
			variables500 = variableDict;
			}
		else if (label == "750")
		{
			weights750 = weightDict;
			variables750 = variableDict;
			}			
		else if (label == "1000")
		{
			weights1000 = weightDict;
			variables1000 = variableDict;
			}
		else if (label == "1500")
		{
			weights1500 = weightDict;
			variables1500 = variableDict;
			}
		else if (label == "2000")
		{
			weights2000 = weightDict;
			variables2000 = variableDict;
			}
		else if (label == "2500")
		{
			weights2500 = weightDict;
			variables2500 = variableDict;
			}
		else if (label == "3000")
		{
			weights3000 = weightDict;
			variables3000 = variableDict;
			}
		else if (label == "4000")
		{
			weights4000 = weightDict;
			variables4000 = variableDict;
			}
		else if (label == "5000")
		{
			weights5000 = weightDict;
			variables5000 = variableDict;
			}
		else if (label == "Roof")
		{
			weightsRoof = weightDict;
			variablesRoof = variableDict;
			}
		else if (label == "Yard")
		{
			weightsYard = weightDict;
			variablesYard = variableDict;
			}
		
		
	}	
		
}
