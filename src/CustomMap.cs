/*
 * Loads one of several preset maps, chosen by the 1-based static index or by the saved game's
 * setting, and answers per-position checks against that map's colour grid. ActivateIt copies the
 * map's flags into statics, hands its texture to the TerrainPlasticer, and fills GameManager's
 * city list from the map's cityHolder, optionally renaming the cities. The verify methods read the
 * plasticer's cols array as a grid 1024 cells wide, with two cells per world unit, and test the
 * blue channel.
 */
using UnityEngine;
using System.Collections.Generic;

public class CustomMap : MonoBehaviour {

	public Texture2D[] treeAndMountainMap;
    public List<Vector2>[] CityPositionsMap;
    public List<string>[] CityNamesMap;
    public List<string>[] CityShortNamesMap;
    public cityHolder[] allCities;

    public bool[] custNames;
    public bool[] customIgnoreMountains;
    public bool[] customColors;

    public static bool currentIgnoreMountains;
    public static bool customCols;

    public TerrainPlasticer plasticier;
    public static int index = 0;

    /// <summary>
    /// While a save is loading, its map choice replaces index before anything is read, so all the
    /// per-map arrays are read at the same entry.
    /// </summary>
    public void ActivateIt(){
        if (SaveGame.loading && SaveGame.instance != null) {
            index = SaveGame.instance.mapSettings;
        }
        initSpecVariables();


		int ind = index - 1;
		plasticier.text = treeAndMountainMap[ind];
		plasticier.Call ();
		// Cleared before AddRange so cities from an earlier activation do not stay in the list.
		GameManager.instance.cities.Clear();

        allCities[ind].gameObject.SetActive(true);
        GameManager.instance.cities.AddRange(allCities[ind].cities);

        bool custNames = getNames();

		// City 0 keeps its own name; every other city takes a random name and its matching
		// shortcut, and both are removed from the lists at the same position so they stay aligned
		// and no pair is handed out twice.
		for (int i = 0; i < GameManager.instance.cities.Count; i++) {
			GameManager.instance.cities[i].fixTheCity();
			GameManager.instance.cities[i].indexInArray = i;
            if(custNames && i > 0){
                int rn = Random.Range(0, GameManager.instance.names.Count - 1);
                GameManager.instance.cities[i].name = GameManager.instance.names[rn];
                GameManager.instance.cities[i].shortcut = GameManager.instance.shortcuts[rn];
                GameManager.instance.names.RemoveAt(rn);
                GameManager.instance.shortcuts.RemoveAt(rn);
            }
		}
	}

    public bool getNames(){
        if (SaveGame.loading && SaveGame.instance != null) {
            index = SaveGame.instance.mapSettings;
        }

        GameManager.instance.basicTownHall = allCities[index - 1].defaultCity;
        return custNames[index - 1];
    }

    public void initSpecVariables(){
        currentIgnoreMountains = customIgnoreMountains[index - 1];
        customCols = customColors[index - 1];
    }

    /// <summary>
    /// Example: an offset of 10.65 along z gives 21.3, so ix is 21 with a fraction of 0.3, which is
    /// over 0.25, so cell ix+1 is tested too. z maps to columns and x to rows, which is why the row
    /// neighbours are plus or minus 1024.
    /// </summary>
    public bool verifyWater(Vector3 pos){
        float custX = (pos.z - GameManager.instance.MinAreaCustom) * 2f;
		float custZ = (pos.x - GameManager.instance.MinAreaCustom) * 2f;
		int ix = Mathf.RoundToInt(custX);
		int iz = Mathf.RoundToInt(custZ);
		custX -= ix;
		custZ -= iz;
		if(custX < -0.25f){
			if(plasticier.cols[ix - 1 + iz * 1024].b > 0.03f) return false;
		}else if(custX > 0.25f){
			if(plasticier.cols[ix + 1 + iz * 1024].b > 0.03f) return false;
		}
		if(custZ < -0.25f){
			if(plasticier.cols[ix - 1024 + iz * 1024].b > 0.03f) return false;
		}else if(custZ > 0.25f){
			if(plasticier.cols[ix + 1024 + iz * 1024].b > 0.03f) return false;
		}
		return (plasticier.cols[ix + iz * 1024].b < 0.025f);
    }

	public bool verifyWaterSoft(Vector3 pos){
		int ix = Mathf.RoundToInt((pos.z - GameManager.instance.MinAreaCustom) * 2);
		int iz = Mathf.RoundToInt((pos.x - GameManager.instance.MinAreaCustom) * 2);
		return (plasticier.cols[ix + iz * 1024].b < 0.05f);
	}

	/// <summary>
	/// Each neighbour's blue value is weighted by the size of its fraction and the total is divided
	/// by 1 plus both sizes, which gives a weighted average. Example: centre 0.02 and neighbour 0.1
	/// at fraction 0.4 give (0.02 + 0.04) / 1.4, about 0.043, which is under 0.05.
	/// </summary>
	public bool verifyWaterSoftWide(Vector3 pos){
		float custX = (pos.z - GameManager.instance.MinAreaCustom) * 2f;
		float custZ = (pos.x - GameManager.instance.MinAreaCustom) * 2f;
		int ix = Mathf.RoundToInt(custX);
		int iz = Mathf.RoundToInt(custZ);
		custX -= ix;
		custZ -= iz;

		float prov = plasticier.cols[ix + iz * 1024].b;

		if(custX < -0.01f){
			prov -= plasticier.cols[ix - 1 + iz * 1024].b * custX;
		}else if(custX > 0.01f){
			prov += plasticier.cols[ix + 1 + iz * 1024].b * custX;
		}
		if(custZ < -0.01f){
			prov -= plasticier.cols[ix - 1024 + iz * 1024].b * custZ;
		}else if(custZ > 0.01f){
			prov += plasticier.cols[ix + 1024 + iz * 1024].b * custZ;
		}
		prov /= 1f + Mathf.Abs(custX) + Mathf.Abs(custZ);
		return (prov < 0.05f);
	}
}
