/*
 * Places, links and removes one segment of built railway track whose heading is taken in 45-degree
 * steps. When a new segment starts, it drops itself if something blocks its spot or the custom
 * map's water checks refuse it. It then casts short rays out of both ends to find touching
 * segments, links itself into their FirstEnd or SecondEnd fields, and swaps pooled meshes on
 * itself and its neighbours so that straight, curved and Sikanka pieces line up by rotation. An
 * end that meets an already occupied end turns that neighbour into a RailJunction whose FE_vyhybka
 * and SE_vyhybka slots hold the extra branches. Walks along FirstEnd/SecondEnd chains then report
 * the nearest junctions, with the track length between them, to the RailJunction code; a shared
 * static counter stamped into calcSeed stops each walk on a closed loop. RemoveRail undoes the
 * links, refunds money and destroys the object, and the static lastPlacedRail makes each new
 * segment join the one placed before it while one is recorded.
 */
using System.Collections.Generic;
using UnityEngine;

public class railScript_Tycoon : MonoBehaviour
{    
    /// <summary>
    /// Source of walk stamps. Each junction walk takes seedSource++ and writes it into calcSeed of
    /// every segment it visits, so reaching a segment that already carries the current stamp ends
    /// the walk. Starting at int.MinValue gives the whole int range before an unchecked increment
    /// wraps round to values already used.
    /// </summary>
    public static int seedSource = int.MinValue;
    /// <summary>
    /// Incremented once by every non-loading Start that gets past the obstacle scan; this class
    /// only increments it.
    /// </summary>
    public static int lastCreationSeed = int.MinValue;

    /// <summary>
    /// Declaration order matters here. Start tests type &lt; animationType.tunnel, so Curve through
    /// station count as ordinary track that gets the obstacle scan and the lastPlacedRail rule.
    /// Tunnel, both bridges, ramp and animated are exempt from both.
    /// </summary>
    public enum animationType { Curve, SmallCurve, Sikanka, Diagonal, narrowCurve, station, tunnel, bridgeStone, bridgeSteel, ramp, animated };
    /// <summary>
    /// Mesh variant keys passed to RailMaster.loadGameObject and storeGameObject. usedType records
    /// which variant activeDiagonal currently holds, so the two must stay in step for the pooled
    /// object to be returned under the right key.
    /// </summary>
    public enum diagonalType { straightDiagonal, smallCurve, smallCurveRot, smallCurveI, smallCurveIRot, Sikana, SikanaRot, Curve, CurveRot, extraSmallCurve, extraSmallCurve_I, 
                                       extraSmallCurve_Rot, extraSmallCurve_I_Rot, straight, station, tunnel, ramp, stoneBridge, SteelBridge };

    /// <summary>
    /// Links to the touching segments: FirstEnd is the neighbour at this segment's own pivot
    /// (transform.position) and SecondEnd the one at otherSide. A neighbour links back through
    /// whichever of its own ends touches, so A.FirstEnd == B does not mean B.FirstEnd == A. Every
    /// walk therefore checks which field points back before it steps on.
    /// </summary>
    public railScript_Tycoon FirstEnd,SecondEnd;

    /// <summary>
    /// Divisor for the tunnel refund in RemoveRail; with tunnelMultiplier 2 the player gets
    /// (int)(25 / 2) = 12 back.
    /// </summary>
    public float tunnelMultiplier;

    /// <summary>
    /// Marks a segment that belongs to a TrainStation. It skips the obstacle scan and the payment,
    /// clears other rails off StopStation.railPositionReplacements, paints the minimap with station
    /// offsets and reports to junctions from both ends after linking.
    /// </summary>
    public bool stationRail;
    /// <summary>
    /// Heading in 45-degree steps, folded into 0..3, with rotated set when the fold subtracted 4; a
    /// yaw of 225 gives 5, stored as 1 with rotated true. instantiateFromSave uses the straight
    /// prefab for yaws that are multiples of 90 (rotation 0 or 2) and the diagonal prefab
    /// otherwise.
    /// </summary>
    public int rotation;
    public TrainStation StopStation;

    /// <summary>
    /// Child marking the far end of the segment. Its localPosition gives the segment's direction
    /// for both end raycasts, and its world position is the point compared against neighbours'
    /// pivots.
    /// </summary>
    public Transform otherSide;
    /// <summary>
    /// Set once Start has finished linking. When it is already true at Start, the rotation
    /// recompute and the obstacle scan are skipped, and OnDestroy clears neighbour links only while
    /// it is still false.
    /// </summary>
    public bool Tested;

    /// <summary>
    /// Shape flags read by neighbours. secPass is set when SecondEnd was linked during Start and
    /// steers curveItOut; invert selects the mirrored mesh variant; dual marks a diagonal joined to
    /// a diagonal whose rotation differs by 2; dualOut marks a piece curved out of a dual one;
    /// rotated records the fold described for rotation.
    /// </summary>
    public bool isDiagonal,secPass,invert,dual,dualOut,rotated;

    public animationType type;
    public bool isJunction;
    /// <summary>
    /// Created with AddComponent the first time one end of this segment has to carry more than one
    /// neighbour; isJunction is set at the same moment.
    /// </summary>
    public RailJunction junction;

    /// <summary>
    /// Summed by getDistance to measure the track between two junctions.
    /// </summary>
    public float length;

    /// <summary>
    /// Set to each new segment while the builder's holdingKeys is true. While it is non-null, a new
    /// ordinary segment survives Start only if the primary neighbour at one of its two ends is this
    /// rail.
    /// </summary>
    public static railScript_Tycoon lastPlacedRail;

    /// <summary>
    /// Set when this segment attached to a neighbour end that was already linked. curveItInverse
    /// then follows this segment's own invert instead of the neighbour's, and the end of Start
    /// resets rotated to the value computed on entry.
    /// </summary>
    public bool correctCrossroad;

    /// <summary>
    /// Base mesh object that activateNewPartStraight hides when a narrow piece is shown in its
    /// place.
    /// </summary>
    public GameObject renderer;

    public TrainScript hasTrain;

    public diagonalType usedType;

    /// <summary>
    /// Pooled mesh shown for this segment, borrowed from RailMaster and handed back under usedType
    /// whenever it is replaced or the segment is removed.
    /// </summary>
    GameObject activeDiagonal;

    /// <summary>
    /// Last walk stamp that reached this segment; compared against the current seedSource value by
    /// every walk.
    /// </summary>
    public int calcSeed;

    /// <summary>
    /// Tunnel object tied to this segment, if any. While set it exempts the segment from the soft
    /// water check in Start, and RemoveRail destroys it and pays an extra refund.
    /// </summary>
    public GameObject tunnel;

    /// <summary>
    /// Shared scratch vector for the pivot-end ray direction, overwritten by every Start.
    /// </summary>
    public static Vector3 calcVector = new Vector3();

#region setup

