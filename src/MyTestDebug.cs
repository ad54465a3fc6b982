/*
 * Call finds every BuildingScript, Forrest, TesterScript and RoadScript in the scene and disables
 * their colliders. For buildings and forests only the collider on the object itself is disabled,
 * for testers every collider in their children, and for roads only the first collider found in the
 * object or its children. Nothing here calls Call.
 */
using UnityEngine;

public class MyTestDebug : MonoBehaviour
{

    public void Call()
    {
        BuildingScript[] buildingScripts = GameObject.FindObjectsOfType<BuildingScript>();
        foreach (BuildingScript item in buildingScripts)
        {
            Collider col = item.gameObject.GetComponent<Collider>();
            if (col)
            {
                col.enabled = false;
            }
        }

        TesterScript[] testers = GameObject.FindObjectsOfType<TesterScript>();
        foreach (TesterScript item in testers)
        {
            Collider[] cols = item.gameObject.GetComponentsInChildren<Collider>();
            for (int i = 0; i < cols.Length; i++)
            {
                cols[i].enabled = false;
            }
        }

        Forrest[] forrests = GameObject.FindObjectsOfType<Forrest>();
        foreach (Forrest item in forrests)
        {
            Collider col = item.gameObject.GetComponent<Collider>();
            if (col)
            {
                col.enabled = false;
            }
        }

        RoadScript[] roads = GameObject.FindObjectsOfType<RoadScript>();
        foreach (RoadScript item in roads)
        {
            Collider col = item.gameObject.GetComponentInChildren<Collider>();
            if (col)
            {
                col.enabled = false;
            }
        }
    }
}
