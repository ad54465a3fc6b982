/*
 * Drives a preview for placing a diagonal rail. Every frame it reads the object's yaw, and when
 * the 45-degree step or the position changes it rebuilds the preview, choosing one primary model
 * and, in some cases, one secondary model. A rebuild first rejects blocked spots with the red
 * straight model: a failed customMap.verifyWaterSoft check, an overlapping obstacle, or a rail
 * with the same yaw. It then casts a short ray past each end to find neighbouring rails. The
 * neighbour behind this end becomes last and the one beyond otherSide becomes secondpart. Their
 * steps, ends and flags set the shared invert flag and pick a curve, small curve, sikana or
 * straight model.
 */
using UnityEngine;

public class PreviewDiagonalRails : MonoBehaviour {
    /// <summary>
    /// True when the yaw is 180 degrees or more (45-degree steps 4 to 7); calc() folds those steps
    /// back into 0..3 and sets this flag instead.
    /// </summary>
    public bool rotated;
    /// <summary>
    /// Far end of the diagonal. Its position gives the midpoint for the overlap test and the start
    /// of the second ray, and its localPosition gives the direction of both rays.
    /// </summary>
    public Transform otherSide;


    /// <summary>
    /// Shown whenever the placement is rejected, while straightDiagonal is the fallback when no
    /// other primary model was chosen.
    /// </summary>
    public GameObject straightDiagonalRed;
    public GameObject straightDiagonal;
    public GameObject curved;
    public GameObject curvedRotated;
    public GameObject smallCurve;
    public GameObject smallCurveRotated;
    public GameObject smallCurveInversed;
    public GameObject smallCurveRotatedInversed;
    public GameObject sikana;
    public GameObject sikanaRotated;
    /// <summary>
    /// Currently shown primary model; activateObject hides it before replacing it, so at most one
    /// primary model is visible through these calls.
    /// </summary>
    public GameObject activeObject;
    /// <summary>
    /// Set while the neighbour being handled was found beyond otherSide; curveItOut() reads it to
    /// choose between mirrored small curves.
    /// </summary>
    bool secPass;
    /// <summary>
    /// Static, so all instances share one value. calc() resets it, then both neighbour passes and
    /// the final combination step overwrite it, and the last write decides which mirrored model
    /// shows.
    /// </summary>
    public static bool invert;
    /// <summary>
    /// Set only by activateObject; calc() clears it on each rebuild and shows straightDiagonal when
    /// it is still false at the end. Secondary activations do not set it.
    /// </summary>
    public bool activatedAnything;
    /// <summary>
    /// Cached step and position from the last rebuild; the out-of-range start values make the first
    /// calc() always rebuild.
    /// </summary>
    public int lastRotation = -1000;
    public Vector3 lastPosition = new Vector3(-10000,1000, 10000);

    /// <summary>
    /// Secondary counterparts, shown through activateObjectSecondary while activateSecondary()
    /// moves SecondaryParent onto a neighbour rail.
    /// </summary>
    public GameObject smallCurveSec;
    public GameObject smallCurveRotatedSec;
    public GameObject smallCurveInversedSec;
    public GameObject smallCurveRotatedInversedSec;
    public GameObject sikanaSec;
    public GameObject sikanaRotatedSec;
    public GameObject curvedSec;
    public GameObject curvedRotatedSec;

    /// <summary>
    /// Set by activateObjectSecondary and never cleared in this class, so after the first secondary
    /// preview every deactivateSecondary() call hides the secondary objects.
    /// </summary>
    public bool secondaryActivated;
    public GameObject SecondaryParent;
    public GameObject activeObjectSec;

    /// <summary>
    /// Forces the next calc() to rebuild, since -10000 never equals a 0..3 step, and hides the
    /// primary model left from before the disable.
    /// </summary>
    private void OnEnable()
    {
        lastRotation = -10000;
        if(activeObject)
        activeObject.SetActive(false);
    }
    // Update is called once per frame
    void Update () {
        calc();
	}

