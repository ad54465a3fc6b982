/*
 * Keeps one reuse pool per road piece kind (short, double short, full, curve, T cross, X cross) so
 * pieces can be recycled. Each get method pops the most recently stored piece of its kind and
 * reactivates it, or instantiates that kind's prefab when its pool is empty. Each store method
 * deactivates a piece and pushes it onto its kind's list. Callers must return pieces through the
 * store method that matches their kind.
 */
using System.Collections.Generic;
using UnityEngine;

public class RoadMaster : MonoBehaviour
{
    public static RoadMaster instance;
    public GameObject shortPrefab;
    public GameObject shortDoublePrefab;
    public GameObject fullPrefab;
    public GameObject curve;
    public GameObject Tcross;
    public GameObject XCross;

    /// <summary>
    /// Each list holds only deactivated pieces, added by its matching store method and removed from
    /// the end by its matching get method, so the last piece stored is the first one reused.
    /// </summary>
    public List<GameObject> unusedShorts = new List<GameObject>();
    public List<GameObject> unusedDoubleShorts = new List<GameObject>();
    public List<GameObject> unusedFulls = new List<GameObject>();
    public List<GameObject> unusedCurves = new List<GameObject>();
    public List<GameObject> unusedTCross = new List<GameObject>();
    public List<GameObject> unusedXCross = new List<GameObject>();

    public GameObject getFull()
    {
        if (unusedFulls.Count > 0)
        {
            // Taking the last element means no elements shift on removal; with three stored fulls,
            // index 2 is returned and Count drops to 2.
            GameObject rbody = unusedFulls[unusedFulls.Count - 1];
            unusedFulls.RemoveAt(unusedFulls.Count - 1);
            // Reactivation is needed because storeFullBody deactivated the piece.
            rbody.SetActive(true);
            return rbody;
        }
        // When the pool is empty, a new copy is made; the pool does not track it until it is
        // passed to storeFullBody.
        return Instantiate(fullPrefab);
    }

    public GameObject getShort()
    {
        if (unusedShorts.Count > 0)
        {
            GameObject rbody = unusedShorts[unusedShorts.Count - 1];
            unusedShorts.RemoveAt(unusedShorts.Count - 1);
            rbody.SetActive(true);
            return rbody;
        }
        return Instantiate(shortPrefab);

    }

    public GameObject getDoubleShort()
    {
        if (unusedDoubleShorts.Count > 0)
        {
            GameObject rbody = unusedDoubleShorts[unusedDoubleShorts.Count - 1];
            unusedDoubleShorts.RemoveAt(unusedDoubleShorts.Count - 1);
            rbody.SetActive(true);
            return rbody;
        }
        return Instantiate(shortDoublePrefab);

    }

    public GameObject getCurve()
    {
        if (unusedCurves.Count > 0)
        {
            GameObject rbody = unusedCurves[unusedCurves.Count - 1];
            unusedCurves.RemoveAt(unusedCurves.Count - 1);
            rbody.SetActive(true);
            return rbody;
        }
        return Instantiate(curve);

    }

    public GameObject getTCross()
    {
        if (unusedTCross.Count > 0)
        {
            GameObject rbody = unusedTCross[unusedTCross.Count - 1];
            unusedTCross.RemoveAt(unusedTCross.Count - 1);
            rbody.SetActive(true);
            return rbody;
        }
        return Instantiate(Tcross);
    }

    public GameObject getXCross()
    {
        if (unusedXCross.Count > 0)
        {
            GameObject rbody = unusedXCross[unusedXCross.Count - 1];
            unusedXCross.RemoveAt(unusedXCross.Count - 1);
            rbody.SetActive(true);
            return rbody;
        }
        return Instantiate(XCross);
    }

    /// <summary>
    /// Any object passed here joins the full pool, whatever prefab it came from. Storing the same
    /// object twice lists it twice, so two later getFull calls would return the same object.
    /// </summary>
    public void storeFullBody(GameObject toStore)
    {
        toStore.SetActive(false);
        unusedFulls.Add(toStore);
    }

    public void storeShort(GameObject toStore)
    {
        toStore.SetActive(false);
        unusedShorts.Add(toStore);
    }

    public void storeDoubleShort(GameObject toStore)
    {
        toStore.SetActive(false);
        unusedDoubleShorts.Add(toStore);
    }

    public void storeCurve(GameObject toStore)
    {
        toStore.SetActive(false);
        unusedCurves.Add(toStore);
    }
    public void storeTcross(GameObject toStore)
    {
        toStore.SetActive(false);
        unusedTCross.Add(toStore);
    }
    /// <summary>
    /// The lists have no size limit, so every stored piece stays alive and inactive until it is
    /// reused.
    /// </summary>
    public void storeXcross(GameObject toStore)
    {
        toStore.SetActive(false);
        unusedXCross.Add(toStore);
    }
}
