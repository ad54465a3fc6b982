using System.Collections.Generic;
using UnityEngine;

//Description: Core scripts of the game. Holds the cities on a route and their colors.
public class Routes
{
/// <summary>
/// Nothing here keeps this list aligned by index with colorsOnRoute.
/// </summary>
public List<CityScript> citiesOnRoute = new List<CityScript>();
public List<GameManager.cityType> colorsOnRoute = new List<GameManager.cityType>();
}
