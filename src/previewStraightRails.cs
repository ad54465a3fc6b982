/*
 * Drives the placement preview for a diagonal straight rail piece, re-evaluated from Update
 * whenever its folded rotation or position changes. calc first checks for water, blocking tags,
 * high layers or a parallel rail at the midpoint, and shows the red model if any is found.
 * Otherwise it raycasts a short way outward from each end to pick at most one neighbouring
 * railScript_Tycoon per side. The neighbour's free end, rotations, invert flags and what sits at
 * its other end then decide the result. calc either swaps the main preview to an extra-small curve
 * variant or shows a connector under SecondaryParent, aligned to that neighbour. If no main
 * variant was chosen, the plain diagonal model is shown.
 */
using UnityEngine;

public class previewStraightRails : MonoBehaviour
{
    /// <summary>
    /// Sentinels that cannot match a real folded rotation (0–3) or a normal position, so the first
    /// calc always runs fully.
    /// </summary>
    public int lastRotation = -1000;
    public Vector3 lastPosition = new Vector3(-10000, 1000, 10000);
    /// <summary>
    /// calc sets this to true when the raw yaw is 180° or more, and only ever sets it to true.
    /// </summary>
    public bool rotated;
    /// <summary>
    /// The far end of the piece: its world position is the second endpoint, and its localPosition
    /// gives the outward ray direction for each side.
    /// </summary>
    public Transform otherSide;
    public GameObject straightDiagonalRed;
    public GameObject straightDiagonal;
    public GameObject XtraSmallCurve;
    public GameObject XtraSmallCurveRotated;
    public GameObject XtraSmallCurveInversed;
    public GameObject XtraSmallCurveRotatedInversed;
    /// <summary>
    /// The one main preview model currently shown; activateObject hides it before swapping in
    /// another.
    /// </summary>
    public GameObject activeObject;
    private bool secPass;

    /// <summary>
    /// Cleared at the start of each full calc and set only by activateObject. If it is still false
    /// at the end of calc, the plain diagonal model is shown.
    /// </summary>
    public bool activatedAnything;
    public GameObject smallCurveSec;
    public GameObject smallCurveRotatedSec;
    public GameObject smallCurveInversedSec;
    public GameObject smallCurveRotatedInversedSec;
    public GameObject sikanaSec;
    public GameObject sikanaRotatedSec;

    public GameObject curvedSec;
    public GameObject curvedRotatedSec;
    /// <summary>
    /// Set by activateObjectSecondary; deactivateSecondary hides the connector only when this is
    /// true.
    /// </summary>
    public bool secondaryActivated;
    /// <summary>
    /// Container for the connector models. activateSecondary moves it onto the neighbour rail's
    /// transform so the chosen child lines up with that rail.
    /// </summary>
    public GameObject SecondaryParent;
    public GameObject activeObjectSec;

    private void OnEnable()
    {
        // -10000 can never equal a folded rotation, so the next calc redoes everything even if the
        // piece has not moved.
        lastRotation = -10000;
        if (activeObject)
        {
            activeObject.SetActive(false);
        }
    }

    private void Update()
    {
        // Runs every frame, but calc returns early when nothing changed, so the steady cost is
        // folding the yaw and one comparison.
        calc();
    }

    /// <summary>
    /// Keeps exactly one main model visible by hiding the previous one first; newOne must not be
    /// null, because SetActive is called on it.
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
    /// Same swap for the connector slot; it only selects the child, and activateSecondary must
    /// still place and show the parent.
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
    /// Only positions and shows the parent, taking the neighbour rail's position and rotation.
    /// Which child is visible was chosen earlier by activateObjectSecondary, so callers pick the
    /// child first.
    /// </summary>
    public void activateSecondary(railScript_Tycoon referenceRailScript)
    {
        SecondaryParent.transform.position = referenceRailScript.transform.position;
        SecondaryParent.transform.rotation = referenceRailScript.transform.rotation;
        SecondaryParent.SetActive(true);
    }
    /// <summary>
    /// Hides both the parent and the current connector, but only once some connector has been
    /// activated.
    /// </summary>
    public void deactivateSecondary()
    {
        if (secondaryActivated)
        {
            SecondaryParent.SetActive(false);
            activeObjectSec.SetActive(false);
        }
    }