    /// <summary>
    /// Swaps the visible primary model: hides the previous one, shows newOne and records that a
    /// primary model was chosen. newOne must be assigned, because SetActive is called on it.
    /// </summary>
    public void activateObject(GameObject newOne)
    {
        if (activeObject)
        {
            activeObject.SetActive(false);
        }
        activeObject = newOne;
        activeObject.SetActive(true);
        activatedAnything = true;
    }
    /// <summary>
    /// Same swap for the secondary model. It neither moves nor shows SecondaryParent;
    /// activateSecondary() does that.
    /// </summary>
    public void activateObjectSecondary(GameObject newOne)
    {
        if (activeObjectSec)
        {
            activeObjectSec.SetActive(false);
        }
        activeObjectSec = newOne;
        activeObjectSec.SetActive(true);
        secondaryActivated = true;
    }
    /// <summary>
    /// Rebuilds the preview in a fixed order: reset state, rejection checks, neighbour search at
    /// this end (filling last), neighbour search beyond otherSide (filling secondpart), combination
    /// of both neighbours, then the curve or straight fallback. Several branches return as soon as
    /// they have shown a model.
    /// </summary>
    public void calc()
    {

        bool curveIt = false;
        // Truncates the yaw into 45-degree steps, 0..7 for a yaw in [0, 360). Example: yaw 225
        // gives 5, which the next lines fold to 1 and set rotated; yaw 90 gives 2, unchanged.
        int actualRotation = (int)(this.transform.eulerAngles.y / 45);
        rotated = false;
        if (actualRotation > 3)
        {
            actualRotation -= 4;
            // rotated is recomputed on every call, so it only reflects the current reading.
            rotated = true;
        }
        // Skips the rebuild when neither the folded step nor the position changed. Yaw 45 and yaw
        // 225 both fold to step 1, so a 180-degree turn on the same spot does not trigger a
        // rebuild.
        if(actualRotation == lastRotation && lastPosition == transform.position)
        {
            return;
        }
        lastRotation = actualRotation;
        lastPosition = transform.position;
        // Per-rebuild state is reset before any of the early returns below, so values from the
        // previous position are never reused.
        invert = false;
        secPass = false;
        railScript_Tycoon last = null;
        railScript_Tycoon secondpart = null;

        bool rotated2 = rotated;
        activatedAnything = false;
        // Hides the previous secondary preview; a new one appears only if a branch below calls
        // activateSecondary().
        deactivateSecondary();
        railScript_Tycoon.animationType aType = railScript_Tycoon.animationType.Diagonal;
        // The water check is skipped entirely when GameManager has no customMap.
        if (GameManager.instance.customMap)
        {
            
            // Both ends must pass verifyWaterSoft; if either fails, the red model is shown and the
            // rebuild stops.
            if (!GameManager.instance.customMap.verifyWaterSoft(transform.position) || !GameManager.instance.customMap.verifyWaterSoft(otherSide.position))
            {
                
                activateObject(straightDiagonalRed);
                return;
            }
        }
       

        // Probes a sphere of radius 0.25 at the midpoint of the two ends. The first matching
        // collider decides the result: layer 20, a Mountain, Trees, TownHall or Station tag, or a
        // Rail whose root has exactly the same yaw shows the red model and ends the rebuild.
        Collider[] myCheck2 = Physics.OverlapSphere(((transform.position + (otherSide.position)) / 2), 0.25f);
        foreach (Collider test in myCheck2)
        {
            if (test.gameObject.layer == 20)
            {
               
                activateObject(straightDiagonalRed);
                return;
            }
            else if(test.CompareTag("Mountain") || test.CompareTag("Trees"))
            {
                activateObject(straightDiagonalRed);
                return;
            }

            else if (test.CompareTag("TownHall") || test.CompareTag("Station"))
            {
                activateObject(straightDiagonalRed);
                return;
            }
            else if (test.CompareTag("Rail"))
            {
                // Exact float comparison of the two yaws; a Rail at any other yaw does not block
                // and the loop goes on.
                if (transform.eulerAngles.y == test.transform.root.eulerAngles.y)
                {
                    activateObject(straightDiagonalRed);
                    return;
                }
            }
        }
        
        // Holds candidate neighbours for both ends. This end's pass fills slots from 0, the
        // otherSide pass fills slots from 3, and entries are removed by shifting later ones left
        // and lowering the count.
        railScript_Tycoon[] secondPart = new railScript_Tycoon[8];
        // A ray 0.1 long from this end, pointing away from otherSide, so it reaches what lies just
        // past this end of the diagonal.
        RaycastHit[] hit = Physics.RaycastAll(transform.position, transform.TransformVector(-otherSide.localPosition), 0.1f);
        int secondPartCount = 0;
        railScript_Tycoon mainSecondPart = null;
        railScript_Tycoon mainOtherSidePart = null;
        int posOfStraight = -1;
        int numOfStraight = 0;
        int stationCount = 0;
        for (int i = 0; i < hit.Length; i++)
        {
            // Accepts a collider tagged Rail, or a child collider whose root object is tagged
            // Rail.
            if (hit[i].collider.CompareTag("Rail") || (hit[i].transform.root != hit[i].transform && hit[i].transform.root.CompareTag("Rail")))
            {

                // The rail script is looked up from the hit collider's object upward, so a hit on
                // any child collider of a rail gives that rail's script.
                railScript_Tycoon other = hit[i].collider.gameObject.GetComponentInParent<railScript_Tycoon>();
                // Skips rails already stored, so a rail hit through several colliders counts once.
                // A null lookup result also equals an empty slot and is therefore not stored.
                bool notAlreadyExistent = true;
                for (int j = 0; j < secondPart.Length; j++)
                {
                    if (secondPart[j] == other)
                    {
                        notAlreadyExistent = false;
                        break;
                    }
                }
                if (notAlreadyExistent)
                {
                    secondPart[secondPartCount] = other;
                    numOfStraight++;

                    // Counts straight and station rails; more than one of them triggers the
                    // pruning below.
                    if (other.usedType == railScript_Tycoon.diagonalType.straight || other.type == railScript_Tycoon.animationType.station)
                    {
                        stationCount++;
                    }
                    secondPartCount++;
                }


            }
        }
        // stop it from including straight diagonal in the rail
        if (posOfStraight >= 0 && numOfStraight > 0)
        {
            secondPartCount--;
            if (posOfStraight == secondPartCount)
            {
                secondPart[posOfStraight] = null;
            }
            else
            {
                for (int i = posOfStraight; i < secondPartCount; i++)
                {
                    secondPart[i] = secondPart[i + 1];
                }
            }
        }
        // With two or more straight or station candidates, exactly one is dropped. Preferred is a
        // straight or station rail whose both ends are already linked; if none is, the first
        // straight or station candidate goes.
        if (stationCount > 1)
        {
            bool noDoubleStationExceptionThrown = true;
            for (int i = 0; i < secondPartCount; i++)
            {
                if (secondPart[i].usedType == railScript_Tycoon.diagonalType.straight || secondPart[i].type == railScript_Tycoon.animationType.station)
                {

                    if (secondPart[i].FirstEnd != null && secondPart[i].SecondEnd != null)
                    {
                        secondPartCount--;
                        if (i == secondPartCount)
                        {
                            secondPart[i] = null;
                        }
                        else
                        {
                            for (int j = i; j < secondPartCount; j++)
                            {
                                secondPart[j] = secondPart[j + 1];
                            }
                        }
                        // Marks that a fully linked one was removed, so the fallback removal below
                        // is skipped.
                        noDoubleStationExceptionThrown = false;
                        break;
                    }
                }
            }

            if (noDoubleStationExceptionThrown)
            {
                for (int i = 0; i < secondPartCount; i++)
                {
                    if (secondPart[i].usedType == railScript_Tycoon.diagonalType.straight || secondPart[i].type == railScript_Tycoon.animationType.station)
                    {
                        secondPartCount--;
                        if (i == secondPartCount)
                        {
                            secondPart[i] = null;
                        }
                        else
                        {
                            for (int j = i; j < secondPartCount; j++)
                            {
                                secondPart[j] = secondPart[j + 1];
                            }
                        }
                        break;
                    }
                }
            }

        }
        // With several candidates, drops each diagonal rail whose end facing this point is already
        // linked. smaller says which end lies nearer in the XZ plane: the rail's own origin means
        // FirstEnd is checked, its otherSide means SecondEnd.
        if (secondPartCount > 1)
        {
            for (int i = 0; i < secondPartCount; i++)
            {
                railScript_Tycoon test = secondPart[i];
                if (test.isDiagonal)
                {
                    bool smaller = Vector2.SqrMagnitude(new Vector2(test.transform.position.x - transform.position.x, test.transform.position.z - transform.position.z)) < Vector2.SqrMagnitude(new Vector2(test.otherSide.position.x - transform.position.x, test.otherSide.position.z - transform.position.z));
                    bool otherSideFree = smaller ? test.FirstEnd != null : test.SecondEnd != null;
                    if (otherSideFree)
                    {
                        secondPartCount--;
                        if (i == secondPartCount)
                        {
                            secondPart[i] = null;
                        }
                        else
                        {
                            for (int j = i; j < secondPartCount; j++)
                            {
                                secondPart[j] = secondPart[j + 1];
                            }
                        }
                        // Re-examines index i, which now holds the next candidate after the shift.
                        i--;
                    }
                }
            }
            // A diagonal at the same step as the preview is moved off slot 0: swapped with slot 1
            // when that is diagonal or slot 2 is empty, else with slot 2. Slot 0 is what the
            // selection below falls back to when no candidate is non-diagonal.
            if (secondPartCount > 1 && secondPart[0].isDiagonal && secondPart[0].rotation == actualRotation)
            {
                railScript_Tycoon temp = secondPart[1];
                if (temp.isDiagonal || secondPart[2] == null)
                {
                    secondPart[1] = secondPart[0];
                    secondPart[0] = temp;
                }
                else
                {
                    temp = secondPart[2];
                    secondPart[2] = secondPart[0];
                    secondPart[0] = temp;
                }
            }
        }

        // Chooses the single neighbour at this end: the only candidate, else the first
        // non-diagonal, else slot 0. Clearing its slot means the otherSide pass's duplicate check
        // no longer filters that rail.
        if (secondPartCount == 1)
        {
            mainSecondPart = secondPart[0];
            secondPart[0] = null;
        }
        else if (secondPartCount > 1)
        {
            for (int i = 0; i < secondPartCount; i++)
            {
                if (!secondPart[i].isDiagonal)
                {
                    mainSecondPart = secondPart[i];
                    secondPart[i] = null;
                    break;
                }
            }
            if (mainSecondPart == null)
            {
                mainSecondPart = secondPart[0];
                secondPart[0] = null;
            }
        }




        if (mainSecondPart != null)
        {

            // firstPart is true when the neighbour's origin lies within 0.5 of this end (XZ
            // Manhattan distance). The code pairs firstPart with the neighbour's FirstEnd and the
            // opposite case with its SecondEnd.
            bool firstPart = Mathf.Abs(mainSecondPart.transform.position.x - transform.position.x) + Mathf.Abs(mainSecondPart.transform.position.z - transform.position.z) < 0.5f;
            // The touching end is free, so the preview joins the neighbour's open FirstEnd and the
            // neighbour is recorded as last.
            if(mainSecondPart.FirstEnd == null && firstPart)
            {
                last = mainSecondPart;
                if (!mainSecondPart.isDiagonal)
                {
                    curveIt = true;
                    aType = railScript_Tycoon.animationType.Curve;
                    // A non-diagonal neighbour turns the preview into a curve, and the step
                    // difference decides the mirror. Example: neighbour step 0 with preview step 1
                    // gives -1, and neighbour 3 with preview 0 gives 3; both are mirrored.
                    float test = mainSecondPart.rotation - actualRotation;
                    if (test == -1 || test == 3)
                    {
                        invert = true;
                    }
                }
                // A dualOut neighbour at another step gets a secondary curve placed on it. This
                // check is not else-linked to the diagonal checks below, so both can run here.
                if (mainSecondPart.dualOut && mainSecondPart.rotation != actualRotation)
                {
                    curveItInverse(mainSecondPart, mainSecondPart.SecondEnd);
                }

                if (mainSecondPart.isDiagonal)
                {
                    //fix for the self intersecting crossroads
                    if (mainSecondPart.rotation - actualRotation == 2 || mainSecondPart.rotation - actualRotation == -2)
                    {
                        // Opposite steps (difference 2 or -2) make a curve; here only +2 is
                        // mirrored, while the SecondEnd branch below mirrors -2.
                        if (mainSecondPart.rotation - actualRotation == 2)
                        {
                            invert = true;
                        }
                        curveIt = true;
                        aType = railScript_Tycoon.animationType.Curve;
                    }
                    else if (mainSecondPart.SecondEnd && !mainSecondPart.SecondEnd.isDiagonal)
                    {
                        // A diagonal neighbour whose far end holds a non-diagonal rail gets a
                        // secondary small curve; the primary then falls back to the straight
                        // diagonal unless a later step chooses one.
                        CurveItSmall(mainSecondPart.SecondEnd, false, actualRotation, mainSecondPart);
                    }
                    else if(mainSecondPart.dual)
                    {
                        
                        // A dual neighbour picks a primary small curve from its own invert flag,
                        // with secPass still false at this end.
                        curveItOut(mainSecondPart.invert);
                    }
                    else if(mainSecondPart.SecondEnd && mainSecondPart.SecondEnd.isJunction && (int)mainSecondPart.usedType != 0)
                    {
                        // A junction on the far end, when usedType is not 0, gets the secondary
                        // small curve chosen by CurveItSmall2.
                        CurveItSmall2(mainSecondPart.SecondEnd, false, actualRotation, mainSecondPart);
                    }
                }
            }
            else if(mainSecondPart.SecondEnd == null && !firstPart)
            {
                // Mirror of the case above for a neighbour reached at its free SecondEnd, with
                // FirstEnd as its far end.
                last = mainSecondPart;
                if (!mainSecondPart.isDiagonal)
                {
                    curveIt = true;
                    aType = railScript_Tycoon.animationType.Curve;
                    float test = mainSecondPart.rotation - actualRotation;
                    if (test == -1 || test == 3)
                    {
                        invert = true;
                    }
                }
                if (mainSecondPart.dualOut && mainSecondPart.rotation != actualRotation)
                {

                    // Here dualOut and the diagonal checks are else-linked, so a dualOut neighbour
                    // at another step skips them.
                    curveItInverse(mainSecondPart, mainSecondPart.FirstEnd);
                }
                else if (mainSecondPart.isDiagonal)
                {
                    //fix for the self intersecting crossroads
                    if (mainSecondPart.rotation - actualRotation == 2 || mainSecondPart.rotation - actualRotation == -2)
                    {
                        // In this mirror only a difference of -2 is mirrored.
                        if (mainSecondPart.rotation - actualRotation == -2)
                        {
                            invert = true;
                        }
                        curveIt = true;
                        aType = railScript_Tycoon.animationType.Curve;
                    }
                    else if (mainSecondPart.FirstEnd && !mainSecondPart.FirstEnd.isDiagonal)
                    {
                        CurveItSmall(mainSecondPart.FirstEnd, false, actualRotation, mainSecondPart);
                    }
                    else if(mainSecondPart.dual)
                    {
                        
                        curveItOut(mainSecondPart.invert);
                    }
                    else if (mainSecondPart.FirstEnd && mainSecondPart.FirstEnd.isJunction && (int)mainSecondPart.usedType != 0)
                    {
                        CurveItSmall2(mainSecondPart.FirstEnd, false, actualRotation, mainSecondPart);
                        
                    }
                }
            }
            else if(firstPart)
            {
                // Reached when the neighbour's touching FirstEnd is already linked; the preview is
                // forced to a curve beside that connection.
                if (mainSecondPart.FirstEnd != null)
                {
                    last = mainSecondPart;
                    curveIt = true;
                    aType = railScript_Tycoon.animationType.Curve;
                    if (mainSecondPart.type != railScript_Tycoon.animationType.SmallCurve)
                    {
                        // izotest is the neighbour's step minus the preview's. Ordinary rails:
                        // opposite steps (±2) take the reverse of the neighbour's invert, other
                        // differences are not mirrored. Station rails: only 1 or -3 are not
                        // mirrored. Example: a station neighbour at step 3 with preview 2 gives 1,
                        // not mirrored.
                        int izotest = mainSecondPart.rotation - actualRotation;
                        if (!mainSecondPart.stationRail)
                        {
                            if (izotest == -2 || izotest == 2)
                            {
                                invert = !mainSecondPart.invert;
                            }
                            else
                            {
                                invert = false;
                            }
                        }
                        else
                        {
                            if (izotest == 1 || izotest == -3)
                            {
                                invert = false;
                            }
                            else
                            {
                                invert = true;
                            }
                        }
                    }
                    else
                    {
                        // A SmallCurve neighbour mirrors the preview only at preview step 1.
                        if (actualRotation == 1)
                        {
                            invert = true;
                        }
                    }

                }
            }
            else if (mainSecondPart.SecondEnd != null)
            {
                // The touching SecondEnd is already linked; the preview is forced to a curve with
                // the mirror chosen below.
                last = mainSecondPart;
                curveIt = true;
                aType = railScript_Tycoon.animationType.Curve;
                if (mainSecondPart.type != railScript_Tycoon.animationType.SmallCurve)
                {
                    int izotest = mainSecondPart.rotation - actualRotation;
                    if (!mainSecondPart.stationRail)
                    {


                        // Not mirrored for a difference of 1 or 2, or 0 when the neighbour is
                        // itself inverted; every other value mirrors. Example: neighbour step 0
                        // with preview 3 gives -3, mirrored.
                        if (izotest == 1 || (izotest == 0 && mainSecondPart.invert) || izotest == 2)
                        {
                            invert = false;
                        }
                        else
                        {
                            invert = true;
                        }
                    }
                    else
                    {
                        // Station rails follow the same rule as the FirstEnd case: only 1 or -3
                        // are not mirrored.
                        if (izotest == 1 || izotest == -3)
                        {
                            invert = false;
                        }
                        else
                        {
                            invert = true;
                        }
                    }
                }
                else
                {
                    // SmallCurve neighbour: at preview step 3 the preview is mirrored unless the
                    // neighbour is a smallCurveRot at step 3; at other steps it is mirrored only
                    // for a smallCurveIRot at step 1.
                    if (actualRotation == 3)
                    {
                        if (mainSecondPart.usedType != railScript_Tycoon.diagonalType.smallCurveRot || mainSecondPart.rotation != 3)
                        {
                            invert = true;
                        }
                    }
                    else if (mainSecondPart.rotation == 1 && mainSecondPart.usedType == railScript_Tycoon.diagonalType.smallCurveIRot)
                    {
                        invert = true;
                    }
                }
            }
        }



        // Second pass: a ray 0.1 long from otherSide, continuing outward along the rail past the
        // far end. Unlike the first pass, it accepts only colliders that are themselves tagged
        // Rail.
        hit = Physics.RaycastAll(otherSide.position, transform.TransformVector(otherSide.localPosition), 0.1f);
        // Counting starts at 3, so this pass stores in slots 3 and up and all thresholds below are
        // offset by 3: a count of 4 means one candidate, above 4 means several. The duplicate
        // check still scans every slot, so rails still held from the first pass are skipped.
        secondPartCount = 3;
        posOfStraight = -1;
        numOfStraight = 0;
        stationCount = 0;
        for (int i = 0; i < hit.Length; i++)
        {
            if (hit[i].collider.CompareTag("Rail"))
            {

                railScript_Tycoon other = hit[i].collider.gameObject.GetComponentInParent<railScript_Tycoon>();
                bool notAlreadyExistent = true;
                for (int j = 0; j < secondPart.Length; j++)
                {
                    if (secondPart[j] == other)
                    {
                        notAlreadyExistent = false;
                        break;
                    }
                }
                if (notAlreadyExistent)
                {
                    secondPart[secondPartCount] = other;
                    numOfStraight++;

                    if (other.usedType == railScript_Tycoon.diagonalType.straight || other.type == railScript_Tycoon.animationType.station)
                    {
                        stationCount++;
                    }
                    secondPartCount++;
                }


            }
        }
        // stop it from including straight diagonal in the rail
        if (posOfStraight >= 0 && numOfStraight > 0)
        {
            secondPartCount--;
            if (posOfStraight == secondPartCount)
            {
                secondPart[posOfStraight] = null;
            }
            else
            {
                for (int i = posOfStraight; i < secondPartCount; i++)
                {
                    secondPart[i] = secondPart[i + 1];
                }
            }
        }
        // Same straight and station pruning as the first pass, limited to slots from 3.
        if (stationCount > 1)
        {
            bool noDoubleStationExceptionThrown = true;
            for (int i = 3; i < secondPartCount; i++)
            {
                if (secondPart[i].usedType == railScript_Tycoon.diagonalType.straight || secondPart[i].type == railScript_Tycoon.animationType.station)
                {

                    if (secondPart[i].FirstEnd != null && secondPart[i].SecondEnd != null)
                    {
                        secondPartCount--;
                        if (i == secondPartCount)
                        {
                            secondPart[i] = null;
                        }
                        else
                        {
                            for (int j = i; j < secondPartCount; j++)
                            {
                                secondPart[j] = secondPart[j + 1];
                            }
                        }
                        noDoubleStationExceptionThrown = false;
                        break;
                    }
                }
            }

            if (noDoubleStationExceptionThrown)
            {
                for (int i = 3; i < secondPartCount; i++)
                {
                    if (secondPart[i].usedType == railScript_Tycoon.diagonalType.straight || secondPart[i].type == railScript_Tycoon.animationType.station)
                    {
                        secondPartCount--;
                        if (i == secondPartCount)
                        {
                            secondPart[i] = null;
                        }
                        else
                        {
                            for (int j = i; j < secondPartCount; j++)
                            {
                                secondPart[j] = secondPart[j + 1];
                            }
                        }
                        break;
                    }
                }
            }

        }

        // Same diagonal pruning as the first pass, but distances are measured to otherSide.
        if (secondPartCount > 4)
        {
            for (int i = 3; i < secondPartCount; i++)
            {
                railScript_Tycoon test = secondPart[i];
                // Both distances are measured to otherSide, the end this pass examines.
                bool smaller = Vector2.SqrMagnitude(new Vector2(test.transform.position.x - otherSide.position.x, test.transform.position.z - otherSide.position.z)) < Vector2.SqrMagnitude(new Vector2(test.otherSide.position.x - otherSide.position.x, test.otherSide.position.z - otherSide.position.z));
                if (secondPart[i].isDiagonal)
                {
                    if (smaller ? test.FirstEnd != null : test.SecondEnd != null)
                    {
                        secondPartCount--;
                        if (i == secondPartCount)
                        {
                            secondPart[i] = null;
                        }
                        else
                        {
                            for (int j = i; j < secondPartCount; j++)
                            {
                                secondPart[j] = secondPart[j + 1];
                            }
                        }
                        i--;
                    }
                }
            }
            // Same reordering as the first pass, applied to slots 3 to 5.
            if (secondPartCount > 4 && secondPart[3].isDiagonal && secondPart[3].rotation == actualRotation)
            {
                railScript_Tycoon temp = secondPart[4];
                if (temp.isDiagonal || secondPart[5] == null)
                {
                    secondPart[4] = secondPart[3];
                    secondPart[3] = temp;
                }
                else
                {
                    temp = secondPart[5];
                    secondPart[5] = secondPart[3];
                    secondPart[3] = temp;
                }
            }
        }

        // Selects the neighbour beyond otherSide by the same rule used for mainSecondPart.
        if (secondPartCount == 4)
        {
            mainOtherSidePart = secondPart[3];
            secondPart[3] = null;
        }
        else if (secondPartCount > 4)
        {
            for (int i = 3; i < secondPartCount; i++)
            {
                if (!secondPart[i].isDiagonal)
                {
                    mainOtherSidePart = secondPart[i];
                    secondPart[i] = null;
                    break;
                }
            }
            if (mainOtherSidePart == null)
            {
                mainOtherSidePart = secondPart[3];
                secondPart[3] = null;
            }
        }




        if (mainOtherSidePart != null)
        {
            // Here firstPart compares the neighbour's origin with otherSide instead of this end.
            bool firstPart = Mathf.Abs(mainOtherSidePart.transform.position.x - otherSide.position.x) + Mathf.Abs(mainOtherSidePart.transform.position.z - otherSide.position.z) < 0.5f;
            if (mainOtherSidePart.FirstEnd == null && firstPart)
            {
                secondpart = mainOtherSidePart;
                // secPass tells curveItOut() that the joining neighbour is at the other end; it is
                // reset at the start of each rebuild in calc().
                secPass = true;
                if (!mainOtherSidePart.isDiagonal)
                {
                    curveIt = true;
                    aType = railScript_Tycoon.animationType.Curve;
                    // The mirror sense is reversed from the first pass: differences of 1 or -3
                    // mirror here. Example: neighbour step 2 with preview 1 gives 1, mirrored.
                    // This can overwrite invert set by the first pass.
                    float test = mainOtherSidePart.rotation - actualRotation;
                    if (test == 1 || test == -3)
                    {
                        invert = true;
                    }
                }
                // As in the first pass, this dualOut check is not else-linked to the diagonal
                // checks, so both can run.
                if (mainOtherSidePart.dualOut && mainOtherSidePart.rotation != actualRotation)
                {
                    curveItInverse(mainOtherSidePart, mainOtherSidePart.SecondEnd);
                }

                if (mainOtherSidePart.isDiagonal)
                {
                    //fix for the self intersecting crossroads
                    if (mainOtherSidePart.rotation - actualRotation == 2 || mainOtherSidePart.rotation - actualRotation == -2)
                    {
                        // Same opposite-step handling as the first pass: +2 is mirrored when
                        // joining at FirstEnd.
                        if (mainOtherSidePart.rotation - actualRotation == 2)
                        {
                            invert = true;
                        }
                        curveIt = true;
                        aType = railScript_Tycoon.animationType.Curve;
                    }
                    else if (mainOtherSidePart.SecondEnd && !mainOtherSidePart.SecondEnd.isDiagonal)
                    {
                        // With secondPass true, CurveItSmall picks the rotated secondary small
                        // curves. Only one secondary is kept, so this replaces any secondary shown
                        // in the first pass.
                        CurveItSmall(mainOtherSidePart.SecondEnd, true, actualRotation, mainOtherSidePart);
                    }
                    else if(mainOtherSidePart.dual)
                    {
                        
                        curveItOut(mainOtherSidePart.invert);
                    }
                    else if (mainOtherSidePart.SecondEnd && mainOtherSidePart.SecondEnd.isJunction && (int)mainOtherSidePart.usedType != 0)
                    {
                        // Junction case for this end; CurveItSmall2 gets secondPass true, which
                        // also changes its starting mirror.
                        CurveItSmall2(mainOtherSidePart.SecondEnd, true, actualRotation, mainOtherSidePart);
                        
                    }
                }
            }
            else if (mainOtherSidePart.SecondEnd == null && !firstPart)
            {
                secondpart = mainOtherSidePart;
                secPass = true;
                if (!mainOtherSidePart.isDiagonal)
                {
                    curveIt = true;
                    aType = railScript_Tycoon.animationType.Curve;
                    float test = mainOtherSidePart.rotation - actualRotation;
                    if (test == 1 || test == -3)
                    {
                        invert = true;
                    }
                }
                if (mainOtherSidePart.dualOut && mainOtherSidePart.rotation != actualRotation)
                {

                    curveItInverse(mainOtherSidePart, mainOtherSidePart.FirstEnd);
                }
                else if (mainOtherSidePart.isDiagonal)
                {
                    //fix for the self intersecting crossroads
                    if (mainOtherSidePart.rotation - actualRotation == 2 || mainOtherSidePart.rotation - actualRotation == -2)
                    {
                        if (mainOtherSidePart.rotation - actualRotation == -2)
                        {
                            // In this mirror only -2 is mirrored.
                            invert = true;
                        }
                        curveIt = true;
                        aType = railScript_Tycoon.animationType.Curve;
                    }
                    else if (mainOtherSidePart.FirstEnd && !mainOtherSidePart.FirstEnd.isDiagonal)
                    {
                        CurveItSmall(mainOtherSidePart.FirstEnd, true, actualRotation, mainOtherSidePart);
                    }
                    else if(mainOtherSidePart.dual)
                    {
                        
                        curveItOut(mainOtherSidePart.invert);
                    }
                    else if (mainOtherSidePart.FirstEnd && mainOtherSidePart.FirstEnd.isJunction && (int)mainOtherSidePart.usedType != 0)
                    {
                        CurveItSmall2(mainOtherSidePart.FirstEnd, true, actualRotation, mainOtherSidePart);
                        
                    }
                }
            }
            else if (firstPart)
            {
                if (mainOtherSidePart.FirstEnd != null)
                {
                    secondpart = null;
                    secPass = true;
                    secondpart = mainOtherSidePart;
                    curveIt = true;
                    // Linked FirstEnd beyond otherSide: a curve. For non-SmallCurve neighbours
                    // there is no station split here: -2, -1, or 0 with the neighbour inverted are
                    // not mirrored, and every other difference is.
                    aType = railScript_Tycoon.animationType.Curve;
                    if (mainOtherSidePart.type != railScript_Tycoon.animationType.SmallCurve)
                    {
                        int izotest = mainOtherSidePart.rotation - actualRotation;
                        if (izotest == -2 || izotest == -1 || (izotest == 0 && mainOtherSidePart.invert))
                        {
                            invert = false;
                        }
                        else
                        {
                            invert = true;
                        }
                    }
                    else
                    {
                        // SmallCurve: at preview step 1 the preview is mirrored unless the
                        // neighbour is a smallCurveI at step 1; otherwise it is mirrored for a
                        // smallCurve at step 3.
                        if (actualRotation == 1)
                        {
                            if (mainOtherSidePart.usedType != railScript_Tycoon.diagonalType.smallCurveI || mainOtherSidePart.rotation != 1)
                            {
                                invert = true;
                            }
                        }
                        else if (mainOtherSidePart.rotation == 3 && mainOtherSidePart.usedType == railScript_Tycoon.diagonalType.smallCurve)
                        {
                            invert = true;
                        }
                    }
                }
            }
            else if (mainOtherSidePart.SecondEnd != null)
            {
                secondpart = null;
                secondpart = mainOtherSidePart;
                secPass = true;
                curveIt = true;
                aType = railScript_Tycoon.animationType.Curve;
                if (mainOtherSidePart.type != railScript_Tycoon.animationType.SmallCurve)
                {
                    int izotest = mainOtherSidePart.rotation - actualRotation;
                    
                    // Ordinary rail: a difference of 2 takes the reverse of the neighbour's invert
                    // and anything else mirrors. Station rail: only -1 or 3 are not mirrored.
                    if (!mainOtherSidePart.stationRail)
                    {
                        if (izotest == 2)
                        {
                            invert = !mainOtherSidePart.invert;
                        }
                        else
                        {
                            invert = true;
                        }
                    }
                    else
                    {
                        if (izotest == -1 || izotest == 3)

                        {
                            invert = false;
                        }
                        else
                        {
                            invert = true;
                        }
                    }
                }
                else
                {
                    // A SmallCurve neighbour mirrors the preview only at preview step 3.
                    if (actualRotation == 3)
                    {
                        invert = true;
                    }
                }
            }
        }
        //fix for the not invertable single sided crossroads
        if (secondpart != null && last != null)
        {
            // Both ends have neighbours. A plain Diagonal beyond otherSide at the preview's step,
            // with a non-diagonal behind this end, shows a small curve chosen by invert and ends
            // the rebuild.
            if (secondpart.isDiagonal && secondpart.type == railScript_Tycoon.animationType.Diagonal && !last.isDiagonal && secondpart.rotation == actualRotation)
            {
                curveItOutLoc();
                return;
            }
            else if (!secondpart.isDiagonal && last.isDiagonal && last.type == railScript_Tycoon.animationType.Diagonal && last.rotation == actualRotation)
            {
                // Mirror case with the plain Diagonal behind this end. invert is flipped before
                // curveItOut, which also reads secPass; secPass is true here, since secondpart is
                // only ever set together with it.
                invert = !invert;
                curveItOut(invert);
                return;
            }
            else if ((!secondpart.isDiagonal || secondpart.type == railScript_Tycoon.animationType.Diagonal) && (!last.isDiagonal || last.type == railScript_Tycoon.animationType.Diagonal))
            {
                // When each side is either non-diagonal or a plain Diagonal, the rebuild always
                // ends in this block. Differing neighbour steps give a full curve after three
                // overrides applied in order, so later ones win: preview 3 with secondpart 2
                // clears invert, preview 1 with last 2 clears it, preview 3 with last 2 sets it.
                if (Mathf.Abs(secondpart.rotation - last.rotation) != 0)
                {
                    if (actualRotation == 3 && secondpart.rotation == 2)
                    {
                        invert = false;
                    }
                    if (actualRotation == 1 && last.rotation == 2)
                    {
                        invert = false;
                    }
                    if (actualRotation == 3 && last.rotation == 2)
                    {
                        invert = true;
                    }
                    if (invert)
                    {
                        activateObject(curvedRotated);
                    }
                    else
                    {
                        activateObject(curved);
                    }
                    aType = railScript_Tycoon.animationType.Curve;
                }
                else if (!last.isDiagonal)
                {
                    // Equal neighbour steps with a non-diagonal rail behind this end give a sikana
                    // model aligned against last.
                    MakeItSikankaNew(actualRotation, last);

                }
                else if (!activatedAnything)
                {
                    // Otherwise a full curve is shown, unless an earlier branch already showed a
                    // primary model.
                    if (invert)
                    {
                        activateObject(curvedRotated);
                    }
                    else
                    {
                        activateObject(curved);
                    }
                }
                return;
            }
            // Left over here: exactly one side is diagonal, and that one is not a plain Diagonal.
            // curveIt is cleared and recomputed below.
            if ((!secondpart.isDiagonal && last.isDiagonal || secondpart.isDiagonal && !last.isDiagonal))
            {
                curveIt = false;
                // A SmallCurve beyond otherSide with both ends linked becomes a sikana when its
                // non-diagonal end's step matches last's step; otherwise it becomes a full curve.
                if (secondpart.type == railScript_Tycoon.animationType.SmallCurve && secondpart.FirstEnd != null && secondpart.SecondEnd != null)
                {
                    if ((secondpart.FirstEnd.isDiagonal && secondpart.SecondEnd.rotation == last.rotation) || (secondpart.SecondEnd.isDiagonal && secondpart.FirstEnd.rotation == last.rotation))
                    {
                        MakeItSikankaNew(actualRotation, last);
                    }
                    else
                    {
                        curveIt = true;
                    }
                }
                else if (last.type == railScript_Tycoon.animationType.SmallCurve && last.FirstEnd != null && last.SecondEnd != null)
                {
                    if ((last.FirstEnd.isDiagonal && last.SecondEnd.rotation == secondpart.rotation) || (last.SecondEnd.isDiagonal && last.FirstEnd.rotation == secondpart.rotation))
                    {
                        MakeItSikankaNew(actualRotation, secondpart);
                    }
                    else
                    {
                        curveIt = true;
                    }
                }
                else
                {
                    // mainSecondPart is the same rail as last here, since last is only ever
                    // assigned from it.
                    CurveItSmall3(mainSecondPart, actualRotation);
                }
            }
        }


        // curveIt comes from the neighbour checks or from the SmallCurve case above, and shows the
        // full curve in invert's orientation.
        if (curveIt)
        {
            if (invert)
            {
                activateObject(curvedRotated);
            }
            else
            {
                activateObject(curved);
            }

        }
        // Fallback when no primary model was chosen, for example when only a secondary curve was
        // placed: the straight diagonal shows.
        if (!activatedAnything)
        {
            activateObject(straightDiagonal);
        }
    }

