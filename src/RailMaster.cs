/*
 * Pools rail pieces and wagons so they can be reused instead of created and destroyed.
 * storeGameObject and storeVagoon detach an object, deactivate it and push it onto the list kept
 * for its type. loadGameObject and loadVagoon pop the most recently stored object of the requested
 * type, or clone the matching prefab when that list is empty. They then place the object at the
 * origin transform and parent it there. An object must be stored under the same type it will later
 * be requested as, since the lists are keyed only by the type passed in.
 */
using System.Collections.Generic;
using UnityEngine;

public class RailMaster : MonoBehaviour {

    /// <summary>
    /// Inactive rail pieces waiting for reuse, one list per diagonalType value handled below;
    /// storeGameObject appends to them and loadGameObject takes from their end.
    /// </summary>
    public List<GameObject> unusedStraightDiagonal = new List<GameObject>();
    public List<GameObject> unusedSmallCurve = new List<GameObject>();
    public List<GameObject> unusedSmallCurveRot = new List<GameObject>();
    public List<GameObject> unusedSmallCurveI = new List<GameObject>();
    public List<GameObject> unusedSmallCurveIRot = new List<GameObject>();
    public List<GameObject> unusedSikana = new List<GameObject>();
    public List<GameObject> unusedSikanaRot = new List<GameObject>();
    public List<GameObject> unusedCurveRot = new List<GameObject>();
    public List<GameObject> unusedCurve = new List<GameObject>();

    /// <summary>
    /// Pools for the four extra small curve variants, whose enum values are spelled with
    /// underscores (extraSmallCurve_I, extraSmallCurve_Rot, extraSmallCurve_I_Rot) while the lists
    /// are not.
    /// </summary>
    public List<GameObject> unusedExtraSmallCurve = new List<GameObject>();
    public List<GameObject> unusedExtraSmallCurveRot = new List<GameObject>();
    public List<GameObject> unusedExtraSmallCurveI = new List<GameObject>();
    public List<GameObject> unusedExtraSmallCurveIRot = new List<GameObject>();

    public static RailMaster instance;

    /// <summary>
    /// Prefabs that loadGameObject clones when the pool for a type is empty; a prefab left unset
    /// makes Instantiate fail for that type.
    /// </summary>
    public GameObject straightDiagonal;
    public GameObject smallCurve;
    public GameObject smallCurveRot;
    public GameObject smallCurveI;
    public GameObject smallCurveIRot;
    public GameObject Sikana;
    public GameObject SikanaRot;
    public GameObject Curve;
    public GameObject CurveRot;

    public GameObject extraSmallCurve;
    public GameObject extraSmallCurveRot;
    public GameObject extraSmallCurveI;
    public GameObject extraSmallCurveIRot;

    /// <summary>
    /// Returns a rail piece to its pool; the caller should not keep using it, and storing the same
    /// object twice puts it in the list twice, so two later loads would both get it.
    /// </summary>
    public void storeGameObject(GameObject rail, railScript_Tycoon.diagonalType type)
    {
        // Detaching first means the piece no longer follows its old parent, and is not destroyed
        // along with it if that parent is destroyed while the piece sits in the pool.
        rail.transform.parent = null;
        rail.SetActive(false);

        // A type with no matching case is still detached and deactivated but goes into no list, so
        // it is never handed out again.
        switch (type)
        {
            case railScript_Tycoon.diagonalType.Curve:
                unusedCurve.Add(rail);
                break;
            case railScript_Tycoon.diagonalType.CurveRot:
                unusedCurveRot.Add(rail);
                break;
            case railScript_Tycoon.diagonalType.Sikana:
                unusedSikana.Add(rail);
                break;
            case railScript_Tycoon.diagonalType.SikanaRot:
                unusedSikanaRot.Add(rail);
                break;
            case railScript_Tycoon.diagonalType.smallCurve:
                unusedSmallCurve.Add(rail);
                break;
            case railScript_Tycoon.diagonalType.smallCurveI:
                unusedSmallCurveI.Add(rail);
                break;
            case railScript_Tycoon.diagonalType.smallCurveIRot:
                unusedSmallCurveIRot.Add(rail);
                break;
            case railScript_Tycoon.diagonalType.smallCurveRot:
                unusedSmallCurveRot.Add(rail);
                break;
            case railScript_Tycoon.diagonalType.straightDiagonal:
                unusedStraightDiagonal.Add(rail);
                break;

            case railScript_Tycoon.diagonalType.extraSmallCurve:
                unusedExtraSmallCurve.Add(rail);
                break;
            case railScript_Tycoon.diagonalType.extraSmallCurve_I:
                unusedExtraSmallCurveI.Add(rail);
                break;
            case railScript_Tycoon.diagonalType.extraSmallCurve_Rot:
                unusedExtraSmallCurveRot.Add(rail);
                break;
            case railScript_Tycoon.diagonalType.extraSmallCurve_I_Rot:
                unusedExtraSmallCurveIRot.Add(rail);
                break;
        }
    }

