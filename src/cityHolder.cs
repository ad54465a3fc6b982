/*
 * Holds inspector references to a default city and a city array, and has no behaviour of its own.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class cityHolder:MonoBehaviour
{
    public CityScript defaultCity;
    public CityScript[] cities;

}
