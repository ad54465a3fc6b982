/*
 * Finds train routes over a graph of rail junctions with a best-first search ordered by
 * accumulated distance. FindNextJunction and FindBridgeToMissingJunction reset the shared result,
 * run one search and then empty the shared queue. Each search takes a fresh stamp from seedSource
 * and writes it onto junction sides to mark them visited. While it does so it records back
 * pointers in calcSegmentPrimary/calcSegmentSecondary, so readSegment can walk from the target
 * back to the first segment out of the start junction. The add/remove incoming-train methods keep
 * per-connection counters that the searches turn into a penalty on the first hop. Everything is
 * static, so one search must finish before another begins.
 */
using System.Collections.Generic;
using UnityEngine;

public static class RailStar {
    /// <summary>
    /// One queued search step: the segment just travelled, the cost summed so far, and the first
    /// segment out of the start junction that this branch began with.
    /// </summary>
    private class QueueData {
        /// <summary>
        /// The segment whose connectedJunction is the next junction to visit when this entry is
        /// popped.
        /// </summary>
        public RailJunction.pathSegment lastWay;
        /// <summary>
        /// Summed segment lengths plus penalties from the start. The queue is kept ordered by this
        /// value.
        /// </summary>
        public float totalDistance;
        /// <summary>
        /// Copied unchanged from parent to child entries, so whichever entry reaches the target
        /// gives the hop the train should take first.
        /// </summary>
        public RailJunction.pathSegment referenceWay;

        public QueueData(RailJunction.pathSegment way, float dist, RailJunction.pathSegment reference) {
            this.referenceWay = reference;
            this.totalDistance = dist;
            this.lastWay = way;
        }
    }

    /// <summary>
    /// Priority queue kept in descending totalDistance order. addSorted inserts and the searches
    /// pop from Last, so the cheapest entry comes out first. It is shared by every search,
    /// including the nested searchSecondway call.
    /// </summary>
    private static LinkedList<RailStar.QueueData> queueData = new LinkedList<RailStar.QueueData>();
    /// <summary>
    /// Source of per-search stamps, incremented once per search and per fixJunction call. Junction
    /// sides and rails that hold the current stamp count as visited, so no clearing pass is needed
    /// between searches.
    /// </summary>
    public static int seedSource = int.MinValue;

    /// <summary>
    /// Station found by the last successful search, set alongside output.
    /// </summary>
    public static TrainStation targetStation;
    /// <summary>
    /// Result of the last search: the first segment out of the start junction, or null when nothing
    /// was found.
    /// </summary>
    private static RailJunction.pathSegment output;

    /// <summary>
    /// Extra cost added only to a first-hop segment whose incomingTrains is above zero.
    /// </summary>
    private const float distancePenaltyForFullJunction = 15f;
    /// <summary>
    /// Extra cost added whenever a segment ends at a station junction, so routes prefer not to pass
    /// through stations.
    /// </summary>
    private const float distancePenaltyForStations = 9f;

    /// <summary>
    /// Increments incomingTrains on the connection of rj whose wayToGo is refRail. Open connections
    /// are checked first, then blocked ones, and only the first match is counted. A null refRail,
    /// or one that matches no connection, changes nothing.
    /// </summary>
    public static void addIncomingTrain(RailJunction rj, railScript_Tycoon refRail) {
        if (refRail == null)
            return;
        for (int i = 0; i < rj.connections.Count; i++) {
            if (rj.connections[i].wayToGo == refRail) {
                rj.connections[i].incomingTrains++;
                return;
            }
        }

        // Reached only when no open connection matched.
        for (int i = 0; i < rj.connectionsBlocked.Count; i++) {
            if (rj.connectionsBlocked[i].wayToGo == refRail) {
                rj.connectionsBlocked[i].incomingTrains++;
                return;
            }
        }
    }

    /// <summary>
    /// Undoes addIncomingTrain for the connection of rj leaving by refRail. A null refRail, or one
    /// that matches no connection, changes nothing.
    /// </summary>
    public static void removeIncomingTrain(RailJunction rj, railScript_Tycoon refRail) {
        if (refRail == null)
            return;
        for (int i = 0; i < rj.connections.Count; i++) {
            if (refRail == rj.connections[i].wayToGo) {
                rj.connections[i].incomingTrains--;
                // When the counter drops below zero, it is restored to its previous value and one
                // train is taken off the reverse segment instead. That is the connected junction's
                // connection whose wayToGo is this segment's endRail, and it is decremented only
                // if above zero. If no reverse segment matches, the counter stays negative.
                if (rj.connections[i].incomingTrains < 0) {
                    for (int j = 0; j < rj.connections[i].connectedJunction.connections.Count; j++) {
                        if (rj.connections[i].connectedJunction.connections[j].wayToGo == rj.connections[i].endRail) {
                            rj.connections[i].incomingTrains++;
                            if (rj.connections[i].connectedJunction.connections[j].incomingTrains > 0)
                                rj.connections[i].connectedJunction.connections[j].incomingTrains--;
                            return;
                        }
                    }
                }
                return;
            }
        }

        // Blocked connections are decremented with no lower bound.
        for (int i = 0; i < rj.connectionsBlocked.Count; i++) {
            if (refRail == rj.connectionsBlocked[i].wayToGo) {
                rj.connectionsBlocked[i].incomingTrains--;
                return;
            }
        }
    }