    /************************************ Wagons *************************************/

    public GameObject WoodCarrierPrefab;
    /// <summary>
    /// Wagon prefabs, together with the wood one above, cloned by loadVagoon when the pool for that
    /// resource is empty.
    /// </summary>
    public GameObject BricksCarrierPrefab;
    public GameObject OilCarrierPrefab;
    public GameObject BoxesCarrierPrefab;
    public GameObject CoalCarrierPrefab;

    /// <summary>
    /// Inactive wagons waiting for reuse, one list per resource; filled by storeVagoon and drained
    /// from the end by loadVagoon.
    /// </summary>
    public List<GameObject> unusedWoodCarrier = new List<GameObject>();
    public List<GameObject> unusedBricksCarrier = new List<GameObject>();
    public List<GameObject> unusedOilCarrier = new List<GameObject>();
    public List<GameObject> unusedBoxesCarrier = new List<GameObject>();
    public List<GameObject> unusedCoalCarrier = new List<GameObject>();

    /// <summary>
    /// Returns a wagon to the pool for its resource, following the same detach-and-deactivate steps
    /// as storeGameObject; a resource with no case here is deactivated but not pooled.
    /// </summary>
    public void storeVagoon(GameObject vagoon, GameManager.Resource type)
    {
        vagoon.transform.parent = null;
        vagoon.SetActive(false);

        // The containers resource maps to the Boxes carrier list and prefab, here and in
        // loadVagoon.
        switch (type)
        {
            case GameManager.Resource.bricks:
                unusedBricksCarrier.Add(vagoon); break;
            case GameManager.Resource.wood:
                unusedWoodCarrier.Add(vagoon); break;
            case GameManager.Resource.containers:
                unusedBoxesCarrier.Add(vagoon); break;
            case GameManager.Resource.coal:
                unusedCoalCarrier.Add(vagoon); break;
            case GameManager.Resource.oil:
                unusedOilCarrier.Add(vagoon); break;
        }
    }

