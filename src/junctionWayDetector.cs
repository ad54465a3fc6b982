/*
 * Represents one end of a rail switch path, and its clicks and colour checks go to the parent
 * railSwitch. updateGlobal walks the static registry, drops destroyed entries and asks each parent
 * to recheck that detector's material unless its status is red. getTrains reports whether the
 * referenced segment is busy.
 */
using System.Collections.Generic;
using UnityEngine;
using static RailJunction;

/// <summary>
/// Single detector responsible for color managing and path state
/// </summary>
public class junctionWayDetector : MonoBehaviour
{
    public static List<junctionWayDetector> allActiveDetectors = new List<junctionWayDetector>();

    public railSwitch parent;
    public Transform referencePoint;
    public Renderer render;
    public railScript_Tycoon referenceRail;
    public pathSegment referenceSegment;
    public bool firstEnd;

    public Status status;

    public List<junctionWayDetector> mergedDetectors;

    public bool chain;

    public enum Status
    {
        uknown, green, yellow, red
    }

    private void UpdateCall()
    {
        if(status != Status.red)
            parent.checkMaterial(this);
    }

    public bool getTrains()
    {
        // With no incoming trains, only chained detectors look further: at a station, busy means
        // no free lane; otherwise the answer comes from the connected switch's other signals for
        // endRail. An unchained detector with no incoming trains returns false.
        if (referenceSegment.incomingTrains > 0) return true;
        else
        {
            if (chain)
            {
                if(referenceSegment.connectedJunction.isStation)
                {
                    return !referenceSegment.connectedJunction.thisRail.StopStation.getFreeLaneCheck();
                }
                else
                {
                    return referenceSegment.connectedJunction.attachedSwitch.getOtherSemaforStatuses(referenceSegment.endRail);
                }
            }
        }

        return false;
    }

    public static void updateGlobal()
    {
        for(int i = 0; i < allActiveDetectors.Count; i++)
        {
            // Unity's null check is true for destroyed objects; the i-- keeps the loop from
            // skipping the element that slides into this index.
            if(allActiveDetectors[i] == null)
            {
                allActiveDetectors.RemoveAt(i);
                i--;
            }
            else
            {
                allActiveDetectors[i].UpdateCall();
            }
        }
    }

    private void OnMouseOver()
    {
        if (Input.GetMouseButtonDown(0))
        {
            evaluateChange();
            if (mergedDetectors != null)
            {
                for (int i = 0; i < mergedDetectors.Count; i++)
                {
                    mergedDetectors[i].evaluateChange();
                }
            }
        }
        else if (Input.GetKeyDown(KeyCode.F))
        {
            // Pressing F while hovering clears the segment's incoming train count.
            this.referenceSegment.incomingTrains = 0;
        }
    }

    public void evaluateChange()
    {
        // firstEnd selects which half of the parent switch changes.
        if (firstEnd)
        {
            parent.changeFirstPart(this);
        }
        else
        {
            parent.changeSecondPart(this);
        }
    }
}