    /// <summary>
    /// Plans the next hop from fromJunction toward a station in firstCity. outputJunctionStream
    /// receives the route from the target back toward the start. The return value is the first
    /// segment to take, or null. endVariation picks which side of the start junction may be left: 0
    /// means either side, 1 means the FirstEnd side, 2 means the SecondEnd side.
    /// </summary>
    public static RailJunction.pathSegment FindNextJunction(RailJunction fromJunction, CityScript firstCity, CityScript followingCity, int endVariation, List<RailJunction.pathSegment> outputJunctionStream) {
        output = null;
        outputJunctionStream.Clear();
        // Starts the stamp counter again from int.MinValue before it can reach int.MaxValue and
        // overflow on the next increment.
        if (seedSource > 200000000) {
            seedSource = int.MinValue;
        }
        // With the same city twice, or only one station in the city, the nearest station is the
        // answer. Otherwise searchComplex weighs each candidate station by how far it is from
        // followingCity.
        if (firstCity == followingCity || firstCity.allTrainStations.Count == 1) {
            searchSimple(fromJunction, firstCity, endVariation, outputJunctionStream);
        } else {
            searchComplex(fromJunction, firstCity, followingCity, endVariation, outputJunctionStream);
        }
        // The simple search returns as soon as it hits a station and leaves entries queued.
        // Clearing here means the next search starts empty.
        queueData.Clear();
        return output;
    }

    /// <summary>
    /// Same setup as FindNextJunction, but the target is one given junction. Results come back only
    /// through output, targetStation and outputJunctionStream.
    /// </summary>
    public static void FindBridgeToMissingJunction(RailJunction fromJunction, RailJunction toJunction, int endVariation, List<RailJunction.pathSegment> outputJunctionStream) {
        output = null;
        outputJunctionStream.Clear();
        if (seedSource > 200000000) {
            seedSource = int.MinValue;
        }
        partialSearch(fromJunction, toJunction, endVariation, outputJunctionStream);
        queueData.Clear();
    }

    /// <summary>
    /// Returns the segment that led into this segment's origin junction. Suppose the segment leaves
    /// through the origin's FirstEnd side: getIndexComplete gives 2, and the pointer used is
    /// calcSegmentPrimary. verifySideIndexAndFill wrote that pointer when the origin was entered
    /// with index 1, which allows leaving by the first side. A station (0) had both pointers set,
    /// so Primary is used.
    /// </summary>
    private static RailJunction.pathSegment readSegment(RailJunction.pathSegment segment) {
        switch (getIndexComplete(segment.wayToGo, segment.originJunction)) {
            case 0:
                return segment.originJunction.calcSegmentPrimary;
            case 2:
                return segment.originJunction.calcSegmentPrimary;
            case 1:
                return segment.originJunction.calcSegmentSecondary;
        }
        // getIndexComplete returns only 0, 1 or 2, so this line is not reached.
        return null;
    }

    /// <summary>
    /// Marks the side of segment.connectedJunction given by index as visited under seed. It returns
    /// false if that side already held the seed. Index 0 (station) checks the first stamp and sets
    /// both stamps. With fill, it also stores segment as the back pointer that readSegment later
    /// follows. Any other index returns false.
    /// </summary>
    private static bool verifySideIndexAndFill(RailJunction.pathSegment segment, int index, int seed, bool fill) {
        switch (index) {
            case 0:
                if (segment.connectedJunction.debugcalcSeedFirst != seed) {
                    segment.connectedJunction.debugcalcSeedFirst = seed;
                    segment.connectedJunction.debugcalcSeedSecond = seed;
                    if (fill) {
                        segment.connectedJunction.calcSegmentPrimary = segment;
                        segment.connectedJunction.calcSegmentSecondary = segment;
                    }
                    return true;
                }
                return false;
            case 1:
                if (segment.connectedJunction.debugcalcSeedFirst != seed) {
                    segment.connectedJunction.debugcalcSeedFirst = seed;
                    if (fill)
                        segment.connectedJunction.calcSegmentPrimary = segment;
                    return true;
                }
                return false;
            case 2:
                if (segment.connectedJunction.debugcalcSeedSecond != seed) {
                    segment.connectedJunction.debugcalcSeedSecond = seed;
                    if (fill)
                        segment.connectedJunction.calcSegmentSecondary = segment;
                    return true;
                }
                return false;
        }
        return false;
    }

    /// <summary>
    /// Read-only form of verifySideIndexAndFill, used before queueing a neighbour to skip sides
    /// already stamped in this search. The check is repeated when the entry is popped, because one
    /// side can be queued twice before either copy is processed.
    /// </summary>
    private static bool verifySideIndex(RailJunction.pathSegment segment, int index, int seed) {
        switch (index) {
            case 0:
                if (segment.connectedJunction.debugcalcSeedFirst != seed) {
                    return true;
                }
                return false;
            case 1:
                if (segment.connectedJunction.debugcalcSeedFirst != seed) {
                    return true;
                }
                return false;
            case 2:
                if (segment.connectedJunction.debugcalcSeedSecond != seed) {
                    return true;
                }
                return false;
        }
        return false;
    }

