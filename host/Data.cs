// The host's scene data: the plainest working values of the data arrays and lists that the code
// indexes, read from how the code uses them.
using System;
using System.Linq;
using UnityEngine;

public static partial class Host
{
    static void Data(Component script)
    {
        switch (script)
        {
            case GameManager gm:
                // SpawnCities draws a name for each of the 48 cities and never the last one.
                gm.names = Enumerable.Range(1, 49).Select(i => "City " + i).ToList();
                gm.shortcuts = Enumerable.Range(1, 49).Select(i => "C" + i).ToList();
                // One reveal threshold and one colour in the spawn order for each of the 48 cities; the thresholds
                // together pass the million passengers of the passenger achievement (getBreakPoint).
                gm.transportedPassangersToReveal = Enumerable.Range(1, 48).Select(i => 1000 * i).ToArray();
                gm.spawnOrder = Enumerable.Range(0, 48).Select(i => (GameManager.cityType)(i % 7)).ToArray();
                // A colour for each city type: green, yellow, purple, red, gray, brown, blue.
                gm.ColorsOfCities = new[] { new Color(0f, 0.6f, 0f), new Color(1f, 0.9f, 0f), new Color(0.5f, 0f, 0.5f), Color.red,
                    new Color(0.5f, 0.5f, 0.5f), new Color(0.55f, 0.3f, 0.1f), new Color(0f, 0.3f, 1f) };
                // The home town stands in the scene, in the middle of the map's 7x7 grid.
                if (Engine.ActiveScene == 1) gm.basicTownHall = Engine.NewPlaceholder("GameManager.basicTownHall", false).AddComponent<CityScript>();
                break;
            case CityScript city:
                // The town hall's height for each of the three city levels.
                city.townHallHeight = new float[3];
                break;
            case WarningMaker warnings:
                // A slot for each kind of warning.
                warnings.remapedIndexes = new WarningMaker.warnings[Enum.GetValues<WarningMaker.warnings>().Length];
                break;
            case BuildingScript building:
                // A building houses people: a city's population is the sum of its buildings'.
                building.population = 10;
                // The list that holds a building prefab says its type (GameManager.houses, apartmens, hirises, scycrapers).
                string list = building.name;
                building.buildingType = list.Contains("apartmens") ? BuildingScript.type.apartment : list.Contains("hirises") ? BuildingScript.type.hirise
                    : list.Contains("scycrapers") ? BuildingScript.type.skyscraper : BuildingScript.type.house;
                break;
            case TesterScript quarter:
                // A quarter has four building lots.
                Array.Resize(ref quarter.PosCol, 4);
                // Its lots and its skyscraper spot are its own children, in its middle.
                foreach (BoxCollider lot in quarter.PosCol.Append(quarter.Skycraper)) lot.transform.SetParent(quarter.transform, false);
                break;
        }
    }
}
