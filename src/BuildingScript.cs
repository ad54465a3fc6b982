/*
 * Raises buildings out of the ground. Every building in the shared static underConstruction list
 * is moved up by updateBuilds until it reaches y = 0, and is then dropped from the list. Buildings
 * that are not marked loaded join the list in Start. instantiateBuilding marks its buildings
 * loaded and adds them itself only when their height is below zero. leaveBuilding and
 * restoreBuilding swap each renderer's shared material between two material sets.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingScript : MonoBehaviour
{
    public int population;
    public float ratingCost;
    public float high;

    /// <summary>
    /// Rise in world units per second: a building starting at y = -0.2 reaches 0 after 0.2 / 0.04 =
    /// 5 seconds.
    /// </summary>
    public const float buildSpeed = 0.04f;

    public CityScript city;

    public enum type
    {
        house = 5,
        apartment = 100,
        skyscraper = 5000,
        factory = 50,
        hirise = 600
    }

    public type buildingType;

    public MeshRenderer[] renderers;
    public bool closed;

    public int prefabIndex;
    public bool loaded;


    /// <summary>
    /// Shared by all buildings; updateBuilds removes entries once they finish or are destroyed.
    /// </summary>
    public static List<BuildingScript> underConstruction = new List<BuildingScript>();





    void Start()
    {
        if (!loaded)
        {
            underConstruction.Add(this);
        }
    }

    public static BuildingScript instantiateBuilding(BuildingScript.type typeOfBuilding, int prefabIndex, int rotation, float height, bool isEmpty, Vector3 position)
    {

        GameObject building;

        switch (typeOfBuilding)
        {
            case type.apartment:
                // rotation counts quarter turns around Y, so a value of 3 gives 270 degrees.
                building = Instantiate(GameManager.instance.apartmens[prefabIndex].gameObject, position, Quaternion.Euler(0, 90 * rotation, 0)) as GameObject;
                break;
            case type.house:
                building = Instantiate(GameManager.instance.houses[prefabIndex].gameObject, position, Quaternion.Euler(0, 90 * rotation, 0)) as GameObject;
                break;
            case type.skyscraper:
                building = Instantiate(GameManager.instance.scycrapers[prefabIndex].gameObject, position, Quaternion.Euler(0, 90 * rotation, 0)) as GameObject;
                break;
            case type.hirise:
                building = Instantiate(GameManager.instance.hirises[prefabIndex].gameObject, position, Quaternion.Euler(0, 90 * rotation, 0)) as GameObject;
                break;
            default:
                building = null;
                break;
        }
        BuildingScript script = building.GetComponent<BuildingScript>();
        // Set right after Instantiate and before Start runs, so Start does not add this building a
        // second time.
        script.loaded = true;
        // A height of zero or more keeps the given position's y and leaves the building out of the
        // list.
        if (height < 0)
        {
            building.transform.position = new Vector3(building.transform.position.x, height, building.transform.position.z);
            underConstruction.Add(script);
        }
        return script;
    }



    public void leaveBuilding()
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            // Renderers on originalMaterial get replacementMaterial; every other renderer gets
            // replacementMaterialInst, whatever material it had.
            if (renderers[i].sharedMaterial == GameManager.instance.originalMaterial)
            {
                renderers[i].sharedMaterial = GameManager.instance.replacementMaterial;
            }
            else
            {
                renderers[i].sharedMaterial = GameManager.instance.replacementMaterialInst;
            }
        }
    }
    public void restoreBuilding()
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            // Reverses leaveBuilding: replacementMaterial becomes originalMaterial, and every
            // other renderer gets originalMaterialInst.
            if (renderers[i].sharedMaterial == GameManager.instance.replacementMaterial)
            {
                renderers[i].sharedMaterial = GameManager.instance.originalMaterial;
            }
            else
            {
                renderers[i].sharedMaterial = GameManager.instance.originalMaterialInst;
            }
        }
    }

    public static void updateBuilds()
    {
        for (int i = 0; i < underConstruction.Count; i++)
        {
            // Unity's overloaded == reports destroyed buildings as null, so they are dropped along
            // with finished ones. i-- keeps the next entry from being skipped after RemoveAt.
            if (underConstruction[i] == null || underConstruction[i].build())
            {
                underConstruction.RemoveAt(i);
                i--;
            }
        }
    }

    bool build()
    {
        transform.position += new Vector3(0, buildSpeed * Time.deltaTime, 0);
        // Overshoot past 0 is clamped and reported as finished, so a building already at y = 0
        // finishes on its first call.
        if (transform.position.y > 0)
        {
            transform.position = new Vector3(transform.position.x, 0, transform.position.z);
            return true;
        }
        return false;
    }
}