    /// <summary>
    /// Picks the small curve from the shared invert flag alone.
    /// </summary>
    private void curveItOutLoc()
    {
        if (invert)
        {
            activateObject(smallCurveInversed);
        }
        else
        {
            activateObject(smallCurve);
        }
    }
    /// <summary>
    /// Chooses one of four small curves from invertL, rotated and secPass, and the mapping differs
    /// between the cases rotated == secPass and rotated != secPass. Example: rotated true, secPass
    /// false, invertL true gives smallCurve; rotated and secPass both false with invertL true also
    /// gives smallCurve.
    /// </summary>
    private void curveItOut(bool invertL)
    {
        if (rotated != secPass)
        {
            if (invertL)
            {
                if (rotated)
                {
                    activateObject(smallCurve);
                }
                else
                {
                    activateObject(smallCurveRotatedInversed);
                }
            }
            else
            {
                if (rotated)
                {
                    activateObject(smallCurveInversed);
                }
                else
                {
                    activateObject(smallCurveRotated);
                }
            }
        }
        else
        {
            if (invertL)
            {
                if (rotated)
                {
                    activateObject(smallCurveRotatedInversed);
                }
                else
                {
                    activateObject(smallCurve);
                }
            }
            else
            {
                if (rotated)
                {
                    activateObject(smallCurveRotated);
                }
                else
                {
                    activateObject(smallCurveInversed);
                }
            }
        }
    }
 
