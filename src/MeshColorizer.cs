/*
 * Gives the mesh a random vertex color from a list. Awake builds one filled color array for each
 * distinct listed color, and UpdateColor picks a color and assigns its cached array to the mesh.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MeshColorizer : MonoBehaviour {
    MeshFilter meshFilter;
    public List<Color> possibleColors;
    private Dictionary<Color, Color[]> colorsToArrays = new Dictionary<Color, Color[]>();
    private Color[] vertexColors;
    private Color usingColor;
    public bool enableColorizing = true;
	
	void Awake () {
	    if (!enableColorizing)
	    {
	        return;
	    }
		meshFilter = GetComponent<MeshFilter>();
		// Each array is sized from the vertex count read here; a duplicate color keeps only its
		// first array.
		foreach (Color color in possibleColors){
		    vertexColors = initColorArray(color, meshFilter.mesh.vertexCount);
			if (!colorsToArrays.ContainsKey(color))
			{
			    colorsToArrays.Add(color, vertexColors);
			}
		}
	}
	
	private Color[] initColorArray(Color c, int count)
    {
        Color[] newColor = new Color[count];
	   
        for (int i = 0; i < count; i++)
	    {
	        newColor[i] = c;
	    }
        return newColor;
	}

	public void UpdateColor()
	{
	    if (!enableColorizing)
	    {
	        return;
	    }
	    // The int overload of Random.Range excludes its upper bound: with 3 colors the index is 0,
	    // 1 or 2.
	    usingColor = possibleColors[UnityEngine.Random.Range(0, possibleColors.Count)];
	    if (meshFilter && meshFilter.mesh && colorsToArrays.ContainsKey(usingColor) && colorsToArrays[usingColor] != null)
	    {

	        meshFilter.mesh.colors = colorsToArrays[usingColor];
	    }
	    else if (meshFilter != null)
	    {
	        if (!colorsToArrays.ContainsKey(usingColor))
	        {
	            UtilScript.LogError("ColorsToArrays does not contain " + usingColor);
	        }
	    }
	}
}