    /// <summary>
    /// Hands out a wagon for the given resource, reused if one is pooled and newly cloned
    /// otherwise, positioned and parented at origin.
    /// </summary>
    public GameObject loadVagoon(Transform origin, GameManager.Resource type)
    {
        GameObject go;
        switch (type)
        {
            default: go = null; break;
            case GameManager.Resource.bricks:
                if (unusedBricksCarrier.Count > 0)
                {
                    // Taking the last element makes removal cheap because nothing has to shift;
                    // with three pooled brick wagons at indexes 0 to 2, the one at index 2 is
                    // returned and Count drops to 2.
                    go = unusedBricksCarrier[unusedBricksCarrier.Count - 1];
                    unusedBricksCarrier.RemoveAt(unusedBricksCarrier.Count - 1);
                    // Only reused wagons are activated here; a fresh clone keeps whatever active
                    // state its prefab has, unlike loadGameObject, which activates every piece it
                    // returns.
                    go.SetActive(true);
                }
                else
                {
                    go = Instantiate(BricksCarrierPrefab);
                }
                break;
            case GameManager.Resource.wood:
                if (unusedWoodCarrier.Count > 0)
                {
                    go = unusedWoodCarrier[unusedWoodCarrier.Count - 1];
                    unusedWoodCarrier.RemoveAt(unusedWoodCarrier.Count - 1);
                    go.SetActive(true);
                }
                else
                {
                    go = Instantiate(WoodCarrierPrefab);
                }
                break;
            case GameManager.Resource.containers:
                if (unusedBoxesCarrier.Count > 0)
                {
                    go = unusedBoxesCarrier[unusedBoxesCarrier.Count - 1];
                    unusedBoxesCarrier.RemoveAt(unusedBoxesCarrier.Count - 1);
                    go.SetActive(true);
                }
                else
                {
                    go = Instantiate(BoxesCarrierPrefab);
                }
                break;
            case GameManager.Resource.coal:
                if (unusedCoalCarrier.Count > 0)
                {
                    go = unusedCoalCarrier[unusedCoalCarrier.Count - 1];
                    unusedCoalCarrier.RemoveAt(unusedCoalCarrier.Count - 1);
                    go.SetActive(true);
                }
                else
                {
                    go = Instantiate(CoalCarrierPrefab);
                }
                break;
            case GameManager.Resource.oil:
                if (unusedOilCarrier.Count > 0)
                {
                    go = unusedOilCarrier[unusedOilCarrier.Count - 1];
                    unusedOilCarrier.RemoveAt(unusedOilCarrier.Count - 1);
                    go.SetActive(true);
                }
                else
                {
                    go = Instantiate(OilCarrierPrefab);
                }
                break;
        }

        // The world pose is copied from origin before parenting, so the wagon ends up at zero
        // local offset and rotation under origin.
        go.transform.position = origin.position;
        go.transform.rotation = origin.rotation;
        // Setting parent through the property keeps the world pose just assigned, so the wagon now
        // moves with origin.
        go.transform.parent = origin;
        return go;
    }

