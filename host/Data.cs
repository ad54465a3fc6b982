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
                // One reveal threshold and one colour in the spawn order for each of the 48 cities.
                gm.transportedPassangersToReveal = Enumerable.Range(1, 48).Select(i => 200 * i).ToArray();
                gm.spawnOrder = Enumerable.Range(0, 48).Select(i => (GameManager.cityType)(i % 7)).ToArray();
                // A colour for each city type: green, yellow, purple, red, gray, brown, blue.
                gm.ColorsOfCities = new[] { new Color(0f, 0.6f, 0f), new Color(1f, 0.9f, 0f), new Color(0.5f, 0f, 0.5f), Color.red,
                    new Color(0.5f, 0.5f, 0.5f), new Color(0.55f, 0.3f, 0.1f), new Color(0f, 0.3f, 1f) };
                // The home town stands in the scene, in the middle of the map's 7x7 grid.
                // A colour for each product on the minimap's city icons.
                gm.colorOfProducts = Enumerable.Repeat(Color.white, Enum.GetValues<GameManager.Resource>().Length).ToArray();
                if (Engine.ActiveScene == 1) gm.basicTownHall = Engine.NewPlaceholder("GameManager.basicTownHall", false).AddComponent<CityScript>();
                break;
            case CityScript city:
                // The town hall's height for each of the three city levels.
                city.townHallHeight = new float[3];
                // A city carries its icon on the minimap's middle layer.
                var icon = city.gameObject.AddComponent<MinimapIconHolder>();
                icon.city = city;
                icon.Layerpriority = MinimapIconHolder.priority.Medium;
                break;
            case WarningMaker warnings:
                // A slot for each kind of warning.
                warnings.remapedIndexes = new WarningMaker.warnings[Enum.GetValues<WarningMaker.warnings>().Length];
                break;
            case GUI_Tycoon gui:
                // The tooltip panel starts hidden until a tooltip shows it.
                gui.tooltipGO.SetActive(false);
                break;
            case minimapScript minimap:
                // A tree is a 2x2 block of forest green on the map.
                minimap.colorsOfTrees = Enumerable.Repeat(new Color(0.1f, 0.4f, 0.1f), 4).ToArray();
                break;
            case BuildingScript building:
                // A building houses people: a city's population is the sum of its buildings'.
                building.population = 10;
                break;
            case TesterScript quarter:
                // A quarter has four building lots.
                Array.Resize(ref quarter.PosCol, 4);
                break;
        }
    }
}
