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
                // One reveal threshold and one colour in the spawn order for each of the 49 cities, the home town with them.
                gm.transportedPassangersToReveal = Enumerable.Range(1, 49).Select(i => 200 * i).ToArray();
                gm.spawnOrder = Enumerable.Range(0, 49).Select(i => (GameManager.cityType)(i % 7)).ToArray();
                // A colour for each city type: green, yellow, purple, red, gray, brown, blue.
                gm.ColorsOfCities = new[] { new Color(0f, 0.6f, 0f), new Color(1f, 0.9f, 0f), new Color(0.5f, 0f, 0.5f), Color.red,
                    new Color(0.5f, 0.5f, 0.5f), new Color(0.55f, 0.3f, 0.1f), new Color(0f, 0.3f, 1f) };
                // Each building prefab is of its list's type and knows its index there, by which a save names it.
                foreach (var (list, kind) in new[] { (gm.houses, BuildingScript.type.house), (gm.apartmens, BuildingScript.type.apartment),
                    (gm.scycrapers, BuildingScript.type.skyscraper), (gm.hirises, BuildingScript.type.hirise) })
                    for (int i = 0; i < list.Count; i++) { list[i].buildingType = kind; list[i].prefabIndex = i; }
                // The home town stands in the scene, in the middle of the map's 7x7 grid. It is revealed from the start and
                // is the first of the cities, whose index a save keeps: 49 with the 48 that SpawnCities adds, one seed each.
                if (Engine.ActiveScene == 1)
                {
                    gm.basicTownHall = Engine.NewPlaceholder("GameManager.basicTownHall", false).AddComponent<CityScript>();
                    gm.basicTownHall.revealed = true;
                    gm.cities.Add(gm.basicTownHall);
                }
                break;
            case GUI_Tycoon gui:
                // The autosave warning is shown only while an autosave is due.
                gui.autosaveWarning.SetActive(false);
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
                break;
            case RoadScript road:
                // A road serves a truck depot only once one is built by it (GameManager's depot prefab shares the name).
                road.depot = null;
                break;
            case TesterScript quarter:
                // A quarter has four building lots.
                Array.Resize(ref quarter.PosCol, 4);
                // The lots and the skyscraper spot stand on the quarter, as the prefab's children.
                foreach (Collider lot in quarter.PosCol.Append(quarter.Skycraper)) lot.transform.SetParent(quarter.transform, false);
                break;
        }
    }
}