    public void calc()
    {
        // Folds the yaw into 45° steps: eulerAngles.y lies in [0, 360), giving 0–7, and steps 4–7
        // are mapped onto 0–3. Example: y = 270 gives 6, stored as 2 with rotated set; y = 90 also
        // gives 2.
        int rot = (int)(transform.eulerAngles.y / 45.0f);
        if (rot > 3)
        {
            rot -= 4;
            rotated = true;
        }

        // The check uses the folded value, so turning the piece by 180° in place gives the same
        // rot and position and is treated as unchanged.
        if(rot == lastRotation && lastPosition == transform.position)
        {
            return;
        }
        lastRotation = rot;
        lastPosition = transform.position;

        bool secondFind = false;
        railScript_Tycoon secFind = null;
        railScript_Tycoon thirdFind = null;
        bool localRot = rotated;
        // Everything below is recomputed from scratch: the main-model flag is cleared and any
        // connector is hidden before new choices are made.
        activatedAnything = false;
        deactivateSecondary();

        // Runs only when a custom map exists. If either end fails the soft water check, the red
        // model is shown and no neighbour search happens.
        if (GameManager.instance.customMap)
        {
            if (!GameManager.instance.customMap.verifyWaterSoft(transform.position) || !GameManager.instance.customMap.verifyWaterSoft(otherSide.position))
            {
                activateObject(straightDiagonalRed);
                return;
            }
        }

        // Probes a sphere of radius 0.25 at the piece's midpoint on all layers; the first blocking
        // collider shows the red model and ends calc.
        Collider[] hits = Physics.OverlapSphere((transform.position + otherSide.position) / 2, 0.25f);

        foreach (Collider C in hits)
        {
            // Any collider on layer 19 or above blocks placement outright.
            if (C.gameObject.layer >= 19)
            {
                activateObject(straightDiagonalRed);
                return;
            }

            if (C.CompareTag("Mountain") || C.CompareTag("Trees"))
            {
                activateObject(straightDiagonalRed);
                return;
            }

            if (C.CompareTag("TownHall") || C.CompareTag("Station"))
            {
                activateObject(straightDiagonalRed);
                return;
            }

            if (C.CompareTag("Rail"))
            {
                // A rail whose root has exactly the same yaw lies along the same line as this
                // piece. The float comparison is exact, so any other angle lets placement
                // continue.
                if (transform.eulerAngles.y == C.transform.root.eulerAngles.y)
                {
                    activateObject(straightDiagonalRed);
                    return;
                }
            }
        }

        //comprobar primer lado pieza
        railScript_Tycoon[] siblings = new railScript_Tycoon[8];
        // Casts a ray of length 0.1 from this end, pointing away from otherSide. Hits are stored
        // in siblings, and the second side later reuses the same array from slot 3.
        RaycastHit[] hitting = Physics.RaycastAll(transform.position, transform.TransformVector(-otherSide.localPosition), 0.1f);
        int totalHits = 0;
        railScript_Tycoon firstCheck = null;
        railScript_Tycoon secondCheck = null;
        int triggerIndex = -1;
        int normalFind = 0;
        int hasStraight = 0;
        for (int i = 0; i < hitting.Length; i++)
        {
            // A hit counts when the collider itself is tagged Rail, or when it is a child whose
            // root is tagged Rail. The second side checks only the collider's own tag.
            if (hitting[i].collider.CompareTag("Rail") || (hitting[i].transform.root != hitting[i].transform &&  hitting[i].transform.root.CompareTag("Rail")))
            {
                railScript_Tycoon hittingR = hitting[i].collider.gameObject.GetComponentInParent<railScript_Tycoon>();
                bool ok = true;
                // Duplicate filter, so several colliders of one rail give one entry. A hit with no
                // railScript_Tycoon gives null, which matches an empty slot, so it is dropped as
                // well.
                for (int j = 0; j < siblings.Length; j++)
                {
                    if (siblings[j] == hittingR)
                    {
                        ok = false;
                        break;
                    }
                }
                if (ok)
                {
                    siblings[totalHits] = hittingR;
                    // Only the last trigger hit's slot is remembered. Solid hits are counted so a
                    // trigger entry can be discarded when a solid one exists.
                    bool itstrigger = hitting[i].collider.isTrigger;
                    if (itstrigger)
                    {
                        triggerIndex = totalHits;
                    }
                    else
                    {
                        normalFind++;
                    }
                    // Straight and station pieces are counted for the tie-break below.
                    if(hittingR.usedType == railScript_Tycoon.diagonalType.straight || hittingR.type == railScript_Tycoon.animationType.station)
                    {
                        hasStraight++;
                    }
                    totalHits++;
                }
            }
        }
        // Drops the trigger entry when solid hits also exist, by shifting later entries down one
        // slot. Example: [A(trigger), B, C] with totalHits 3 becomes totalHits 2, with B and C in
        // slots 0 and 1.
        if (triggerIndex >= 0 && normalFind > 0)
        {
            totalHits--;
            if (triggerIndex == totalHits)
            {
                siblings[triggerIndex] = null;
            }
            else
            {
                for (int i = triggerIndex; i < totalHits; i++)
                {
                    siblings[i] = siblings[i + 1];
                }
            }
        }

        // With two or more straight or station neighbours, one is discarded. It is the first one
        // already connected at both ends, or, if none is, the first straight or station entry. At
        // most one is removed per side.
        if(hasStraight > 1)
        {
            bool ok = true;
            for (int i = 0; i < totalHits; i++)
            {
                if(siblings[i].usedType == railScript_Tycoon.diagonalType.straight || siblings[i].type == railScript_Tycoon.animationType.station)
                {
                    if (siblings[i].FirstEnd != null && siblings[i].SecondEnd != null)
                    {
                        totalHits--;
                        if (i == totalHits)
                        {
                            siblings[i] = null;
                        }
                        else
                        {
                            for (int j = i; j < totalHits; j++)
                            {
                                siblings[j] = siblings[j + 1];
                            }
                        }
                        // ok false means a fully connected piece was removed, which skips the
                        // fallback removal.
                        ok = false;
                        break;
                    }
                }
            }
            if (ok)
            {
                for (int i = 0; i < totalHits; i++)
                {
                    if (siblings[i].usedType == railScript_Tycoon.diagonalType.straight || siblings[i].type == railScript_Tycoon.animationType.station)
                    {
                        totalHits--;
                        if (i == totalHits)
                        {
                            siblings[i] = null;
                        }
                        else
                        {
                            for (int j = i; j < totalHits; j++)
                            {
                                siblings[j] = siblings[j + 1];
                            }
                        }
                        break;
                    }
                }
            }
        }

        // A single candidate is taken as it is. With several, the first non-diagonal one wins, or
        // slot 0 if all are diagonal. The chosen slot is then set to null.
        if (totalHits == 1)
        {
            firstCheck = siblings[0];
            siblings[0] = null;
        }
        else if (totalHits > 1)
        {
            //si hay curva, descartarla
            for (int i = 0; i < totalHits; i++)
            {
                if (!siblings[i].isDiagonal)
                {
                    firstCheck = siblings[i];
                    siblings[i] = null;
                    break;
                }
            }
            if (firstCheck == null)
            {
                firstCheck = siblings[0];
                siblings[0] = null;
            }
        }


        if (firstCheck != null)
        {
            //difference
            float difference = Mathf.Abs(firstCheck.transform.position.x - transform.position.x) + Mathf.Abs(firstCheck.transform.position.z - transform.position.z);
            // Near case with the neighbour's FirstEnd free: the neighbour becomes the attachment,
            // and whatever its SecondEnd holds selects the connector.
            if (firstCheck.FirstEnd == null && difference < 0.5f)
            {
                secFind = firstCheck;
                // Only non-dual diagonal neighbours are handled here. Dual ones get a curve only
                // when dualOut is set and their rotation differs from rot.
                if (firstCheck.isDiagonal && !firstCheck.dual)
                {
                    // Taken when SecondEnd is empty, or when it has a different rotation and is
                    // not a junction; a junction also passes if the neighbour's usedType is
                    // straightDiagonal. A null SecondEnd always takes this branch, so SecondEnd is
                    // non-null in the else branches.
                    if (firstCheck.SecondEnd == null || (rot - firstCheck.SecondEnd.rotation != 0 && (!firstCheck.SecondEnd.isJunction || firstCheck.usedType == railScript_Tycoon.diagonalType.straightDiagonal)))
                    {
                        // For small curves, an animated SecondEnd gives curveItInverse when
                        // inverted and the sikana connector otherwise. A SecondEnd that is both of
                        // Diagonal type and isDiagonal gets no connector.
                        if (firstCheck.type == railScript_Tycoon.animationType.SmallCurve)
                        {
                            if (firstCheck.SecondEnd != null && firstCheck.SecondEnd.type == railScript_Tycoon.animationType.animated)
                            {
                                if (firstCheck.SecondEnd.invert)
                                {
                                    curveItInverse(firstCheck, firstCheck.SecondEnd);
                                }
                                else
                                {
                                    MakeItSikankaNew(firstCheck.rotation, rot, firstCheck);
                                }
                            }
                            else if (firstCheck.SecondEnd == null || !(firstCheck.SecondEnd.type == railScript_Tycoon.animationType.Diagonal && firstCheck.SecondEnd.isDiagonal))
                            {
                                curveItInverse(firstCheck, firstCheck.SecondEnd);
                            }
                        }
                        else
                        {
                            // Other diagonal neighbours get a small curve chosen by the rotation
                            // difference; false marks the first side.
                            CurveIt(rot, firstCheck.SecondEnd, false, firstCheck);
                        }
                    }
                    else if (firstCheck.SecondEnd.isJunction)
                    {
                        MakeItSikankaSpec(firstCheck.rotation, rot, firstCheck, true);
                    }
                    else
                    {
                        MakeItSikankaNew(firstCheck.rotation, rot, firstCheck);
                    }
                }
                else if (firstCheck.dualOut && firstCheck.rotation != rot)
                {
                    curveItInverse(firstCheck, firstCheck.SecondEnd);
                }
            }
            else if (firstCheck.SecondEnd == null && difference >= 0.5f)
            {
                secFind = firstCheck;
                if (firstCheck.isDiagonal && !firstCheck.dual)
                {

                    if (firstCheck.FirstEnd == null || (rot - firstCheck.FirstEnd.rotation != 0 && (!firstCheck.FirstEnd.isJunction || firstCheck.usedType == railScript_Tycoon.diagonalType.straightDiagonal)))
                    {
                        if (firstCheck.type == railScript_Tycoon.animationType.SmallCurve)
                        {
                            if (firstCheck.FirstEnd != null && firstCheck.FirstEnd.type == railScript_Tycoon.animationType.animated)
                            {
                                if (firstCheck.FirstEnd.invert)
                                {
                                    // Inverted animated FirstEnd gives curveItInverse, except when
                                    // rot is not 0 and the neighbour's rotation is 1, which gives
                                    // the sikana connector.
                                    if (rot == 0)
                                    {
                                        curveItInverse(firstCheck, firstCheck.FirstEnd);
                                    }
                                    else if (firstCheck.rotation == 1)
                                    {
                                        MakeItSikankaNew(firstCheck.rotation, rot, firstCheck);
                                    }
                                    else
                                    {
                                        curveItInverse(firstCheck, firstCheck.FirstEnd);
                                    }
                                }
                                else
                                {
                                    // Non-inverted animated FirstEnd gives sikana when rot is 0 or
                                    // the neighbour's rotation is 3, and curveItInverseNeg
                                    // otherwise.
                                    if (rot == 0)
                                    {
                                        MakeItSikankaNew(firstCheck.rotation, rot, firstCheck);
                                    }
                                    else if (firstCheck.rotation == 3)
                                    {
                                        MakeItSikankaNew(firstCheck.rotation, rot, firstCheck);
                                    }
                                    else
                                    {
                                        curveItInverseNeg(firstCheck, firstCheck.FirstEnd);
                                    }

                                }
                            }
                            else if (firstCheck.FirstEnd == null || !(firstCheck.FirstEnd.type == railScript_Tycoon.animationType.Diagonal && firstCheck.FirstEnd.isDiagonal))
                            {
                                curveItInverse(firstCheck, firstCheck.FirstEnd);
                            }
                        }
                        else
                        {
                            CurveIt(rot, firstCheck.FirstEnd, false, firstCheck);
                        }
                    }
                    else if (firstCheck.FirstEnd.isJunction)
                    {
                        MakeItSikankaSpec(firstCheck.rotation, rot, firstCheck, true);
                    }
                    else
                    {
                        MakeItSikankaNew(firstCheck.rotation, rot, firstCheck);
                    }
                }
                else if (firstCheck.dualOut && firstCheck.rotation != rot)
                {
                    curveItInverse(firstCheck, firstCheck.FirstEnd);
                }
            }
            else if (difference < 0.5f)
            {
                if (firstCheck.FirstEnd != null)
                {
                    secFind = firstCheck;
                    if (firstCheck.isDiagonal && firstCheck.type != railScript_Tycoon.animationType.animated)
                    {
                        activateObject(XtraSmallCurve);
                    }
                }
            }
            else
            {
                if (firstCheck != null && firstCheck.SecondEnd != null)
                {
                    secFind = firstCheck;
                    if (firstCheck.isDiagonal && firstCheck.type != railScript_Tycoon.animationType.animated)
                    {
                        // Far end occupied: the plain extra-small curve is used only for rot 2
                        // against neighbour rotation 1, and the inversed variant otherwise.
                        if (rot == 2 && firstCheck.rotation == 1)
                        {
                            activateObject(XtraSmallCurve);
                        }
                        else
                        {
                            activateObject(XtraSmallCurveInversed);
                        }
                    }
                }
            }
        }


        //compobar segundo lado de pieza
        hitting = Physics.RaycastAll(otherSide.position, transform.TransformVector(otherSide.localPosition), 0.1f);
        // This side's ray starts at otherSide and points away from this piece's origin. Writing
        // starts at slot 3, and first-side entries still listed take part in the duplicate check,
        // so they are not added again.
        totalHits = 3;
        secondCheck = null;
        triggerIndex = -1;
        normalFind = 0;
        hasStraight = 0;
        for (int i = 0; i < hitting.Length; i++)
        {
            if (hitting[i].collider.CompareTag("Rail"))
            {
                railScript_Tycoon hittingR = hitting[i].collider.gameObject.GetComponentInParent<railScript_Tycoon>();
                bool ok = true;
                for (int j = 0; j < siblings.Length; j++)
                {
                    if (siblings[j] == hittingR)
                    {
                        ok = false;
                        break;
                    }
                }
                if (ok)
                {
                    siblings[totalHits] = hittingR;
                    bool itstrigger = hitting[i].collider.isTrigger;
                    if (itstrigger)
                    {
                        triggerIndex = totalHits;
                    }
                    else
                    {
                        normalFind++;
                    }
                    if (hittingR.usedType == railScript_Tycoon.diagonalType.straight || hittingR.type == railScript_Tycoon.animationType.station)
                    {
                        hasStraight++;
                    }
                    totalHits++;
                }
            }
        }

        // Same trigger removal and straight tie-break as on the first side, limited to slots 3 and
        // up.
        if (triggerIndex >= 0 && normalFind > 0)
        {
            totalHits--;
            if (triggerIndex == totalHits)
            {
                siblings[triggerIndex] = null;
            }
            else
            {
                for (int i = triggerIndex; i < totalHits; i++)
                {
                    siblings[i] = siblings[i + 1];
                }
            }
        }

        if (hasStraight > 1)
        {
            bool ok = true;
            for (int i = 3; i < totalHits; i++)
            {
                if (siblings[i].usedType == railScript_Tycoon.diagonalType.straight || siblings[i].type == railScript_Tycoon.animationType.station)
                {
                    if (siblings[i].FirstEnd != null && siblings[i].SecondEnd != null)
                    {
                        totalHits--;
                        if (i == totalHits)
                        {
                            siblings[i] = null;
                        }
                        else
                        {
                            for (int j = i; j < totalHits; j++)
                            {
                                siblings[j] = siblings[j + 1];
                            }
                        }
                        ok = false;
                        break;
                    }
                }
            }
            if (ok)
            {
                for (int i = 3; i < totalHits; i++)
                {
                    if (siblings[i].usedType == railScript_Tycoon.diagonalType.straight || siblings[i].type == railScript_Tycoon.animationType.station)
                    {
                        totalHits--;
                        if (i == totalHits)
                        {
                            siblings[i] = null;
                        }
                        else
                        {
                            for (int j = i; j < totalHits; j++)
                            {
                                siblings[j] = siblings[j + 1];
                            }
                        }
                        break;
                    }
                }
            }
        }

        // totalHits 4 means exactly one candidate, held in slot 3.
        if (totalHits == 4)
        {
            secondCheck = siblings[3];
            siblings[3] = null;
        }
        else if (totalHits > 4)
        {
            //si hay curva, descartarla
            for (int i = 3; i < totalHits; i++)
            {
                if (!siblings[i].isDiagonal)
                {
                    secondCheck = siblings[i];
                    siblings[i] = null;
                    break;
                }
            }
            if (secondCheck == null)
            {
                secondCheck = siblings[3];
                siblings[3] = null;
            }
        }
        // Skips a neighbour whose ends already reference this component. Here the distance is
        // measured from otherSide, not from this transform.
        if (secondCheck != null && secondCheck.SecondEnd != this && secondCheck.FirstEnd != this)
        {
            //difference

            float difference = Mathf.Abs(secondCheck.transform.position.x - otherSide.position.x) + Mathf.Abs(secondCheck.transform.position.z - otherSide.position.z);

            // Near case on the far end. It works as on the first side, but the junction exception
            // tests type Diagonal rather than usedType straightDiagonal, and curves use the
            // second-pass variants.
            if (secondCheck.FirstEnd == null && difference < 0.5f)
            {
                thirdFind = secondCheck;
                secPass = true;
                if (secondCheck.isDiagonal && !secondCheck.dual)
                {
                    if (secondCheck.SecondEnd == null || (rot - secondCheck.SecondEnd.rotation != 0 && (!secondCheck.SecondEnd.isJunction || secondCheck.type == railScript_Tycoon.animationType.Diagonal)))
                    {
                        if (secondCheck.type == railScript_Tycoon.animationType.SmallCurve)
                        {
                            if (secondCheck.SecondEnd != null && secondCheck.SecondEnd.type == railScript_Tycoon.animationType.animated)
                            {
                                // Animated SecondEnd with rot 2 and neighbour rotation 3: inverted
                                // gives sikana, non-inverted gives curveItInverseNeg. With rot 2
                                // and any other rotation, inverted gives curveItInverse and
                                // non-inverted gives sikana. Other rot values follow the first
                                // rule.
                                if (rot == 2)
                                {
                                    if (secondCheck.rotation == 3)
                                    {
                                        if (secondCheck.SecondEnd.invert)
                                        {
                                            MakeItSikankaNew(secondCheck.rotation, rot, secondCheck);
                                        }
                                        else
                                        {
                                            curveItInverseNeg(secondCheck, secondCheck.SecondEnd);
                                        }
                                    }
                                    else
                                    {
                                        if (secondCheck.SecondEnd.invert)
                                        {
                                            curveItInverse(secondCheck, secondCheck.SecondEnd);
                                        }
                                        else
                                        {
                                            MakeItSikankaNew(secondCheck.rotation, rot, secondCheck);
                                        }
                                    }
                                }
                                else
                                {
                                    if (secondCheck.SecondEnd.invert)
                                    {
                                        MakeItSikankaNew(secondCheck.rotation, rot, secondCheck);
                                    }
                                    else
                                    {
                                        curveItInverseNeg(secondCheck, secondCheck.SecondEnd);
                                    }
                                }
                            }
                            else if (secondCheck.SecondEnd == null || !(secondCheck.SecondEnd.type == railScript_Tycoon.animationType.Diagonal && secondCheck.SecondEnd.isDiagonal))
                            {
                                curveItInverse(secondCheck, secondCheck.SecondEnd);
                            }
                        }
                        else
                        {
                            CurveIt(rot, secondCheck.SecondEnd, true, secondCheck);
                        }
                        
                    }
                    else if (secondCheck.SecondEnd.isJunction)
                    {
                        // Junctions call MakeItSikankaSpec with firstPass false, which reverses
                        // its invert test.
                        MakeItSikankaSpec(secondCheck.rotation, rot, secondCheck, false);
                    }
                    else
                    {
                        MakeItSikankaNew(secondCheck.rotation, rot, secondCheck);
                    }
                }
                else if (secondCheck.dualOut && secondCheck.rotation != rot)
                {
                    curveItInverse(secondCheck, secondCheck.SecondEnd);
                }
            }
            else if (secondCheck.SecondEnd == null && difference >= 0.5f)
            {
                thirdFind = secondCheck;
                secPass = true;
                if (secondCheck.isDiagonal && !secondCheck.dual)
                {
                    if (secondCheck.FirstEnd == null || (rot - secondCheck.FirstEnd.rotation != 0 && (!secondCheck.FirstEnd.isJunction || secondCheck.type == railScript_Tycoon.animationType.Diagonal)))
                    {
                        if (secondCheck.type == railScript_Tycoon.animationType.SmallCurve)
                        {
                            if (secondCheck.FirstEnd != null && secondCheck.FirstEnd.type == railScript_Tycoon.animationType.animated)
                            {
                                // Far case on the far end: an animated FirstEnd gives sikana when
                                // inverted and curveItInverseNeg otherwise, with no rotation
                                // exceptions.
                                if (secondCheck.FirstEnd.invert)
                                {
                                    MakeItSikankaNew(secondCheck.rotation, rot, secondCheck);
                                }
                                else
                                {
                                    curveItInverseNeg(secondCheck, secondCheck.FirstEnd);
                                }
                            }
                            else if (secondCheck.FirstEnd == null || !(secondCheck.FirstEnd.type == railScript_Tycoon.animationType.Diagonal && secondCheck.FirstEnd.isDiagonal))
                            {
                                curveItInverse(secondCheck, secondCheck.FirstEnd);
                            }
                        }
                        else
                        {
                            CurveIt(rot, secondCheck.FirstEnd, true, secondCheck);
                        }
                    }
                    else if (secondCheck.FirstEnd.isJunction)
                    {
                        MakeItSikankaSpec(secondCheck.rotation, rot, secondCheck, false);
                    }
                    else
                    {
                        MakeItSikankaNew(secondCheck.rotation, rot, secondCheck);
                    }
                }
                else if (secondCheck.dualOut && secondCheck.rotation != rot)
                {
                    curveItInverse(secondCheck, secondCheck.FirstEnd);
                }
            }
            else if (difference < 0.5f)
            {
                if (secondCheck.FirstEnd != null)
                {
                    secPass = true;
                    thirdFind = secondCheck;
                    // activateObject replaces any extra-small curve chosen on the first side, so
                    // the far end's choice wins. The non-inversed rotated variant is used only for
                    // rot 2 against neighbour rotation 1.
                    if (secondCheck.isDiagonal && secondCheck.type != railScript_Tycoon.animationType.animated)
                    {
                        if (rot == 2 && secondCheck.rotation == 1)
                        {
                            activateObject(XtraSmallCurveRotated);
                        }
                        else
                        {
                            activateObject(XtraSmallCurveRotatedInversed);
                        }
                    }
                }
            }
            else
            {
                if (secondCheck.SecondEnd != null)
                {
                    thirdFind = secondCheck;
                    secPass = true;
                    // Selected far end occupied: a diagonal, non-animated neighbour always gets
                    // the plain rotated extra-small curve.
                    if (secondCheck.isDiagonal && secondCheck.type != railScript_Tycoon.animationType.animated)
                    {
                        activateObject(XtraSmallCurveRotated);
                    }
                }
            }
        }


        // Fallback when neither side swapped the main model. A connector does not count here,
        // because activateObjectSecondary leaves activatedAnything unchanged.
        if (!activatedAnything)
        {
            activateObject(straightDiagonal);
        }
    }
    /// <summary>
    /// Chooses between the two sikana connectors from the rotation difference, wrapped over four
    /// steps. A difference of 1 or -3 (for example 2 − 1, or 0 − 3) gives the rotated one, and any
    /// other difference the plain one; the parent is then placed on refRail. Callers pass the
    /// neighbour's rotation first and rot second.
    /// </summary>
    public void MakeItSikankaNew(int actualRot, int neighbourRot, railScript_Tycoon refRail)
    {//neighbour es la primera, actual es la segunda
        float diff = actualRot - neighbourRot;
        if(diff == 1 || diff == -3)
        {
            activateObjectSecondary(sikanaRotatedSec);
        }
        else
        {
            activateObjectSecondary(sikanaSec);
        }
        activateSecondary(refRail);
    }

