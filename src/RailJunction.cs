/*
 * Keeps the graph of rail junctions used by trains. Each junction holds directed segments to its
 * neighbouring junctions, split into an open list and a blocked list by the state of its exits,
 * and updates both ends of a link whenever rails are joined, split or removed. Junctions that
 * reach each other form a network whose representative, named by every member's linkedJunction,
 * holds the member list and the connected stations and cities; merges copy these lists into one
 * representative and null the other members' copies, while splits rebuild them with breadth-first
 * walks. Walks mark visited junctions with the shared static calcSeed counter and use static
 * scratch lists that each caller empties after copying the results. Trains on affected rails are
 * moved to the new segments, and the attached railSwitch is asked to update its semafor segments
 * after links change.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.SceneManagement;
using System.Collections;

public class RailJunction : MonoBehaviour
{
    private static List<RailJunction> connectionsCache = new List<RailJunction>();
    /// <summary>
    /// Segments leaving this junction by an exit whose direction flag is enabled; every segment
    /// added here has this junction as originJunction. The neighbour at the far end keeps a
    /// matching reverse segment in which wayToGo and endRail are swapped.
    /// </summary>
    public List<pathSegment> connections = new List<pathSegment>();
    public List<pathSegment> connectionsBlocked = new List<pathSegment>();  // When blocked, it's added to this list
    public bool enabledDirection_FE = true; // Is directed to first end?
    public bool enabledDirection_FE_1 = true; // Is directed to first first end?
    public bool enabledDirection_FE_2 = true; // And second?
    public bool enabledDirection_SE = true; // Second end?
    public bool enabledDirection_SE_1 = true;
    public bool enabledDirection_SE_2 = true; // END
    /// <summary>
    /// Per-exit chain flags, read through getChain and specCounterCheck. fixChainsAfterIntersect
    /// only ever sets them to true, and only when a neighbour beyond another exit is already
    /// chained.
    /// </summary>
    public bool chain_FE;
    public bool chain_FE_1;
    public bool chain_FE_2;
    public bool chain_SE;
    public bool chain_SE_1;
    public bool chain_SE_2;
    /// <summary>
    /// Representative of the network this junction belongs to. A junction that is its own
    /// representative holds the network's networkList, ConnectedStations and ConnectedCities. The
    /// field stays null until connectJunctions or intersectsJunctions assigns it.
    /// </summary>
    public RailJunction linkedJunction;
    /// <summary>
    /// Rail that carries this junction. Its FirstEnd and SecondEnd are two of the six exits that
    /// segments are matched against.
    /// </summary>
    public railScript_Tycoon thisRail;
    public bool isStation;
    /// <summary>
    /// Extra exit rails. Wherever a side is chosen, as in lockPartNew and tryfindReplacement, the
    /// two FE_ rails are grouped with thisRail.FirstEnd and the two SE_ rails with
    /// thisRail.SecondEnd.
    /// </summary>
    public railScript_Tycoon FE_vyhybka1;
    public railScript_Tycoon FE_vyhybka2;
    public railScript_Tycoon SE_vyhybka1;
    public railScript_Tycoon SE_vyhybka2;
    /// <summary>
    /// These three lists are meaningful only on the representative. updateNeuron and passNetwork
    /// set the other members' copies to null, so any code that reads them has to go through
    /// linkedJunction.
    /// </summary>
    public List<TrainStation> ConnectedStations = new List<TrainStation>();
    public List<CityScript> ConnectedCities = new List<CityScript>();
    public List<RailJunction> networkList = new List<RailJunction>();
    /// <summary>
    /// Visit stamp for the breadth-first walks. Each walk increments it, so every junction whose
    /// debugcalcSeedFirst holds an older value counts as unvisited without a reset pass. Starting
    /// at int.MinValue leaves the whole int range for increments before a value repeats.
    /// </summary>
    public static int calcSeed = int.MinValue;
    /// <summary>
    /// Static scratch lists shared by every junction. toEvaluate holds the current level of a walk,
    /// toEvaluateNext the next level, evaluated the finished levels and cachedNetwork the result,
    /// while the ReCalc lists collect stations and cities. Callers copy the results out and clear
    /// these lists before the next walk starts.
    /// </summary>
    private static List<TrainStation> ConnectedStationsReCalc = new List<TrainStation>();
    private static List<CityScript> ConnectedCitiesReCalc = new List<CityScript>();
    private static List<RailJunction> toEvaluate = new List<RailJunction>();
    private static List<RailJunction> toEvaluateNext = new List<RailJunction>();
    private static List<RailJunction> evaluated = new List<RailJunction>();
    private static List<RailJunction> cachedNetwork = new List<RailJunction>();
    private static List<KeyValuePair<RailJunction, RailJunction>> cachedPairs = new List<KeyValuePair<RailJunction, RailJunction>>();
    private static List<TrainScript> trains = new List<TrainScript>();
    /// <summary>
    /// Trains already moved during one walk, so a train seen on several rails is handled once. The
    /// list is cleared at the start of recalcTrainsOnSegment and FixTrainAfterRemove.
    /// </summary>
    private List<TrainScript> locTrains = new List<TrainScript>();
    /// <summary>
    /// Made by createSwitches. It is asked to update its semafor segments after links change, and
    /// removeJunction destroys it together with the junction.
    /// </summary>
    public railSwitch attachedSwitch;
    /// <summary>
    /// Visit mark: a walk treats this junction as visited when this value equals the current
    /// calcSeed.
    /// </summary>
    public int debugcalcSeedFirst;
    public int debugcalcSeedSecond;
    public pathSegment calcSegmentPrimary;
    public pathSegment calcSegmentSecondary;
    /// <summary>
    /// Holds a route length, the junction where the route ends and the list of paths that reach it.
    /// The constructor keeps the passed list reference and replaces the empty list from the
    /// initializer.
    /// </summary>
    public class pathCluster
    {
        public float pathLength;    // Length to the junction or an union
        public RailJunction lastJunction;   // Last junction - could be an union of paths
        public List<path> pathway = new List<path>(); // List of one-or-multiple path lists and their lenghts

        public pathCluster(float dist, List<path> pathwayL, RailJunction lastJunctionL)
        {
            pathLength = dist;
            lastJunction = lastJunctionL;
            pathway = pathwayL;
        }
    }
    /// <summary>
    /// One route to toJunction with its length. The constructor keeps the passed junction list
    /// itself, not a copy.
    /// </summary>
    public class path
    {
        public float pathLength;    // Length to the junction end point
        public List<RailJunction> pathList;
        public RailJunction toJunction;
        public path(float dist, List<RailJunction> connections, RailJunction railToGo)
        {
            pathLength = dist;
            toJunction = railToGo;
            pathList = connections;
        }
    }
    /// <summary>
    /// Directed link from originJunction to connectedJunction. wayToGo is the exit rail next to the
    /// origin and endRail the rail next to the far junction, so the reverse segment kept by the far
    /// junction has these two swapped. length is the rail distance between the junctions.
    /// </summary>
    public class pathSegment
    {
        public float length;    // Length of path
        public RailJunction connectedJunction;    // Which junction does it leads to?
        public RailJunction originJunction;
        public railScript_Tycoon wayToGo;   // Which way should I go - FE, SE, restFE or restSE?
        public railScript_Tycoon endRail;   // The Junction may contains multiple ways... this one connect two junctions
        /// <summary>
        /// Count moved between segments by switchValues, afterIntersectionTrainsUpdate,
        /// removeJunction and FixTrainAfterRemove. It starts at zero unless the six-argument
        /// constructor sets it.
        /// </summary>
        public int incomingTrains;

        public pathSegment(float dist, RailJunction connection, railScript_Tycoon railToGo, railScript_Tycoon railToEnd, RailJunction origin)
        {
            length = dist;
            connectedJunction = connection;
            wayToGo = railToGo;
            endRail = railToEnd;
            originJunction = origin;
        }

        public pathSegment(float dist, RailJunction connection, railScript_Tycoon railToGo, railScript_Tycoon railToEnd, RailJunction origin, int incomings)
        {
            length = dist;
            connectedJunction = connection;
            wayToGo = railToGo;
            endRail = railToEnd;
            originJunction = origin;
            incomingTrains = incomings;
        }
    }

    /// <summary>
    /// Returns the chain flag of the exit the segment leaves by, trying the six exits in order. A
    /// segment on none of them counts as chained and returns true, whereas specCounterCheck returns
    /// false for an unknown rail.
    /// </summary>
    public bool getChain(pathSegment segment)
    {
        if (segment.wayToGo == thisRail.FirstEnd)
        {
            return chain_FE;
        }
        else if (segment.wayToGo == FE_vyhybka1)
        {
            return chain_FE_1;
        }
        else if (segment.wayToGo == FE_vyhybka2)
        {
            return chain_FE_2;
        }
        else if (segment.wayToGo == thisRail.SecondEnd)
        {
            return chain_SE;
        }
        else if (segment.wayToGo == SE_vyhybka1)
        {
            return chain_SE_1;
        }
        else if (segment.wayToGo == SE_vyhybka2)
        {
            return chain_SE_2;
        }
        return true;
    }

    /// <summary>
    /// Rebuilds the direction flags from the blocked list after a load: the exit of each blocked
    /// segment is switched off. Flags are only cleared here, so an exit with no blocked segment
    /// keeps whatever value it already had.
    /// </summary>
    public void checkBlocksAfterLoad()
    {
        for (int i = 0; i < connectionsBlocked.Count; i++)
        {
            if (connectionsBlocked[i].wayToGo == FE_vyhybka1)
            {
                enabledDirection_FE_1 = false;
            }
            else if (connectionsBlocked[i].wayToGo == FE_vyhybka2)
            {
                enabledDirection_FE_2 = false;
            }
            else if (connectionsBlocked[i].wayToGo == SE_vyhybka1)
            {
                enabledDirection_SE_1 = false;
            }
            else if (connectionsBlocked[i].wayToGo == SE_vyhybka2)
            {
                enabledDirection_SE_2 = false;
            }
            else if (connectionsBlocked[i].wayToGo == thisRail.FirstEnd)
            {
                enabledDirection_FE = false;
            }
            else if (connectionsBlocked[i].wayToGo == thisRail.SecondEnd)
            {
                enabledDirection_SE = false;
            }
        }
    }
    /// <summary>
    /// Acts only on a representative. It adds the StopStation of every station member that
    /// ConnectedStations lacks; a city is added only together with a newly added station, so a city
    /// that is absent while its station is present stays absent.
    /// </summary>
    public void fixMissingStationAAfterLoad()
    {
        if (linkedJunction != this) return;
        for (int i = 0; i < networkList.Count; i++)
        {
            if (networkList[i].isStation)
            {
                if (!ConnectedStations.Contains(networkList[i].thisRail.StopStation))
                {
                    ConnectedStations.Add(networkList[i].thisRail.StopStation);
                    if (!ConnectedCities.Contains(networkList[i].thisRail.StopStation.city))
                    {
                        ConnectedCities.Add(networkList[i].thisRail.StopStation.city);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Records the station and city of the newest networkList entry, so it has to follow each Add
    /// to that list. On an empty list the index would be -1 and the read would fail. Example: after
    /// networkList.Add(x), where x is a station junction whose StopStation is absent, that station
    /// is appended and then its city, if the city is new.
    /// </summary>
    public void fixLast()
    {
        int i = networkList.Count - 1;
        if (networkList[i].isStation)
        {
            if (!ConnectedStations.Contains(networkList[i].thisRail.StopStation))
            {
                ConnectedStations.Add(networkList[i].thisRail.StopStation);
                if (!ConnectedCities.Contains(networkList[i].thisRail.StopStation.city))
                {
                    ConnectedCities.Add(networkList[i].thisRail.StopStation.city);
                }
            }
        }
    }
    /// <summary>
    /// Removes the station at index from the lists; its city stays when another member's station is
    /// in the same city. The loop reads StopStation.city only on station members.
    /// </summary>
    public void removeAt(int index)
    {
        // Reads the entry by index, so it must run before the entry leaves networkList.
        // removeJunction calls it first and removes the entry afterwards.
        if (networkList[index].isStation)
        {
            if (ConnectedStations.Contains(networkList[index].thisRail.StopStation))
            {
                ConnectedStations.Remove(networkList[index].thisRail.StopStation);
                bool remove = false;
                for (int i = 0; i < networkList.Count; i++)
                {
                    if (i != index && networkList[i].isStation)
                    {
                        if (networkList[i].thisRail.StopStation.city == networkList[index].thisRail.StopStation.city)
                        {
                            remove = true;
                            break;
                        }
                    }
                }
                if (!remove) ConnectedCities.Remove(networkList[index].thisRail.StopStation.city);
            }
        }
    }
    /// <summary>
    /// Passes the new reverse segment to a train standing on fromRail. A train whose dirRail is dir
    /// gets replaceAfter. Otherwise, a train whose onThisRail is this junction's rail gets
    /// replaceAfterOther, but only when that rail has no StopStation. refSeg2 is null when
    /// intersectsJunctions found no open segment on its exit.
    /// </summary>
    void warnTrains(railScript_Tycoon dir, railScript_Tycoon fromRail, pathSegment refSeg2)
    {
        if (fromRail.hasTrain)
        {
            if (fromRail.hasTrain.dirRail == dir)
            {
                fromRail.hasTrain.replaceAfter(refSeg2);
            }
            else if (fromRail.hasTrain.onThisRail == thisRail && !thisRail.StopStation)
            {
                fromRail.hasTrain.replaceAfterOther(refSeg2);
            }
        }
    }
    /// <summary>
    /// Takes every ordered pair of different segments. If the far junction of the second segment is
    /// chained on the rail where that segment ends, the exit of the first segment here is set
    /// chained. Example with segments A, B and C where only B's far end is chained: A and C become
    /// chained, and B changes only if A's or C's far end is chained.
    /// </summary>
    public void chainsCheckAfterIntersect()
    {
        bool fixes = false;
        foreach (var con in connections)
        {
            foreach (var con2 in connections)
            {
                if (con2 != con && con2.connectedJunction.specCounterCheck(con2.endRail))
                {
                    // fixChainsAfterIntersect stands on the left of ||, so it runs on every match
                    // even after fixes is already true.
                    fixes = fixChainsAfterIntersect(con.wayToGo) || fixes;
                }
            }
        }
        // changeIsActive is static. While one junction's save update is pending, flags set by any
        // other junction in that frame start no coroutine of their own.
        if (fixes && changeIsActive)
        {
            changeIsActive = false;
            StartCoroutine(waitFrame());
        }
    }

    /// <summary>
    /// Waits until the end of the frame, calls updateSaveData and then reopens the static gate.
    /// Several chain flags set in one frame therefore lead to a single save update on the junction
    /// that started the coroutine.
    /// </summary>
    IEnumerator waitFrame()
    {
        yield return new WaitForEndOfFrame();
        attachedSwitch.updateSaveData();
        changeIsActive = true;
    }

    /// <summary>
    /// Chain flag for a given exit rail, or false for a rail that is none of the six exits.
    /// chainsCheckAfterIntersect calls it on the far junction with the endRail of the segment.
    /// </summary>
    public bool specCounterCheck(railScript_Tycoon way)
    {
        if (way == thisRail.FirstEnd)
        {
            return chain_FE;
        }
        else if (way == thisRail.SecondEnd)
        {
            return chain_SE;
        }
        else if (way == FE_vyhybka1)
        {
            return chain_FE_1;
        }
        else if (way == FE_vyhybka2)
        {
            return chain_FE_2;
        }
        else if (way == SE_vyhybka1)
        {
            return chain_SE_1;
        }
        else if (way == SE_vyhybka2)
        {
            return chain_SE_2;
        }
        return false;
    }

    /// <summary>
    /// Sets the chain flag of the matching exit and returns true. When way is none of the six
    /// exits, nothing changes and the method returns false.
    /// </summary>
    bool fixChainsAfterIntersect(railScript_Tycoon way)
    {
        if (way == thisRail.FirstEnd)
        {
            chain_FE = true;
            return true;
        }
        else if (way == thisRail.SecondEnd)
        {
            chain_SE = true;
            return true;
        }
        else if (way == FE_vyhybka1)
        {
            chain_FE_1 = true;
            return true;
        }
        else if (way == FE_vyhybka2)
        {
            chain_FE_2 = true;
            return true;
        }
        else if (way == SE_vyhybka1)
        {
            chain_SE_1 = true;
            return true;
        }
        else if (way == SE_vyhybka2)
        {
            chain_SE_2 = true;
            return true;
        }
        return false;
    }
    // First porcess how the junctions intersect - connect them
    public void intersectsJunctions(RailJunction other, railScript_Tycoon dir, railScript_Tycoon dirOther)
    {
        /* TREAT JUNCTION ALREADY CONNECTED TO THIS WITHOUT BEING AFFECTED BY THE CHANGES BEING MADE */
        pathSegment refSeg2 = null;
        // tagnew stays true while no existing segment, open or blocked, leaves this junction by
        // dir. In that case a fresh pair of segments is created further down.
        bool tagnew = true;
        // A reverse segment on other goes to its open or blocked list by the state of dirOther.
        List<pathSegment> otherSide = other.checkIfEnabledWay(dirOther) ? other.connections : other.connectionsBlocked;
        // An existing open segment on dir is aimed at other with the new length, and its reverse
        // is added on other's side. Only this branch sets refSeg2, which is later passed to
        // warnTrains.
        for (int i = 0; i < connections.Count; i++)
        {
            if (connections[i].wayToGo == dir)
            {
                connections[i].connectedJunction = other;
                connections[i].endRail = dirOther;
                float distanceToG = railScript_Tycoon.getDistance(thisRail, dir, other.thisRail);
                connections[i].length = distanceToG;
                refSeg2 = new pathSegment(distanceToG, this, dirOther, dir, other);
                otherSide.Add(refSeg2);
                tagnew = false;
                break;
            }
        }
        // A blocked segment on dir is redirected in the same way.
        if (tagnew)
        {
            for (int i = 0; i < connectionsBlocked.Count; i++)
            {
                if (connectionsBlocked[i].wayToGo == dir)
                {
                    connectionsBlocked[i].connectedJunction = other;
                    connectionsBlocked[i].endRail = dirOther;
                    float distanceToG = railScript_Tycoon.getDistance(thisRail, dir, other.thisRail);
                    connectionsBlocked[i].length = distanceToG;
                    pathSegment blockedSeg = new pathSegment(distanceToG, this, dirOther, dir, other);
                    otherSide.Add(blockedSeg);
                    tagnew = false;
                    break;
                }
            }
        }
        // If other has no network yet, it joins this one. This junction first becomes its own
        // representative if it had none. Both junctions are then appended to the representative's
        // networkList, each Add followed by fixLast so that its station is recorded.
        // fixMissingStationAAfterLoad does nothing unless this junction is the representative.
        if (other.linkedJunction == null)
        {
            if (linkedJunction == null)
            {
                linkedJunction = this;
            }
            other.linkedJunction = linkedJunction;
            fixMissingStationAAfterLoad();
            // Members other than the representative can hold a null networkList, so the list is
            // created before use.
            if (linkedJunction.networkList == null)
            {
                linkedJunction.networkList = new List<RailJunction>();
            }
            linkedJunction.networkList.Add(other);
            linkedJunction.fixLast();
            if (!linkedJunction.networkList.Contains(this))
            {
                linkedJunction.networkList.Add(this);
                linkedJunction.fixLast();
            }

        }
        // No existing segment on dir: getBlockedWay returns true for an enabled exit. An enabled
        // dir therefore gets an open segment and a disabled one gets a blocked segment, and the
        // reverse segment goes to the list chosen by other's flag for dirOther.
        if (tagnew)
        {
            #region unblocked existing, blocked obsolete, new junctions intersect at junction
            float distanceToS = railScript_Tycoon.getDistance(thisRail, dir, other.thisRail);
            if (getBlockedWay(dir))
            {
                connections.Add(new pathSegment(distanceToS, other, dir, dirOther, this));
            }
            else
            {
                connectionsBlocked.Add(new pathSegment(distanceToS, other, dir, dirOther, this));
            }
            otherSide.Add(new pathSegment(distanceToS, this, dirOther, dir, other));
            #endregion
        }
        // other.attachedSwitch is used without a null check, so other must already have a switch.
        if (attachedSwitch)
        {
            attachedSwitch.upsateAllSemaforsSegments();
        }
        other.attachedSwitch.upsateAllSemaforsSegments();
        // Runs after both sides are linked, so a train on other's rail receives the reverse
        // segment that was just made.
        warnTrains(dirOther, other.thisRail, refSeg2);
    }

    /// <summary>
    /// Returns true only when blockedWay is one of this junction's six exits and that exit's flag
    /// is enabled. A disabled exit or any other rail gives false, whereas checkIfEnabledWay gives
    /// true for a rail that is not an exit.
    /// </summary>
    public bool getBlockedWay(railScript_Tycoon blockedWay)
    {
        if (((blockedWay == thisRail.FirstEnd) && enabledDirection_FE) || ((blockedWay == FE_vyhybka1) && enabledDirection_FE_1) || ((blockedWay == FE_vyhybka2) && enabledDirection_FE_2))
        {
            return true;
        }
        if (((blockedWay == thisRail.SecondEnd) && enabledDirection_SE) || ((blockedWay == SE_vyhybka1) && enabledDirection_SE_1) || ((blockedWay == SE_vyhybka2) && enabledDirection_SE_2))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Walks newPart's rails from its wayToGo, away from the origin junction, and moves every train
    /// found with ReplaceFirstSegment(countraPart, this, newPart). Each step goes to the end of the
    /// rail that is not the previous rail. The break test looks at the previous rail, so the far
    /// junction's own rail is visited as well: for origin J0, rails r1 and r2, far rail J1 and
    /// endRail r2, the visits are r1, r2, J1. The loop has no other exit, so endRail must lie on
    /// this walk.
    /// </summary>
    public void recalcTrainsOnSegment(pathSegment newPart, pathSegment countraPart)
    {
        #region
        railScript_Tycoon ordigin = newPart.originJunction.thisRail;
        railScript_Tycoon drawnRail = newPart.wayToGo;
        locTrains.Clear();
        while (true)
        {
            if ((drawnRail.hasTrain != null) && !locTrains.Contains(drawnRail.hasTrain))
            {

                locTrains.Add(drawnRail.hasTrain);
                drawnRail.hasTrain.ReplaceFirstSegment(countraPart, this, newPart);
            }
            // On a station rail, trains from the station's pendingTrains are moved as well, even
            // though they stand elsewhere. Each must be moving (trainSpeed above zero), must have
            // last passed this rail's junction and must target this station.
            if (drawnRail.stationRail)
            {
                foreach (TrainScript trnScript in drawnRail.StopStation.pendingTrains)
                {
                    if (trnScript != null && trnScript.trainSpeed > 0 && trnScript.lastPassedJunction == drawnRail.junction && !locTrains.Contains(drawnRail.hasTrain) && trnScript.targetStation == drawnRail.StopStation)
                    {
                        locTrains.Add(trnScript);
                        trnScript.ReplaceFirstSegment(countraPart, this, newPart);
                    }
                }
            }
            if (ordigin == newPart.endRail)
            {
                break;
            }
            // Move to new one
            if (drawnRail.FirstEnd == ordigin)
            {
                ordigin = drawnRail;
                drawnRail = drawnRail.SecondEnd;
            }
            else
            {
                ordigin = drawnRail;
                drawnRail = drawnRail.FirstEnd;
            }
        }
        #endregion
    }
    /// <summary>
    /// Swaps incomingTrains between the first open segment of junctionOne and the first of
    /// junctionTwo that point at this junction. Nothing happens if either has no such segment.
    /// Example: counts 2 and 0 become 0 and 2.
    /// </summary>
    void switchValues(RailJunction junctionOne, RailJunction junctionTwo)
    {
        for (int i = 0; i < junctionOne.connections.Count; i++)
        {
            if (junctionOne.connections[i].connectedJunction == this)
            {
                for (int j = 0; j < junctionTwo.connections.Count; j++)
                {
                    if (junctionTwo.connections[j].connectedJunction == this)
                    {
                        int incomingT = junctionTwo.connections[j].incomingTrains;
                        junctionTwo.connections[j].incomingTrains = junctionOne.connections[i].incomingTrains;
                        junctionOne.connections[i].incomingTrains = incomingT;
                        return;
                    }
                }
            }
        }
    }
    /// <summary>
    /// After the swap, each segment here takes the incomingTrains of the junctionOne or junctionTwo
    /// segment whose wayToGo equals its endRail, and that source is set to zero. If both junctions
    /// have such a segment, junctionTwo's value is written last and wins, and both sources end at
    /// zero.
    /// </summary>
    public void afterIntersectionTrainsUpdate(RailJunction junctionOne, RailJunction junctionTwo)
    {
        switchValues(junctionOne, junctionTwo);
        // Same for single junction
        for (int i = 0; i < connections.Count; i++)
        {
            for (int j = 0; j < junctionOne.connections.Count; j++)
            {
                if (junctionOne.connections[j].wayToGo == connections[i].endRail)
                {
                    connections[i].incomingTrains = junctionOne.connections[j].incomingTrains;
                    junctionOne.connections[j].incomingTrains = 0;
                    break;
                }
            }
            for (int j = 0; j < junctionTwo.connections.Count; j++)
            {
                if (junctionTwo.connections[j].wayToGo == connections[i].endRail)
                {
                    connections[i].incomingTrains = junctionTwo.connections[j].incomingTrains;
                    junctionTwo.connections[j].incomingTrains = 0;
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Needs at least two open segments. Trains on the first segment are moved with the second as
    /// counterpart, and then the other way round.
    /// </summary>
    public void afterIntersectionTrainsUpdate()
    {
        recalcTrainsOnSegment(connections[0], connections[1]);
        recalcTrainsOnSegment(connections[1], connections[0]);
    }
    /// <summary>
    /// A rail that is none of the six exits counts as enabled. The method is private but is also
    /// called on other junctions, which C# allows within the same class.
    /// </summary>
    private bool checkIfEnabledWay(railScript_Tycoon rstChck)
    {
        if (thisRail.FirstEnd == rstChck) return enabledDirection_FE;
        if (thisRail.SecondEnd == rstChck) return enabledDirection_SE;
        if (FE_vyhybka1 == rstChck) return enabledDirection_FE_1;
        if (FE_vyhybka2 == rstChck) return enabledDirection_FE_2;
        if (SE_vyhybka1 == rstChck) return enabledDirection_SE_1;
        if (SE_vyhybka2 == rstChck) return enabledDirection_SE_2;
        return true;
    }

    // Then process distance before connected junctions (also needed for paths)
    public void connectJunctions(RailJunction other, railScript_Tycoon dir, railScript_Tycoon dirOther, float dist)
    {
        #region CREATE/SET CONNECTIONS
        #region for this
        // This junction's side is updated first. An existing segment on dir, open or blocked, is
        // aimed at other only when it points somewhere else; otherwise a new segment goes to the
        // list chosen by dir's flag. The loops do not break, so every segment on dir is updated.
        bool isNew = true;
        for (int i = 0; i < connections.Count; i++)
        {
            if (connections[i].wayToGo == dir)
            {
                isNew = false;
                if (connections[i].connectedJunction != other)
                {
                    connections[i].connectedJunction = other;
                    connections[i].endRail = dirOther;
                    connections[i].length = dist;
                }
            }
        }
        if (isNew)
        {
            for (int i = 0; i < connectionsBlocked.Count; i++)
            {
                if (connectionsBlocked[i].wayToGo == dir)
                {
                    isNew = false;
                    if (connectionsBlocked[i].connectedJunction != other)
                    {
                        connectionsBlocked[i].connectedJunction = other;
                        connectionsBlocked[i].endRail = dirOther;
                        connectionsBlocked[i].length = dist;
                    }
                }
            }
            if (isNew)
            {
                if (checkIfEnabledWay(dir))
                {
                    connections.Add(new pathSegment(dist, other, dir, dirOther, this));
                }
                else
                {
                    connectionsBlocked.Add(new pathSegment(dist, other, dir, dirOther, this));
                }
            }
        }
        #endregion
        #region for other
        // On other's side, an existing segment on dirOther is kept as it is, whatever junction or
        // length it holds. Only a missing segment is created, in the list chosen by other's flag
        // for dirOther.
        isNew = true;
        for (int i = 0; i < other.connections.Count; i++)
        {
            // Both of other's lists are searched, so a segment already on dirOther on that side is
            // not added again.
            if (other.connections[i].wayToGo == dirOther)
            {
                isNew = false;
            }
        }
        for (int i = 0; i < other.connectionsBlocked.Count; i++)
        {
            if (other.connectionsBlocked[i].wayToGo == dirOther)
            {
                isNew = false;
            }
        }
        if (isNew)
        {
            if (other.checkIfEnabledWay(dirOther))
            {
                other.connections.Add(new pathSegment(dist, this, dirOther, dir, other));
            }
            else
            {
                other.connectionsBlocked.Add(new pathSegment(dist, this, dirOther, dir, other));
            }
        }
        #endregion
        #endregion
        // Merging networks: when neither junction is linked, this junction becomes the
        // representative of both; when only one is linked, the other adopts that representative.
        // Neither of these two cases changes networkList.
        if (linkedJunction == null)
        {
            if (other.linkedJunction == null)
            {
                linkedJunction = this;
                other.linkedJunction = linkedJunction;
            }
            else
            {
                linkedJunction = other.linkedJunction;
            }
        }
        else if (other.linkedJunction == null)
        {
            other.linkedJunction = linkedJunction;
        }
        else if (linkedJunction != other.linkedJunction)
        {
            // Two different networks: the stations, cities and members held by other's
            // representative are merged into this representative without duplicates. A null list
            // on this side is replaced by a copy of the other list.
            if (linkedJunction.ConnectedStations == null)
            {
                linkedJunction.ConnectedStations = new List<TrainStation>();
                if (other.linkedJunction.ConnectedStations != null)
                {
                    linkedJunction.ConnectedStations.AddRange(other.linkedJunction.ConnectedStations);
                }
            }
            else if (other.linkedJunction.ConnectedStations != null)
            {
                for (int i = 0; i < other.linkedJunction.ConnectedStations.Count; i++)
                {
                    if (!linkedJunction.ConnectedStations.Contains(other.linkedJunction.ConnectedStations[i]))
                    {
                        linkedJunction.ConnectedStations.Add(other.linkedJunction.ConnectedStations[i]);
                    }
                }
            }
            if (linkedJunction.ConnectedCities == null)
            {
                linkedJunction.ConnectedCities = new List<CityScript>();
                if (other.linkedJunction.ConnectedCities != null)
                {
                    linkedJunction.ConnectedCities.AddRange(other.linkedJunction.ConnectedCities);
                }
            }
            else if (other.linkedJunction.ConnectedCities != null)
            {
                for (int i = 0; i < other.linkedJunction.ConnectedCities.Count; i++)
                {
                    if (!linkedJunction.ConnectedCities.Contains(other.linkedJunction.ConnectedCities[i]))
                    {
                        linkedJunction.ConnectedCities.Add(other.linkedJunction.ConnectedCities[i]);
                    }
                }
            }
            if (linkedJunction.networkList == null)
            {
                linkedJunction.networkList = new List<RailJunction>();
                if (other.linkedJunction.networkList != null)
                {
                    linkedJunction.networkList.AddRange(other.linkedJunction.networkList);
                }
            }
            else if (other.linkedJunction.networkList != null)
            {
                for (int i = 0; i < other.linkedJunction.networkList.Count; i++)
                {
                    if (!linkedJunction.networkList.Contains(other.linkedJunction.networkList[i]))
                    {
                        linkedJunction.networkList.Add(other.linkedJunction.networkList[i]);
                        // fixLast records the station of the member just appended, which may be
                        // absent from the copied station list.
                        linkedJunction.fixLast();
                    }
                }
            }
            // Runs after the copies because it nulls the lists of every listed member except this
            // representative, including other's former representative when that junction is listed
            // as a member.
            linkedJunction.updateNeuron();
        }
        if (attachedSwitch)
        {
            attachedSwitch.upsateAllSemaforsSegments();
        }
        if (other.attachedSwitch)
        {
            other.attachedSwitch.upsateAllSemaforsSegments();
        }
    }

    /// <summary>
    /// Works from this junction's linkedJunction. Every listed member other than the representative
    /// is pointed at the representative, and its networkList, ConnectedStations and ConnectedCities
    /// are set to null.
    /// </summary>
    public void updateNeuron()
    {
        for (int i = 0; i < linkedJunction.networkList.Count; i++)
        {
            if (linkedJunction.networkList[i] != linkedJunction)
            {
                linkedJunction.networkList[i].networkList = null;
                linkedJunction.networkList[i].ConnectedStations = null;
                linkedJunction.networkList[i].ConnectedCities = null;
                linkedJunction.networkList[i].linkedJunction = linkedJunction;
            }
        }
    }

    public void removeJunction(railScript_Tycoon removedRail)
    {
        #region remove connections
        // Junction still has that connection so add the blocked one to do all
        // at the same loop
        connections.AddRange(connectionsBlocked);
        // Only the first segment leaving by removedRail is handled. Its far junction loses the
        // first open segment and the first blocked segment whose endRail is removedRail, which is
        // the reverse of the removed link.
        for (int i = 0; i < connections.Count; i++)
        {
            if (connections[i].wayToGo == removedRail)
            {
                // Remove from other junctions
                for(int j = 0; j < connections[i].connectedJunction.connections.Count; j++)
                {
                    // The far junction's segment back toward here ends on removedRail; its open
                    // and blocked lists are both searched.
                    if(connections[i].connectedJunction.connections[j].endRail == removedRail)
                    {
                        connections[i].connectedJunction.connections.RemoveAt(j);
                        break;
                    }
                }
                for(int j = 0; j < connections[i].connectedJunction.connectionsBlocked.Count; j++)
                {
                    if(connections[i].connectedJunction.connectionsBlocked[j].endRail == removedRail)
                    {
                        connections[i].connectedJunction.connectionsBlocked.RemoveAt(j);
                        break;
                    }
                }
                connections.RemoveAt(i);
                break;
            }
        }
        // After removal, there might be only two connections left = recalc
        // Two connections left = destroy and recalc, connect at only two junctions
        if (connections.Count == 2)
        {
            // Trains are here, have to fix them 
            attachedSwitch.connectTrainsToChainAfterDestroy(removedRail);
            // Calc indexes for path.. path recalc calc is applied since
            // there are only 2 connections left and is not more specific path
            int indexI = -1;
            int indexJ = -1;
            // Each neighbour's open segment that points here is aimed at the other neighbour, with
            // the two lengths added and the other side's incomingTrains copied. Example: with A
            // three units away and B five, A's segment becomes A to B with length 3 + 5 = 8, and
            // B's becomes B to A with 8. indexI and indexJ keep the last such index and stay -1
            // when the neighbour's link exists only in its blocked list, which FixTrainAfterRemove
            // then searches instead.
            for (int i = 0; i < connections[0].connectedJunction.connections.Count; i++)
            {
                if (connections[0].connectedJunction.connections[i].connectedJunction == this)
                {
                    connections[0].connectedJunction.connections[i].endRail = connections[1].endRail;
                    connections[0].connectedJunction.connections[i].connectedJunction = connections[1].connectedJunction;
                    connections[0].connectedJunction.connections[i].length += connections[1].length;
                    connections[0].connectedJunction.connections[i].incomingTrains = connections[1].incomingTrains;
                    indexI = i;
                }
            }
            for (int i = 0; i < connections[1].connectedJunction.connections.Count; i++)
            {
                if (connections[1].connectedJunction.connections[i].connectedJunction == this)
                {
                    connections[1].connectedJunction.connections[i].endRail = connections[0].endRail;
                    connections[1].connectedJunction.connections[i].connectedJunction = connections[0].connectedJunction;
                    connections[1].connectedJunction.connections[i].length += connections[0].length;
                    connections[1].connectedJunction.connections[i].incomingTrains = connections[0].incomingTrains;
                    indexJ = i;
                }
            }
            FixTrainAfterRemove(indexI, indexJ);
        }
        // If there is only one connection, there is an error .. destroy it
        else if (connections.Count == 1)
        {
            // With one segment left, only the neighbour's first open segment that points here is
            // removed; its blocked list is not searched.
            for (int i = 0; i < connections[0].connectedJunction.connections.Count; i++)
            {
                if (connections[0].connectedJunction.connections[i].connectedJunction == this)
                {
                    connections[0].connectedJunction.connections.RemoveAt(i);
                    break;
                }
            }
        }
        #endregion
        // The network entry is removed only after removeAt has dropped its station and city,
        // because removeAt reads the entry by index.
        if (linkedJunction)
        {
            if (linkedJunction.networkList != null)
            {
                int index = linkedJunction.networkList.IndexOf(this);
                if (index >= 0 && index < linkedJunction.networkList.Count)
                {
                    linkedJunction.removeAt(index);
                    linkedJunction.networkList.RemoveAt(index);
                }
            }
        }
        // The switch leaves the static list and is detached before surroundCheck runs. Unity's
        // Destroy takes effect after the current update, so both the switch's GameObject and this
        // component disappear at that point.
        thisRail.isJunction = false;
        if (attachedSwitch)
        {
            railSwitch.allSwitches.Remove(attachedSwitch);
            railSwitch s = attachedSwitch;
            attachedSwitch = null;
            s.surroundCheck();
            Destroy(s.gameObject);
        }

        Destroy(this);
    }
    /// <summary>
    /// Follows the rail chain from nextRail, always stepping to the end that is not the previous
    /// rail, until it meets a junction rail. It returns that junction and puts the rail just before
    /// it in lastRailOut. The distance adds 1 for each straight rail and 1.5 for each diagonal rail
    /// stepped onto, so nextRail itself is not counted but the junction rail is. For this, a, b, J,
    /// all straight, the result is J, b and 2. A broken chain or a loop back to thisRail gives
    /// null.
    /// </summary>
    RailJunction findEnd(railScript_Tycoon lastRail, railScript_Tycoon nextRail, out float distance, out railScript_Tycoon lastRailOut)
    {
        distance = 0;
        while (nextRail)
        {
            if (nextRail.isJunction)
            {
                lastRailOut = lastRail;
                return nextRail.junction;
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
            // Checked before the distance step, which reads nextRail.
            if (!nextRail) break;
            distance += nextRail.isDiagonal ? 1.5f : 1f;
            // A return to this junction's rail means the chain loops without reaching another
            // junction. Because the isJunction test has not run yet, this case is reported as null
            // rather than as this junction.
            if (nextRail == thisRail)
            {
                lastRailOut = null;
                return null;            // We didn't find actual junction, so it's invalid
            }
        }
        lastRailOut = null;
        return null;     // We didn't find actual junction, so it's invalid
    }

    // This function is called whenever there is a need to find a srictly new junction
    // When second end gets broken.. first ends find it's new way
    public bool tryfindReplacement(RailJunction junC, railScript_Tycoon blockedWay)
    {
        // Only exits on the side of blockedWay are tried: a first end or either FE_vyhybka rail
        // selects the three first-end exits, and anything else the three second-end exits. An
        // enabled exit counts as free when connections holds no segment on it. Each free exit is
        // walked with findEnd, and the first one that reaches junC gets an open segment with the
        // walked distance and last rail, after which the method returns false. A result of true
        // means no exit on that side reached junC.
        if ((blockedWay == thisRail.FirstEnd) || (blockedWay == FE_vyhybka1) || (blockedWay == FE_vyhybka2))
        {
            if (enabledDirection_FE)
            {
                bool find = true;
                for (int i = 0; i < connections.Count; i++)
                {
                    if (connections[i].wayToGo == thisRail.FirstEnd)
                    {
                        find = false;
                        break;
                    }
                }
                if (find)
                {
                    float distance;
                    RailJunction finalJnc = findEnd(thisRail, thisRail.FirstEnd, out distance, out railScript_Tycoon lastRail);
                    if (finalJnc == junC)
                    {
                        connections.Add(new pathSegment(distance, junC, thisRail.FirstEnd, lastRail, this));
                        return false;
                    }
                }
            }
            if (enabledDirection_FE_1)
            {
                bool find = true;
                for (int i = 0; i < connections.Count; i++)
                {
                    if (connections[i].wayToGo == FE_vyhybka1)
                    {
                        find = false;
                        break;
                    }
                }
                if (find)
                {
                    float distance;
                    RailJunction finalJnc = findEnd(thisRail, FE_vyhybka1, out distance, out railScript_Tycoon lastRail);
                    if (finalJnc == junC)
                    {
                        connections.Add(new pathSegment(distance, junC, FE_vyhybka1, lastRail, this));
                        return false;
                    }
                }
            }
            if (enabledDirection_FE_2)
            {
                bool find = true;
                for (int i = 0; i < connections.Count; i++)
                {
                    if (connections[i].wayToGo == FE_vyhybka2)
                    {
                        find = false;
                        break;
                    }
                }
                if (find)
                {
                    float distance;
                    RailJunction finalJnc = findEnd(thisRail, FE_vyhybka2, out distance, out railScript_Tycoon lastRail);
                    if (finalJnc == junC)
                    {
                        connections.Add(new pathSegment(distance, junC, FE_vyhybka2, lastRail, this));
                        return false;
                    }
                }
            }
        }
        else
        {
            if (enabledDirection_SE)
            {
                bool find = true;
                for (int i = 0; i < connections.Count; i++)
                {
                    if (connections[i].wayToGo == thisRail.SecondEnd)
                    {
                        find = false;
                        break;
                    }
                }
                if (find)
                {
                    float distance;
                    RailJunction finalJnc = findEnd(thisRail, thisRail.SecondEnd, out distance, out railScript_Tycoon lastRail);
                    if (finalJnc == junC)
                    {
                        connections.Add(new pathSegment(distance, junC, thisRail.SecondEnd, lastRail, this));
                        return false;
                    }
                }
            }
            if (enabledDirection_SE_1)
            {
                bool find = true;
                for (int i = 0; i < connections.Count; i++)
                {
                    if (connections[i].wayToGo == SE_vyhybka1)
                    {
                        find = false;
                        break;
                    }
                }
                if (find)
                {
                    float distance;
                    RailJunction finalJnc = findEnd(thisRail, SE_vyhybka1, out distance, out railScript_Tycoon lastRail);
                    if (finalJnc == junC)
                    {
                        connections.Add(new pathSegment(distance, junC, SE_vyhybka1, lastRail, this));
                        return false;
                    }
                }
            }
            if (enabledDirection_SE_2)
            {
                bool find = true;
                for (int i = 0; i < connections.Count; i++)
                {
                    if (connections[i].wayToGo == SE_vyhybka2)
                    {
                        find = false;
                        break;
                    }
                }
                if (find)
                {
                    float distance;
                    RailJunction finalJnc = findEnd(thisRail, SE_vyhybka2, out distance, out railScript_Tycoon lastRail);
                    if (finalJnc == junC)
                    {
                        connections.Add(new pathSegment(distance, junC, SE_vyhybka2, lastRail, this));
                        return false;
                    }
                }
            }
        }
        return true;
    }
    /// <summary>
    /// Moves the first open segment on thisWay to the end of the blocked list. The direction flags
    /// are left unchanged, and nothing happens when no open segment uses thisWay.
    /// </summary>
    public void blockWay(railScript_Tycoon thisWay)
    {
        for (int i = 0; i < connections.Count; i++)
        {
            if (connections[i].wayToGo == thisWay)
            {
                connectionsBlocked.Add(connections[i]);
                connections.RemoveAt(i);
                i--;
                break;
            }
        }
    }
    /// <summary>
    /// Moves the first blocked segment on thisWay back to the end of the open list. The direction
    /// flags are left unchanged.
    /// </summary>
    public void unblockWay(railScript_Tycoon thisWay)
    {
        for (int i = 0; i < connectionsBlocked.Count; i++)
        {
            if (connectionsBlocked[i].wayToGo == thisWay)
            {
                connections.Add(connectionsBlocked[i]);
                connectionsBlocked.RemoveAt(i);
                return;
            }
        }
    }
    /// <summary>
    /// Returns the three exits on the side of torj that contains wtg: the FE_vyhybka rails and
    /// FirstEnd when wtg is one of them, and otherwise the SE_vyhybka rails and SecondEnd, which
    /// also covers a wtg that matches no exit.
    /// </summary>
    void lockPartNew(railScript_Tycoon wtg, RailJunction torj, out railScript_Tycoon lockA, out railScript_Tycoon lockB, out railScript_Tycoon lockC)
    {
        if (torj.FE_vyhybka1 == wtg || torj.FE_vyhybka2 == wtg || torj.thisRail.FirstEnd == wtg)
        {
            lockA = torj.FE_vyhybka1;
            lockB = torj.FE_vyhybka2;
            lockC = torj.thisRail.FirstEnd;
        }
        else
        {
            lockA = torj.SE_vyhybka1;
            lockB = torj.SE_vyhybka2;
            lockC = torj.thisRail.SecondEnd;
        }
    }

    /// <summary>
    /// For a diagonal junction, the switch prefab is chosen from GameManager.instance by
    /// thisRail.usedType, with straightDiagonal and any unlisted type sharing the diagonal prefab;
    /// otherwise the casual prefab is used. The new switch is linked to this junction and
    /// registered in railSwitch.allSwitches. While SaveGame.loading is set, its semafors are
    /// created at once.
    /// </summary>
    public void createSwitches(bool diagonal)
    {
        if (diagonal)
        {
            switch (thisRail.usedType)
            {
                case railScript_Tycoon.diagonalType.CurveRot:
                    attachedSwitch = Instantiate(GameManager.instance.junctionSwitchesCurveRot, transform.position, transform.rotation).GetComponent<railSwitch>();
                    break;
                case railScript_Tycoon.diagonalType.Curve:
                    attachedSwitch = Instantiate(GameManager.instance.junctionSwitchesCurve, transform.position, transform.rotation).GetComponent<railSwitch>();
                    break;
                case railScript_Tycoon.diagonalType.smallCurveIRot:
                    attachedSwitch = Instantiate(GameManager.instance.junctionSwitchesSmallCurveA, transform.position, transform.rotation).GetComponent<railSwitch>();
                    break;
                case railScript_Tycoon.diagonalType.smallCurveI:
                    attachedSwitch = Instantiate(GameManager.instance.junctionSwitchesSmallCurveRotB, transform.position, transform.rotation).GetComponent<railSwitch>();
                    break;
                case railScript_Tycoon.diagonalType.smallCurveRot:
                    attachedSwitch = Instantiate(GameManager.instance.junctionSwitchesSmallCurveRotA, transform.position, transform.rotation).GetComponent<railSwitch>();
                    break;
                case railScript_Tycoon.diagonalType.smallCurve:
                    attachedSwitch = Instantiate(GameManager.instance.junctionSwitchesSmallCurveB, transform.position, transform.rotation).GetComponent<railSwitch>();
                    break;
                case railScript_Tycoon.diagonalType.straightDiagonal:
                default:
                    attachedSwitch = Instantiate(GameManager.instance.junctionSwitchesDiagonal, transform.position, transform.rotation).GetComponent<railSwitch>();
                    break;
            }
        }
        else
        {
            attachedSwitch = Instantiate(GameManager.instance.junctionSwitchesCasual, transform.position, transform.rotation).GetComponent<railSwitch>();
        }
        attachedSwitch.junction = this;
        railSwitch.allSwitches.Add(attachedSwitch);
        if (SaveGame.loading)
        {
            attachedSwitch.createSemafors(true);
        }
    }

    /// <summary>
    /// Detaches this junction from all its neighbours. For each of its blocked segments and then
    /// each open segment, the far junction loses its first open segment and its first blocked
    /// segment whose endRail equals that segment's wayToGo, which is the reverse of the link. The
    /// own lists are then cleared, while linkedJunction and the network lists are left as they are.
    /// </summary>
    public void removeConnectionsFromJunction()
    {
        List<RailJunction> rmJunctions = new List<RailJunction>();
        #region removed from all paths
        for (int i = 0; i < connectionsBlocked.Count; i++)
        {
            for (int j = 0; j < connectionsBlocked[i].connectedJunction.connections.Count; j++)
            {
                if (connectionsBlocked[i].connectedJunction.connections[j].endRail == connectionsBlocked[i].wayToGo)
                {
                    connectionsBlocked[i].connectedJunction.connections.RemoveAt(j);
                    break;
                }
            }
            for (int j = 0; j < connectionsBlocked[i].connectedJunction.connectionsBlocked.Count; j++)
            {
                if (connectionsBlocked[i].connectedJunction.connectionsBlocked[j].endRail == connectionsBlocked[i].wayToGo)
                {
                    connectionsBlocked[i].connectedJunction.connectionsBlocked.RemoveAt(j);
                    break;
                }
            }
        }
        for (int i = 0; i < connections.Count; i++)
        {
            for (int j = 0; j < connections[i].connectedJunction.connections.Count; j++)
            {
                if (connections[i].connectedJunction.connections[j].endRail == connections[i].wayToGo)
                {
                    connections[i].connectedJunction.connections.RemoveAt(j);
                    break;
                }
            }
            for (int j = 0; j < connections[i].connectedJunction.connectionsBlocked.Count; j++)
            {
                if (connections[i].connectedJunction.connectionsBlocked[j].endRail == connections[i].wayToGo)
                {
                    connections[i].connectedJunction.connectionsBlocked.RemoveAt(j);
                    break;
                }
            }
        }
        connections.Clear();
        connectionsBlocked.Clear();
        #endregion

        for (int i = 0; i < rmJunctions.Count; i++)
        {
            sliceJunctionSingle(rmJunctions[i]);
        }
    }
    /// <summary>
    /// Moves trains on the two stretches that removeJunction has just merged. Each half walks from
    /// thisRail through one segment's rails up to its endRail and stops before the far junction's
    /// rail: for rails r1 and r2 toward neighbour N0 with endRail r2, r1 and r2 are visited. A
    /// train whose startSegment leads to the neighbour ahead is counted as incoming on that
    /// neighbour's segment. It then gets the other neighbour's segment as startSegment and that
    /// neighbour as lastPassedJunction. indexA and indexB pick open segments, and -1 means the
    /// blocked list is searched instead.
    /// </summary>
    void FixTrainAfterRemove(int indexA, int indexB)
    {
        railScript_Tycoon origin = thisRail;
        railScript_Tycoon drawn = connections[0].wayToGo;
        // lastDraw stays the first rail of the walk. Blocked segments on the neighbour ahead are
        // matched against it by endRail, and the train standing on it is handled after the walk.
        railScript_Tycoon lastDraw = drawn;
        locTrains.Clear();
        while (origin != connections[0].endRail)
        {
            if (drawn != null)
            {
                if (drawn.hasTrain != null && drawn.hasTrain.startSegment != null)
                {
                    if (drawn.hasTrain.startSegment.connectedJunction == connections[0].connectedJunction)
                    {
                        if (!locTrains.Contains(drawn.hasTrain) && drawn.hasTrain.lastPassedJunction != connections[0].connectedJunction)
                        {
                            locTrains.Add(drawn.hasTrain);
                            if (indexA == -1)
                            {
                                for (int i = 0; i < connections[0].connectedJunction.connectionsBlocked.Count; i++)
                                {
                                    if (connections[0].connectedJunction.connectionsBlocked[i].endRail == lastDraw)
                                    {
                                        connections[0].connectedJunction.connectionsBlocked[i].incomingTrains++;
                                        if (indexB == -1)
                                        {
                                            for (int j = 0; j < connections[1].connectedJunction.connectionsBlocked.Count; j++)
                                            {
                                                if (connections[1].connectedJunction.connectionsBlocked[j].endRail == connections[1].wayToGo)
                                                {
                                                    drawn.hasTrain.startSegment = connections[1].connectedJunction.connectionsBlocked[j];
                                                    drawn.hasTrain.lastPassedJunction = connections[1].connectedJunction;
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            drawn.hasTrain.startSegment = connections[1].connectedJunction.connections[indexB];
                                            drawn.hasTrain.lastPassedJunction = connections[1].connectedJunction;
                                        }
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                connections[0].connectedJunction.connections[indexA].incomingTrains++;
                                if (indexB == -1)
                                {
                                    for (int j = 0; j < connections[1].connectedJunction.connectionsBlocked.Count; j++)
                                    {
                                        if (connections[1].connectedJunction.connectionsBlocked[j].endRail == connections[1].wayToGo)
                                        {
                                            drawn.hasTrain.startSegment = connections[1].connectedJunction.connectionsBlocked[j];
                                            drawn.hasTrain.lastPassedJunction = connections[1].connectedJunction;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    drawn.hasTrain.startSegment = connections[1].connectedJunction.connections[indexB];
                                    drawn.hasTrain.lastPassedJunction = connections[1].connectedJunction;
                                }
                            }
                        }
                    }
                }
                // Move to new one
                if (drawn.FirstEnd == origin)
                {
                    origin = drawn;
                    drawn = drawn.SecondEnd;
                }
                else
                {
                    origin = drawn;
                    drawn = drawn.FirstEnd;
                }
            }
            else
            {
                break;
            }
        }
        // On the first walk, only a train flagged waitToRemove on the first rail gets
        // fixAfterRemove.
        if (lastDraw.hasTrain)
        {
            if (lastDraw.hasTrain.waitToRemove)
            {
                lastDraw.hasTrain.fixAfterRemove();
            }
        }
        // Opzite direction
        origin = thisRail;
        // Mirror walk toward connections[1]. locTrains is not cleared in between, so trains
        // handled in the first half are skipped here.
        drawn = connections[1].wayToGo;
        lastDraw = drawn;
        while (origin != connections[1].endRail)
        {
            if (drawn != null)
            {
                if (drawn.hasTrain != null && drawn.hasTrain.startSegment != null)
                {
                    if (drawn.hasTrain.startSegment.connectedJunction == connections[1].connectedJunction)
                    {
                        if (!locTrains.Contains(drawn.hasTrain))
                        {
                            locTrains.Add(drawn.hasTrain);
                            if (indexB == -1)
                            {
                                for (int i = 0; i < connections[1].connectedJunction.connectionsBlocked.Count; i++)
                                {
                                    // This branch raises incomingTrains on the neighbour's blocked
                                    // segment matched by end rail, as the first half does, and stops.
                                    if (connections[1].connectedJunction.connectionsBlocked[i].endRail != lastDraw) continue;
                                    connections[1].connectedJunction.connectionsBlocked[i].incomingTrains++;
                                    drawn.hasTrain.lastPassedJunction = connections[0].connectedJunction;
                                    if (indexA == -1)
                                    {
                                        for (int j = 0; j < connections[0].connectedJunction.connectionsBlocked.Count; j++)
                                        {
                                            if (connections[0].connectedJunction.connectionsBlocked[j].connectedJunction == this)
                                            {
                                                drawn.hasTrain.startSegment = connections[0].connectedJunction.connectionsBlocked[j];
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        drawn.hasTrain.startSegment = connections[0].connectedJunction.connections[indexA];
                                    }
                                    break;
                                }
                            }
                            else
                            {
                                connections[1].connectedJunction.connections[indexB].incomingTrains++;
                                drawn.hasTrain.lastPassedJunction = connections[0].connectedJunction;
                                if (indexA == -1)
                                {
                                    for (int j = 0; j < connections[0].connectedJunction.connectionsBlocked.Count; j++)
                                    {
                                        if (connections[0].connectedJunction.connectionsBlocked[j].connectedJunction == this)
                                        {
                                            drawn.hasTrain.startSegment = connections[0].connectedJunction.connectionsBlocked[j];
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    drawn.hasTrain.startSegment = connections[0].connectedJunction.connections[indexA];
                                }
                            }
                        }
                    }
                }
                // Move to new one
                if (drawn.FirstEnd == origin)
                {
                    origin = drawn;
                    drawn = drawn.SecondEnd;
                }
                else
                {
                    origin = drawn;
                    drawn = drawn.FirstEnd;
                }
            }
            else
            {
                break;
            }
        }
        if (lastDraw.hasTrain)
        {
            lastDraw.hasTrain.fixAfterRemove();
        }
    }
    /// <summary>
    /// Removes the link between this junction and other that ends on rstWay, then splits the
    /// network where needed. When two removals are counted, a breadth-first search from each side
    /// looks for the nearest station junction, and passNetwork rebuilds a network around each
    /// station found. In every other case, or when either side reaches no station, reformGraphs
    /// rebuilds the network from the current representative.
    /// </summary>
    public void disconnectPaths(RailJunction other, railScript_Tycoon rstWay)
    {
        // Incrementing calcSeed means the searches below start with no junction marked.
        calcSeed++;
        RailJunction junctionOne = null;
        RailJunction junctionTwo = null;
        // Counts only blocked removals: one for each segment on this side whose endRail is rstWay
        // and one for each blocked reverse removed from other. Removals from open lists are not
        // counted.
        int foundPathes = 0;
        for (int i = 0; i < connectionsBlocked.Count; i++)
        {
            if (connectionsBlocked[i].endRail == rstWay)
            {
                connectionsBlocked.RemoveAt(i);
                foundPathes++;
                for (int j = 0; j < other.connections.Count; j++)
                {
                    if (other.connections[j].wayToGo == rstWay)
                    {
                        other.connections.RemoveAt(j);
                        break;
                    }
                }
                for (int j = 0; j < other.connectionsBlocked.Count; j++)
                {
                    if (other.connectionsBlocked[j].wayToGo == rstWay)
                    {
                        other.connectionsBlocked.RemoveAt(j);
                        foundPathes++;
                        break;
                    }
                }
            }
        }
        for (int i = 0; i < connections.Count; i++)
        {
            if (connections[i].endRail == rstWay)
            {
                connections.RemoveAt(i);
                for (int j = 0; j < other.connections.Count; j++)
                {
                    if (other.connections[j].wayToGo == rstWay)
                    {
                        other.connections.RemoveAt(j);
                        break;
                    }
                }
                for (int j = 0; j < other.connectionsBlocked.Count; j++)
                {
                    if (other.connectionsBlocked[j].wayToGo == rstWay)
                    {
                        other.connectionsBlocked.RemoveAt(j);
                        break;
                    }
                }
                break;
            }
        }
        if (foundPathes == 2)
        {
            // A station junction is its own nearest station. Otherwise the search runs level by
            // level over open and blocked segments, skips junctions already stamped with calcSeed
            // and stops at the first station junction it meets.
            if (thisRail.stationRail)
            {
                junctionOne = this;
                toEvaluate.Clear();
            }
            else
            {
                toEvaluate.Add(this);
                debugcalcSeedFirst = calcSeed;
                while (toEvaluate.Count > 0)
                {
                    for (int i = 0; i < toEvaluate.Count; i++)
                    {
                        for (int t = 0; t < toEvaluate[i].connections.Count; t++)
                        {
                            RailJunction newJunction = toEvaluate[i].connections[t].connectedJunction;
                            if (newJunction.thisRail.stationRail)
                            {
                                junctionOne = newJunction;
                                toEvaluate.Clear();
                                break;
                            }
                            else if (calcSeed != newJunction.debugcalcSeedFirst)
                            {
                                toEvaluateNext.Add(newJunction);
                                newJunction.debugcalcSeedFirst = calcSeed;
                            }
                        }
                        // toEvaluate is emptied when a station is found, so this guard skips the
                        // blocked list, and the outer loop ends along with it.
                        if (toEvaluate.Count > i)
                        {
                            for (int t = 0; t < toEvaluate[i].connectionsBlocked.Count; t++)
                            {
                                RailJunction newJunction = toEvaluate[i].connectionsBlocked[t].connectedJunction;
                                if (newJunction.thisRail.stationRail)
                                {
                                    junctionOne = newJunction;
                                    toEvaluate.Clear();
                                    break;
                                }
                                else if (calcSeed != newJunction.debugcalcSeedFirst)
                                {
                                    toEvaluateNext.Add(newJunction);
                                    newJunction.debugcalcSeedFirst = calcSeed;
                                }
                            }
                        }
                    }
                    if (junctionOne == null)
                    {
                        toEvaluate.Clear();
                        toEvaluate.AddRange(toEvaluateNext);
                        toEvaluateNext.Clear();
                    }
                    else
                    {
                        toEvaluate.Clear();
                        toEvaluateNext.Clear();
                        break;
                    }
                }
            }

            // The second search keeps the same calcSeed, so it does not enter junctions stamped by
            // the first search.
            if (other.thisRail.stationRail)
            {
                junctionTwo = other;
                toEvaluate.Clear();
            }
            else
            {
                toEvaluate.Add(other);
                other.debugcalcSeedFirst = calcSeed;
                while (toEvaluate.Count > 0)
                {
                    for (int i = 0; i < toEvaluate.Count; i++)
                    {
                        for (int t = 0; t < toEvaluate[i].connections.Count; t++)
                        {
                            RailJunction newJunction = toEvaluate[i].connections[t].connectedJunction;
                            if (newJunction.thisRail.stationRail)
                            {
                                junctionTwo = newJunction;
                                toEvaluate.Clear();
                                break;
                            }
                            else if (calcSeed != newJunction.debugcalcSeedFirst)
                            {
                                toEvaluateNext.Add(newJunction);
                                newJunction.debugcalcSeedFirst = calcSeed;
                            }
                        }
                        if (toEvaluate.Count > 0)
                        {
                            for (int t = 0; t < toEvaluate[i].connectionsBlocked.Count; t++)
                            {
                                RailJunction newJunction = toEvaluate[i].connectionsBlocked[t].connectedJunction;
                                if (newJunction.thisRail.stationRail)
                                {
                                    junctionTwo = newJunction;
                                    toEvaluate.Clear();
                                    break;
                                }
                                else if (calcSeed != newJunction.debugcalcSeedFirst)
                                {
                                    toEvaluateNext.Add(newJunction);
                                    newJunction.debugcalcSeedFirst = calcSeed;
                                }
                            }
                        }
                    }
                    if (junctionTwo == null)
                    {
                        toEvaluate.Clear();
                        toEvaluate.AddRange(toEvaluateNext);
                        toEvaluateNext.Clear();
                    }
                    else
                    {
                        toEvaluate.Clear();
                        toEvaluateNext.Clear();
                        break;
                    }
                }
            }
        }
        // Without a station found on both sides, reformGraphs rebuilds the split instead.
        if (junctionOne == null || junctionTwo == null)
        {
            reformGraphs();
            return;
        }
        // Each station junction becomes the representative of everything it reaches. Its own
        // station seeds the list, passNetwork relinks all members and nulls their lists, including
        // its own, and the results are copied into new lists before the shared scratch lists are
        // cleared for the next pass.
        ConnectedStationsReCalc.Add(junctionOne.thisRail.StopStation);
        passNetwork(junctionOne);
        junctionOne.networkList = new List<RailJunction>(cachedNetwork.Count);
        junctionOne.networkList.AddRange(cachedNetwork);
        junctionOne.ConnectedStations = new List<TrainStation>(ConnectedStationsReCalc.Count);
        junctionOne.ConnectedStations.AddRange(ConnectedStationsReCalc);
        junctionOne.ConnectedCities = new List<CityScript>(ConnectedCitiesReCalc.Count);
        junctionOne.ConnectedCities.AddRange(ConnectedCitiesReCalc);
        ConnectedStationsReCalc.Clear();
        ConnectedCitiesReCalc.Clear();
        cachedNetwork.Clear();
        ConnectedStationsReCalc.Add(junctionTwo.thisRail.StopStation);
        passNetwork(junctionTwo);
        junctionTwo.networkList = new List<RailJunction>(cachedNetwork.Count);
        junctionTwo.networkList.AddRange(cachedNetwork);
        junctionTwo.ConnectedStations = new List<TrainStation>(ConnectedStationsReCalc.Count);
        junctionTwo.ConnectedStations.AddRange(ConnectedStationsReCalc);
        junctionTwo.ConnectedCities = new List<CityScript>(ConnectedCitiesReCalc.Count);
        junctionTwo.ConnectedCities.AddRange(ConnectedCitiesReCalc);
        ConnectedStationsReCalc.Clear();
        ConnectedCitiesReCalc.Clear();
        cachedNetwork.Clear();
    }
    /// <summary>
    /// Per-junction scratch list of old network members that reformGraphs has not reached yet.
    /// </summary>
    List<RailJunction> allJunctionsInReformSec = new List<RailJunction>(128);
    /// <summary>
    /// Splits the representative's network after a link is cut. A breadth-first walk from
    /// linkedJunction over open and blocked segments, using a fresh calcSeed, collects every
    /// junction it still reaches and removes those from a copy of the old member list. Example:
    /// members R, A, B and C with only the links R–A and B–C left. The walk reaches R and A, two of
    /// four, so R keeps [R, A] with recomputed stations, and B, still unreached, starts a new
    /// network [B, C] with itself as representative.
    /// </summary>
    void reformGraphs()
    {
        List<RailJunction> pathList = new List<RailJunction>(128);
        calcSeed++;
        Queue<RailJunction> pathQueue = new Queue<RailJunction>();
        pathQueue.Enqueue(linkedJunction);
        linkedJunction.debugcalcSeedFirst = calcSeed;
        pathList.Add(linkedJunction);
        allJunctionsInReformSec.Clear();
        allJunctionsInReformSec.AddRange(linkedJunction.networkList);
        allJunctionsInReformSec.Remove(linkedJunction);
        while (pathQueue.Count > 0)
        {
            RailJunction jn = pathQueue.Dequeue();
            for (int i = 0; i < jn.connections.Count; i++)
            {
                if (jn.connections[i].connectedJunction.debugcalcSeedFirst != calcSeed)
                {
                    jn.connections[i].connectedJunction.debugcalcSeedFirst = calcSeed;
                    pathQueue.Enqueue(jn.connections[i].connectedJunction);
                    pathList.Add(jn.connections[i].connectedJunction);
                    allJunctionsInReformSec.Remove(jn.connections[i].connectedJunction);
                }
            }
            for (int i = 0; i < jn.connectionsBlocked.Count; i++)
            {
                if (jn.connectionsBlocked[i].connectedJunction.debugcalcSeedFirst != calcSeed)
                {
                    jn.connectionsBlocked[i].connectedJunction.debugcalcSeedFirst = calcSeed;
                    pathQueue.Enqueue(jn.connectionsBlocked[i].connectedJunction);
                    pathList.Add(jn.connectionsBlocked[i].connectedJunction);
                    allJunctionsInReformSec.Remove(jn.connectionsBlocked[i].connectedJunction);
                }
            }
        }
        // Equal counts mean the walk reached every member, so the network is unchanged. This
        // comparison holds only while networkList lists each member once.
        if (pathList.Count == linkedJunction.networkList.Count)
        {
            return;
        }
        linkedJunction.networkList = pathList;
        getStations(pathList, ref linkedJunction.ConnectedStations, ref linkedJunction.ConnectedCities);
        // Each member the first walk missed seeds a new network and becomes its representative.
        // The same calcSeed is kept, so later walks never enter junctions that already belong to a
        // network.
        while (allJunctionsInReformSec.Count > 0)
        {
            var one = allJunctionsInReformSec[0];
            pathList = new List<RailJunction>();
            pathList.Add(one);
            pathQueue.Enqueue(one);
            one.debugcalcSeedFirst = calcSeed;
            allJunctionsInReformSec.Remove(one);
            while (pathQueue.Count > 0)
            {
                RailJunction jn = pathQueue.Dequeue();
                for (int i = 0; i < jn.connections.Count; i++)
                {
                    if (jn.connections[i].connectedJunction.debugcalcSeedFirst != calcSeed)
                    {
                        jn.connections[i].connectedJunction.debugcalcSeedFirst = calcSeed;
                        pathQueue.Enqueue(jn.connections[i].connectedJunction);
                        pathList.Add(jn.connections[i].connectedJunction);
                        allJunctionsInReformSec.Remove(jn.connections[i].connectedJunction);
                    }
                }
                for (int i = 0; i < jn.connectionsBlocked.Count; i++)
                {
                    if (jn.connectionsBlocked[i].connectedJunction.debugcalcSeedFirst != calcSeed)
                    {
                        jn.connectionsBlocked[i].connectedJunction.debugcalcSeedFirst = calcSeed;
                        pathQueue.Enqueue(jn.connectionsBlocked[i].connectedJunction);
                        pathList.Add(jn.connectionsBlocked[i].connectedJunction);
                        allJunctionsInReformSec.Remove(jn.connectionsBlocked[i].connectedJunction);
                    }
                }
            }
            for (int i = 0; i < pathList.Count; i++)
            {
                pathList[i].linkedJunction = one;
            }
            one.networkList = pathList;
            getStations(pathList, ref one.ConnectedStations, ref one.ConnectedCities);
        }
    }
    /// <summary>
    /// ref lets a null list be replaced by a new one on the caller's field. Stations are appended
    /// once per station junction without a duplicate check, while each city is added only once.
    /// </summary>
    void getStations(List<RailJunction> junctions, ref List<TrainStation> stations, ref List<CityScript> cities)
    {
        if (stations != null)
        {
            stations.Clear();
        }
        else
        {
            stations = new List<TrainStation>();
        }
        if (cities != null)
        {
            cities.Clear();
        }
        else
        {
            cities = new List<CityScript>();
        }
        foreach (var jnc in junctions)
        {
            if (jnc.isStation)
            {
                stations.Add(jnc.thisRail.StopStation);
                if (!cities.Contains(jnc.thisRail.StopStation.city))
                {
                    cities.Add(jnc.thisRail.StopStation.city);
                }
            }
        }
    }
    /// <summary>
    /// Rebuilds primaryStation's network with primaryStation as representative, seeding the station
    /// list with its StopStation, in the same way disconnectPaths does for each side.
    /// </summary>
    void sliceJunctionSingle(RailJunction primaryStation)
    {
        calcSeed++;
        primaryStation.debugcalcSeedFirst = calcSeed;
        toEvaluate.Add(primaryStation);
        ConnectedStationsReCalc.Add(primaryStation.thisRail.StopStation);
        evaluated.Clear();
        passNetwork(primaryStation);
        primaryStation.networkList = new List<RailJunction>(cachedNetwork.Count);
        primaryStation.networkList.AddRange(cachedNetwork);
        primaryStation.ConnectedStations = new List<TrainStation>(ConnectedStationsReCalc.Count);
        primaryStation.ConnectedStations.AddRange(ConnectedStationsReCalc);
        primaryStation.ConnectedCities = new List<CityScript>(ConnectedCitiesReCalc.Count);
        primaryStation.ConnectedCities.AddRange(ConnectedCitiesReCalc);
        ConnectedStationsReCalc.Clear();
        ConnectedCitiesReCalc.Clear();
        cachedNetwork.Clear();
    }
    /// <summary>
    /// Breadth-first walk from targetReference over open and blocked segments, one level per pass,
    /// with a fresh calcSeed as the visit mark. Every reached junction, the start included, ends up
    /// in cachedNetwork, linked to targetReference, with its own lists set to null, so the caller
    /// must give targetReference new lists afterwards. Example: start S with neighbours A and B,
    /// and C beyond A, gives the levels [S], [A, B], [C] and cachedNetwork S, A, B, C.
    /// </summary>
    void passNetwork(RailJunction targetReference)
    {
        calcSeed++;
        targetReference.debugcalcSeedFirst = calcSeed;
        toEvaluate.Add(targetReference);
        while (toEvaluate.Count > 0)
        {
            for (int i = 0; i < toEvaluate.Count; i++)
            {
                for (int j = 0; j < toEvaluate[i].connections.Count; j++)
                {
                    RailJunction nextPath = toEvaluate[i].connections[j].connectedJunction;
                    if ((calcSeed != nextPath.debugcalcSeedFirst))
                    {
                        toEvaluateNext.Add(nextPath);
                        nextPath.debugcalcSeedFirst = calcSeed;
                    }
                }
                for (int j = 0; j < toEvaluate[i].connectionsBlocked.Count; j++)
                {
                    RailJunction nextPath = toEvaluate[i].connectionsBlocked[j].connectedJunction;
                    if ((calcSeed != nextPath.debugcalcSeedFirst))
                    {
                        toEvaluateNext.Add(nextPath);
                        nextPath.debugcalcSeedFirst = calcSeed;
                    }
                }
            }
            // Runs after the per-item loop, so the whole frontier moves to evaluated and
            // toEvaluate becomes the next level.
            evaluated.AddRange(toEvaluate);
            toEvaluate.Clear();
            toEvaluate.AddRange(toEvaluateNext);
            toEvaluateNext.Clear();
        }
        cachedNetwork.AddRange(evaluated);
        evaluated.Clear();
        cachedPairs.Clear();
        // Stations of the walked network are added to ConnectedStationsReCalc, which the caller
        // seeds with the starting station; cities are derived from it.
        for (int i = 0; i < cachedNetwork.Count; i++)
        {
            if (cachedNetwork[i].isStation && !ConnectedStationsReCalc.Contains(cachedNetwork[i].thisRail.StopStation))
            {
                ConnectedStationsReCalc.Add(cachedNetwork[i].thisRail.StopStation);
            }
        }
        // Cities are taken from every collected station, including the caller's seed station, and
        // each city is added once.
        for (int i = 0; i < ConnectedStationsReCalc.Count; i++)
        {
            if (!ConnectedCitiesReCalc.Contains(ConnectedStationsReCalc[i].city))
            {
                ConnectedCitiesReCalc.Add(ConnectedStationsReCalc[i].city);
            }
        }
        for (int i = 0; i < cachedNetwork.Count; i++)
        {
            cachedNetwork[i].linkedJunction = targetReference;
            cachedNetwork[i].networkList = null;
            cachedNetwork[i].ConnectedStations = null;
            cachedNetwork[i].ConnectedCities = null;
        }
    }
    /// <summary>
    /// For a first-end or second-end rail, tells whether that side also has a FE_ or SE_vyhybka
    /// exit, using Unity's object truth test. Any other rail returns true.
    /// </summary>
    public bool getPartMultipleWay(railScript_Tycoon rail)
    {
        if (rail == thisRail.FirstEnd)
        {
            return FE_vyhybka1 || FE_vyhybka2;
        }
        else if (rail == thisRail.SecondEnd)
        {
            return SE_vyhybka1 || SE_vyhybka2;
        }
        return true;
    }
    /// <summary>
    /// Shared gate for chainsCheckAfterIntersect. It is false while a waitFrame coroutine is
    /// pending on any junction.
    /// </summary>
    static bool changeIsActive = true;
}