    /// <summary>
    /// Shows a sikana model: a difference (preview step minus neighbour step) of 1 or -3 picks the
    /// rotated one. Example: preview 0 with neighbour 3 gives -3, so sikanaRotated. Then
    /// SecondaryParent is moved onto the neighbour and shown.
    /// </summary>
    public void MakeItSikankaNew(int actualrotation, railScript_Tycoon neighbour)
    {
        float test = actualrotation - neighbour.rotation;
        if (test == 1 || test == -3)
        {
            activateObject(sikanaRotated);
        }
        else
        {
            activateObject(sikana);
        }
        activateSecondary(neighbour);
    }

    /// <summary>
    /// Shows a full secondary curve on referenceRailScript. A SmallCurve reference maps its invert
    /// to the rotated curve, and a correctCrossroad reference maps it the opposite way. Any other
    /// reference uses other's invert in that opposite way, so other must be non-null in that case.
    /// </summary>
    private void curveItInverse(railScript_Tycoon referenceRailScript,railScript_Tycoon other)
    {
        if(referenceRailScript.type == railScript_Tycoon.animationType.SmallCurve)
        {
            if (referenceRailScript.invert)
            {
                activateObjectSecondary(curvedRotatedSec);
            }
            else
            {
                activateObjectSecondary(curvedSec);
            }
        }
        else if (referenceRailScript.correctCrossroad)
        {
            if (referenceRailScript.invert)
            {
                activateObjectSecondary(curvedSec);
            }
            else
            {
                activateObjectSecondary(curvedRotatedSec);
            }
        }
        else
        {
            if (other.invert)
            {
                activateObjectSecondary(curvedSec);
            }
            else
            {
                activateObjectSecondary(curvedRotatedSec);
            }
        }
        activateSecondary(referenceRailScript);
    }
    /// <summary>
    /// Secondary small curve for a diagonal neighbour whose far end is other. A step difference of
    /// -1 or 3 picks the inversed variant, and secondPass selects the rotated pair. Example: other
    /// step 0 with rotation 1 gives -1, so smallCurveInversedSec in the first pass. SecondaryParent
    /// is placed on referenceRail, not on other.
    /// </summary>
    public void CurveItSmall(railScript_Tycoon other, bool secondPass,int rotation,railScript_Tycoon referenceRail)
    {
        if (!secondPass)
        {
            float test = other.rotation - rotation;
            if (test == -1 || test == 3)
            {
                activateObjectSecondary(smallCurveInversedSec);
            }
            else
            {
                activateObjectSecondary(smallCurveSec);
            }
        }
        else
        {
            
            float test = other.rotation - rotation;
            if (test == -1 || test == 3)
            {
                activateObjectSecondary(smallCurveRotatedInversedSec);
            }
            else
            {
                activateObjectSecondary(smallCurveRotatedSec);
            }
        }
        activateSecondary(referenceRail);
    }
    public void CurveItSmall2(railScript_Tycoon other, bool secondPass, int rotation,railScript_Tycoon referenceRail)
    {
        float test = other.rotation - rotation;
        // invertL starts true when the reference's invert equals secondPass, and flips when
        // other's step differs from rotation. Example: reference invert false, first pass, other
        // step 2, rotation 0: invertL starts true, flips to false, and the ±2 difference then
        // gives smallCurveSec.
        bool invertL = (referenceRail.invert == secondPass);
        if (test != 0)
        {
            invertL = !invertL;
        }
        
        if (invertL)
        {
            if (!secondPass)
            {
                if (test == 2 || test == -2)
                {
                    activateObjectSecondary(smallCurveInversedSec);
                }
                else
                {
                    activateObjectSecondary(smallCurveSec);
                }

            }
            else
            {
                if (test == 2 || test == -2)
                {
                    activateObjectSecondary(smallCurveRotatedInversedSec);
                }
                else
                {
                    activateObjectSecondary(smallCurveRotatedSec);
                }
            }
        }
        else
        {
            if (!secondPass)
            {
                if (test == 2 || test == -2)
                {
                    activateObjectSecondary(smallCurveSec);
                }
                else
                {
                    activateObjectSecondary(smallCurveInversedSec);
                }

            }
            else
            {
                if (test == 2 || test == -2)
                {
                    activateObjectSecondary(smallCurveRotatedSec);
                }
                else
                {
                    activateObjectSecondary(smallCurveRotatedInversedSec);
                }
            }
        }
        activateSecondary(referenceRail);
    }
    /// <summary>
    /// Primary small curve from other's step relative to rotation. Equal steps use the shared
    /// invert (false gives smallCurveRotatedInversed, true gives smallCurveRotated); -1 or 3 gives
    /// smallCurveInversed; anything else gives smallCurve.
    /// </summary>
    public void CurveItSmall3(railScript_Tycoon other,int rotation)
    {
        float test = other.rotation - rotation;
        if (test == 0)
        {
            if (!invert)
            {
                activateObject(smallCurveRotatedInversed);
            }
            else
            {
                activateObject(smallCurveRotated);
            }
        }
        else
        {
            if (test == -1 || test == 3)
            {
                activateObject(smallCurveInversed);
            }
            else
            {
                activateObject(smallCurve);
            }
        }
    }

    /// <summary>
    /// Moves SecondaryParent to the reference rail's position and rotation and shows it. It does
    /// not change which secondary model is active and does not set secondaryActivated.
    /// </summary>
    public void activateSecondary(railScript_Tycoon referenceRailScript)
    {
        SecondaryParent.transform.position = referenceRailScript.transform.position;
        SecondaryParent.transform.rotation = referenceRailScript.transform.rotation;
        SecondaryParent.SetActive(true);
    }
    /// <summary>
    /// Hides both SecondaryParent and the active secondary model; does nothing until
    /// activateObjectSecondary has run once.
    /// </summary>
    public void deactivateSecondary()
    {
        if (secondaryActivated)
        {
            SecondaryParent.SetActive(false);
            activeObjectSec.SetActive(false);
        }
    }
}