    /// <summary>
    /// Decides whether a Curve neighbour rst may still be taken as a neighbour when its SecondEnd
    /// (pivot-end pass) or FirstEnd (far-end pass) is already linked; firstpass tells which pass is
    /// asking. Straight segments accept it outright. For a diagonal of the same rotation the answer
    /// is whether the preview's invert flag differs from rst.invert. Otherwise it depends on this
    /// rotation being 1, on rst.invert, and on whether rst's pivot lies within about 0.32 units
    /// (squared distance 0.1) of the end being tested.
    /// </summary>
    public bool specialTest(bool firstpass,railScript_Tycoon rst)
    {
        if (!isDiagonal)
        {
            return true;
        }

        // Example: this rotation 1, rst rotation 3, pivot-end pass and rst not inverted returns
        // the preview's invert flag when rst's pivot sits on this pivot, and the negated flag when
        // it does not.
        if (rotation != rst.rotation)
        {
            if (rotation == 1)
            {
                if (firstpass)
                {
                    if (rst.invert)
                    {
                        return false;
                    }
                    else
                    {
                        if ((rst.transform.position - transform.position).sqrMagnitude < 0.1f)
                        {
                            return PreviewDiagonalRails.invert;
                        }

                        return !PreviewDiagonalRails.invert;
                    }
                }
                else
                {
                    if (rst.invert)
                    {
                        if ((rst.transform.position - otherSide.position).sqrMagnitude < 0.1f)
                        {
                            return PreviewDiagonalRails.invert;
                        }

                        return !PreviewDiagonalRails.invert;
                    }

                    return false;
                }
            }
            else
            {
                if (firstpass)
                {
                    if (rst.invert)
                    {
                        if ((rst.transform.position - transform.position).sqrMagnitude < 0.1f)
                        {
                            return !PreviewDiagonalRails.invert;
                        }

                        return PreviewDiagonalRails.invert;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // On the far-end pass at a rotation other than 1 the cases swap: an inverted
                    // rst is refused, and an uninverted one is judged by its pivot's distance from
                    // otherSide.
                    if (rst.invert)
                    {
                        return false;
                    }
                    else
                    {
                        if ((rst.transform.position - otherSide.position).sqrMagnitude < 0.1f)
                        {
                            return !PreviewDiagonalRails.invert;
                        }

                        return PreviewDiagonalRails.invert;
                    }
                }
            }
        }
        else
        {
            return PreviewDiagonalRails.invert != rst.invert;
        }
    }

    /// <summary>
    /// Used for trigger hits. A straight segment only takes a neighbour whose end at the given
    /// point, here the parameter named otherSide and not the field, is still free. If the
    /// neighbour's pivot sits on that point its FirstEnd must be empty, otherwise its SecondEnd.
    /// Diagonal segments skip the test.
    /// </summary>
    bool testRailEmptyEnd(railScript_Tycoon rst,Vector3 otherSide)
    {
        if (isDiagonal)
        {
            return true;
        }

        // Unity's Vector3 == allows only a very small tolerance, so the pivot must sit practically
        // on the point to count as the FirstEnd side.
        if (rst.transform.position == otherSide){return rst.FirstEnd == null;}

        return rst.SecondEnd == null;
    }

    /// <summary>
    /// Rebuilds a segment from saved position, yaw and mesh variant. Tunnels come from the tunnel
    /// prefab and hand back their inner rail. Yaws that are multiples of 90 use the straight prefab
    /// and all other yaws the diagonal one. The pooled mesh, the animationType and the folded
    /// rotation are set here before Start runs; during loading Start then only registers navigation
    /// cells and paints the minimap.
    /// </summary>
    public static railScript_Tycoon instantiateFromSave(Vector3 position,Vector3 eulerRotation,diagonalType typeOfRail)
    {
        GameObject o;
        bool diag;

        if (typeOfRail == diagonalType.tunnel)
        {
            o = Instantiate(GameManager.instance.railTunelPrefab,position,Quaternion.Euler(eulerRotation));
            o.GetComponent<TunnelScript>().railS.modifyRotation();
            return o.GetComponent<TunnelScript>().railS;
        }

        // Float remainder: a yaw of 135 leaves 45, so the piece is diagonal; 180 leaves 0, so it
        // is straight.
        if (eulerRotation.y % 90 == 0)
        {
            o = Instantiate(GameManager.instance.SingleRail,position,Quaternion.Euler(eulerRotation));
            diag = false;
        }
        else
        {
            o = Instantiate(GameManager.instance.SingleRailDiagonal,position,Quaternion.Euler(eulerRotation));
            diag = true;
        }

        railScript_Tycoon r = o.GetComponent<railScript_Tycoon>();
        r.isDiagonal = diag;

        if (diag)
        {
            r.activateNewPart(typeOfRail);

            // Variants not listed in this switch keep whatever type the prefab already carried
            // after their mesh is activated.
            switch(typeOfRail)
            {
                case diagonalType.smallCurve:
                r.type = animationType.SmallCurve;
                break;

                case diagonalType.smallCurveI:
                r.type = animationType.SmallCurve;
                break;

                case diagonalType.smallCurveIRot:
                r.type = animationType.SmallCurve;
                break;

                case diagonalType.smallCurveRot:
                r.type = animationType.SmallCurve;
                break;

                case diagonalType.Sikana:
                r.type = animationType.Sikanka;
                break;

                case diagonalType.SikanaRot:
                r.type = animationType.Sikanka;
                break;

                case diagonalType.Curve:
                r.type = animationType.Curve;
                break;

                case diagonalType.CurveRot:
                r.type = animationType.Curve;
                break;

                case diagonalType.straightDiagonal:
                r.type = animationType.Diagonal;
                break;
            }
        }
        else if (typeOfRail != diagonalType.straight)
        {
            // A straight prefab carrying any variant other than straight gets that narrow piece
            // over its hidden base mesh and the narrowCurve type.
            r.activateNewPartStraight(typeOfRail);
            r.type = animationType.narrowCurve;
        }

        r.modifyRotation();
        return r;
    }

    /// <summary>
    /// Folds the yaw into 0..3 and sets rotated when 4 was subtracted; for 315 degrees, 315 / 45 =
    /// 7 becomes 3 with rotated true. This method does not clear rotated.
    /// </summary>
    public void modifyRotation()
    {
        rotation = (int)(transform.eulerAngles.y/45);
        if (rotation > 3)
        {
            rotation -= 4;
            rotated = true;
        }
    }

    /// <summary>
    /// Runs the whole placement: checks the spot, finds and links neighbours first at the pivot end
    /// and then at the far end, reshapes meshes, builds or extends junctions, reports to the
    /// junction networks, charges the price and records lastPlacedRail. Junction work on an
    /// occupied end of the pivot-side neighbour is held in changeInstersection until after the
    /// final lastPlacedRail check. A rejected segment is therefore destroyed before that neighbour
    /// gains a junction, and links already written are cleared by OnDestroy because Tested is still
    /// false.
    /// </summary>
    void Start()
    {
        // Ramps and bridge pieces fold their yaw here, also lifting negative values by 4, before
        // any other check.
        if (type == animationType.ramp || type == animationType.bridgeSteel ||  type == animationType.bridgeStone)
        {
            rotation = (int)(transform.eulerAngles.y/45);

            if (rotation > 3)
            {
                rotation -= 4;
                rotated = true;
            }
            else if (rotation < 0)
            {
                rotation += 4;
                rotated = true;
            }

            // Outside loading, on a custom map, a ramp refused by verifyWater removes its whole
            // root object immediately and stops.
            if (type == animationType.ramp && !SaveGame.loading && GameManager.instance.customMap != null && !GameManager.instance.customMap.verifyWater(transform.position))
            {
                DestroyImmediate(transform.root.gameObject);
                return;
            }
        }
        else if (!SaveGame.loading && GameManager.instance.customMap != null && tunnel == null)
        {
            // Other pieces without a tunnel need verifyWaterSoft to accept both the pivot and the
            // far end; otherwise the segment is removed at once.
            if (!GameManager.instance.customMap.verifyWaterSoft(transform.position) || !GameManager.instance.customMap.verifyWaterSoft(otherSide.position))
            {
                DestroyImmediate(gameObject);
                return;
            }
        }

        // While a save is loading there is no neighbour search, linking, payment or lastPlacedRail
        // update; the segment only registers its navigation cells and paints the minimap.
        if (SaveGame.loading)
        {
            vehicleNavigation.setCells(transform.position,this);

            // Station pieces paint at an offset that depends on rotated and rotation: unrotated
            // heading 2 at the pivot, unrotated 0 two units back along world forward, rotated 2
            // three units along world x, and rotated 0 one unit along world forward.
            if (stationRail)
            {
                if (rotated)
                {
                    if (rotation == 2)
                    {
                        minimapScript.instance.paintRail(rotation,transform.position + new Vector3(3,0,0),stationRail);
                    }
                    else
                    {
                        minimapScript.instance.paintRail(rotation,transform.position + Vector3.forward,stationRail);
                    }
                }
                else
                {
                    if (rotation == 2)
                    {
                        minimapScript.instance.paintRail(rotation,transform.position,stationRail);
                    }
                    else
                    {
                        minimapScript.instance.paintRail(rotation,transform.position - Vector3.forward * 2,stationRail);
                    }
                }
            }
            else
            {
                // Bridges and ramps paint at the midpoint of their two ends, every other piece at
                // its pivot.
                minimapScript.instance.paintRail(rotation,(type == animationType.bridgeSteel || type == animationType.bridgeStone || type == animationType.ramp) ? (transform.position + otherSide.position)/2 : transform.position,stationRail);
            }

            return;
        }

        // makeCurve defers the Curve mesh choice to the end of Start, road holds a road found
        // under the segment, and correctCrossroadLoc remembers whether the rotation fold fired.
        bool makeCurve = false;
        RoadScript road = null;
        bool correctCrossroadLoc = false;

        if (stationRail)
        {
            rotation = (int)(transform.eulerAngles.y/45);

            if (rotation > 3)
            {
                rotation -= 4;
                rotated = true;
                correctCrossroadLoc = true;
            }
        }
        else if (!Tested)
        {
            // Station rails and untested segments recompute rotation from the yaw;
            // correctCrossroadLoc copies rotated so it can be restored later for crossings.
            rotation = (int)(transform.eulerAngles.y/45);

            if (rotation > 3)
            {
                rotation -= 4;
                rotated = true;
                correctCrossroadLoc = true;
            }
        }

        // Obstacle scan for new ordinary track, using a sphere of radius 0.25 at the segment's
        // midpoint.
        if (!Tested && !stationRail && type < animationType.tunnel)
        {
            Collider [] ret = Physics.OverlapSphere((transform.position + otherSide.position)/2,0.25f);

            for(int i=0;i<ret.Length;i++)
            {
                // Any collider on layer 19 or above, a Mountain or Trees tag, or a Station tag
                // removes the new segment. A TownHall tag blocks only diagonals, because && binds
                // tighter than || in that test.
                if (ret[i].gameObject.layer >= 19)
                {
                    Destroy(gameObject);
                    return;
                }

                if (ret[i].CompareTag("Mountain") || ret[i].CompareTag("Trees"))
                {
                    Destroy(gameObject);
                    return;
                }

                if (isDiagonal && ret[i].CompareTag("TownHall") || ret[i].CompareTag("Station"))
                {
                    Destroy(gameObject);
                    return;
                }

                // A Rail collider whose root has exactly the same yaw, other than this segment's
                // own root, is an overlapping parallel piece, so the new one is removed.
                if (ret[i].CompareTag("Rail"))
                {
                    if (transform.eulerAngles.y == ret[i].transform.root.eulerAngles.y)
                    {
                        if (transform != ret[i].transform.root)
                        {
                            Destroy(gameObject);
                            return;
                        }
                    }
                }  
            }

            // A second pass over the same hits keeps the last road found on layer 12. It is
            // removed only after linking succeeds, so a rejected segment leaves the road in place.
            for(int i=0;i<ret.Length;i++)
            {
                if (ret[i].gameObject.layer == 12)
                {
                    road = ret[i].gameObject.GetComponent<RoadScript>();
                }   
            }
        }

        lastCreationSeed++;

        // A station clears every other rail with a Default-layer collider (mask 1) within 0.25 of
        // one of its replacement positions. On junction rails each branch in the four vyhybka
        // slots is removed before the rail itself.
        if (stationRail)
        {
            for(int k=0;k<StopStation.railPositionReplacements.Length;k++)
            {
                Collider [] ret = Physics.OverlapSphere(StopStation.railPositionReplacements[k].position,0.25f,1);

                for(int i=0;i<ret.Length;i++)
                {
                    if (ret[i].transform.root != transform.root && ret[i].transform.root.CompareTag("Rail"))
                    {
                        railScript_Tycoon rail = ret[i].gameObject.GetComponentInParent<railScript_Tycoon>();
                        
                        if (rail.isJunction)
                        {
                            if (rail.junction.FE_vyhybka1)  {rail.junction.FE_vyhybka1.RemoveRail();}
                            if (rail.junction.FE_vyhybka2)  {rail.junction.FE_vyhybka2.RemoveRail();}
                            if (rail.junction.SE_vyhybka1)  {rail.junction.SE_vyhybka1.RemoveRail();}
                            if (rail.junction.SE_vyhybka2)  {rail.junction.SE_vyhybka2.RemoveRail();}
                        }

                        rail.RemoveRail();
                    }   
                }
            }
        }

        // noFirstPass starts true only when no previous placement is recorded; it turns true later
        // if the primary neighbour of either end is lastPlacedRail.
        bool noFirstPass = (lastPlacedRail == null);
        bool intersect = false;
        
        // Candidate neighbours: slots 0..2 collect hits at the pivot end and slots 3 and up
        // collect hits at the far end. The primary neighbour of each end is taken out of the
        // array, so that only extra branches are left for the crossing step.
        railScript_Tycoon [] connectedRails = new railScript_Tycoon[2 * 4];

        // The ray points opposite the pivot-to-far-end vector, flattened onto the ground, so a
        // 0.1-long RaycastAll from the pivot reaches only what touches the segment's own start.
        calcVector = transform.TransformVector(-otherSide.localPosition);
        calcVector.y = 0;

        RaycastHit [] hit = Physics.RaycastAll(transform.position,calcVector,0.1f);

        int connectionCount = 0;

        railScript_Tycoon otherSides = null;

        int junctionT = -1;
        int invalidJuncts = 0;
        int invalidJuncts2 = 0;

        for(int i=0;i<hit.Length;i++)
        {
            // Accepts colliders tagged Rail and child colliders whose root is tagged Rail; &&
            // binds first, so the child test is one grouped condition.
            if (hit[i].collider.CompareTag("Rail") || hit[i].transform.root != hit[i].transform && hit[i].transform.root.CompareTag("Rail"))
            {
                railScript_Tycoon newRail = hit[i].collider.gameObject.GetComponentInParent<railScript_Tycoon>();

                bool addRail = true;

                // A segment can present several colliders, so a rail already in the array is not
                // added twice.
                for(int k=0;k<connectedRails.Length;k++)
                {
                    if (connectedRails[k] == newRail)
                    {
                        addRail = false;
                        break;
                    }
                }

                if (addRail)
                {
                    // A Curve neighbour whose SecondEnd is already linked must pass specialTest
                    // before it can count.
                    if (newRail.type == animationType.Curve && newRail.SecondEnd != null)
                    {
                        if (!specialTest(true,newRail))
                        {
                            continue;
                        }
                    }

                    connectedRails[connectionCount] = newRail;

                    // Only straight segments may treat a trigger hit as a junction candidate.
                    bool junct = !isDiagonal;

                    // A trigger hit still needs the neighbour's touching end to be free; on
                    // rejection the count is not advanced, so the next accepted rail takes the
                    // same slot.
                    if (hit[i].collider.isTrigger)
                    {
                        if (!testRailEmptyEnd(newRail,transform.position))
                        {
                            continue;
                        }
                    }

                    // junctionT remembers the slot of the last trigger candidate, and every other
                    // accepted hit counts as a solid connection in invalidJuncts.
                    if (hit[i].collider.isTrigger && junct)
                    {
                        junctionT = connectionCount;
                    }
                    else
                    {
                        invalidJuncts++;
                    }

                    // invalidJuncts2 counts neighbours that are plain straight track or stations;
                    // it is used below to drop one of them when two or more are hit.
                    if (newRail.usedType == diagonalType.straight || newRail.type == animationType.station)
                    {
                        invalidJuncts2++;
                    }

                    connectionCount++;
                }
            }
        }

        // With exactly one neighbour, and that neighbour the trigger candidate, it is still
        // rejected if its end at this pivot is already linked, using the same pivot comparison as
        // testRailEmptyEnd.
        if (junctionT >= 0 && invalidJuncts == 0 && connectionCount == 1)
        {
            if (connectedRails[junctionT].transform.position == transform.position)
            {
                if (connectedRails[junctionT].FirstEnd != null)
                {
                    invalidJuncts = 1;
                }
            }
            else if (connectedRails[junctionT].SecondEnd != null)
            {
                invalidJuncts = 1;
            }
        }

        // A rejected candidate, or one hit alongside solid connections, leaves the list by
        // shifting later slots down. Example: three hits with the candidate in slot 1 end with
        // slot 2's rail in slot 1 and a count of 2.
        if (junctionT >= 0 && invalidJuncts > 0)
        {
            connectionCount--;
            if (junctionT == connectionCount)
            {
                connectedRails[junctionT] = null;
            }
            else
            {
                for(int i=junctionT;i<connectionCount;i++)
                {
                    connectedRails[i] = connectedRails[i+1];
                }
            }
        }

        // With two or more straight or station neighbours, the first one whose two ends are both
        // linked is dropped. If none is fully linked, the first straight or station neighbour is
        // dropped instead; one is removed at most.
        if (invalidJuncts2 > 1)
        {
            bool changed = true;
            for(int i=0;i<connectionCount;i++)
            {
                if (connectedRails[i].usedType == diagonalType.straight || connectedRails[i].type == animationType.station)
                {
                    if (connectedRails[i].FirstEnd != null && connectedRails[i].SecondEnd != null)
                    {
                        connectionCount--;
                        if (i == connectionCount)
                        {
                            connectedRails[i] = null;
                        }
                        else
                        {
                            for(int k=i;k<connectionCount;k++)
                            {
                                connectedRails[k] = connectedRails[k+1];
                            }
                        }    

                        changed = false;
                        break;
                    }
                }
            }

            if (changed)
            {
                for(int i=0;i<connectionCount;i++)
                {
                    if (connectedRails[i].usedType == diagonalType.straight || connectedRails[i].type == animationType.station)
                    {
                        connectionCount--;
                        if (i == connectionCount)
                        {
                            connectedRails[i] = null;
                        }
                        else
                        {
                            for(int k=i;k<connectionCount;k++)
                            {
                                connectedRails[k] = connectedRails[k+1];
                            }
                        }    

                        break;
                    }
                }
            }
        }

        // For a diagonal with several hits, a diagonal in slot 0 that is parallel to this one is
        // swapped out: with slot 1 when that rail is diagonal or slot 2 is empty, otherwise with
        // slot 2.
        if (isDiagonal && connectionCount > 1)
        {
            if (connectionCount > 1 && connectedRails[0].isDiagonal && connectedRails[0].rotation == rotation)
            {
                railScript_Tycoon cac = connectedRails[1];

                if (cac.isDiagonal || connectedRails[2] == null)
                {
                    connectedRails[1] = connectedRails[0];
                    connectedRails[0] = cac;
                }
                else
                {
                    cac = connectedRails[2];
                    connectedRails[2] = connectedRails[0];
                    connectedRails[0] = cac;
                }
            }
        }

        // One hit becomes the primary neighbour otherSides. Several hits mark a crossing, with the
        // first straight neighbour preferred as primary and slot 0 used when all of them are
        // diagonal. The primary's slot is nulled so the array lists only branches.
        if (connectionCount == 1)
        {
            otherSides = connectedRails[0];
            connectedRails[0] = null;
        }
        else if (connectionCount > 1)
        {
            intersect = true;

            for(int i=0;i<connectionCount;i++)
            {
                if (!connectedRails[i].isDiagonal)
                {
                    otherSides = connectedRails[i];
                    connectedRails[i] = null;
                    break;
                }
            }

            if (otherSides == null)
            {
                otherSides = connectedRails[0];
                connectedRails[0] = null;
            }
        }

        // 0 means no junction work is pending on otherSides, 1 that this segment joins its already
        // linked FirstEnd, 2 its SecondEnd. The work itself runs after the final lastPlacedRail
        // check.
        int changeInstersection = 0;

        if (otherSides != null)
        {
            // Joining the previously placed segment at this end satisfies the lastPlacedRail rule.
            if (lastPlacedRail != null)
            {
                if (lastPlacedRail == otherSides)
                {
                    noFirstPass = true;
                }
            }

            // Nothing is linked twice when the primary already points at this segment.
            if (otherSides.SecondEnd != this && otherSides.FirstEnd != this)
            {
                // testWork is true when the primary's pivot lies within 0.5 (x distance plus z
                // distance) of this pivot, meaning its FirstEnd side touches; otherwise it touches
                // with its far end.
                bool testWork = Mathf.Abs(otherSides.transform.position.x - transform.position.x)+Mathf.Abs(otherSides.transform.position.z - transform.position.z) < 0.5f;

                // The primary's pivot end is free, so FirstEnd is linked to FirstEnd in both
                // directions.
                if (otherSides.FirstEnd == null && testWork)
                {
                    FirstEnd = otherSides;
                    otherSides.FirstEnd = this;

                    // A diagonal meeting straight track becomes a Curve, its mesh chosen at the
                    // end through makeCurve. It is mirrored when the primary's rotation is one
                    // below this one or three above it; primary 0 and this 1 give -1, so invert is
                    // set.
                    if (isDiagonal)
                    {
                        if (!otherSides.isDiagonal)
                        {
                            makeCurve = true;
                            type = animationType.Curve;

                            float rtt = otherSides.rotation - rotation;
                            if (rtt == -1 || rtt == 3)
                            {
                                invert = true;
                            }
                        }
                    }

                    // Straight track joining a diagonal that is not dual reshapes that diagonal
                    // according to the diagonal's other end, here its SecondEnd.
                    if (!isDiagonal && otherSides.isDiagonal && !otherSides.dual)
                    {
                        // Reshaping happens when that other end is empty, or when its rotation
                        // differs from this segment's and it is either not a junction or the
                        // diagonal is a straightDiagonal; && binds before ||, so the last two
                        // tests form one group.
                        if (otherSides.SecondEnd == null || (rotation - otherSides.SecondEnd.rotation) != 0 && (!otherSides.SecondEnd.isJunction || otherSides.usedType == diagonalType.straightDiagonal))
                        {
                            // A SmallCurve diagonal next to a Curve becomes a Curve or a Sikanka
                            // piece depending on that Curve's invert. Next to anything except a
                            // straight diagonal it becomes a Curve.
                            if (otherSides.type == animationType.SmallCurve)
                            {
                                if (otherSides.SecondEnd.type == animationType.Curve)
                                {
                                    if (otherSides.SecondEnd.invert)
                                    {
                                        otherSides.curveItInverse(otherSides.SecondEnd,this);
                                    }
                                    else
                                    {
                                        otherSides.MakeItSikankaNew(otherSides,this);
                                    }
                                }
                                else if (otherSides.SecondEnd == null || (otherSides.SecondEnd.type != animationType.Diagonal || !otherSides.SecondEnd.isDiagonal))
                                {
                                    otherSides.curveItInverse(otherSides.SecondEnd,this);
                                }
                            }
                            else if (stationRail && rotated)
                            {
                                // Other diagonals become small curves through CurveIt; a rotated
                                // station rail asks for the second-pass variant from this end.
                                otherSides.CurveIt(this,otherSides.SecondEnd,true);
                            }
                            else
                            {
                                otherSides.CurveIt(this,otherSides.SecondEnd,false);
                            }
                        }
                        else if (otherSides.SecondEnd.isJunction)
                        {
                            // When the diagonal's other end is a junction, MakeItSikankaSpec turns
                            // it into a Sikanka piece or leaves it, depending on its invert.
                            otherSides.MakeItSikankaSpec(otherSides,this,true);
                        }
                        else
                        {
                            // When the other end shares this segment's rotation, the diagonal
                            // becomes a Sikanka piece between two parallel straights.
                            otherSides.MakeItSikankaNew(otherSides,this);
                        }
                    }
                    else if (otherSides.dualOut && otherSides.rotation != rotation)
                    {
                        // A dualOut piece meeting a different heading becomes a Curve.
                        otherSides.curveItInverse(otherSides.SecondEnd,this);
                    }

                    // Two diagonals whose rotations differ by 2 make this a dual Curve, mirrored
                    // when the difference is +2 (this 1, primary 3). Otherwise the primary bends
                    // toward its own far neighbour: into a small curve when that is straight, or
                    // through CurveItSmall2 when it is a junction and the primary is not a
                    // straightDiagonal. When the primary is dual, this segment instead curves out
                    // of it and becomes dualOut.
                    if (isDiagonal && otherSides.isDiagonal)
                    {
                        int rrt = otherSides.rotation - rotation;

                        if (rrt == 2 || rrt == -2)
                        {
                            if (rrt == 2)
                            {
                                invert = true;
                            }

                            dual = true;
                            makeCurve = true;
                            type = animationType.Curve;
                        }
                        else if (otherSides.SecondEnd && !otherSides.SecondEnd.isDiagonal)
                        {
                            otherSides.CurveItSmall(otherSides.SecondEnd,false);
                        }
                        else if (otherSides.dual)
                        {
                            curveItOut(otherSides);
                            dualOut = true;
                        }
                        else if (otherSides.SecondEnd && otherSides.SecondEnd.isJunction && otherSides.usedType != diagonalType.straightDiagonal)
                        {
                            otherSides.CurveItSmall2(otherSides.SecondEnd,false);
                        }
                    }
                }
                else if (otherSides.SecondEnd == null && !testWork)
                {
                    // The primary's far end is free and touches this pivot, so this FirstEnd links
                    // to it and its SecondEnd links back.
                    FirstEnd = otherSides;
                    otherSides.SecondEnd = this;

                    if (isDiagonal)
                    {
                        if (!otherSides.isDiagonal)
                        {
                            makeCurve = true;
                            type = animationType.Curve;

                            float rtt = otherSides.rotation - rotation;
                            if (rtt == -1 || rtt == 3)
                            {
                                invert = true;
                            }
                        }
                    }

                    // Same reshaping of a diagonal primary as above, looking at its FirstEnd,
                    // because its SecondEnd is now this segment.
                    if (!isDiagonal && otherSides.isDiagonal && !otherSides.dual)
                    {
                        if (otherSides.FirstEnd == null || (rotation - otherSides.FirstEnd.rotation) != 0 && (!otherSides.FirstEnd.isJunction || otherSides.usedType == diagonalType.straightDiagonal))
                        {
                            if (otherSides.type == animationType.SmallCurve)
                            {
                                // Here the choice also depends on headings. This rotation 2 beside
                                // a primary of rotation 1 whose FirstEnd Curve is inverted gives a
                                // Sikanka piece, while the same case with this rotation 0 gives a
                                // Curve from curveItInverse.
                                if (otherSides.FirstEnd.type == animationType.Curve)
                                {
                                    if (otherSides.FirstEnd.invert)
                                    {
                                        if (rotation == 0)
                                        {
                                            otherSides.curveItInverse(otherSides.FirstEnd,this);
                                        }
                                        else
                                        {
                                            if (otherSides.rotation == 1)
                                            {
                                                otherSides.MakeItSikankaNew(otherSides,this);
                                            }
                                            else
                                            {
                                                otherSides.curveItInverse(otherSides.FirstEnd,this);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (rotation == 0)
                                        {
                                            otherSides.MakeItSikankaNew(otherSides,this);
                                        }
                                        else
                                        {
                                            if (otherSides.rotation == 3)
                                            {
                                                otherSides.MakeItSikankaNew(otherSides,this);
                                            }
                                            else
                                            {
                                                otherSides.curveItInverseNeg();
                                            }
                                        }
                                    }
                                }
                                else if (otherSides.FirstEnd == null || otherSides.FirstEnd.type != animationType.Diagonal || !otherSides.FirstEnd.isDiagonal)
                                {
                                    otherSides.curveItInverse(otherSides.FirstEnd,this);
                                }
                            }
                            else if (stationRail && rotated)
                            {
                                otherSides.CurveIt(this,otherSides.FirstEnd,true);
                            }
                            else
                            {
                                otherSides.CurveIt(this,otherSides.FirstEnd,false);
                            }
                        }
                        else if (otherSides.FirstEnd.isJunction)
                        {
                            otherSides.MakeItSikankaSpec(otherSides,this,true);
                        }
                        else
                        {
                            otherSides.MakeItSikankaNew(otherSides,this);
                        }
                    }
                    else if (otherSides.dualOut && otherSides.rotation != rotation)
                    {
                        otherSides.curveItInverse(otherSides.FirstEnd,this);
                    }
                    else if (isDiagonal && otherSides.isDiagonal)
                    {
                        // In this branch the two-diagonal case is joined by else to the checks
                        // above, and a difference of -2 mirrors, the opposite of the
                        // pivot-to-pivot branch.
                        int rrt = otherSides.rotation - rotation;

                        if (rrt == 2 || rrt == -2)
                        {
                            if (rrt == -2)
                            {
                                invert = true;
                            }

                            dual = true;
                            makeCurve = true;
                            type = animationType.Curve;
                        }
                        else if (otherSides.FirstEnd && !otherSides.FirstEnd.isDiagonal)
                        {
                            otherSides.CurveItSmall(otherSides.FirstEnd,false);
                        }
                        else if (otherSides.dual)
                        {
                            curveItOut(otherSides);
                            dualOut = true;
                        }
                        else if (otherSides.FirstEnd && otherSides.FirstEnd.isJunction && otherSides.usedType != diagonalType.straightDiagonal)
                        {
                            otherSides.CurveItSmall2(otherSides.FirstEnd,false);
                        }
                    }
                }
                else if (testWork)
                {
                    // The primary's FirstEnd is already linked, so this segment attaches as a
                    // branch. Only this segment's FirstEnd is set now; the primary gains its
                    // junction through changeInstersection after the final destroy check.
                    if (otherSides.FirstEnd != null)
                    {
                        changeInstersection = 1;
                        FirstEnd = otherSides;

                        correctCrossroad = true;

                        // A diagonal branch becomes a Curve. Against a station, a difference of 1
                        // or -3 keeps it unmirrored. Against a diagonal whose rotation differs by
                        // 2 it becomes dual with the primary's mirror flipped, and other headings
                        // stay unmirrored. Against a small curve it mirrors only at rotation 1.
                        if (isDiagonal)
                        {
                            makeCurve = true;
                            type = animationType.Curve;

                            if (otherSides.type != animationType.SmallCurve)
                            {
                                int rtt = otherSides.rotation - rotation;

                                if (otherSides.stationRail)
                                {
                                    if (rtt == 1 || rtt == -3)
                                    {
                                        invert = false;
                                    }
                                    else
                                    {
                                        invert = true;
                                    }
                                }
                                else if (rtt == -2 || rtt == 2)
                                {
                                    invert = !otherSides.invert;
                                    dual = true;
                                }
                                else
                                {
                                    invert = false;
                                }
                            }
                            else
                            {
                                if (rotation == 1)
                                {
                                    invert = true;
                                }
                            }
                        }
                        else if (otherSides.isDiagonal && otherSides.type != animationType.Curve)
                        {
                            // A straight branch off a diagonal that is not a Curve hides its base
                            // mesh and shows the extraSmallCurve piece.
                            renderer.SetActive(false);
                            activateNewPartStraight(diagonalType.extraSmallCurve);
                            type = animationType.narrowCurve;
                        }
                    }
                }
                else if (otherSides.SecondEnd != null)
                {
                    // The primary's SecondEnd is already linked; branch handling is the same,
                    // deferred as case 2.
                    changeInstersection = 2;
                    FirstEnd = otherSides;

                    correctCrossroad = true;

                    if (isDiagonal)
                    {
                        makeCurve = true;
                        type = animationType.Curve;

                        if (otherSides.type != animationType.SmallCurve)
                        {
                            int rtt = otherSides.rotation - rotation;

                            if (otherSides.stationRail)
                            {
                                if (rtt == 1 || rtt == -3)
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
                                // Mirroring against an ordinary diagonal: differences 1 and 2, or
                                // 0 with the primary inverted, stay unmirrored, so a difference of
                                // -1 mirrors. Differences 0 and ±2 also make the piece dual.
                                if (rtt == 1 || (rtt == 0 && otherSides.invert) || rtt == 2)
                                {
                                    invert = false;
                                }
                                else
                                {
                                    invert = true;
                                }

                                if (rtt == 0 || rtt == 2 || rtt == -2)
                                {
                                    dual = true;
                                }
                            }
                        }
                        else
                        {
                            // Against a small curve at rotation 3 the piece mirrors unless the
                            // primary is a smallCurveRot of rotation 3; at other rotations it
                            // mirrors only beside a smallCurveIRot primary of rotation 1.
                            if (rotation == 3)
                            {
                                if (otherSides.usedType != diagonalType.smallCurveRot || otherSides.rotation != 3)
                                {
                                    invert = true;
                                }
                            }
                            else
                            {
                                if (otherSides.rotation == 1 && otherSides.usedType == diagonalType.smallCurveIRot)
                                {
                                    invert = true;
                                }
                            }
                        }
                    }
                    else if (otherSides.isDiagonal && otherSides.type != animationType.Curve)
                    {
                        // A straight branch uses extraSmallCurve when heading 2 meets a diagonal
                        // of rotation 1, and extraSmallCurve_I otherwise.
                        if (rotation == 2 && otherSides.rotation == 1)
                        {
                            activateNewPartStraight(diagonalType.extraSmallCurve);
                        }
                        else
                        {
                            activateNewPartStraight(diagonalType.extraSmallCurve_I);
                        }

                        type = animationType.narrowCurve;
                    }
                }
            }
        }
    
        // Far-end pass: a 0.1-long ray from otherSide outward along the segment. Only colliders
        // tagged Rail themselves count here, unlike the pivot pass, which also accepts children of
        // a Rail root.
        hit = Physics.RaycastAll(otherSide.position,transform.TransformVector(otherSide.localPosition),0.1f);

        // The counters restart, with connectionCount at 3 so that far-end hits land in slots 3 and
        // up; a value of 4 after the loop means exactly one hit.
        connectionCount = 3;
        junctionT = -1;
        invalidJuncts = 0;
        invalidJuncts2 = 0;

        for(int i=0;i<hit.Length;i++)
        {
            if (hit[i].collider.CompareTag("Rail"))
            {
                railScript_Tycoon newRail = hit[i].collider.gameObject.GetComponentInParent<railScript_Tycoon>();

                bool addRail = true;

                for(int k=0;k<connectedRails.Length;k++)
                {
                    if (connectedRails[k] == newRail)
                    {
                        addRail = false;
                        break;
                    }
                }

                if (addRail)
                {
                    // Mirror of the pivot-pass filter: a Curve with its FirstEnd linked goes
                    // through specialTest with firstpass false.
                    if (newRail.type == animationType.Curve && newRail.FirstEnd != null)
                    {
                        if (!specialTest(false,newRail))
                        {
                            continue;
                        }
                    }

                    bool canBeOtherEnd = !isDiagonal;

                    if (hit[i].collider.isTrigger)
                    {
                        if (!testRailEmptyEnd(newRail,otherSide.position))
                        {
                            continue;
                        }
                    }

                    connectedRails[connectionCount] = newRail;

                    if (hit[i].collider.isTrigger && canBeOtherEnd)
                    {
                        junctionT = connectionCount;
                    }
                    else
                    {
                        invalidJuncts++;
                    }

                    if (newRail.usedType == diagonalType.straight || newRail.type == animationType.station)
                    {
                        invalidJuncts2++;
                    }

                    connectionCount++;
                }
            }
        }

        railScript_Tycoon otherSideSes = null;

        // Same occupied-end test as the pivot pass, now measured against otherSide.
        if (junctionT >= 0 && invalidJuncts == 0 && connectionCount == 4)
        {
            if (connectedRails[junctionT].transform.position == otherSide.position)
            {
                if (connectedRails[junctionT].FirstEnd != null)
                {
                    invalidJuncts = 1;
                }
            }
            else if (connectedRails[junctionT].SecondEnd != null)
            {
                invalidJuncts = 1;
            }
        }

        if (junctionT >= 0 && invalidJuncts > 0)
        {
            connectionCount--;

            if (junctionT == connectionCount)
            {
                connectedRails[junctionT] = null;
            }
            else
            {
                for(int i=junctionT;i<connectionCount;i++)
                {
                    connectedRails[i] = connectedRails[i+1];
                }
            }
        }

        // Same straight/station pruning as the pivot pass, restricted to slots 3 and up.
        if (invalidJuncts2 > 1)
        {
            bool changed = true;
            for(int i=3;i<connectionCount;i++)
            {
                if (connectedRails[i].usedType == diagonalType.straight || connectedRails[i].type == animationType.station)
                {
                    if (connectedRails[i].FirstEnd != null && connectedRails[i].SecondEnd != null)
                    {
                        connectionCount--;
                        if (i == connectionCount)
                        {
                            connectedRails[i] = null;
                        }
                        else
                        {
                            for(int k=i;k<connectionCount;k++)
                            {
                                connectedRails[k] = connectedRails[k+1];
                            }
                        }    

                        changed = false;
                        break;
                    }
                }
            }

            if (changed)
            {
                for(int i=3;i<connectionCount;i++)
                {
                    if (connectedRails[i].usedType == diagonalType.straight || connectedRails[i].type == animationType.station)
                    {
                        connectionCount--;
                        if (i == connectionCount)
                        {
                            connectedRails[i] = null;
                        }
                        else
                        {
                            for(int k=i;k<connectionCount;k++)
                            {
                                connectedRails[k] = connectedRails[k+1];
                            }
                        }    

                        break;
                    }
                }
            }
        }

        // Same parallel-diagonal swap as the pivot pass, applied to slots 3 to 5.
        if (isDiagonal && connectionCount > 4)
        {
            if (connectedRails[3].isDiagonal && connectedRails[3].rotation == rotation)
            {
                railScript_Tycoon cac = connectedRails[4];

                if (cac.isDiagonal || connectedRails[5] == null)
                {
                    connectedRails[4] = connectedRails[3];
                    connectedRails[3] = cac;
                }
                else
                {
                    cac = connectedRails[5];
                    connectedRails[5] = connectedRails[3];
                    connectedRails[3] = cac;
                }
            }
        }

        // The far-end primary otherSideSes is chosen by the same rules as otherSides.
        if (connectionCount == 4)
        {
            otherSideSes = connectedRails[3];
            connectedRails[3] = null;
        }
        else if (connectionCount > 4)
        {
            intersect = true;

            for(int i=3;i<connectionCount;i++)
            {
                if (!connectedRails[i].isDiagonal)
                {
                    otherSideSes = connectedRails[i];
                    connectedRails[i] = null;
                    break;
                }
            }

            if (otherSideSes == null)
            {
                otherSideSes = connectedRails[3];
                connectedRails[3] = null;
            }
        }

        if (otherSideSes != null)
        {
            if (lastPlacedRail != null)
            {
                if (lastPlacedRail == otherSideSes)
                {
                    noFirstPass = true;
                }
            }

            // lastPlacedRail rule: when a previous placement is recorded and neither primary is
            // that segment, ordinary track is destroyed here, before the far-end neighbour is
            // changed. OnDestroy then clears the links made at the pivot end.
            if (!noFirstPass && type < animationType.tunnel)
            {
                Destroy(gameObject);
                return;
            }

            if (otherSideSes.SecondEnd != this && otherSideSes.FirstEnd != this)
            {
                // Same 0.5 test as before, now at the far end; true means the neighbour's pivot is
                // at otherSide.
                bool testWork = Mathf.Abs(otherSideSes.transform.position.x - otherSide.position.x)+Mathf.Abs(otherSideSes.transform.position.z - otherSide.position.z) < 0.5f;

                // The neighbour's pivot end is free and touches this far end, so SecondEnd links
                // to it and its FirstEnd links back. secPass records that the far end was linked
                // during Start.
                if (otherSideSes.FirstEnd == null && testWork)
                {
                    SecondEnd = otherSideSes;
                    otherSideSes.FirstEnd = this;
                    secPass = true;

                    if (isDiagonal)
                    {
                        if (!otherSideSes.isDiagonal)
                        {
                            makeCurve = true;
                            type = animationType.Curve;

                            // From the far end the mirror rule flips: a difference of 1 or -3
                            // inverts.
                            float rtt = otherSideSes.rotation - rotation;
                            if (rtt == 1 || rtt == -3)
                            {
                                invert = true;
                            }
                        }
                    }

                    if (!isDiagonal && otherSideSes.isDiagonal && !otherSideSes.dual)
                    {
                        // Straight track reaching a diagonal runs the same reshaping tests as the
                        // pivot pass, but CurveIt receives the opposite second-pass flag.
                        if (otherSideSes.SecondEnd == null || (rotation - otherSideSes.SecondEnd.rotation) != 0 && (!otherSideSes.SecondEnd.isJunction || otherSideSes.usedType == diagonalType.straightDiagonal))
                        {
                            if (otherSideSes.type == animationType.SmallCurve)
                            {
                                if (otherSideSes.SecondEnd.type == animationType.Curve)
                                {
                                    // The Sikanka mesh set first is replaced by any call below,
                                    // because each one returns the previous pooled mesh before
                                    // loading a new one.
                                    otherSideSes.MakeItSikankaNew(otherSideSes,this);

                                    if (rotation == 2)
                                    {
                                        if (otherSideSes.rotation == 3)
                                        {
                                            if (otherSideSes.SecondEnd.invert)
                                            {
                                                otherSideSes.MakeItSikankaNew(otherSideSes,this);
                                            }
                                            else
                                            {
                                                otherSideSes.curveItInverseNeg();
                                            }
                                        }
                                        else
                                        {
                                            if (otherSideSes.SecondEnd.invert)
                                            {
                                                otherSideSes.curveItInverse(otherSideSes.SecondEnd,this);
                                            }
                                            else
                                            {
                                                otherSideSes.MakeItSikankaNew(otherSideSes,this);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (otherSideSes.SecondEnd.invert)
                                        {
                                            otherSideSes.MakeItSikankaNew(otherSideSes,this);
                                        }
                                        else
                                        {
                                            otherSideSes.curveItInverseNeg();
                                        }
                                    }
                                }
                                else if (otherSideSes.SecondEnd == null || (otherSideSes.SecondEnd.type != animationType.Diagonal || !otherSideSes.SecondEnd.isDiagonal))
                                {
                                    otherSideSes.curveItInverse(otherSideSes.SecondEnd,this);
                                }
                            }
                            else if (stationRail && rotated)
                            {
                                otherSideSes.CurveIt(this,otherSideSes.SecondEnd,false);
                            }
                            else
                            {
                                otherSideSes.CurveIt(this,otherSideSes.SecondEnd,true);
                            }
                        }
                        else if (otherSideSes.SecondEnd.isJunction)
                        {
                            // A junction on the diagonal's other end leads to MakeItSikankaSpec
                            // with firstPass false.
                            otherSideSes.MakeItSikankaSpec(otherSideSes,this,false);
                        }
                        else
                        {
                            otherSideSes.MakeItSikankaNew(otherSideSes,this);
                        }
                    }
                    else if (otherSideSes.dualOut && otherSideSes.rotation != rotation)
                    {
                        otherSideSes.curveItInverse(otherSideSes.SecondEnd,this);
                    }

                    // Same two-diagonal rules as the pivot pass, asking CurveItSmall and
                    // CurveItSmall2 for their second-pass variants.
                    if (isDiagonal && otherSideSes.isDiagonal)
                    {
                        int rrt = otherSideSes.rotation - rotation;

                        if (rrt == 2 || rrt == -2)
                        {
                            if (rrt == 2)
                            {
                                invert = true;
                            }

                            dual = true;
                            makeCurve = true;
                            type = animationType.Curve;
                        }
                        else if (otherSideSes.SecondEnd && !otherSideSes.SecondEnd.isDiagonal)
                        {
                            otherSideSes.CurveItSmall(otherSideSes.SecondEnd,true);
                        }
                        else if (otherSideSes.dual)
                        {
                            curveItOut(otherSideSes);
                            dualOut = true;
                        }
                        else if (otherSideSes.SecondEnd && otherSideSes.SecondEnd.isJunction && otherSideSes.usedType != diagonalType.straightDiagonal)
                        {
                            otherSideSes.CurveItSmall2(otherSideSes.SecondEnd,true);
                        }
                    }
                }
                else if (otherSideSes.SecondEnd == null && !testWork)
                {
                    // The far end meets the neighbour's free far end, so SecondEnd links to
                    // SecondEnd.
                    SecondEnd = otherSideSes;
                    otherSideSes.SecondEnd = this;
                    secPass = true;

                    if (isDiagonal)
                    {
                        if (!otherSideSes.isDiagonal)
                        {
                            makeCurve = true;
                            type = animationType.Curve;

                            float rtt = otherSideSes.rotation - rotation;
                            if (rtt == 1 || rtt == -3)
                            {
                                invert = true;
                            }
                        }
                    }

                    if (!isDiagonal && otherSideSes.isDiagonal && !otherSideSes.dual)
                    {
                        if (otherSideSes.FirstEnd == null || (rotation - otherSideSes.FirstEnd.rotation) != 0 && (!otherSideSes.FirstEnd.isJunction || otherSideSes.usedType == diagonalType.straightDiagonal))
                        {
                            if (otherSideSes.type == animationType.SmallCurve)
                            {
                                // A SmallCurve beside a Curve gives a Sikanka piece when that
                                // Curve is inverted, and the reversed Curve from curveItInverseNeg
                                // when it is not.
                                if (otherSideSes.FirstEnd.type == animationType.Curve)
                                {
                                    if (otherSideSes.FirstEnd.invert)
                                    {
                                        otherSideSes.MakeItSikankaNew(otherSideSes,this);
                                    }
                                    else
                                    {
                                        otherSideSes.curveItInverseNeg();
                                    }
                                }
                                else if (otherSideSes.FirstEnd == null || otherSideSes.FirstEnd.type != animationType.Diagonal || !otherSideSes.FirstEnd.isDiagonal)
                                {
                                    otherSideSes.curveItInverse(otherSideSes.FirstEnd,this);
                                }
                            }
                            else if (stationRail && rotated)
                            {
                                otherSideSes.CurveIt(this,otherSideSes.FirstEnd,false);
                            }
                            else
                            {
                                otherSideSes.CurveIt(this,otherSideSes.FirstEnd,true);
                            }
                        }
                        else if (otherSideSes.FirstEnd.isJunction)
                        {
                            otherSideSes.MakeItSikankaSpec(otherSideSes,this,false);
                        }
                        else
                        {
                            otherSideSes.MakeItSikankaNew(otherSideSes,this);
                        }
                    }
                    else if (otherSideSes.dualOut && otherSideSes.rotation != rotation)
                    {
                        otherSideSes.curveItInverse(otherSideSes.FirstEnd,this);
                    }
                    else if (isDiagonal && otherSideSes.isDiagonal)
                    {
                        // Same two-diagonal rules, with a difference of -2 mirroring as in the
                        // other far-end-to-far-end branch.
                        int rrt = otherSideSes.rotation - rotation;

                        if (rrt == 2 || rrt == -2)
                        {
                            if (rrt == -2)
                            {
                                invert = true;
                            }

                            dual = true;
                            makeCurve = true;
                            type = animationType.Curve;
                        }
                        else if (otherSideSes.FirstEnd && !otherSideSes.FirstEnd.isDiagonal)
                        {
                            otherSideSes.CurveItSmall(otherSideSes.FirstEnd,true);
                        }
                        else if (otherSideSes.dual)
                        {
                            dualOut = true;
                            curveItOut(otherSideSes);
                        }
                        else if (otherSideSes.FirstEnd && otherSideSes.FirstEnd.isJunction && otherSideSes.usedType != diagonalType.straightDiagonal)
                        {
                            otherSideSes.CurveItSmall2(otherSideSes.FirstEnd,true);
                        }
                    }
                }
                else if (testWork)
                {
                    // The neighbour's pivot end is taken, so it becomes or extends a junction
                    // right away; the destroy check above has already passed, so nothing is
                    // deferred here.
                    if (otherSideSes.FirstEnd != null)
                    {
                        railScript_Tycoon otherOne = null;
                        bool firstPass;
                        
                        // An existing junction takes this segment in FE_vyhybka1 if that slot is
                        // empty, else in FE_vyhybka2; firstPass false tells updateJunction to
                        // report only the new branch.
                        if (otherSideSes.isJunction)
                        {
                            if (otherSideSes.junction.FE_vyhybka1 == null)
                            {
                                otherSideSes.junction.FE_vyhybka1 = this;
                            }
                            else
                            {
                                otherSideSes.junction.FE_vyhybka2 = this;
                            }

                            firstPass = false;
                        }
                        else
                        {
                            // A new junction records the rail already on that end as otherOne, and
                            // createSwitches builds its switch object before the networks are
                            // updated.
                            otherSideSes.isJunction = true;
                            otherSideSes.junction = otherSideSes.gameObject.AddComponent<RailJunction>();
                            otherSideSes.junction.FE_vyhybka1 = this;
                            otherSideSes.junction.thisRail = otherSideSes;

                            otherSideSes.junction.createSwitches(otherSideSes.isDiagonal);

                            otherOne = otherSideSes.FirstEnd;
                            firstPass = true;
                        }

                        // updateJunction walks from the new branch when the junction existed
                        // before. For a new junction it walks from the neighbour's other end and
                        // from the displaced rail instead.
                        otherSideSes.updateJunction(this,otherSideSes.SecondEnd,otherOne,firstPass);

                        secPass = true;
                        SecondEnd = otherSideSes;

                        correctCrossroad = true;

                        if (isDiagonal)
                        {
                            makeCurve = true;
                            type = animationType.Curve;

                            if (otherSideSes.type != animationType.SmallCurve)
                            {
                                // Mirroring for a diagonal branch at the far end: differences -2
                                // and -1, or 0 with the neighbour inverted, stay unmirrored; -2
                                // and 0 also mark it dual.
                                int rtt = otherSideSes.rotation - rotation;

                                if (rtt == -2 || rtt == -1 || ((rtt == 0 && otherSideSes.invert)))
                                {
                                    invert = false;
                                }
                                else
                                {
                                    invert = true;
                                }

                                if (rtt == -2 || rtt == 0)
                                {
                                    dual = true;
                                }
                            }
                            else
                            {
                                // Against a small curve at rotation 1 the piece mirrors unless the
                                // neighbour is a smallCurveI of rotation 1. Otherwise it mirrors
                                // only next to a smallCurve of rotation 3.
                                if (rotation == 1)
                                {
                                    if (otherSideSes.usedType != diagonalType.smallCurveI || otherSideSes.rotation != 1)
                                    {
                                        invert = true;
                                    }
                                }
                                else
                                {
                                    if (otherSideSes.rotation == 3 && otherSideSes.usedType == diagonalType.smallCurve)
                                    {
                                        invert = true;
                                    }
                                }
                            }
                        }
                        else if (otherSideSes.isDiagonal && otherSideSes.type != animationType.Curve)
                        {
                            // A straight branch at the far end uses the _Rot forms of the narrow
                            // pieces.
                            if (rotation == 2 && otherSideSes.rotation == 1)
                            {
                                activateNewPartStraight(diagonalType.extraSmallCurve_Rot);
                            }
                            else
                            {
                                activateNewPartStraight(diagonalType.extraSmallCurve_I_Rot);
                            }

                            type = animationType.narrowCurve;
                        }
                    }
                }
                else if (otherSideSes.SecondEnd != null)
                {
                    // The neighbour's far end is taken: same junction handling through the
                    // SE_vyhybka slots, with the walk starting from its FirstEnd.
                    bool firstPass;

                    railScript_Tycoon otherOne = null;

                    if (otherSideSes.isJunction)
                    {
                        firstPass = false;

                        if (otherSideSes.junction.SE_vyhybka1 == null)
                        {
                            otherSideSes.junction.SE_vyhybka1 = this;
                        }
                        else
                        {
                            otherSideSes.junction.SE_vyhybka2 = this;
                        }
                    }
                    else
                    {
                        otherSideSes.isJunction = true;
                        otherSideSes.junction = otherSideSes.gameObject.AddComponent<RailJunction>();
                        otherSideSes.junction.SE_vyhybka1 = this;
                        otherSideSes.junction.thisRail = otherSideSes;

                        otherSideSes.junction.createSwitches(otherSideSes.isDiagonal);

                        otherOne = otherSideSes.SecondEnd;
                        firstPass = true;
                    }

                    otherSideSes.updateJunction(this,otherSideSes.FirstEnd,otherOne,firstPass);

                    SecondEnd = otherSideSes;

                    secPass = true;
                    correctCrossroad = true;

                    if (isDiagonal)
                    {
                        makeCurve = true;
                        type = animationType.Curve;

                        if (otherSideSes.type != animationType.SmallCurve)
                        {
                            int rtt = otherSideSes.rotation - rotation;

                            // Against a station, a difference of -1 or 3 stays unmirrored. Against
                            // other diagonals a difference of 2 makes the piece dual with the
                            // neighbour's mirror flipped, and every other case mirrors.
                            if (otherSideSes.stationRail)
                            {
                                if (rtt == -1 || rtt == 3)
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
                                if (rtt == 2)
                                {
                                    invert = !otherSideSes.invert;
                                    dual = true;
                                }
                                else
                                {
                                    invert = true;
                                }
                            }
                        }
                        else
                        {
                            if (rotation == 3)
                            {
                                invert = true;
                            }
                        }
                    }
                    else if (otherSideSes.isDiagonal && otherSideSes.type != animationType.Curve)
                    {
                        // In this branch a straight branch uses extraSmallCurve_Rot whatever the
                        // headings are.
                        activateNewPartStraight(diagonalType.extraSmallCurve_Rot);
                        type = animationType.narrowCurve;
                    }
                }
            }
        }

        // Second lastPlacedRail check. It catches segments whose far end found nothing: when a
        // previous placement is recorded and no primary was that segment, ordinary track is
        // removed.
        if (!noFirstPass && type < animationType.tunnel)
        {
            Destroy(gameObject);
            return;
        }

        // Deferred pivot-end junction work, using the same create-or-extend logic as the far end.
        // Case 1 fills the FE_vyhybka slots and starts the walk at the primary's SecondEnd; case 2
        // fills the SE_vyhybka slots and starts at its FirstEnd.
        if (changeInstersection > 0)
        {
            if (changeInstersection == 1)
            {
                railScript_Tycoon otherOne = null;
                bool firstPass;
                
                if (otherSides.isJunction)
                {
                    if (otherSides.junction.FE_vyhybka1 == null)
                    {
                        otherSides.junction.FE_vyhybka1 = this;
                    }
                    else
                    {
                        otherSides.junction.FE_vyhybka2 = this;
                    }

                    firstPass = false;
                }
                else
                {
                    otherSides.isJunction = true;
                    otherSides.junction = otherSides.gameObject.AddComponent<RailJunction>();
                    otherSides.junction.FE_vyhybka1 = this;
                    otherSides.junction.thisRail = otherSides;

                    otherSides.junction.createSwitches(otherSides.isDiagonal);

                    otherOne = otherSides.FirstEnd;
                    firstPass = true;
                }

                otherSides.updateJunction(this,otherSides.SecondEnd,otherOne,firstPass);
            }
            else
            {
                railScript_Tycoon otherOne = null;
                bool firstPass;

                if (otherSides.isJunction)
                {
                    if (otherSides.junction.SE_vyhybka1 == null)
                    {
                        otherSides.junction.SE_vyhybka1 = this;
                    }
                    else
                    {
                        otherSides.junction.SE_vyhybka2 = this;
                    }

                    firstPass = false;
                }
                else
                {
                    otherSides.isJunction = true;
                    otherSides.junction = otherSides.gameObject.AddComponent<RailJunction>();
                    otherSides.junction.SE_vyhybka1 = this;
                    otherSides.junction.thisRail = otherSides;

                    otherSides.junction.createSwitches(otherSides.isDiagonal);

                    otherOne = otherSides.SecondEnd;
                    firstPass = true;
                }

                otherSides.updateJunction(this,otherSides.FirstEnd,otherOne,firstPass);
            }
        }

        // A road under the new track is removed only now that the segment is kept.
        if (road)
        {
            road.RemoveRoad();
        }
        
        // Minimap painting with the same offsets as the loading path.
        if (stationRail)
        {
            if (rotated)
            {
                if (rotation == 2)
                {
                    minimapScript.instance.paintRail(rotation,transform.position + new Vector3(3,0,0),stationRail);
                }
                else
                {
                    minimapScript.instance.paintRail(rotation,transform.position + Vector3.forward,stationRail);
                }
            }
            else
            {
                if (rotation == 2)
                {
                    minimapScript.instance.paintRail(rotation,transform.position,stationRail);
                }
                else
                {
                    minimapScript.instance.paintRail(rotation,transform.position - Vector3.forward * 2,stationRail);
                }
            }
    
            // Station rails call createSemafors on their own junction's switch once linked.
            junction.attachedSwitch.createSemafors(true);
        }
        else
        {
            minimapScript.instance.paintRail(rotation,(type == animationType.bridgeSteel || type == animationType.bridgeStone || type == animationType.ramp) ? (transform.position + otherSide.position)/2 : transform.position,stationRail);
        }

        // Crossing: the branches left in connectedRails fill this segment's junction slots, slots
        // 0..2 going to FE_vyhybka on the pivot side and 3 and up to SE_vyhybka on the far side.
        // Each branch is linked back as well.
        if (intersect)
        {
            // The junction is created here without createSwitches, which runs at the very end once
            // every slot is filled.
            if (junction == null)
            {
                isJunction = true;
                junction = gameObject.AddComponent<RailJunction>();
                junction.thisRail = this;
            }
          
            for(int i=0;i<connectedRails.Length;i++)
            {
                if (connectedRails[i] != null)
                {
                    if (i < 3)
                    {
                        if (junction.FE_vyhybka1 == null)
                        {
                            junction.FE_vyhybka1 = connectedRails[i];
                        }
                        else
                        {
                            junction.FE_vyhybka2 = connectedRails[i];
                        }

                        Vector3 hitedR = connectedRails[i].transform.position;

                        // When the branch's own pivot lies within 0.1 of this pivot, its FirstEnd
                        // is the touching end. A free end is linked directly; a taken one turns
                        // the branch into a junction that lists this segment.
                        if (Mathf.Abs(hitedR.x - transform.position.x)+Mathf.Abs(hitedR.z - transform.position.z) < 0.1f)
                        {
                            if (connectedRails[i].FirstEnd == null)
                            {
                                connectedRails[i].FirstEnd = this;

                                continue;
                            }
                            else
                            {
                                bool createJ = !connectedRails[i].isJunction;
                                railScript_Tycoon otherOne = null;

                                if (createJ)
                                {
                                    connectedRails[i].isJunction = true;
                                    connectedRails[i].junction = connectedRails[i].gameObject.AddComponent<RailJunction>();
                                    connectedRails[i].junction.thisRail = connectedRails[i];

                                    connectedRails[i].junction.createSwitches(connectedRails[i].isDiagonal);

                                    otherOne = connectedRails[i].FirstEnd;
                                }

                                if (connectedRails[i].junction.FE_vyhybka1 == null)
                                {
                                    connectedRails[i].junction.FE_vyhybka1 = this;
                                }
                                else
                                {
                                    connectedRails[i].junction.FE_vyhybka2 = this;
                                }

                                connectedRails[i].updateJunction(this,connectedRails[i].SecondEnd,otherOne,createJ);

                                continue;
                            }
                        }
                        else
                        {
                            // The branch touches with its far end: a free SecondEnd is linked
                            // directly, a taken one goes into that branch's SE_vyhybka slots.
                            if (connectedRails[i].SecondEnd == null)
                            {
                                connectedRails[i].SecondEnd = this;
                                
                                continue;
                            }
                            else
                            {
                                bool createJ = !connectedRails[i].isJunction;
                                railScript_Tycoon otherOne = null;

                                if (createJ)
                                {
                                    connectedRails[i].isJunction = true;
                                    connectedRails[i].junction = connectedRails[i].gameObject.AddComponent<RailJunction>();
                                    connectedRails[i].junction.thisRail = connectedRails[i];

                                    connectedRails[i].junction.createSwitches(connectedRails[i].isDiagonal);

                                    otherOne = connectedRails[i].FirstEnd;
                                }

                                if (connectedRails[i].junction.SE_vyhybka1 == null)
                                {
                                    connectedRails[i].junction.SE_vyhybka1 = this;
                                }
                                else
                                {
                                    connectedRails[i].junction.SE_vyhybka2 = this;
                                }

                                connectedRails[i].updateJunction(this,connectedRails[i].SecondEnd,otherOne,createJ);
                                continue;
                            }
                        }
                    }
                    else
                    {
                        if (junction.SE_vyhybka1 == null)
                        {
                            junction.SE_vyhybka1 = connectedRails[i];
                        }
                        else
                        {
                            junction.SE_vyhybka2 = connectedRails[i];
                        }

                        Vector3 hitedR = connectedRails[i].transform.position;

                        // Far-side branches use the same end test, measured from otherSide.
                        if (Mathf.Abs(hitedR.x - otherSide.position.x)+Mathf.Abs(hitedR.z - otherSide.position.z) < 0.1f)
                        {
                            if (connectedRails[i].FirstEnd == null)
                            {
                                connectedRails[i].FirstEnd = this;
                                
                                continue;
                            }
                            else
                            {
                                bool createJ = !connectedRails[i].isJunction;
                                railScript_Tycoon otherOne = null;

                                if (createJ)
                                {
                                    connectedRails[i].isJunction = true;
                                    connectedRails[i].junction = connectedRails[i].gameObject.AddComponent<RailJunction>();
                                    connectedRails[i].junction.thisRail = connectedRails[i];

                                    connectedRails[i].junction.createSwitches(connectedRails[i].isDiagonal);

                                    otherOne = connectedRails[i].SecondEnd;
                                }

                                if (connectedRails[i].junction.FE_vyhybka1 == null)
                                {
                                    connectedRails[i].junction.FE_vyhybka1 = this;
                                }
                                else
                                {
                                    connectedRails[i].junction.FE_vyhybka2 = this;
                                }

                                connectedRails[i].updateJunction(this,connectedRails[i].FirstEnd,otherOne,createJ);
                                continue;
                            }
                        }
                        else
                        {
                            if (connectedRails[i].SecondEnd == null)
                            {
                                connectedRails[i].SecondEnd = this;
                                
                                continue;
                            }
                            else
                            {
                                bool createJ = !connectedRails[i].isJunction;
                                railScript_Tycoon otherOne = null;

                                if (createJ)
                                {
                                    connectedRails[i].isJunction = true;
                                    connectedRails[i].junction = connectedRails[i].gameObject.AddComponent<RailJunction>();
                                    connectedRails[i].junction.thisRail = connectedRails[i];

                                    connectedRails[i].junction.createSwitches(connectedRails[i].isDiagonal);

                                    otherOne = connectedRails[i].SecondEnd;
                                }

                                if (connectedRails[i].junction.SE_vyhybka1 == null)
                                {
                                    connectedRails[i].junction.SE_vyhybka1 = this;
                                }
                                else
                                {
                                    connectedRails[i].junction.SE_vyhybka2 = this;
                                }

                                connectedRails[i].updateJunction(this,connectedRails[i].FirstEnd,otherOne,createJ);
                                continue;
                            }
                        }
                    }
                }
            }

            // Reports this crossing to the nearest junction in every direction: along FirstEnd,
            // along SecondEnd and along each branch.
            updateJunctionMulti(FirstEnd,SecondEnd,connectedRails);
        }

        // Registers the segment with navigation, then calls createSemafors on the junction
        // switches at either end.
        vehicleNavigation.setCells(transform.position,this);

        if (FirstEnd && FirstEnd.junction)
        {
            FirstEnd.junction.attachedSwitch.createSemafors(true);
        }
        if (SecondEnd && SecondEnd.junction)
        {
            SecondEnd.junction.attachedSwitch.createSemafors(true);
        }

        // When both ends are linked, ordinary track reports a new path between the junctions on
        // either side, and a diagonal picks its final shape from both neighbours.
        if (SecondEnd != null && FirstEnd != null)
        {
            if (!stationRail)
            {
                seekStation();
            }

            if (isDiagonal)
            {
                // SeBool is true when SecondEnd is not a junction, or when this segment sits in
                // one of its slots on a side whose main link is diagonal. FeBool is the same for
                // FirstEnd.
                bool SeBool = !SecondEnd.isJunction || ((SecondEnd.junction.FE_vyhybka1 == this || SecondEnd.junction.FE_vyhybka2 == this) && SecondEnd.FirstEnd.isDiagonal || (SecondEnd.junction.SE_vyhybka1 == this || SecondEnd.junction.SE_vyhybka2 == this) && SecondEnd.SecondEnd.isDiagonal);
                bool FeBool = !FirstEnd.isJunction || ((FirstEnd.junction.FE_vyhybka1 == this || FirstEnd.junction.FE_vyhybka2 == this) && FirstEnd.FirstEnd.isDiagonal|| (FirstEnd.junction.SE_vyhybka1 == this || FirstEnd.junction.SE_vyhybka2 == this) && FirstEnd.SecondEnd.isDiagonal);

                // Between a plain diagonal at SecondEnd and straight track at FirstEnd, the
                // segment curves out and returns early, which skips the payment, the
                // lastPlacedRail update and the default-mesh steps below.
                if (SecondEnd.isDiagonal && SecondEnd.type != animationType.Curve && !FirstEnd.isDiagonal && SeBool)
                {
                    curveItOutLoc();
                    Tested = true;

                    if (intersect)
                    {
                        junction.createSwitches(isDiagonal);
                    }

                    return;
                }
                else if (!SecondEnd.isDiagonal && FirstEnd.isDiagonal && FirstEnd.type != animationType.Curve && FeBool)
                {
                    // Mirrored case, with straight track at SecondEnd and a plain diagonal at
                    // FirstEnd; invert is flipped before curveItOut(this) runs.
                    invert = !invert;
                    curveItOut(this);
                    Tested = true;
            
                    if (intersect)
                    {
                        junction.createSwitches(isDiagonal);
                    }

                    return;
                }
                else
                {
                    // Neither end is a plain diagonal, so both ends decide the shape together.
                    if (!SecondEnd.isDiagonal || SecondEnd.type == animationType.Curve || !SeBool)
                    {
                        if (!FirstEnd.isDiagonal || FirstEnd.type == animationType.Curve || !FeBool)
                        {
                            // The ends have different headings. A few rotation pairs force invert
                            // first; then a SmallCurve neighbour lined up with the other side
                            // gives a Sikanka piece, and everything else a Curve.
                            if (Mathf.Abs(SecondEnd.rotation - FirstEnd.rotation) != 0)
                            {
                                if (rotation == 3 && SecondEnd.rotation == 2)
                                {
                                    invert = false;
                                }
                                if (rotation == 1 && FirstEnd.rotation == 2)
                                {
                                    invert = false;
                                }
                                if (rotation == 3 && FirstEnd.rotation == 2)
                                {
                                    invert = true;
                                }

                                if (SecondEnd.type == animationType.SmallCurve && SecondEnd.FirstEnd != null && SecondEnd.SecondEnd != null)
                                {
                                    // Sikanka when that small curve's diagonal side faces this
                                    // segment and its other side is parallel to FirstEnd;
                                    // otherwise a plain Curve.
                                    if (SecondEnd.FirstEnd.isDiagonal && SecondEnd.SecondEnd.rotation == FirstEnd.rotation || SecondEnd.SecondEnd.isDiagonal && SecondEnd.FirstEnd.rotation == FirstEnd.rotation)
                                    {
                                        MakeItSikankaNew(this,FirstEnd);
                                    }
                                    else
                                    {
                                        localCurve();
                                    }
                                }
                                else if (FirstEnd.type == animationType.SmallCurve && FirstEnd.FirstEnd != null && FirstEnd.SecondEnd != null)
                                {
                                    if (FirstEnd.FirstEnd.isDiagonal && FirstEnd.SecondEnd.rotation == SecondEnd.rotation || FirstEnd.SecondEnd.isDiagonal && FirstEnd.FirstEnd.rotation == SecondEnd.rotation)
                                    {
                                        MakeItSikankaNew(this,SecondEnd);
                                    }
                                    else
                                    {
                                        localCurve();
                                    }
                                }
                                else
                                {
                                    localCurve();
                                }
                            }
                            else
                            {
                                // Both ends share a heading: a straight FirstEnd gives a Sikanka
                                // piece, otherwise a Curve mesh unless one is already shown.
                                if (!FirstEnd.isDiagonal)
                                {
                                    MakeItSikankaNew(this,FirstEnd);
                                }
                                else if (activeDiagonal == null)
                                {
                                    if (invert)
                                    {
                                        activateNewPart(diagonalType.CurveRot);
                                    }
                                    else
                                    {
                                        activateNewPart(diagonalType.Curve);
                                    }
                                }
                            }

                            // A Curve between two diagonals makes the one parallel to it a small
                            // curve matching this mirror flag.
                            if (type == animationType.Curve && SecondEnd.isDiagonal && FirstEnd.isDiagonal)
                            {
                                if (FirstEnd.rotation == rotation)
                                {
                                    FirstEnd.CurveItSmallCombo(FirstEnd.FirstEnd == this,invert,false);
                                }
                                else if (SecondEnd.rotation == rotation)
                                {
                                    SecondEnd.CurveItSmallCombo(SecondEnd.FirstEnd == this,invert,false);
                                }
                            }

                            Tested = true;

                            if (intersect)
                            {
                                junction.createSwitches(isDiagonal);
                            }

                            return;
                        }
                    }

                    // Reached when one end is still a plain diagonal that the early-return cases
                    // did not handle; the same combo call runs with resultForWTFcases true.
                    if (type == animationType.Curve && SecondEnd.isDiagonal && FirstEnd.isDiagonal)
                    {
                        if (FirstEnd.rotation == rotation)
                        {
                            FirstEnd.CurveItSmallCombo(FirstEnd.FirstEnd == this,invert,true);
                        }
                        else if (SecondEnd.rotation == rotation)
                        {
                            SecondEnd.CurveItSmallCombo(SecondEnd.FirstEnd == this,invert,true);
                        }
                    }
                }
            }
        }

        // Station rails report to the nearest junction along each linked end.
        if (stationRail)
        {
            if (FirstEnd != null)
            {
                seekStationFromStation(FirstEnd);
            }

            if (SecondEnd != null)
            {
                seekStationFromStation(SecondEnd);
            }
        }

        // The Curve mesh deferred from the linking passes.
        if (makeCurve)
        {
            if (invert)
            {
                activateNewPart(diagonalType.CurveRot);
            }
            else
            {
                activateNewPart(diagonalType.Curve);
            }
        }

        // While the builder holds its keys, this segment becomes the one the next placement must
        // join.
        if (MyMovementTycoon.builderInstance.holdingKeys)
        {
            lastPlacedRail = this;
        }

        // Ordinary track and bridges are charged the current price and the payment is logged;
        // station rails and tunnel pieces are not charged here.
        if (!stationRail && type != animationType.tunnel)
        {
            GUI_Tycoon.instance.pay(GameManager.instance.currentPrice);
            DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase,GameManager.instance.currentPrice,DataStorage.kindOfSource.other,0);
        }

        // Linking is finished, so from now on OnDestroy leaves the links alone.
        Tested = true;

        if (correctCrossroad)
        {
            rotated = correctCrossroadLoc;
        }

        // A diagonal with no shape chosen falls back to the straight diagonal mesh.
        if (isDiagonal)
        {
            if (activeDiagonal == null)
            {
                activateNewPart(diagonalType.straightDiagonal);
            }
        }

        // Switch objects are built last, after every slot of this junction has been set.
        if (intersect)
        {
            junction.createSwitches(isDiagonal);
        }
    }

    /// <summary>
    /// Swaps the shown pooled mesh. The current one goes back to RailMaster under the old usedType
    /// before the new one is loaded, so usedType must describe activeDiagonal whenever this is
    /// called.
    /// </summary>
    void activateNewPart(diagonalType type)
    {
        if (activeDiagonal)
        {
            RailMaster.instance.storeGameObject(activeDiagonal,usedType);
        }

        activeDiagonal = RailMaster.instance.loadGameObject(transform,type);
        usedType = type;
    }

    /// <summary>
    /// Loads a narrow piece over the hidden straight base mesh; unlike activateNewPart it does not
    /// hand a previous pooled object back.
    /// </summary>
    void activateNewPartStraight(diagonalType type)
    {
        renderer.SetActive(false);

        activeDiagonal = RailMaster.instance.loadGameObject(transform,type);
        usedType = type;
    }

    /// <summary>
    /// Picks Curve or CurveRot from invert and marks the segment as a Curve.
    /// </summary>
    void localCurve()
    {
        if (invert)
        {
            activateNewPart(diagonalType.CurveRot);
        }
        else
        {
            activateNewPart(diagonalType.Curve);
        }
        type = animationType.Curve;
    }

    /// <summary>
    /// For a segment destroyed before Start finished, clears any neighbour link that points back at
    /// it; segments that finished linking are taken apart through RemoveRail.
    /// </summary>
    void OnDestroy()
    {
        if (!Tested)
        {
            if (SecondEnd)
            {
                if (SecondEnd.SecondEnd == this)
                {
                    SecondEnd.SecondEnd = null;
                }
                if (SecondEnd.FirstEnd == this)
                {
                    SecondEnd.FirstEnd = null;
                }
            }
            if (FirstEnd)
            {
                if (FirstEnd.SecondEnd == this)
                {
                    FirstEnd.SecondEnd = null;
                }
                if (FirstEnd.FirstEnd == this)
                {
                    FirstEnd.FirstEnd = null;
                }
            }
        }
    }

#endregion

#region diagonal rails
    /// <summary>
    /// Bends this diagonal toward straight track curveScript. With another neighbour present it
    /// hands over to CurveItOldMy only when one of the two is diagonal, and otherwise changes
    /// nothing. With none, the rotation difference picks the variant; a difference of 1 gives
    /// smallCurveI on the second pass and smallCurveIRot on the first.
    /// </summary>
    public void CurveIt(railScript_Tycoon curveScript,railScript_Tycoon other,bool secondPass)
    {
        if (other != null)
        {
            if (other.isDiagonal || curveScript.isDiagonal)
            {
                CurveItOldMy(curveScript,other,secondPass);
            }
        }
        else
        {
            // Differences other than 1, 3 and -1 leave the mesh unchanged but still mark the
            // segment SmallCurve.
            switch(rotation - curveScript.rotation)
            {
                case 1:
                    if (secondPass)
                    {
                        activateNewPart(diagonalType.smallCurveI); 
                    }
                    else
                    {
                        activateNewPart(diagonalType.smallCurveIRot);
                    }
                    break;

                case 3:
                    if (secondPass)
                    {
                        activateNewPart(diagonalType.smallCurveRot); 
                    }
                    else
                    {
                        activateNewPart(diagonalType.smallCurve);
                    }
                    break;

                case -1:
                    if (secondPass)
                    {
                        activateNewPart(diagonalType.smallCurve);
                    }
                    else
                    {
                        activateNewPart(diagonalType.smallCurveRot);
                    }
                    break;
            }

            type = animationType.SmallCurve;

            // Junctions on either side re-check their switch positions after the shape change;
            // every bending helper below ends the same way.
            if (FirstEnd && FirstEnd.isJunction)
            {
                FirstEnd.junction.attachedSwitch.CheckPositionsControlsRight();
            }
            if (SecondEnd && SecondEnd.isJunction)
            {
                SecondEnd.junction.attachedSwitch.CheckPositionsControlsRight();
            }
        }
    }

    /// <summary>
    /// Picks from a table with three inputs: the pass, whether the straight piece has heading 2,
    /// and whether this diagonal has rotation 1. Second pass, straight heading 2 and this rotation
    /// 1 give smallCurve.
    /// </summary>
    public void CurveItOldMy(railScript_Tycoon curveScript,railScript_Tycoon other,bool secondPass)
    {
        if (secondPass)
        {
            if (curveScript.rotation == 2)
            {
                if (rotation == 1)
                {
                    activateNewPart(diagonalType.smallCurve); 
                }
                else
                {
                    activateNewPart(diagonalType.smallCurveI);
                }
            }
            else
            {
                if (rotation == 1)
                {
                    activateNewPart(diagonalType.smallCurveI); 
                }
                else
                {
                    activateNewPart(diagonalType.smallCurveRot);
                }
            }
        }
        else
        {
            if (curveScript.rotation == 2)
            {
                if (rotation == 1)
                {
                    activateNewPart(diagonalType.smallCurveRot); 
                }
                else
                {
                    activateNewPart(diagonalType.smallCurveIRot);
                }
            }
            else
            {
                if (rotation == 1)
                {
                    activateNewPart(diagonalType.smallCurveIRot); 
                }
                else
                {
                    activateNewPart(diagonalType.smallCurve);
                }
            }
        }

        type = animationType.SmallCurve;

        if (FirstEnd && FirstEnd.isJunction)
        {
            FirstEnd.junction.attachedSwitch.CheckPositionsControlsRight();
        }
        if (SecondEnd && SecondEnd.isJunction)
        {
            SecondEnd.junction.attachedSwitch.CheckPositionsControlsRight();
        }
    }

    /// <summary>
    /// Bends a diagonal that sits next to a Curve. With resultForWTFcases false, the first table is
    /// used on firstPass and for the pairs (rotation 3, curve mirrored) and (rotation 1, curve not
    /// mirrored). With it true, the first table is used on firstPass except for those same two
    /// pairs. Example: false, not firstPass, rotation 3, mirrored gives smallCurveIRot.
    /// </summary>
    public void CurveItSmallCombo(bool firstPass,bool isCurveRotated,bool resultForWTFcases)
    {
        if ((firstPass && ((!resultForWTFcases || rotation != 3 || !isCurveRotated) && (!resultForWTFcases || rotation != 1 || isCurveRotated))) || (!resultForWTFcases && isCurveRotated && rotation == 3 || !resultForWTFcases && !isCurveRotated && rotation == 1))
        {
            if (rotation == 3)
            {
                if (isCurveRotated)
                {
                    activateNewPart(diagonalType.smallCurveIRot); 
                }
                else
                {
                    activateNewPart(diagonalType.smallCurveI);
                }
            }
            else
            {
                if (isCurveRotated)
                {
                    activateNewPart(diagonalType.smallCurve); 
                }
                else
                {
                    activateNewPart(diagonalType.smallCurveRot);
                }
            }
        }
        else
        {
            if (rotation == 3)
            {
                if (isCurveRotated)
                {
                    activateNewPart(diagonalType.smallCurve); 
                }
                else
                {
                    activateNewPart(diagonalType.smallCurveRot);
                }
            }
            else
            {
                if (isCurveRotated)
                {
                    activateNewPart(diagonalType.smallCurveIRot); 
                }
                else
                {
                    activateNewPart(diagonalType.smallCurveI);
                }
            }
        }

        type = animationType.SmallCurve;

        if (FirstEnd && FirstEnd.isJunction)
        {
            FirstEnd.junction.attachedSwitch.CheckPositionsControlsRight();
        }
        if (SecondEnd && SecondEnd.isJunction)
        {
            SecondEnd.junction.attachedSwitch.CheckPositionsControlsRight();
        }
    }

    public void CurveItSmall(railScript_Tycoon other,bool secondPass)
    {
        if (!secondPass)
        {
            float r_t = other.rotation - rotation;

            if (r_t == -1 || r_t == 3)
            {
                activateNewPart(diagonalType.smallCurveI); 
            }
            else
            {
                activateNewPart(diagonalType.smallCurve);
            }
        }   
        else
        {
            float r_t = other.rotation - rotation;

            if (r_t == -1 || r_t == 3)
            {
                activateNewPart(diagonalType.smallCurveIRot); 
            }
            else
            {
                activateNewPart(diagonalType.smallCurveRot);
            }
        }

        type = animationType.SmallCurve;

        if (FirstEnd && FirstEnd.isJunction)
        {
            FirstEnd.junction.attachedSwitch.CheckPositionsControlsRight();
        }
        if (SecondEnd && SecondEnd.isJunction)
        {
            SecondEnd.junction.attachedSwitch.CheckPositionsControlsRight();
        }
    }

    /// <summary>
    /// Variant for a diagonal whose other end is a junction. first starts as invert == secondPass
    /// and flips when the headings differ; a difference of ±2 then chooses within each table.
    /// Example: invert false, secondPass false and difference 2 give first false and smallCurve.
    /// </summary>
    public void CurveItSmall2(railScript_Tycoon other,bool secondPass)
    {
        float r_t = other.rotation - rotation;

        bool first = invert == secondPass;

        if (r_t != 0)
        {
            first = !first;
        }

        if (first)
        {
            if (!secondPass)
            {
                if (r_t == 2 || r_t == -2)
                {
                    activateNewPart(diagonalType.smallCurveI); 
                }
                else
                {
                    activateNewPart(diagonalType.smallCurve);
                }
            }
            else
            {
                if (r_t == 2 || r_t == -2)
                {
                    activateNewPart(diagonalType.smallCurveIRot); 
                }
                else
                {
                    activateNewPart(diagonalType.smallCurveRot);
                }
            }
        }
        else
        {
            if (secondPass)
            {
                if (r_t == 2 || r_t == -2)
                {
                    activateNewPart(diagonalType.smallCurveRot); 
                }
                else
                {
                    activateNewPart(diagonalType.smallCurveIRot);
                }
            }
            else
            {
                if (r_t == 2 || r_t == -2)
                {
                    activateNewPart(diagonalType.smallCurve); 
                }
                else
                {
                    activateNewPart(diagonalType.smallCurveI);
                }
            }
        }
        
        type = animationType.SmallCurve;

        if (FirstEnd && FirstEnd.isJunction)
        {
            FirstEnd.junction.attachedSwitch.CheckPositionsControlsRight();
        }
        if (SecondEnd && SecondEnd.isJunction)
        {
            SecondEnd.junction.attachedSwitch.CheckPositionsControlsRight();
        }
    }

    /// <summary>
    /// Curves this piece out of a dual neighbour. Whether rotated and secPass differ and whether
    /// the neighbour is mirrored pick a pair of variants, and rotated chooses within the pair.
    /// </summary>
    void curveItOut(railScript_Tycoon other)
    {
        if (rotated != secPass)
        {
            if (other.invert)
            {
                if (rotated)
                {
                    activateNewPart(diagonalType.smallCurve); 
                }
                else
                {
                    activateNewPart(diagonalType.smallCurveIRot);
                }
            }
            else
            {
                if (rotated)
                {
                    activateNewPart(diagonalType.smallCurveI); 
                }
                else
                {
                    activateNewPart(diagonalType.smallCurveRot);
                }
            }
        }
        else
        {
            if (other.invert)
            {
                if (rotated)
                {
                    activateNewPart(diagonalType.smallCurveIRot); 
                }
                else
                {
                    activateNewPart(diagonalType.smallCurve);
                }
            }
            else
            {
                if (rotated)
                {
                    activateNewPart(diagonalType.smallCurveRot); 
                }
                else
                {
                    activateNewPart(diagonalType.smallCurveI);
                }
            }
        }

        type = animationType.SmallCurve;

        if (FirstEnd && FirstEnd.isJunction)
        {
            FirstEnd.junction.attachedSwitch.CheckPositionsControlsRight();
        }
        if (SecondEnd && SecondEnd.isJunction)
        {
            SecondEnd.junction.attachedSwitch.CheckPositionsControlsRight();
        }
    }

    /// <summary>
    /// Curve-out variant taken from this segment's own invert.
    /// </summary>
    void curveItOutLoc()
    {
        if (invert)
        {
            activateNewPart(diagonalType.smallCurveI);
        }
        else
        {
            activateNewPart(diagonalType.smallCurve);
        }

        type = animationType.SmallCurve;

        if (FirstEnd && FirstEnd.isJunction)
        {
            FirstEnd.junction.attachedSwitch.CheckPositionsControlsRight();
        }
        if (SecondEnd && SecondEnd.isJunction)
        {
            SecondEnd.junction.attachedSwitch.CheckPositionsControlsRight();
        }
    }

#endregion

#region junctions
    /// <summary>
    /// Links the junctions on both sides of this segment. The first walk follows FirstEnd to a
    /// junction rail and remembers the rail just before it, stopping if none is found. The second
    /// walk follows SecondEnd, and the junction it meets is told through connectJunctions about the
    /// first one, the rails next to each and the track length between them.
    /// </summary>
    public void seekStation()
    {
        railScript_Tycoon nextRail = FirstEnd;
        railScript_Tycoon lastRail = this;
        // This local hides the junction field for the rest of the method.
        RailJunction junction = null;
        railScript_Tycoon secondRail = null;

        // Both walks share one stamp, so a loop with no junction ends at a segment already visited
        // instead of circling forever.
        int seed = seedSource++;
        calcSeed = seed;

        while (nextRail != null)
        {
            if (nextRail.isJunction)
            {
                secondRail = lastRail;
                junction = nextRail.junction;
                break;
            }
            else if (nextRail.FirstEnd == lastRail)
            {
                // Steps away from lastRail: if nextRail's FirstEnd is where the walk came from it
                // continues through SecondEnd, otherwise through FirstEnd.
                lastRail = nextRail;
                nextRail = nextRail.SecondEnd;
            }
            else
            {
                lastRail = nextRail;
                nextRail = nextRail.FirstEnd;
            }     

            if (nextRail == null || nextRail.calcSeed == seed)
            {
                break;
            }

            nextRail.calcSeed = seed;               
        }

        if (junction == null)
        {
            return;
        }

        nextRail = SecondEnd;
        lastRail = this;

        while (nextRail != null)
        {
            if (nextRail.isJunction)
            {
                // getDistance starts at the junction rail just reached and walks back through
                // lastRail toward the first junction's rail, adding the length of every rail on
                // the way except that last one.
                nextRail.junction.connectJunctions(junction,lastRail,secondRail,getDistance(nextRail,lastRail,junction.thisRail));
                break;
            }
            else if (nextRail.FirstEnd == lastRail)
            {
                lastRail = nextRail;
                nextRail = nextRail.SecondEnd;
            }
            else
            {
                lastRail = nextRail;
                nextRail = nextRail.FirstEnd;
            }  

            if (nextRail == null || nextRail.calcSeed == seed)
            {
                break;
            }

            nextRail.calcSeed = seed;                    
        }
    }

    /// <summary>
    /// From a station rail, walks through nextRail to the nearest junction and connects it with
    /// this rail's own junction, passing along the first rail stepped onto and the length back to
    /// this segment.
    /// </summary>
    public void seekStationFromStation(railScript_Tycoon nextRail)
    {
        railScript_Tycoon lastRail = this;
        railScript_Tycoon cachedRail = nextRail;

        int seed = seedSource++;
        calcSeed = seed;

        while (nextRail != null)
        {
            if (nextRail.isJunction)
            {
                nextRail.junction.connectJunctions(junction,lastRail,cachedRail,getDistance(nextRail,lastRail,this));
                break;
            }
            else if (nextRail.FirstEnd == lastRail)
            {
                lastRail = nextRail;
                nextRail = nextRail.SecondEnd;
            }
            else
            {
                lastRail = nextRail;
                nextRail = nextRail.FirstEnd;
            }    

            if (nextRail == null || nextRail.calcSeed == seed)
            {
                break;
            }

            nextRail.calcSeed = seed;                    
        }
    }
  
    /// <summary>
    /// Runs cyclePart from both linked ends and from every branch still left in the array, each
    /// with its own stamp.
    /// </summary>
    public void updateJunctionMulti(railScript_Tycoon cachedRail,railScript_Tycoon otherSide,railScript_Tycoon [] connectedRails)
    {
        if (cachedRail)
        {
            cyclePart(cachedRail,this);
        }

        if (otherSide)
        {
            cyclePart(otherSide,this);
        }

        for(int i=0;i<connectedRails.Length;i++)
        {
            if (connectedRails[i] != null)
            {
                cyclePart(connectedRails[i],this);
            }
        } 
    }

    /// <summary>
    /// One walk from nextRail to the nearest junction, which is then connected to this segment's
    /// junction with the length back to this segment.
    /// </summary>
    void cyclePart(railScript_Tycoon nextRail,railScript_Tycoon lastRail)
    {
        railScript_Tycoon cachedRail = nextRail;
        int seed = seedSource++;
        calcSeed = seed;

        while (nextRail != null)
        {
            if (nextRail.isJunction)
            {
                nextRail.junction.connectJunctions(junction,lastRail,cachedRail,getDistance(nextRail,lastRail,this));
                break;
            }
            else if (nextRail.FirstEnd == lastRail)
            {
                lastRail = nextRail;
                nextRail = nextRail.SecondEnd;
            }
            else
            {
                lastRail = nextRail;
                nextRail = nextRail.FirstEnd;
            }   

            if (nextRail == null || nextRail.calcSeed == seed)
            {
                return;
            }

            nextRail.calcSeed = seed;           
        }
    }

    /// <summary>
    /// Called on a rail that has just gained the branch cachedRail. With intersect true (its
    /// junction was just created) it walks from nextRail, its opposite end, and from otherSide, the
    /// rail displaced on the branched end, calling intersectsJunctions on each junction found.
    /// Trains and chains on this junction are updated only when both walks find one. With intersect
    /// false it walks from the new branch and calls connectJunctions.
    /// </summary>
    public void updateJunction(railScript_Tycoon cachedRail,railScript_Tycoon nextRail,railScript_Tycoon otherSide,bool intersect)
    {
        railScript_Tycoon lastRail;
        RailJunction found = null;
        int seed = seedSource++;
        calcSeed = seed;

        if (intersect)
        {
            lastRail = nextRail;
            cachedRail = this;

            while (nextRail != null)
            {
                if (nextRail.isJunction)
                {
                    // The second argument is the rail just before the found junction, the third
                    // the first rail of the walk.
                    nextRail.junction.intersectsJunctions(junction,cachedRail,lastRail);
                    found = nextRail.junction;
                    break;
                }
                else if (nextRail.FirstEnd == cachedRail)
                {
                    cachedRail = nextRail;
                    nextRail = nextRail.SecondEnd;
                }
                else
                {
                    cachedRail = nextRail;
                    nextRail = nextRail.FirstEnd;
                }   

                if (nextRail == null || nextRail.calcSeed == seed)
                {
                    break;
                }

                nextRail.calcSeed = seed;       
            }

            if (otherSide)
            {
                nextRail = otherSide;
                cachedRail = this;

                 while (nextRail != null)
                {
                    if (nextRail.isJunction)
                    {
                        nextRail.junction.intersectsJunctions(junction,cachedRail,otherSide);

                        if (found != null)
                        {
                            junction.afterIntersectionTrainsUpdate();
                            junction.chainsCheckAfterIntersect();
                        }

                        break;
                    }
                    else if (nextRail.FirstEnd == cachedRail)
                    {
                        cachedRail = nextRail;
                        nextRail = nextRail.SecondEnd;
                    }
                    else
                    {
                        cachedRail = nextRail;
                        nextRail = nextRail.FirstEnd;
                    }   

                    if (nextRail == null || nextRail.calcSeed == seed)
                    {
                        break;
                    }

                    nextRail.calcSeed = seed;  
                }
            }
        }
        else
        {
            // Without a new junction, the walk starts on the new branch itself, with this rail as
            // the place it came from.
            nextRail = cachedRail;
            lastRail = this;

            while (nextRail != null)
            {
                if (nextRail.isJunction)
                {
                    nextRail.junction.connectJunctions(junction,lastRail,cachedRail,getDistance(nextRail,lastRail,this));
                    break;
                }
                else if (nextRail.FirstEnd == lastRail)
                {
                    lastRail = nextRail;
                    nextRail = nextRail.SecondEnd;
                }
                else
                {
                    lastRail = nextRail;
                    nextRail = nextRail.FirstEnd;
                }   

                if (nextRail == null || nextRail.calcSeed == seed)
                {
                    return;
                }

                nextRail.calcSeed = seed;       
            }
        }
    }

    /// <summary>
    /// Sums lengths from fromRail along the chain entered through dir until targetRail is reached,
    /// which is not counted, or until the chain ends. Example: junction rail J2 (length 1), then B
    /// (2), C (1), A (2) before target J1 gives 1 + 2 + 1 + 2 = 6.
    /// </summary>
    public static float getDistance(railScript_Tycoon fromRail,railScript_Tycoon dir,railScript_Tycoon targetRail)
    {
        float size = 0;

        while (fromRail != targetRail && dir != null)
        {
            size += fromRail.length;

            if (dir.FirstEnd == fromRail)
            {
                fromRail = dir;
                dir = dir.SecondEnd;
            }
            else
            {
                fromRail = dir;
                dir = dir.FirstEnd;
            }
        }

        return size;
    }

#endregion
#region animations
    /// <summary>
    /// Picks the Curve mesh opposite to invert; type is left as it was, unlike in curveItInverse.
    /// </summary>
    public void curveItInverseNeg()
    {
        if (invert)
        {
            activateNewPart(diagonalType.Curve);
        }
        else
        {
            activateNewPart(diagonalType.CurveRot);
        }
    }

    /// <summary>
    /// Turns this piece into a Curve. A small curve looks at where other lies in origin's local
    /// frame, with components truncated toward zero: (-1, 1) or (2, -2) choose by the sign of x one
    /// way, and any other offset the other way. An offset of (-1.4, 1.6) truncates to (-1, 1) and
    /// its negative x gives Curve. Other pieces mirror from their own invert when correctCrossroad
    /// is set, else from other's.
    /// </summary>
    public void curveItInverse(railScript_Tycoon other,railScript_Tycoon origin)
    {
        if (type == animationType.SmallCurve)
        {
            Vector3 calc = origin.transform.InverseTransformDirection(other.transform.position - origin.transform.position);

            if ((int)calc.x == -1 && (int)calc.z == 1 || (int)calc.x == 2 && (int)calc.z == -2)
            {
                if (calc.x > 0)
                {
                    activateNewPart(diagonalType.CurveRot);
                }
                else
                {
                    activateNewPart(diagonalType.Curve);
                }
            }
            else
            {
                if (calc.x < 0)
                {
                    activateNewPart(diagonalType.CurveRot);
                }
                else
                {
                    activateNewPart(diagonalType.Curve);
                }
            }
        }
        else
        {
            if (correctCrossroad)
            {
                if (invert)
                {
                    activateNewPart(diagonalType.Curve);
                }
                else
                {
                    activateNewPart(diagonalType.CurveRot);
                }
            }
            else
            {
                if (other.invert)
                {
                    activateNewPart(diagonalType.Curve);
                }
                else
                {
                    activateNewPart(diagonalType.CurveRot);
                }
            }
        }

        type = animationType.Curve;
    }

    /// <summary>
    /// Sikanka toward actual: a rotation difference of 1 or -3 gives Sikana, anything else
    /// SikanaRot with invert set.
    /// </summary>
    public void MakeItSikanka(railScript_Tycoon actual)
    {
        float r_t = actual.rotation - rotation;

        if (r_t == 1 || r_t == -3)
        {
            activateNewPart(diagonalType.Sikana);
        }
        else
        {
            activateNewPart(diagonalType.SikanaRot);
            invert = true;
        }
        
        type = animationType.Sikanka;
    }

    /// <summary>
    /// Sikanka from the heading difference between actual and neighbour: 1 or -3 gives SikanaRot,
    /// any other value Sikana with invert set. Actual 1 and neighbour 2 give -1, so Sikana and
    /// invert. This method sets invert but never clears it.
    /// </summary>
    public void MakeItSikankaNew(railScript_Tycoon actual,railScript_Tycoon neighbour)
    {
        float r_t = actual.rotation - neighbour.rotation;

        if (r_t == 1 || r_t == -3)
        {
            activateNewPart(diagonalType.SikanaRot);
        }
        else
        {
            activateNewPart(diagonalType.Sikana);
            invert = true;
        }

        type = animationType.Sikanka;


        if (FirstEnd && FirstEnd.isJunction)
        {
            FirstEnd.junction.attachedSwitch.CheckPositionsControlsRight();
        }
        if (SecondEnd && SecondEnd.isJunction)
        {
            SecondEnd.junction.attachedSwitch.CheckPositionsControlsRight();
        }
    }

    /// <summary>
    /// Same Sikanka choice as MakeItSikankaNew, made only for a matching mirror state. For actual 1
    /// next to neighbour 2 it proceeds when actual.invert differs from firstPass; for every other
    /// pair, when they are equal. Actual 3 with invert false and firstPass true returns with no
    /// change.
    /// </summary>
    public void MakeItSikankaSpec(railScript_Tycoon actual,railScript_Tycoon neighbour,bool firstPass)
    {
        if (actual.rotation == 1 && neighbour.rotation == 2)
        {
            if (actual.invert == firstPass)
            {
                return;
            }
        }
        else
        {
            if (actual.invert != firstPass)
            {    
                return;
            }
        }

        float r_t = actual.rotation - neighbour.rotation;

        if (r_t == 1 || r_t == -3)
        {
            activateNewPart(diagonalType.SikanaRot);
        }
        else
        {
            activateNewPart(diagonalType.Sikana);
            invert = true;
        }

        type = animationType.Sikanka;


        if (FirstEnd && FirstEnd.isJunction)
        {
            FirstEnd.junction.attachedSwitch.CheckPositionsControlsRight();
        }
        if (SecondEnd && SecondEnd.isJunction)
        {
            SecondEnd.junction.attachedSwitch.CheckPositionsControlsRight();
        }
    }

#endregion
#region rail removal
    /// <summary>
    /// Removes this segment from the track. Paths between junctions are cut first, while links are
    /// still intact; then each neighbour forgets this segment and refills the freed end from its
    /// own junction slots.
    /// </summary>
    public void RemoveRail()
    {
        // The network walks need both ends linked.
        if (FirstEnd && SecondEnd)
        {
            disconnectRails();
        }
     
        // This segment's own switch object is destroyed first.
        if (isJunction)
        {
            Destroy(junction.attachedSwitch.gameObject);
        }
    
        if (FirstEnd)
        {
            // The neighbour's end that pointed here is refilled from slot 1, else slot 2, of that
            // side's junction, and that slot is emptied; without a junction it is simply cleared.
            if (FirstEnd.FirstEnd == this)
            {
                if (FirstEnd.isJunction)
                {
                    if (FirstEnd.junction.FE_vyhybka1 != null)
                    {
                        FirstEnd.FirstEnd = FirstEnd.junction.FE_vyhybka1;
                        FirstEnd.junction.FE_vyhybka1 = null;
                    }
                    else if (FirstEnd.junction.FE_vyhybka2 != null)
                    {
                        FirstEnd.FirstEnd = FirstEnd.junction.FE_vyhybka2;
                        FirstEnd.junction.FE_vyhybka2 = null;
                    }
                    else
                    {  
                        FirstEnd.FirstEnd = null;
                    }
                }
                else
                {  
                    FirstEnd.FirstEnd = null;
                }
            }
            else if (FirstEnd.SecondEnd == this)
            {
                if (FirstEnd.isJunction)
                {
                    if (FirstEnd.junction.SE_vyhybka1 != null)
                    {
                        FirstEnd.SecondEnd = FirstEnd.junction.SE_vyhybka1;
                        FirstEnd.junction.SE_vyhybka1 = null;
                    }
                    else if (FirstEnd.junction.SE_vyhybka2 != null)
                    {
                        FirstEnd.SecondEnd = FirstEnd.junction.SE_vyhybka2;
                        FirstEnd.junction.SE_vyhybka2 = null;
                    }
                    else
                    {  
                        FirstEnd.SecondEnd = null;
                    }
                }
                else
                {  
                    FirstEnd.SecondEnd = null;
                }
            }

            // This segment is then removed from every slot of the neighbour's junction.
            if (FirstEnd.isJunction)
            {
                if (FirstEnd.junction.FE_vyhybka1 == this)
                {
                    FirstEnd.junction.FE_vyhybka1 = null;
                }
                if (FirstEnd.junction.FE_vyhybka2 == this)
                {
                    FirstEnd.junction.FE_vyhybka2 = null;
                }
                if (FirstEnd.junction.SE_vyhybka1 == this)
                {
                    FirstEnd.junction.SE_vyhybka1 = null;
                }
                if (FirstEnd.junction.SE_vyhybka2 == this)
                {
                    FirstEnd.junction.SE_vyhybka2 = null;
                }

                // A non-station junction left with no branches is dismantled; otherwise
                // createSemafors runs on its switch again.
                if (!FirstEnd.stationRail && FirstEnd.junction.FE_vyhybka1 == null && FirstEnd.junction.FE_vyhybka2 == null && FirstEnd.junction.SE_vyhybka1 == null && FirstEnd.junction.SE_vyhybka2 == null)
                {
                    FirstEnd.junction.removeJunction(this);
                }
                else
                {
                    FirstEnd.junction.attachedSwitch.createSemafors(true);
                }
            }

            // A SmallCurve diagonal neighbour whose remaining end is empty or diagonal goes back
            // to the straight diagonal mesh.
            if (FirstEnd.isDiagonal && FirstEnd.type == animationType.SmallCurve)
            {
                if (FirstEnd.FirstEnd == this && (FirstEnd.SecondEnd == null || FirstEnd.SecondEnd.isDiagonal) || FirstEnd.SecondEnd == this && (FirstEnd.FirstEnd == null || FirstEnd.FirstEnd.isDiagonal))
                {
                    FirstEnd.type = animationType.Diagonal;
                    FirstEnd.activateNewPart(diagonalType.straightDiagonal);
                }
            }
        }
        
        // Same clean-up for the neighbour at the far end.
        if (SecondEnd)
        {
            if (SecondEnd.FirstEnd == this)
            {
                if (SecondEnd.isJunction)
                {
                    if (SecondEnd.junction.FE_vyhybka1 != null)
                    {
                        SecondEnd.FirstEnd = SecondEnd.junction.FE_vyhybka1;
                        SecondEnd.junction.FE_vyhybka1 = null;
                    }
                    else if (SecondEnd.junction.FE_vyhybka2 != null)
                    {
                        SecondEnd.FirstEnd = SecondEnd.junction.FE_vyhybka2;
                        SecondEnd.junction.FE_vyhybka2 = null;
                    }
                    else
                    {  
                        SecondEnd.FirstEnd = null;
                    }
                }
                else
                {  
                    SecondEnd.FirstEnd = null;
                }
            }
            else if (SecondEnd.SecondEnd == this)
            {
                if (SecondEnd.isJunction)
                {
                    if (SecondEnd.junction.SE_vyhybka1 != null)
                    {
                        SecondEnd.SecondEnd = SecondEnd.junction.SE_vyhybka1;
                        SecondEnd.junction.SE_vyhybka1 = null;
                    }
                    else if (SecondEnd.junction.SE_vyhybka2 != null)
                    {
                        SecondEnd.SecondEnd = SecondEnd.junction.SE_vyhybka2;
                        SecondEnd.junction.SE_vyhybka2 = null;
                    }
                    else
                    {  
                        SecondEnd.SecondEnd = null;
                    }
                }
                else
                {  
                    SecondEnd.SecondEnd = null;
                }
            }

            if (SecondEnd.isJunction)
            {
                if (SecondEnd.junction.FE_vyhybka1 == this)
                {
                    SecondEnd.junction.FE_vyhybka1 = null;
                }
                if (SecondEnd.junction.FE_vyhybka2 == this)
                {
                    SecondEnd.junction.FE_vyhybka2 = null;
                }
                if (SecondEnd.junction.SE_vyhybka1 == this)
                {
                    SecondEnd.junction.SE_vyhybka1 = null;
                }
                if (SecondEnd.junction.SE_vyhybka2 == this)
                {
                    SecondEnd.junction.SE_vyhybka2 = null;
                }

                if (!SecondEnd.stationRail && SecondEnd.junction.FE_vyhybka1 == null && SecondEnd.junction.FE_vyhybka2 == null && SecondEnd.junction.SE_vyhybka1 == null && SecondEnd.junction.SE_vyhybka2 == null)
                {
                    SecondEnd.junction.removeJunction(this);
                }
                else
                {
                    SecondEnd.junction.attachedSwitch.createSemafors(true);
                }
            }
        
            if (SecondEnd.isDiagonal && SecondEnd.type == animationType.SmallCurve)
            {
                if (SecondEnd.FirstEnd == this && (SecondEnd.SecondEnd == null || SecondEnd.SecondEnd.isDiagonal) || SecondEnd.SecondEnd == this && (SecondEnd.FirstEnd == null || SecondEnd.FirstEnd.isDiagonal))
                {
                    SecondEnd.type = animationType.Diagonal;
                    SecondEnd.activateNewPart(diagonalType.straightDiagonal);
                }
            }
        }

        // The pooled mesh goes back to RailMaster.
        if (activeDiagonal)
        {
            RailMaster.instance.storeGameObject(activeDiagonal,usedType);
        }

        // Network bookkeeping: the junction leaves its network list. If it owned the list
        // (linkedJunction pointing at itself), the first remaining member takes over the list,
        // stations and cities and becomes every member's linkedJunction.
        if (isJunction)
        {
            junction.linkedJunction.networkList.Remove(junction);
            
            if (junction.linkedJunction == junction)
            {
                RailJunction newOne = junction.networkList[0];
                newOne.networkList = junction.networkList;
                newOne.ConnectedStations = junction.ConnectedStations;
                newOne.ConnectedCities = junction.ConnectedCities;

                for(int i=0;i<newOne.networkList.Count;i++)
                {
                    newOne.networkList[i].linkedJunction = newOne;
                }
            }
        }

        // Base refund of 1, logged as a negative purchase.
        GUI_Tycoon.instance.earnMoney(1);
        DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase,-1,DataStorage.kindOfSource.other,0);

        if (tunnel)
        {
            Destroy(tunnel);
            // Tunnel refund of 25 divided by tunnelMultiplier, truncated to an int.
            int earn = (int)(25 / tunnelMultiplier);
            GUI_Tycoon.instance.earnMoney(earn);
            DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase,-earn,DataStorage.kindOfSource.other,0);
        }

        // Unpaints the minimap at the same point where Start painted it.
        minimapScript.instance.unpaintRail(rotation,type == animationType.bridgeSteel || type == animationType.bridgeStone || type == animationType.ramp ? (transform.position + otherSide.position)/2 : transform.position,stationRail);

        // Bridge and ramp pieces switch the pylons of steel-bridge neighbours back on, refund 15
        // more and destroy their whole root object; other pieces destroy only their own object.
        if (usedType == diagonalType.ramp || usedType == diagonalType.SteelBridge || usedType == diagonalType.stoneBridge)
        {
            if (FirstEnd != null)
            {
                if (FirstEnd.type == animationType.bridgeSteel)
                {
                    FirstEnd.transform.root.gameObject.GetComponent<BridgeScript>().pylon2.SetActive(true);
                }
            }
            if (SecondEnd != null)
            {
                if (SecondEnd.type == animationType.bridgeSteel)
                {
                    SecondEnd.transform.root.gameObject.GetComponent<BridgeScript>().pylon1.SetActive(true);
                }
            }

            GUI_Tycoon.instance.earnMoney(15);
            DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase,-15,DataStorage.kindOfSource.other,0);

            Destroy(transform.root.gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Tells the junction networks that the path through this segment is gone, before it is
    /// removed. A junction rail clears its own connections. Otherwise one walk along FirstEnd finds
    /// the nearest junction and the rail before it, and a walk along SecondEnd asks the junction it
    /// reaches to drop its path to that first junction.
    /// </summary>
    public void disconnectRails()
    {
        railScript_Tycoon nextRail = FirstEnd;
        railScript_Tycoon lastRail = this;
        RailJunction foundJunction = null;
        railScript_Tycoon secondRail = null;

        int seed = seedSource++;
        calcSeed = seed;

        if (isJunction)
        {
            junction.removeConnectionsFromJunction();
        }
        else
        {
            while (nextRail != null)
            {
                if (nextRail.isJunction)
                {
                    secondRail = lastRail;
                    foundJunction = nextRail.junction;
                    break;
                }
                else if (nextRail.FirstEnd == lastRail)
                {
                    lastRail = nextRail;
                    nextRail = nextRail.SecondEnd;
                }
                else
                {
                    lastRail = nextRail;
                    nextRail = nextRail.FirstEnd;
                }     

                if (nextRail == null || nextRail.calcSeed == seed)
                {
                    break;
                }

                nextRail.calcSeed = seed;               
            }

            if (foundJunction == null)
            {
                return;
            }

            nextRail = SecondEnd;
            lastRail = this;

            while (nextRail != null)
            {
                if (nextRail.isJunction)
                {
                    nextRail.junction.disconnectPaths(foundJunction,secondRail);
                    break;
                }
                else if (nextRail.FirstEnd == lastRail)
                {
                    lastRail = nextRail;
                    nextRail = nextRail.SecondEnd;
                }
                else
                {
                    lastRail = nextRail;
                    nextRail = nextRail.FirstEnd;
                }  

                if (nextRail == null || nextRail.calcSeed == seed)
                {
                    return;
                }

                nextRail.calcSeed = seed;                  
            }
        }
    }
#endregion
}
