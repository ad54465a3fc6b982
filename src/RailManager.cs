/*
 * Holds nine public GameObject references and one more named active, with no methods; as public
 * MonoBehaviour fields they are set in the Unity Inspector or by other scripts.
 */
using UnityEngine;

public class RailManager : MonoBehaviour
{

    public GameObject RailReplacementStraight;
    public GameObject RailReplacementSmallCurve;
    public GameObject RailReplacementCurve;
    public GameObject RailReplacementSmallCurveRot;
    public GameObject RailReplacementCurveRot;
    public GameObject RailReplacementSikana;
    public GameObject RailReplacementSikanaRot;
    public GameObject RailReplacementSmallCurveI;
    public GameObject RailReplacementSmallCurveIRot;

    public GameObject active;
}