    /// <summary>
    /// Best-first search from fromJunction that ends at the first popped, not yet visited junction
    /// that is a station of firstCity. It sets output, targetStation and the back-walked route,
    /// then returns early with the queue not yet empty.
    /// </summary>
    private static void searchSimple(RailJunction fromJunction, CityScript firstCity, int endVariation, List<RailJunction.pathSegment> outputJunctionStream) {
        int seedSearched = seedSource++;
        // Stamping the start side(s) stops the search from re-entering fromJunction through the
        // side it is leaving by.
        switch (endVariation) {
            case 0:
                fromJunction.debugcalcSeedFirst = seedSearched;
                fromJunction.debugcalcSeedSecond = seedSearched;
                break;
            case 1:
                fromJunction.debugcalcSeedFirst = seedSearched;
                break;
            case 2:
                fromJunction.debugcalcSeedSecond = seedSearched;
                break;
        }
        // First hops carry both penalties. For example, length 10 with one incoming train that
        // ends at a station gives 10 + 15 + 9 = 34. Later hops add only the station penalty.
        switch (endVariation) {
            case 0:
                foreach (RailJunction.pathSegment segment in fromJunction.connections) {
                    addSorted(new RailStar.QueueData(segment, segment.length + (segment.incomingTrains > 0 ? RailStar.distancePenaltyForFullJunction : 0f) + (segment.connectedJunction.isStation ? RailStar.distancePenaltyForStations : 0f), segment));
                }
                break;
            case 1:
                foreach (RailJunction.pathSegment segment in fromJunction.connections) {
                    //stage 1 filter 
                    if (segment.wayToGo == fromJunction.thisRail.FirstEnd || segment.wayToGo == fromJunction.FE_vyhybka1 || segment.wayToGo == fromJunction.FE_vyhybka2) {
                        addSorted(new RailStar.QueueData(segment, segment.length + (segment.incomingTrains > 0 ? RailStar.distancePenaltyForFullJunction : 0f) + (segment.connectedJunction.isStation ? RailStar.distancePenaltyForStations : 0f), segment));
                    }
                }
                break;
            case 2:
                foreach (RailJunction.pathSegment segment in fromJunction.connections) {
                    if (segment.wayToGo == fromJunction.thisRail.SecondEnd || segment.wayToGo == fromJunction.SE_vyhybka1 || segment.wayToGo == fromJunction.SE_vyhybka2) {
                        addSorted(new RailStar.QueueData(segment, segment.length + (segment.incomingTrains > 0 ? RailStar.distancePenaltyForFullJunction : 0f) + (segment.connectedJunction.isStation ? RailStar.distancePenaltyForStations : 0f), segment));
                    }
                }
                break;
        }
        // Counts popped entries. The back-walk below may take at most that many steps before it is
        // treated as a loop.
        int infinityProtect = 0;
        while (queueData.Count > 0) {
            infinityProtect++;
            // Last holds the smallest totalDistance because addSorted keeps the list in descending
            // order.
            RailStar.QueueData qd = queueData.Last.Value;
            queueData.RemoveLast();
            // The side this segment arrives on decides which connections may be taken onward.
            // Arriving from the FirstEnd side gives 2, which allows only SecondEnd-side exits.
            // Stations give 0 and allow any exit.
            int endIndex = RailStar.getIndexComplete(qd.lastWay.endRail, qd.lastWay.connectedJunction);
            // Only the first arrival on a side is expanded, and that arrival's back pointer is the
            // one kept.
            if (verifySideIndexAndFill(qd.lastWay, endIndex, seedSearched, true)) {
                //we got the station
                if (qd.lastWay.connectedJunction.isStation && qd.lastWay.connectedJunction.thisRail.StopStation.city == firstCity) {
                    output = qd.referenceWay;
                    targetStation = qd.lastWay.connectedJunction.thisRail.StopStation;
                    // construct the path back to the start, guarding against a loop
                    RailJunction.pathSegment viewer = qd.lastWay;
                    outputJunctionStream.Add(viewer);
                    while (output != viewer) {
                        viewer = RailStar.readSegment(viewer);
                        outputJunctionStream.Add(viewer);
                        // Once the steps equal the number of pops, an error is logged and the
                        // partly built list is kept.
                        if (infinityProtect == 0) {
                            Debug.LogError("Infinity loop detected " + output.wayToGo.transform.position);
                            break;
                        }
                        infinityProtect--;
                    }
                    return;
                }
                // Neighbours are queued only if their arrival side is not yet stamped. Their cost
                // adds no full-junction penalty, and each inherits the branch's referenceWay.
                switch (endIndex) {
                    case 0: //cannot enter
                        foreach (RailJunction.pathSegment segment in qd.lastWay.connectedJunction.connections) {
                            if (verifySideIndex(segment, RailStar.getIndexComplete(segment.endRail, segment.connectedJunction), seedSearched)) {
                                addSorted(new RailStar.QueueData(segment, segment.length + qd.totalDistance + (segment.connectedJunction.isStation ? RailStar.distancePenaltyForStations : 0f), qd.referenceWay));
                            }
                        }
                        break;
                    case 1://can enter first side
                        foreach (RailJunction.pathSegment segment in qd.lastWay.connectedJunction.connections) {
                            // Fills in connectedJunction, endRail and length by walking the rails.
                            // If that still leaves no junction, the segment is skipped.
                            if (segment.connectedJunction == null) {
                                RailStar.fixJunction(segment, qd.lastWay.connectedJunction);
                            }
                            if (segment.connectedJunction == null) {
                                continue;
                            }
                            // Only exits grouped with FirstEnd, FE_vyhybka1 or FE_vyhybka2 are
                            // allowed after entering with index 1.
                            if (segment.wayToGo == qd.lastWay.connectedJunction.thisRail.FirstEnd || segment.wayToGo == qd.lastWay.connectedJunction.FE_vyhybka1 || segment.wayToGo == qd.lastWay.connectedJunction.FE_vyhybka2) {
                                if (verifySideIndex(segment, RailStar.getIndexComplete(segment.endRail, segment.connectedJunction), seedSearched)) {
                                    addSorted(new RailStar.QueueData(segment, segment.length + qd.totalDistance + (segment.connectedJunction.isStation ? RailStar.distancePenaltyForStations : 0f), qd.referenceWay));
                                }
                            }
                        }
                        break;
                    case 2://can enter second side
                        foreach (RailJunction.pathSegment segment in qd.lastWay.connectedJunction.connections) {
                            if (segment.connectedJunction == null) {
                                RailStar.fixJunction(segment, qd.lastWay.connectedJunction);
                            }
                            if (segment.connectedJunction == null) {
                                continue;
                            }
                            if (segment.wayToGo == qd.lastWay.connectedJunction.thisRail.SecondEnd || segment.wayToGo == qd.lastWay.connectedJunction.SE_vyhybka1 || segment.wayToGo == qd.lastWay.connectedJunction.SE_vyhybka2) {
                                if (verifySideIndex(segment, RailStar.getIndexComplete(segment.endRail, segment.connectedJunction), seedSearched)) {
                                    addSorted(new RailStar.QueueData(segment, segment.length + qd.totalDistance + (segment.connectedJunction.isStation ? RailStar.distancePenaltyForStations : 0f), qd.referenceWay));
                                }
                            }
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Same search as searchSimple, but it stops at the first popped arrival at toJunction rather
    /// than at a station of a city.
    /// </summary>
    private static void partialSearch(RailJunction fromJunction, RailJunction toJunction, int endVariation, List<RailJunction.pathSegment> outputJunctionStream) {
        int seedSearched = seedSource++;
        switch (endVariation) {
            case 0:
                fromJunction.debugcalcSeedFirst = seedSearched;
                fromJunction.debugcalcSeedSecond = seedSearched;
                break;
            case 1:
                fromJunction.debugcalcSeedFirst = seedSearched;
                break;
            case 2:
                fromJunction.debugcalcSeedSecond = seedSearched;
                break;
        }
        switch (endVariation) {
            case 0:
                foreach (RailJunction.pathSegment segment in fromJunction.connections) {
                    addSorted(new RailStar.QueueData(segment, segment.length + (segment.incomingTrains > 0 ? RailStar.distancePenaltyForFullJunction : 0f) + (segment.connectedJunction.isStation ? RailStar.distancePenaltyForStations : 0f), segment));
                }
                break;
            case 1:
                foreach (RailJunction.pathSegment segment in fromJunction.connections) {
                    //stage 1 filter 
                    if (segment.wayToGo == fromJunction.thisRail.FirstEnd || segment.wayToGo == fromJunction.FE_vyhybka1 || segment.wayToGo == fromJunction.FE_vyhybka2) {
                        addSorted(new RailStar.QueueData(segment, segment.length + (segment.incomingTrains > 0 ? RailStar.distancePenaltyForFullJunction : 0f) + (segment.connectedJunction.isStation ? RailStar.distancePenaltyForStations : 0f), segment));
                    }
                }
                break;
            case 2:
                foreach (RailJunction.pathSegment segment in fromJunction.connections) {
                    if (segment.wayToGo == fromJunction.thisRail.SecondEnd || segment.wayToGo == fromJunction.SE_vyhybka1 || segment.wayToGo == fromJunction.SE_vyhybka2) {
                        addSorted(new RailStar.QueueData(segment, segment.length + (segment.incomingTrains > 0 ? RailStar.distancePenaltyForFullJunction : 0f) + (segment.connectedJunction.isStation ? RailStar.distancePenaltyForStations : 0f), segment));
                    }
                }
                break;
        }

        int infinityProtect = 0;

        while (queueData.Count > 0) {
            infinityProtect++;
            RailStar.QueueData qd = queueData.Last.Value;
            queueData.RemoveLast();
            int endIndex = RailStar.getIndexComplete(qd.lastWay.endRail, qd.lastWay.connectedJunction);
            if (verifySideIndexAndFill(qd.lastWay, endIndex, seedSearched, true)) {
                //we got the target junction
                if (qd.lastWay.connectedJunction == toJunction) {
                    output = qd.referenceWay;
                    // Set from toJunction's rail whether or not toJunction is a station.
                    targetStation = qd.lastWay.connectedJunction.thisRail.StopStation;
                    // construct the path back to the start, guarding against a loop
                    RailJunction.pathSegment viewer = qd.lastWay;
                    outputJunctionStream.Add(viewer);
                    while (output != viewer) {
                        viewer = RailStar.readSegment(viewer);
                        outputJunctionStream.Add(viewer);
                        if (infinityProtect == 0) {
                            Debug.LogError("Infinity loop detected " + output.wayToGo.transform.position);
                            break;
                        }
                        infinityProtect--;
                    }
                    return;
                }
                switch (endIndex) {
                    case 0: //cannot enter
                        foreach (RailJunction.pathSegment segment in qd.lastWay.connectedJunction.connections) {
                            if (verifySideIndex(segment, RailStar.getIndexComplete(segment.endRail, segment.connectedJunction), seedSearched)) {
                                addSorted(new RailStar.QueueData(segment, segment.length + qd.totalDistance + (segment.connectedJunction.isStation ? RailStar.distancePenaltyForStations : 0f), qd.referenceWay));
                            }
                        }
                        break;
                    case 1://can enter first side
                        foreach (RailJunction.pathSegment segment in qd.lastWay.connectedJunction.connections) {
                            if (segment.connectedJunction == null) {
                                RailStar.fixJunction(segment, qd.lastWay.connectedJunction);
                            }
                            if (segment.connectedJunction == null) {
                                continue;
                            }
                            if (segment.wayToGo == qd.lastWay.connectedJunction.thisRail.FirstEnd || segment.wayToGo == qd.lastWay.connectedJunction.FE_vyhybka1 || segment.wayToGo == qd.lastWay.connectedJunction.FE_vyhybka2) {
                                if (verifySideIndex(segment, RailStar.getIndexComplete(segment.endRail, segment.connectedJunction), seedSearched)) {
                                    addSorted(new RailStar.QueueData(segment, segment.length + qd.totalDistance + (segment.connectedJunction.isStation ? RailStar.distancePenaltyForStations : 0f), qd.referenceWay));
                                }
                            }
                        }
                        break;
                    case 2://can enter second side
                        foreach (RailJunction.pathSegment segment in qd.lastWay.connectedJunction.connections) {
                            if (segment.connectedJunction == null) {
                                RailStar.fixJunction(segment, qd.lastWay.connectedJunction);
                            }
                            if (segment.connectedJunction == null) {
                                continue;
                            }
                            if (segment.wayToGo == qd.lastWay.connectedJunction.thisRail.SecondEnd || segment.wayToGo == qd.lastWay.connectedJunction.SE_vyhybka1 || segment.wayToGo == qd.lastWay.connectedJunction.SE_vyhybka2) {
                                if (verifySideIndex(segment, RailStar.getIndexComplete(segment.endRail, segment.connectedJunction), seedSearched)) {
                                    addSorted(new RailStar.QueueData(segment, segment.length + qd.totalDistance + (segment.connectedJunction.isStation ? RailStar.distancePenaltyForStations : 0f), qd.referenceWay));
                                }
                            }
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Walks rail by rail from railJunction's rail through pathSegments.wayToGo until it reaches a
    /// rail with isJunction. It then stores that junction, the rail just before it as endRail, and
    /// the walked length. Each rail is stamped with calcSeed, so a closed loop or a dead end (null)
    /// stops the walk and leaves the segment unchanged.
    /// </summary>
    public static void fixJunction(RailJunction.pathSegment pathSegments, RailJunction railJunction) {
        railScript_Tycoon from = railJunction.thisRail;
        railScript_Tycoon to = pathSegments.wayToGo;
        int fixingSeed = seedSource++;
        // Lengths count 1 per straight rail and 1.5 per diagonal, including the junction rail
        // itself. For example, straight, diagonal, then a straight junction rail gives 1 + 1.5 + 1
        // = 3.5, and endRail is the diagonal.
        float addRange = to.isDiagonal ? 1.5f : 1f;
        to.calcSeed = fixingSeed;
        do {
            if (to.isJunction) {
                pathSegments.endRail = from;
                pathSegments.connectedJunction = to.junction;
                pathSegments.length = addRange;
                return;
            }
            // Continues out of the end of `to` that was not the way in.
            if (to.FirstEnd == from) {
                from = to;
                to = to.SecondEnd;
            } else {
                from = to;
                to = to.FirstEnd;
            }
            // A rail already stamped by this walk means the path has looped back on itself.
            if (to == null || to.calcSeed == fixingSeed) {
                break;
            }
            to.calcSeed = fixingSeed;
            addRange += to.isDiagonal ? 1.5f : 1f;
        } while (to != null);
    }

    /// <summary>
    /// Best-first search that collects every station of firstCity it can reach, rather than
    /// stopping at the first. With one candidate, that candidate is used. With several, the
    /// candidate chosen has the lowest sum of distance to it plus distance from it toward
    /// followingCity, found by searchSecondway.
    /// </summary>
    private static void searchComplex(RailJunction fromJunction, CityScript firstCity, CityScript followingCity, int endVariation, List<RailJunction.pathSegment> outputJunctionStream) {
        int seedSearched = seedSource++;
        switch (endVariation) {
            case 0:
                fromJunction.debugcalcSeedFirst = seedSearched;
                fromJunction.debugcalcSeedSecond = seedSearched;
                break;
            case 1:
                fromJunction.debugcalcSeedFirst = seedSearched;
                break;
            case 2:
                fromJunction.debugcalcSeedSecond = seedSearched;
                break;
        }
        switch (endVariation) {
            case 0:
                foreach (RailJunction.pathSegment attempt in fromJunction.connections) {
                    addSorted(new RailStar.QueueData(attempt, attempt.length + (attempt.incomingTrains > 0 ? RailStar.distancePenaltyForFullJunction : 0f) + (attempt.connectedJunction.isStation ? RailStar.distancePenaltyForStations : 0f), attempt));
                }
                break;
            case 1:
                foreach (RailJunction.pathSegment attempt in fromJunction.connections) {
                    if (attempt.wayToGo == fromJunction.thisRail.FirstEnd || attempt.wayToGo == fromJunction.FE_vyhybka1 || attempt.wayToGo == fromJunction.FE_vyhybka2) {
                        addSorted(new RailStar.QueueData(attempt, attempt.length + (attempt.incomingTrains > 0 ? RailStar.distancePenaltyForFullJunction : 0f) + (attempt.connectedJunction.isStation ? RailStar.distancePenaltyForStations : 0f), attempt));
                    }
                }
                break;
            case 2:
                foreach (RailJunction.pathSegment attempt in fromJunction.connections) {
                    if (attempt.wayToGo == fromJunction.thisRail.SecondEnd || attempt.wayToGo == fromJunction.SE_vyhybka1 || attempt.wayToGo == fromJunction.SE_vyhybka2) {
                        addSorted(new RailStar.QueueData(attempt, attempt.length + (attempt.incomingTrains > 0 ? RailStar.distancePenaltyForFullJunction : 0f) + (attempt.connectedJunction.isStation ? RailStar.distancePenaltyForStations : 0f), attempt));
                    }
                }
                break;
        }
        // 1000000 works as an "unset" marker. The first station found replaces it with twice that
        // station's distance.
        float treshholdCutoff = 1000000f;
        List<RailStar.QueueData> gatheredData = new List<RailStar.QueueData>();
        while (queueData.Count > 0) {
            RailStar.QueueData qd = queueData.Last.Value;
            queueData.RemoveLast();
            int endIndex = RailStar.getIndexComplete(qd.lastWay.endRail, qd.lastWay.connectedJunction);
            if (verifySideIndexAndFill(qd.lastWay, endIndex, seedSearched, true)) {
                //we got the station
                if (qd.lastWay.connectedJunction.isStation && qd.lastWay.connectedJunction.thisRail.StopStation.city == firstCity) {
                    gatheredData.Add(qd);
                    if (treshholdCutoff == 1000000f) {
                        // For example, a first station at 40 gives a cutoff of 80, and a neighbour
                        // that would cost 85 is never queued. Entries already queued above the
                        // cutoff are still popped.
                        treshholdCutoff = qd.totalDistance * 2;
                    }
                } else {
                    switch (endIndex) {
                        case 0: //cannot enter
                            foreach (RailJunction.pathSegment segment in qd.lastWay.connectedJunction.connections) {
                                if (verifySideIndex(segment, RailStar.getIndexComplete(segment.endRail, segment.connectedJunction), seedSearched)) {
                                    float junctionDistance = (segment.length + qd.totalDistance + (segment.connectedJunction.isStation ? RailStar.distancePenaltyForStations : 0f));
                                    // The cutoff is applied only at enqueue time, in all three
                                    // branches.
                                    if (junctionDistance < treshholdCutoff) {
                                        addSorted(new RailStar.QueueData(segment, junctionDistance, qd.referenceWay));
                                    }
                                }
                            }
                            break;
                        case 1://can enter first side
                            foreach (RailJunction.pathSegment segment in qd.lastWay.connectedJunction.connections) {
                                if (segment.connectedJunction == null) {
                                    RailStar.fixJunction(segment, qd.lastWay.connectedJunction);
                                }
                                if (segment.connectedJunction == null) {
                                    continue;
                                }
                                if (segment.wayToGo == qd.lastWay.connectedJunction.thisRail.FirstEnd || segment.wayToGo == qd.lastWay.connectedJunction.FE_vyhybka1 || segment.wayToGo == qd.lastWay.connectedJunction.FE_vyhybka2) {
                                    if (verifySideIndex(segment, RailStar.getIndexComplete(segment.endRail, segment.connectedJunction), seedSearched)) {
                                        float junctionDistance = segment.length + qd.totalDistance + (segment.connectedJunction.isStation ? RailStar.distancePenaltyForStations : 0f);
                                        if (junctionDistance < treshholdCutoff) {
                                            addSorted(new RailStar.QueueData(segment, junctionDistance, qd.referenceWay));
                                        }
                                    }
                                }
                            }
                            break;
                        case 2://can enter second side
                            foreach (RailJunction.pathSegment segment in qd.lastWay.connectedJunction.connections) {
                                if (segment.connectedJunction == null) {
                                    RailStar.fixJunction(segment, qd.lastWay.connectedJunction);
                                }
                                if (segment.connectedJunction == null) {
                                    continue;
                                }
                                if (segment.wayToGo == qd.lastWay.connectedJunction.thisRail.SecondEnd || segment.wayToGo == qd.lastWay.connectedJunction.SE_vyhybka1 || segment.wayToGo == qd.lastWay.connectedJunction.SE_vyhybka2) {
                                    if (verifySideIndex(segment, RailStar.getIndexComplete(segment.endRail, segment.connectedJunction), seedSearched)) {
                                        float junctionDistance = segment.length + qd.totalDistance + (segment.connectedJunction.isStation ? RailStar.distancePenaltyForStations : 0f);
                                        if (junctionDistance < treshholdCutoff) {
                                            addSorted(new RailStar.QueueData(segment, junctionDistance, qd.referenceWay));
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
            }
        }
        // With one candidate, output is its first hop. The list starts at the segment that led
        // into the station segment's origin, not at the station segment itself.
        if (gatheredData.Count == 1) {
            output = gatheredData[0].referenceWay;
            if (output == null) {
                return;
            }
            targetStation = gatheredData[0].lastWay.connectedJunction.thisRail.StopStation;
            // The station was reached by the first hop itself, so there is no back pointer to
            // follow and the list holds only that segment.
            if (gatheredData[0].lastWay == output) { //special case: forms considered same but not actually same
                outputJunctionStream.Add(output);
                return;
            }
            // construct the path back to the start, guarding against a loop
            RailJunction.pathSegment viewer = RailStar.readSegment(gatheredData[0].lastWay);
            outputJunctionStream.Add(viewer);
            // A fixed cap of 200 steps. Going over it logs an error and clears output, so the
            // caller sees no route.
            int infinityProtect = 200;
            while (output != viewer) {
                viewer = RailStar.readSegment(viewer);
                outputJunctionStream.Add(viewer);
                if (infinityProtect == 0) {
                    Debug.LogError("F");
                    output = null;
                    break;
                }
                infinityProtect--;
            }
            return;
        }
        // No station of firstCity was reachable, so output stays null.
        if (gatheredData.Count == 0) {
            return;
        }
        //multiple entries
        float minLoss = float.MaxValue;
        int cell = 0;
        for (int i = 0; i < gatheredData.Count; i++) {
            // A miss returns float.MaxValue, and adding a normal distance to it rounds back to
            // float.MaxValue. The strict test below never picks such an entry, so if every
            // candidate misses, cell stays 0, the cheapest station.
            float loss = gatheredData[i].totalDistance + RailStar.searchSecondway(gatheredData[i].lastWay.connectedJunction, followingCity);
            if (minLoss > loss) {
                cell = i;
                minLoss = loss;
            }
        }
        output = gatheredData[cell].referenceWay;
        targetStation = gatheredData[cell].lastWay.connectedJunction.thisRail.StopStation;
        // Same first-hop case as the single-candidate branch.
        if (gatheredData[cell].lastWay == output) { //special case: forms considered same but not actually same
            outputJunctionStream.Add(output);
            return;
        }
        // construct the city graph
        RailJunction.pathSegment viewer2 = RailStar.readSegment(gatheredData[cell].lastWay);
        outputJunctionStream.Add(viewer2);
        // Unlike the other back-walks, this loop has no step cap.
        while (output != viewer2) {
            viewer2 = RailStar.readSegment(viewer2);
            outputJunctionStream.Add(viewer2);
        }
    }

    /// <summary>
    /// Returns 2 when endRail is on the junction's FirstEnd group, else 1, with no station check.
    /// </summary>
    public static int getIndex(railScript_Tycoon endRail, RailJunction junction) {
        if (endRail == junction.thisRail.FirstEnd || endRail == junction.FE_vyhybka1 || endRail == junction.FE_vyhybka2) {
            return 2;
        }
        return 1;
    }

    /// <summary>
    /// Side index used throughout the searches: 0 for a station (any exit allowed), 2 when arriving
    /// through the FirstEnd group (leave by SecondEnd), 1 otherwise (leave by FirstEnd).
    /// </summary>
    public static int getIndexComplete(railScript_Tycoon endRail, RailJunction junction) {
        if (junction.isStation) {
            return 0;
        }
        if (endRail == junction.thisRail.FirstEnd || endRail == junction.FE_vyhybka1 || endRail == junction.FE_vyhybka2) {
            return 2;
        }
        return 1;
    }

    /// <summary>
    /// Opposite numbering to getIndex: 1 when wayToGo is in the FirstEnd group, 2 otherwise.
    /// </summary>
    public static int getIndexFix(railScript_Tycoon wayToGo, RailJunction junction) {
        if (wayToGo == junction.thisRail.FirstEnd || wayToGo == junction.FE_vyhybka1 || wayToGo == junction.FE_vyhybka2) {
            return 1;
        }
        return 2;
    }

    /// <summary>
    /// Like getIndexComplete, but with 1 and 2 swapped for non-station junctions.
    /// </summary>
    public static int getIndexCompleteSpec(railScript_Tycoon endRail, RailJunction junction) {
        if (junction.isStation) {
            return 0;
        }
        if (endRail == junction.thisRail.FirstEnd || endRail == junction.FE_vyhybka1 || endRail == junction.FE_vyhybka2) {
            return 1;
        }
        return 2;
    }

    /// <summary>
    /// Returns the same mapping as getIndexComplete.
    /// </summary>
    public static int getIndexCompleteSpecI(railScript_Tycoon endRail, RailJunction junction) {
        if (junction.isStation) {
            return 0;
        }
        if (endRail == junction.thisRail.FirstEnd || endRail == junction.FE_vyhybka1 || endRail == junction.FE_vyhybka2) {
            return 2;
        }
        return 1;
    }

    /// <summary>
    /// Inserts before the first node with a strictly smaller distance, so the list stays
    /// descending. For example, [30, 20, 10] plus a new 20 becomes [30, 20, 20new, 10]. Among equal
    /// costs, the newest entry sits nearer Last and is popped first.
    /// </summary>
    private static void addSorted(RailStar.QueueData newData) {
        for (LinkedListNode<RailStar.QueueData> live = queueData.First; live != null; live = live.Next) {
            if (live.Value.totalDistance < newData.totalDistance) {
                queueData.AddBefore(live, newData);
                return;
            }
        }
        queueData.AddLast(newData);
    }

    /// <summary>
    /// Returns the cheapest distance from fromJunction to any station of firstCity, or
    /// float.MaxValue if none is reached. Lengths are summed with no penalties. It leaves the back
    /// pointers alone by always passing fill false, and leaves queueData empty on both return
    /// paths.
    /// </summary>
    private static float searchSecondway(RailJunction fromJunction, CityScript firstCity) {
        int seedSearched = seedSource++;

        // Both sides of the start are stamped so either side can be left by, but the search cannot
        // come back into this junction.
        fromJunction.debugcalcSeedFirst = seedSearched;
        fromJunction.debugcalcSeedSecond = seedSearched;
        foreach (RailJunction.pathSegment attempt in fromJunction.connections) {
            addSorted(new RailStar.QueueData(attempt, attempt.length, attempt));
            // The arrival side of each first hop is stamped as soon as it is queued.
            RailStar.verifySideIndexAndFill(attempt, RailStar.getIndexComplete(attempt.endRail, attempt.connectedJunction), seedSearched, false);
        }
        while (queueData.Count > 0) {
            RailStar.QueueData qd = queueData.Last.Value;
            queueData.RemoveLast();
            // Stations are tested on pop, before the visited check. A station that ends a first
            // hop is therefore still returned even though its side was stamped above.
            if (qd.lastWay.connectedJunction.isStation && qd.lastWay.connectedJunction.thisRail.StopStation.city == firstCity) {
                queueData.Clear();
                return qd.totalDistance;
            }
            int endIndex = RailStar.getIndexComplete(qd.lastWay.endRail, qd.lastWay.connectedJunction);
            // Expands only sides not yet stamped, with the same exit rules as the other searches.
            if (verifySideIndexAndFill(qd.lastWay, endIndex, seedSearched, false)) {
                switch (endIndex) {
                    case 0: //cannot enter
                        foreach (RailJunction.pathSegment segment in qd.lastWay.connectedJunction.connections) {
                            if (verifySideIndex(segment, RailStar.getIndexComplete(segment.endRail, segment.connectedJunction), seedSearched)) {
                                addSorted(new RailStar.QueueData(segment, segment.length + qd.totalDistance, qd.referenceWay));
                            }
                        }
                        break;
                    case 1://can enter first side
                        foreach (RailJunction.pathSegment segment in qd.lastWay.connectedJunction.connections) {
                            if (segment.wayToGo == qd.lastWay.connectedJunction.thisRail.FirstEnd || segment.wayToGo == qd.lastWay.connectedJunction.FE_vyhybka1 || segment.wayToGo == qd.lastWay.connectedJunction.FE_vyhybka2) {
                                if (verifySideIndex(segment, RailStar.getIndexComplete(segment.endRail, segment.connectedJunction), seedSearched)) {
                                    addSorted(new RailStar.QueueData(segment, segment.length + qd.totalDistance, qd.referenceWay));
                                }
                            }
                        }
                        break;
                    case 2://can enter second side
                        foreach (RailJunction.pathSegment segment in qd.lastWay.connectedJunction.connections) {
                            if (segment.wayToGo == qd.lastWay.connectedJunction.thisRail.SecondEnd || segment.wayToGo == qd.lastWay.connectedJunction.SE_vyhybka1 || segment.wayToGo == qd.lastWay.connectedJunction.SE_vyhybka2) {
                                if (verifySideIndex(segment, RailStar.getIndexComplete(segment.endRail, segment.connectedJunction), seedSearched)) {
                                    addSorted(new RailStar.QueueData(segment, segment.length + qd.totalDistance, qd.referenceWay));
                                }
                            }
                        }
                        break;
                }
            }
        }
        // Reached when the queue empties with no station of firstCity found.
        return float.MaxValue;
    }
}