    /// <summary>
    /// Hands out a rail piece of the given diagonal type, popped from its pool or cloned from the
    /// matching prefab, placed at origin, parented to it and activated.
    /// </summary>
    public GameObject loadGameObject(Transform origin, railScript_Tycoon.diagonalType type)
    {
        GameObject go;
        switch (type)
        {
            default: go = null; break;
            case railScript_Tycoon.diagonalType.Curve:
                if (unusedCurve.Count > 0)
                {
                    // Reused pieces are not activated here, because the single SetActive call at
                    // the end covers both reused and cloned pieces.
                    go = unusedCurve[unusedCurve.Count - 1];
                    unusedCurve.RemoveAt(unusedCurve.Count - 1);
                }
                else
                {
                    go = Instantiate(Curve);
                }
                break;
            case railScript_Tycoon.diagonalType.CurveRot:
                if (unusedCurveRot.Count > 0)
                {
                    go = unusedCurveRot[unusedCurveRot.Count - 1];
                    unusedCurveRot.RemoveAt(unusedCurveRot.Count - 1);
                }
                else
                {
                    go = Instantiate(CurveRot);
                }
                break;
            case railScript_Tycoon.diagonalType.Sikana:
                if (unusedSikana.Count > 0)
                {
                    go = unusedSikana[unusedSikana.Count - 1];
                    unusedSikana.RemoveAt(unusedSikana.Count - 1);
                }
                else
                {
                    go = Instantiate(Sikana);
                }
                break;
            case railScript_Tycoon.diagonalType.SikanaRot:
                if (unusedSikanaRot.Count > 0)
                {
                    go = unusedSikanaRot[unusedSikanaRot.Count - 1];
                    unusedSikanaRot.RemoveAt(unusedSikanaRot.Count - 1);
                }
                else
                {
                    go = Instantiate(SikanaRot);
                }
                break;
            case railScript_Tycoon.diagonalType.smallCurve:
                if (unusedSmallCurve.Count > 0)
                {
                    go = unusedSmallCurve[unusedSmallCurve.Count - 1];
                    unusedSmallCurve.RemoveAt(unusedSmallCurve.Count - 1);
                }
                else
                {
                    go = Instantiate(smallCurve);
                }
                break;
            case railScript_Tycoon.diagonalType.smallCurveI:
                if (unusedSmallCurveI.Count > 0)
                {
                    go = unusedSmallCurveI[unusedSmallCurveI.Count - 1];
                    unusedSmallCurveI.RemoveAt(unusedSmallCurveI.Count - 1);
                }
                else
                {
                    go = Instantiate(smallCurveI);
                }
                break;
            case railScript_Tycoon.diagonalType.smallCurveIRot:
                if (unusedSmallCurveIRot.Count > 0)
                {
                    go = unusedSmallCurveIRot[unusedSmallCurveIRot.Count - 1];
                    unusedSmallCurveIRot.RemoveAt(unusedSmallCurveIRot.Count - 1);
                }
                else
                {
                    go = Instantiate(smallCurveIRot);
                }
                break;
            case railScript_Tycoon.diagonalType.smallCurveRot:
                if (unusedSmallCurveRot.Count > 0)
                {
                    go = unusedSmallCurveRot[unusedSmallCurveRot.Count - 1];
                    unusedSmallCurveRot.RemoveAt(unusedSmallCurveRot.Count - 1);
                }
                else
                {
                    go = Instantiate(smallCurveRot);
                }
                break;
            case railScript_Tycoon.diagonalType.straightDiagonal:
                if (unusedStraightDiagonal.Count > 0)
                {
                    go = unusedStraightDiagonal[unusedStraightDiagonal.Count - 1];
                    unusedStraightDiagonal.RemoveAt(unusedStraightDiagonal.Count - 1);
                }
                else
                {
                    go = Instantiate(straightDiagonal);
                }
                break;
            case railScript_Tycoon.diagonalType.extraSmallCurve:
                if (unusedExtraSmallCurve.Count > 0)
                {
                    go = unusedExtraSmallCurve[unusedExtraSmallCurve.Count - 1];
                    unusedExtraSmallCurve.RemoveAt(unusedExtraSmallCurve.Count - 1);
                }
                else
                {
                    go = Instantiate(extraSmallCurve);
                }
                break;
            case railScript_Tycoon.diagonalType.extraSmallCurve_I:
                if (unusedExtraSmallCurveI.Count > 0)
                {
                    go = unusedExtraSmallCurveI[unusedExtraSmallCurveI.Count - 1];
                    unusedExtraSmallCurveI.RemoveAt(unusedExtraSmallCurveI.Count - 1);
                }
                else
                {
                    go = Instantiate(extraSmallCurveI);
                }
                break;
            case railScript_Tycoon.diagonalType.extraSmallCurve_Rot:
                if (unusedExtraSmallCurveRot.Count > 0)
                {
                    go = unusedExtraSmallCurveRot[unusedExtraSmallCurveRot.Count - 1];
                    unusedExtraSmallCurveRot.RemoveAt(unusedExtraSmallCurveRot.Count - 1);
                }
                else
                {
                    go = Instantiate(extraSmallCurveRot);
                }
                break;
            case railScript_Tycoon.diagonalType.extraSmallCurve_I_Rot:
                if (unusedExtraSmallCurveIRot.Count > 0)
                {
                    go = unusedExtraSmallCurveIRot[unusedExtraSmallCurveIRot.Count - 1];
                    unusedExtraSmallCurveIRot.RemoveAt(unusedExtraSmallCurveIRot.Count - 1);
                }
                else
                {
                    go = Instantiate(extraSmallCurveIRot);
                }
                break;
        }

        // Position and rotation are copied before parenting, so with the world pose kept by the
        // parent setter, the local pose under origin becomes zero offset and no rotation.
        go.transform.position = origin.position;
        go.transform.rotation = origin.rotation;
        go.transform.parent = origin;
        // Activation comes last, after the piece has been placed and parented, so it is never
        // active at its old pooled pose or without a parent.
        go.SetActive(true);
        return go;
    }
}