    /// <summary>
    /// Makes the same choice as MakeItSikankaNew, but first compares refRail.invert with firstPass.
    /// Normally the connector is shown only when they match; for the rotation pair 1 and 2, only
    /// when they differ. Example: firstPass true, invert true and rotations 0 and 1 pass, while
    /// rotations 1 and 2 return without showing anything.
    /// </summary>
    public void MakeItSikankaSpec(int actualRot, int neighbourRot, railScript_Tycoon refRail, bool firstPass)
    {//neighbour es la primera, actual es la segunda
        //mirar si invert coincide con fistpass
        if(actualRot == 1 && neighbourRot == 2)
        {//excepcion
            if(refRail.invert == firstPass)
            {
                return;
            }
        }
        else
        {
            if (refRail.invert != firstPass)
            {
                return;
            }
        }
        

        float diff = actualRot - neighbourRot;
        if (diff == 1 || diff == -3)
        {
            activateObjectSecondary(sikanaRotatedSec);
        }
        else
        {
            activateObjectSecondary(sikanaSec);
        }
        activateSecondary(refRail);
    }

    /// <summary>
    /// Maps the reference rail's invert flag straight to a curve: inverted gives curvedSec,
    /// otherwise curvedRotatedSec. It then aligns the parent to that rail.
    /// </summary>
    private void curveItInverseNeg(railScript_Tycoon referenceRailScript, railScript_Tycoon other)
    {
        if (referenceRailScript.invert)
        {
            activateObjectSecondary(curvedSec);
        }
        else
        {
            activateObjectSecondary(curvedRotatedSec);
        }
        activateSecondary(referenceRailScript);
    }

    /// <summary>
    /// For a small-curve reference with a known other rail, the curve is picked from where other
    /// lies in this piece's local space. In every other case it is picked from an invert flag.
    /// </summary>
    private void curveItInverse(railScript_Tycoon referenceRailScript, railScript_Tycoon other)
    {
        if (referenceRailScript.type == railScript_Tycoon.animationType.SmallCurve && other != null)
        {
            // Gives the local offset to the other rail; the int casts truncate it toward zero
            // before matching. Example: (-1.4, 0, 1.2) gives (-1, 1), a listed pattern with x
            // below 0, so curvedSec. (-0.6, 0, 0.8) gives (0, 0), which is not listed, and x below
            // 0 there gives curvedRotatedSec.
            Vector3 local = transform.InverseTransformDirection(other.transform.position - transform.position);
            // For the two listed patterns, the sign of x maps to the curves opposite to the
            // general case below.
            if(((int)local.x == -1 && (int)local.z == 1) || ((int)local.x == 2 && (int)local.z == -2))
            {
                if (local.x > 0)
                {
                    activateObjectSecondary(curvedRotatedSec);
                }
                else
                {
                    activateObjectSecondary(curvedSec);
                }
            }
            else
            {
                if (local.x < 0)
                {
                    activateObjectSecondary(curvedRotatedSec);
                }
                else
                {
                    activateObjectSecondary(curvedSec);
                }
            }
        }
        else
        {
            // Otherwise correctCrossroad decides whether the reference rail's or the other rail's
            // invert flag sets the orientation; without an other rail the reference rail's is used.
            if (referenceRailScript.correctCrossroad || other == null)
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
        }
        activateSecondary(referenceRailScript);
    }
    /// <summary>
    /// With another rail at the neighbour's far end, only a diagonal one leads to a curve, via
    /// CurveItOldMy; a non-diagonal one leaves the connector hidden. Without one, the neighbour's
    /// rotation minus rot picks a small curve, and secondPass selects the variant for each side.
    /// </summary>
    public void CurveIt(int rotation, railScript_Tycoon other, bool secondPass, railScript_Tycoon referenceRailScript)
    {
        if (other != null)
        {
            if (other.isDiagonal)
            {
                CurveItOldMy(referenceRailScript.rotation, rotation, other, secondPass);
                activateSecondary(referenceRailScript);
            }
        }
        else
        {
            // Only 1, 3 and -1 select a piece. Any other difference (0, 2, -2, -3) selects none,
            // yet the parent is still moved and shown below. Example: neighbour rotation 3 and rot
            // 0 give 3, so smallCurveSec on the first side and smallCurveRotatedSec on the second.
            switch (referenceRailScript.rotation - rotation)
            {
                case 1:
                    if (secondPass)
                    {
                        activateObjectSecondary(smallCurveInversedSec);
                    }
                    else
                    {
                        activateObjectSecondary(smallCurveRotatedInversedSec);
                    }
                    break;
                case 3:
                    if (secondPass)
                    {
                        activateObjectSecondary(smallCurveRotatedSec);
                    }
                    else
                    {
                        activateObjectSecondary(smallCurveSec);
                    }
                    break;
                case -1:
                    if (secondPass)
                    {
                        activateObjectSecondary(smallCurveSec);
                    }
                    else
                    {
                        activateObjectSecondary(smallCurveRotatedSec);
                    }
                    break;
            }
            
            activateSecondary(referenceRailScript);
        }
    }
    /// <summary>
    /// A lookup over three things: the side, whether this piece's rot is 2, and whether the
    /// neighbour's rotation is 1; every other neighbour rotation is treated alike. It only picks
    /// the child, and CurveIt positions the parent. Example: second pass, rot 2 and neighbour
    /// rotation 1 give smallCurveSec; neighbour rotation 3 gives smallCurveInversedSec.
    /// </summary>
    public void CurveItOldMy(int rotation, int rotationThis, railScript_Tycoon other, bool secondPass)
    {
        //anterior : superior derecha
        //nuevo : inferior izquierda
        if (secondPass)//peza 2
        {
            if (rotationThis == 2)
            {
                if (rotation == 1)//abajo
                {//rotated
                    activateObjectSecondary(smallCurveSec);
                }
                else//arriba
                {//no rotated
                    activateObjectSecondary(smallCurveInversedSec);
                }
            }
            else
            {
                if (rotation == 1)//abajo
                {
                    activateObjectSecondary(smallCurveInversedSec);
                }
                else
                {
                    activateObjectSecondary(smallCurveRotatedSec);
                }
            }
        }
        else
        {
            if (rotationThis == 2)
            {
                if (rotation == 1)//abajo
                {
                    activateObjectSecondary(smallCurveRotatedSec);
                }
                else//arriba
                {
                    activateObjectSecondary(smallCurveRotatedInversedSec);
                }
            }
            else
            {
                if (rotation == 1)//abajo
                {
                    activateObjectSecondary(smallCurveRotatedInversedSec);
                }
                else
                {
                    activateObjectSecondary(smallCurveSec);
                }
            }
        }
    }
}
