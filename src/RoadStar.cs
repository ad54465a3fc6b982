/*
 * Picks which neighbouring road a vehicle should take next to reach a city bus station or a truck
 * depot, over a graph of RoadScript nodes linked through six slots, roadA1–A3 and roadB1–B3. Each
 * public entry point fixes a target position and puts the start road's neighbours into a work
 * queue, sometimes ranked first by a six-layer lookahead. A greedy depth-first search then runs
 * until it reaches a road serving the target. wideSearch may then swap the chosen first hop for
 * one whose branch joins the found path sooner. All working state sits in static fields shared by
 * every call, so calls must not interleave.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public static class RoadStar
{
    /// <summary>
    /// Used in this class only as initial list capacities; a capacity does not limit how many items
    /// a list can hold.
    /// </summary>
    public const int introSearchDist = 7;
    public const int introSearchDistM1 = introSearchDist - 1;
    /// <summary>
    /// Half-width of the square around the target that verifyPoint tests; a target at x = 100
    /// accepts 85 &lt; x &lt; 115.
    /// </summary>
    const float targetableDistance = 15;
    /// <summary>
    /// Hop cap for search and searchTruck: a popped road whose distanceFromSearchPoint is 200 or
    /// more is not expanded.
    /// </summary>
    const float maxDistance = 200;

    /// <summary>
    /// XZ position of the current target, copied from the station or depot transform by each entry
    /// point; every bound below is derived from it.
    /// </summary>
    static float referenceX;
    static float referenceZ;
    /// <summary>
    /// With the min fields, these form the ±targetableDistance square read by verifyPoint.
    /// </summary>
    static float maxX;
    static float maxZ;
    static float minX;
    static float minZ;
    /// <summary>
    /// Inner bounds at ±5 around the target, compared against road midpoints in search, searchTruck
    /// and the directConnection tests.
    /// </summary>
    static float cityUpX;
    static float cityUpZ;
    static float cityDownX;
    static float cityDownZ;
    /// <summary>
    /// While set, search and searchTruck queue only neighbours inside the ±15 square.
    /// searchFirstFive also reads it without setting it, so it sees the value the previous search
    /// left.
    /// </summary>
    static bool insideTargetSquare;
    /// <summary>
    /// Depth-first work stack; sortAndPush leaves the road with the lowest score on top, so it is
    /// popped next.
    /// </summary>
    static Stack<RoadScript> calcStack = new Stack<RoadScript>(64);
    /// <summary>
    /// Scratch list of candidate roads, paired index by index with queueDistances; both must be
    /// added to and cleared together or the scores drift onto the wrong roads.
    /// </summary>
    static List<RoadScript> calcQueue = new List<RoadScript>(introSearchDist - 1);
    static List<float> queueDistances = new List<float>(introSearchDist - 1);

    /// <summary>
    /// Road returned by the public search methods: the first hop of the branch being explored when
    /// search stopped, possibly replaced by wideSearch. It is not cleared between calls.
    /// </summary>
    static RoadScript output;

    /// <summary>
    /// Seed of the running search; a road whose calcSeed equals it has already been pushed in this
    /// search.
    /// </summary>
    static int currentSeed;
    /// <summary>
    /// Source of fresh seeds, advanced on every use and wrapped back to int.MinValue once past
    /// 200000000. Because each new seed differs from recent stamps, roads never need clearing
    /// between searches.
    /// </summary>
    public static int seedSource = int.MinValue;

    /// <summary>
    /// First-hop roads, copied from calcStack when search or searchTruck starts; wideSearch starts
    /// its breadth search from them.
    /// </summary>
    static List<RoadScript> startRoadsUnused = new List<RoadScript>(introSearchDist - 1);
    /// <summary>
    /// Breadth-first queue for wideSearch. It is kept in step with startRoadsQueueReference, which
    /// holds, for each entry, the first-hop road its branch began from.
    /// </summary>
    static Queue<RoadScript> startRoadsQueue = new Queue<RoadScript>(introSearchDist - 1);
    static Queue<RoadScript> startRoadsQueueReference = new Queue<RoadScript>(6 - 1);

    /// <summary>
    /// True after search or searchTruck reaches the target and false when their stack runs dry.
    /// Some early returns in the public methods clear it; others leave it as the last call set it.
    /// </summary>
    public static bool found;
    /// <summary>
    /// Station of the target city that search reached, or that searchPath found directly beside
    /// start. Truck searches never set it.
    /// </summary>
    public static BusStation closestStation;

    /// <summary>
    /// Hop count recorded when the target is reached; wideSearch counts it down while walking
    /// finalRoad back toward the start.
    /// </summary>
    static int furthestDistance = 0;
    /// <summary>
    /// Road serving the target, recorded by search or searchTruck and not cleared between calls.
    /// </summary>
    static RoadScript finalRoad;
    /// <summary>
    /// Number of layers in searchFirstFive's lookahead, and the hop cap for wideSearch's breadth
    /// search.
    /// </summary>
    public const int maxDistanceWideSearch = 7;

    /// <summary>
    /// Rolling layers for searchFirstFive: lastLayer is the layer being expanded, prevLayer the one
    /// before it and nextLayer collects the next. The three lists are rotated rather than
    /// reallocated.
    /// </summary>
    static List<RoadScript> lastLayer = new List<RoadScript>();
    static List<RoadScript> nextLayer = new List<RoadScript>();
    static List<RoadScript> prevLayer = new List<RoadScript>();
    /// <summary>
    /// Target's XZ position, with world z stored in y; calculateDistance and reformPush measure
    /// from it.
    /// </summary>
    static Vector2 startP;
    /// <summary>
    /// Returns the neighbour of start, on either end, to take toward endCity. The target is the
    /// city's station whose road midpoint is nearest to start's midpoint in XZ. Returns null when
    /// the city has no stations or start has no neighbours.
    /// </summary>
    public static RoadScript searchPathFirst(RoadScript start, CityScript endCity)
    {
        BusStation endCityStation = null;
        // Wraps the seed counter long before it can overflow int.
        if (seedSource > 200000000)
            seedSource = int.MinValue;

        // With no station there is no target, so the call fails and found is cleared.
        if (endCity.allBusStations.Count == 0)
        {
            found = false;
            return null;
        }
        else if (endCity.allBusStations.Count == 1)
        {
            endCityStation = endCity.allBusStations[0];
        }
        else
        {
            // Starting bound above any expected XZ distance. The first station nearer than the
            // current best wins, so a tie keeps the earlier station.
            float closest = 1000000;

            Vector2 checkPos = new Vector2(start.midPoint.position.x, start.midPoint.position.z);

            for (int a = 0; a < endCity.allBusStations.Count; a++)
            {
                Vector3 p = endCity.allBusStations[a].road.midPoint.position;
                float d = Vector2.Distance(new Vector2(p.x, p.z), checkPos);
                if (d < closest)
                {
                    closest = d;
                    endCityStation = endCity.allBusStations[a];
                }
            }
        }

        calcQueue.Clear();
        queueDistances.Clear();

        referenceX = endCityStation.transform.position.x;
        referenceZ = endCityStation.transform.position.z;

        startP = new Vector2(referenceX, referenceZ);


        // A Unity object tests false when it is null or destroyed. Every neighbour gets the same
        // placeholder score of 1000, so sortAndPush makes no swaps, keeps A1..B3 order, and B3,
        // pushed last, is popped first.
        if (start.roadA1)
        {
            calcQueue.Add(start.roadA1);
            queueDistances.Add(1000);
        }
        if (start.roadA2)
        {
            calcQueue.Add(start.roadA2);
            queueDistances.Add(1000);
        }
        if (start.roadA3)
        {
            calcQueue.Add(start.roadA3);
            queueDistances.Add(1000);
        }


        if (start.roadB1)
        {
            calcQueue.Add(start.roadB1);
            queueDistances.Add(1000);
        }
        if (start.roadB2)
        {
            calcQueue.Add(start.roadB2);
            queueDistances.Add(1000);
        }
        if (start.roadB3)
        {
            calcQueue.Add(start.roadB3);
            queueDistances.Add(1000);
        }



        // A start road with no neighbours has nowhere to go.
        if (calcQueue.Count == 0)
            return null;

        // The bounds must be set before any search step, because verifyPoint and the inner-square
        // tests read them. A target at (100, 40) gives 85 < x < 115 and 25 < z < 55.
        maxX = referenceX + targetableDistance;
        minX = referenceX - targetableDistance;

        maxZ = referenceZ + targetableDistance;
        minZ = referenceZ - targetableDistance;

        cityUpX = referenceX + 5;
        cityDownX = referenceX - 5;
        cityUpZ = referenceZ + 5;
        cityDownZ = referenceZ - 5;

        // Takes a new seed and stamps start with it, so no search step re-enters the start road.
        currentSeed = seedSource++;

        start.calcSeed = currentSeed;

        // Emptied here; search refills it with the first-hop roads.
        startRoadsUnused.Clear();

        // Stamps the neighbours with currentSeed and hop count 1 and moves them onto calcStack,
        // leaving calcQueue empty.
        sortAndPush(1);
        searchFirstFive();
        // Greedy search from hop 1; it sets output, found, finalRoad and furthestDistance.
        search(endCity, 1);
        // Drops the roads still unexplored when search stopped at the target, so the next call
        // starts from an empty stack.
        calcStack.Clear();
        // May replace output with a first-hop road whose branch reaches the found path in fewer
        // hops.
        wideSearch(start);

        return output;
    }

    /// <summary>
    /// Same flow as searchPathFirst, but the target is a depot. Neighbours are first scored by
    /// straight-line XZ distance from their midpoint to the depot, then re-ranked by
    /// searchFirstFive before searchTruck runs. Returns null for a null depot or a start road with
    /// no neighbours.
    /// </summary>
    public static RoadScript searchPathFirstTruck(RoadScript start, TruckDepot endTarget)
    {

        if (endTarget == null)
        {
            found = false;
            return null;
        }

        if (seedSource > 200000000)
            seedSource = int.MinValue;


        referenceX = endTarget.transform.position.x;
        referenceZ = endTarget.transform.position.z;

        startP = new Vector2(referenceX, referenceZ);

        calcQueue.Clear();
        queueDistances.Clear();


        if (start.roadA1)
        {
            calcQueue.Add(start.roadA1);
            // Starting score is the neighbour's own distance; searchFirstFive only lowers it when
            // a road six hops further out is nearer.
            queueDistances.Add(calculateDistance(start.roadA1.midPoint.position));
        }
        if (start.roadA2)
        {
            calcQueue.Add(start.roadA2);
            queueDistances.Add(calculateDistance(start.roadA2.midPoint.position));
        }
        if (start.roadA3)
        {
            calcQueue.Add(start.roadA3);
            queueDistances.Add(calculateDistance(start.roadA3.midPoint.position));
        }


        if (start.roadB1)
        {
            calcQueue.Add(start.roadB1);
            queueDistances.Add(calculateDistance(start.roadB1.midPoint.position));
        }
        if (start.roadB2)
        {
            calcQueue.Add(start.roadB2);
            queueDistances.Add(calculateDistance(start.roadB2.midPoint.position));
        }
        if (start.roadB3)
        {
            calcQueue.Add(start.roadB3);
            queueDistances.Add(calculateDistance(start.roadB3.midPoint.position));
        }



        if (calcQueue.Count == 0)
            return null;

        maxX = referenceX + targetableDistance;
        minX = referenceX - targetableDistance;

        maxZ = referenceZ + targetableDistance;
        minZ = referenceZ - targetableDistance;

        cityUpX = referenceX + 5;
        cityDownX = referenceX - 5;
        cityUpZ = referenceZ + 5;
        cityDownZ = referenceZ - 5;

        currentSeed = seedSource++;

        start.calcSeed = currentSeed;

        startRoadsUnused.Clear();

        // calcQueue is still filled at this point, so searchFirstFive ranks the candidates and
        // pushes them itself.
        searchFirstFive();
        searchTruck(endTarget);
        calcStack.Clear();
        wideSearch(start);

        return output;
    }

    /// <summary>
    /// Moves everything on calcStack into calcQueue and scores each road by its Manhattan XZ
    /// distance to the target plus its stored hop count. It sorts ascending and pushes back, so the
    /// highest score ends on top. Expects queueDistances empty on entry, since scores are appended
    /// by queue index.
    /// </summary>
    static void reformPush()
    {
        // Enumerating a Stack yields items from top to bottom.
        calcQueue.AddRange(calcStack);
        calcStack.Clear();

        for (int a = 0; a < calcQueue.Count; a++)
        {
            queueDistances.Add(Mathf.Abs(startP.x - calcQueue[a].midPoint.position.x) + Mathf.Abs(startP.y - calcQueue[a].midPoint.position.z) + calcQueue[a].distanceFromSearchPoint);
        }




        // Bubble sort on the paired lists; each swap moves a road and its score together, so
        // indexes stay aligned.
        bool swapped = true;
        while (swapped)
        {
            swapped = false;
            for (int a = 0; a < calcQueue.Count - 1; a++)
            {
                if (queueDistances[a + 1] < queueDistances[a])
                {
                    swapped = true;
                    RoadScript swapTmp = calcQueue[a];
                    calcQueue[a] = calcQueue[a + 1];
                    calcQueue[a + 1] = swapTmp;

                    float swapTmp2 = queueDistances[a];
                    queueDistances[a] = queueDistances[a + 1];
                    queueDistances[a + 1] = swapTmp2;
                }
            }
        }

        for (int a = 0; a < calcQueue.Count; a++)
        {
            Debug.Log(queueDistances[a] + "  " + calcQueue[a].midPoint.position + "   " + startP);
            calcStack.Push(calcQueue[a]);
        }

        calcQueue.Clear();
        queueDistances.Clear();
    }


    /// <summary>
    /// Sorts calcQueue by score, largest first, then pushes in that order so the smallest score
    /// ends on top. Scores 3, 9, 5 become 9, 5, 3, leaving 3 on top. Each pushed road is stamped
    /// with currentSeed, which marks it visited, and given writeDist as its hop count. Both lists
    /// are cleared afterwards; an empty queue does nothing.
    /// </summary>
    static void sortAndPush(int writeDist)
    {
        bool swapped = true;
        while (swapped)
        {
            swapped = false;
            for (int a = 0; a < calcQueue.Count - 1; a++)
            {
                // The strict comparison never swaps equal scores, so ties keep their insertion
                // order.
                if (queueDistances[a + 1] > queueDistances[a])
                {
                    swapped = true;
                    RoadScript swapTmp = calcQueue[a];
                    calcQueue[a] = calcQueue[a + 1];
                    calcQueue[a + 1] = swapTmp;

                    float swapTmp2 = queueDistances[a];
                    queueDistances[a] = queueDistances[a + 1];
                    queueDistances[a + 1] = swapTmp2;
                }
            }
        }


        for (int a = 0; a < calcQueue.Count; a++)
        {
            RoadScript r = calcQueue[a];
            // Stamping at push time rather than pop time means a road reaches the stack at most
            // once per seed.
            r.calcSeed = currentSeed;
            r.distanceFromSearchPoint = writeDist;
            calcStack.Push(r);
        }

        calcQueue.Clear();
        queueDistances.Clear();
    }

    static void searchBrute(CityScript endCity)
    {
    }


    /// <summary>
    /// Picks the next road from start toward endCity, leaving through end B when searchFromEndB is
    /// set and end A otherwise. A null endCityStation is replaced by the city's station whose
    /// transform is nearest to start's midpoint in XZ. A neighbour on the chosen end that is a
    /// station road of endCity is returned at once and becomes closestStation.
    /// </summary>
    public static RoadScript searchPath(RoadScript start, BusStation endCityStation, CityScript endCity, bool searchFromEndB)
    {

        // A single exit on this end leaves no choice, so it is returned before any shared state is
        // touched; found and closestStation keep their earlier values.
        if (searchFromEndB)
        {
            if (start.roadB1 != null && start.roadB2 == null && start.roadB3 == null)
                return start.roadB1;
            else if (start.roadB1 == null && start.roadB2 != null && start.roadB3 == null)
                return start.roadB2;
            else if (start.roadB1 == null && start.roadB2 == null && start.roadB3 != null)
                return start.roadB3;

        }
        else
        {
            if (start.roadA1 != null && start.roadA2 == null && start.roadA3 == null)
                return start.roadA1;
            else if (start.roadA1 == null && start.roadA2 != null && start.roadA3 == null)
                return start.roadA2;
            else if (start.roadA1 == null && start.roadA2 == null && start.roadA3 != null)
                return start.roadA3;
        }






        // Returns null, with found cleared, when the city has no stations.
        if (endCityStation == null)
        {
            if (endCity.allBusStations.Count == 0)
            {
                found = false;
                return null;
            }
            else if (endCity.allBusStations.Count == 1)
            {
                endCityStation = endCity.allBusStations[0];
            }
            else
            {
                float closest = 1000000;

                Vector2 checkPos = new Vector2(start.midPoint.position.x, start.midPoint.position.z);

                for (int a = 0; a < endCity.allBusStations.Count; a++)
                {
                    // Distance is measured from the station's transform here, whereas
                    // searchPathFirst uses the station road's midpoint.
                    Vector3 p = endCity.allBusStations[a].transform.position;
                    float d = Vector2.Distance(new Vector2(p.x, p.z), checkPos);
                    if (d < closest)
                    {
                        closest = d;
                        endCityStation = endCity.allBusStations[a];
                    }
                }
            }
        }

        calcQueue.Clear();
        queueDistances.Clear();

        referenceX = endCityStation.transform.position.x;
        referenceZ = endCityStation.transform.position.z;

        startP = new Vector2(referenceX, referenceZ);

        // Emptied here; search refills it.
        startRoadsUnused.Clear();

        maxX = referenceX + targetableDistance;
        minX = referenceX - targetableDistance;

        maxZ = referenceZ + targetableDistance;
        minZ = referenceZ - targetableDistance;

        cityUpX = referenceX + 5;
        cityDownX = referenceX - 5;
        cityUpZ = referenceZ + 5;
        cityDownZ = referenceZ - 5;

        bool directConnection = (calcQueue.Count > 0 && calcQueue[0].midPoint.position.x > cityDownX && calcQueue[0].midPoint.position.x < cityUpX && calcQueue[0].midPoint.position.z > cityUpZ && calcQueue[0].midPoint.position.z < cityDownZ);






        if(searchFromEndB)
        {
            if (start.roadB1)
            {
                // A neighbour that is itself a station road of endCity ends the call before any
                // seed is taken or search state is written.
                if (start.roadB1.station != null && start.roadB1.station.city == endCity)
                {
                    closestStation = start.roadB1.station;
                    return start.roadB1;
                }
                calcQueue.Add(start.roadB1);
                // When directConnection holds, every candidate gets the same score and keeps its
                // slot order. Otherwise each candidate is scored by its XZ distance to the target.
                if (directConnection)
                    queueDistances.Add(1000);
                else
                    queueDistances.Add(calculateDistance(start.roadB1.midPoint.position));
            }
            if (start.roadB2)
            {
                if (start.roadB2.station != null && start.roadB2.station.city == endCity)
                {
                    closestStation = start.roadB2.station;
                    return start.roadB2;
                }
                calcQueue.Add(start.roadB2);
                if (directConnection)
                    queueDistances.Add(1000);
                else
                    queueDistances.Add(calculateDistance(start.roadB2.midPoint.position));
            }
            if (start.roadB3)
            {
                if (start.roadB3.station != null && start.roadB3.station.city == endCity)
                {
                    closestStation = start.roadB3.station;
                    return start.roadB3;
                }
                calcQueue.Add(start.roadB3);
                if (directConnection)
                    queueDistances.Add(1000);
                else
                    queueDistances.Add(calculateDistance(start.roadB3.midPoint.position));
            }
        }
        else
        {
            if (start.roadA1)
            {
                if (start.roadA1.station != null && start.roadA1.station.city == endCity)
                {
                    closestStation = start.roadA1.station;
                    return start.roadA1;
                }
                calcQueue.Add(start.roadA1);
                if (directConnection)
                    queueDistances.Add(1000);
                else
                    queueDistances.Add(calculateDistance(start.roadA1.midPoint.position));
            }
            if (start.roadA2)
            {
                if (start.roadA2.station != null && start.roadA2.station.city == endCity)
                {
                    closestStation = start.roadA2.station;
                    return start.roadA2;
                }
                calcQueue.Add(start.roadA2);
                if (directConnection)
                    queueDistances.Add(1000);
                else
                    queueDistances.Add(calculateDistance(start.roadA2.midPoint.position));
            }
            if (start.roadA3)
            {
                if (start.roadA3.station != null && start.roadA3.station.city == endCity)
                {
                    closestStation = start.roadA3.station;
                    return start.roadA3;
                }
                calcQueue.Add(start.roadA3);
                if (directConnection)
                    queueDistances.Add(1000);
                else
                    queueDistances.Add(calculateDistance(start.roadA3.midPoint.position));
            }
        }
       
        // The seed is taken after the direct station checks, so those returns consume none.
        currentSeed = seedSource++;

        start.calcSeed = currentSeed;

        // The direct branch skips the lookahead and pushes the candidates as scored; the other
        // branch ranks them with searchFirstFive first.
        if (directConnection)
        {

            sortAndPush(1);
            search(endCity, 1);
            calcStack.Clear();
            wideSearch(start);
        }
        else
        {

            searchFirstFive();
            search(endCity, 1);
            calcStack.Clear();
            wideSearch(start);
        }
        return output;
    }

    /// <summary>
    /// True when r is in the layer being expanded or the one before it, which stops the lookahead
    /// from stepping straight back. Roads further back, and duplicates within nextLayer, are not
    /// excluded. Both checks are linear scans.
    /// </summary>
    private static bool doubleContains(RoadScript r)
    {
        return (lastLayer.Contains(r) || prevLayer.Contains(r));
    }

    /// <summary>
    /// Ranks each candidate in calcQueue by a breadth lookahead of six layers. A candidate's score
    /// is lowered to the smallest XZ distance to the target among roads six hops beyond it.
    /// sortAndPush(1) then pushes the candidates, so the one whose sixth layer gets nearest is
    /// popped first. Roads here are never stamped with seeds, so the lookahead does not affect
    /// later visited checks.
    /// </summary>
    static void searchFirstFive()
    {
        lastLayer.Clear();
        prevLayer.Clear();
        nextLayer.Clear();

        for (int a = 0; a < calcQueue.Count; a++)
        {
            // Each candidate's lookahead starts from fresh, empty layers.
            lastLayer.Clear();
            prevLayer.Clear();
            nextLayer.Clear();
            lastLayer.Add(calcQueue[a]);
            // Layers 1 to 5 collect neighbours into nextLayer. On layer 6 (maxDistanceWideSearch -
            // 1) the neighbours are scored instead of kept, so scores come only from roads exactly
            // six hops past the candidate. If none exists, the candidate keeps its starting score.
            for (int layer = 1; layer < maxDistanceWideSearch; layer++)
            {
                for (int b = 0; b < lastLayer.Count; b++)
                {
                    RoadScript r = lastLayer[b];

                    if (r.roadA1 && !doubleContains(r.roadA1))
                    {
                        // While insideTargetSquare is false every neighbour counts; while it is
                        // true, only neighbours within ±targetableDistance of the target count.
                        if (!insideTargetSquare || verifyPoint(r.roadA1.midPoint.position))
                        {
                            if (layer == maxDistanceWideSearch - 1)
                            {
                                float tmp = calculateDistance(r.roadA1.midPoint.position);
                                // Keeps the minimum: a candidate starting at 40 with sixth-layer
                                // roads at 25 and 31 ends at 25.
                                if (tmp < queueDistances[a])
                                {
                                    queueDistances[a] = tmp;
                                }
                            }
                            else
                            {
                                nextLayer.Add(r.roadA1);
                            }
                        }
                    }
                    if (r.roadA2 && !doubleContains(r.roadA2))
                    {
                        if (!insideTargetSquare || verifyPoint(r.roadA2.midPoint.position))
                        {
                            if (layer == maxDistanceWideSearch - 1)
                            {
                                float tmp = calculateDistance(r.roadA2.midPoint.position);
                                if (tmp < queueDistances[a])
                                {
                                    queueDistances[a] = tmp;
                                }
                            }
                            else
                            {
                                nextLayer.Add(r.roadA2);
                            }
                        }
                    }
                    if (r.roadA3 && !doubleContains(r.roadA3))
                    {
                        if (!insideTargetSquare || verifyPoint(r.roadA3.midPoint.position))
                        {
                            if (layer == maxDistanceWideSearch - 1)
                            {
                                float tmp = calculateDistance(r.roadA3.midPoint.position);
                                if (tmp < queueDistances[a])
                                {
                                    queueDistances[a] = tmp;
                                }
                            }
                            else
                            {
                                nextLayer.Add(r.roadA3);
                            }
                        }
                    }

                    if (r.roadB1 && !doubleContains(r.roadB1))
                    {
                        if (!insideTargetSquare || verifyPoint(r.roadB1.midPoint.position))
                        {
                            if (layer == maxDistanceWideSearch - 1)
                            {
                                float tmp = calculateDistance(r.roadB1.midPoint.position);
                                if (tmp < queueDistances[a])
                                {
                                    queueDistances[a] = tmp;
                                }
                            }
                            else
                            {
                                nextLayer.Add(r.roadB1);
                            }
                        }
                    }
                    if (r.roadB2 && !doubleContains(r.roadB2))
                    {
                        if (!insideTargetSquare || verifyPoint(r.roadB2.midPoint.position))
                        {
                            if (layer == maxDistanceWideSearch - 1)
                            {
                                float tmp = calculateDistance(r.roadB2.midPoint.position);
                                if (tmp < queueDistances[a])
                                {
                                    queueDistances[a] = tmp;
                                }
                            }
                            else
                            {
                                nextLayer.Add(r.roadB2);
                            }
                        }
                    }
                    if (r.roadB3 && !doubleContains(r.roadB3))
                    {
                        if (!insideTargetSquare || verifyPoint(r.roadB3.midPoint.position))
                        {
                            if (layer == maxDistanceWideSearch - 1)
                            {
                                float tmp = calculateDistance(r.roadB3.midPoint.position);
                                if (tmp < queueDistances[a])
                                {
                                    queueDistances[a] = tmp;
                                }
                            }
                            else
                            {
                                nextLayer.Add(r.roadB3);
                            }
                        }
                    }
                }
                // Rotation: the old prevLayer is emptied and reused as nextLayer, lastLayer
                // becomes prevLayer, and the collected nextLayer becomes the layer to expand.
                // After the last layer there is nothing left to rotate.
                if (layer != maxDistanceWideSearch - 1)
                {
                    prevLayer.Clear();

                    List<RoadScript> tmp = prevLayer;
                    prevLayer = lastLayer;
                    lastLayer = nextLayer;
                    nextLayer = tmp;

                }
            }
        }
        // calcQueue still holds the candidates in their original order, now with lowered scores.
        sortAndPush(1);
    }





    /// <summary>
    /// Greedy depth-first search from the roads on calcStack toward a station of end. The unvisited
    /// neighbours of each popped road are scored by XZ distance to the target and pushed with the
    /// popped hop count plus one, so the nearest is explored next. The search stops at the first
    /// neighbour whose station belongs to end; if the stack empties first, found is false. output
    /// is the last popped road at startDist, which is the first hop of the branch being explored.
    /// </summary>
    static void search(CityScript end, int startDist)
    {
        found = true;
        insideTargetSquare = false;

        // Snapshot of the starting roads, taken before any pop, for wideSearch.
        startRoadsUnused.AddRange(calcStack);

        while (calcStack.Count > 0)
        {
            RoadScript r = calcStack.Pop();

            // In depth-first order, every road popped after this one and before the next road at
            // startDist descends from it.
            if (r.distanceFromSearchPoint == startDist)
            {
                output = r;
            }

            // Roads at maxDistance hops or more are popped but not expanded.
            if (r.distanceFromSearchPoint < maxDistance)
            {

                if (!insideTargetSquare)
                {
                    if (r.midPoint.position.x > cityDownX && r.midPoint.position.x < cityUpX && r.midPoint.position.z > cityUpZ && r.midPoint.position.z < cityDownZ)
                    {
                        insideTargetSquare = true;
                    }
                }

                // A neighbour already stamped with currentSeed was pushed earlier in this search
                // and is skipped.
                if (r.roadA1 && r.roadA1.calcSeed != currentSeed)
                {
                    // The target check runs before the square filter, so a station road is
                    // accepted even outside the square.
                    if (r.roadA1.station != null && r.roadA1.station.city == end)
                    {
                        // Returning here leaves the rest of the stack for the caller to clear.
                        // finalRoad itself is never stamped or given a hop count in this search.
                        closestStation = r.roadA1.station;
                        finalRoad = r.roadA1;
                        furthestDistance = r.distanceFromSearchPoint + 1;

                        return;
                    }
                    else if (!insideTargetSquare || verifyPoint(r.roadA1.midPoint.position))
                    {
                        calcQueue.Add(r.roadA1);
                        queueDistances.Add(calculateDistance(r.roadA1.midPoint.position));
                    }
                }
                if (r.roadA2 && r.roadA2.calcSeed != currentSeed)
                {
                    if (r.roadA2.station != null && r.roadA2.station.city == end)
                    {
                        closestStation = r.roadA2.station;
                        finalRoad = r.roadA2;
                        furthestDistance = r.distanceFromSearchPoint;

                        return;
                    }
                    else if (!insideTargetSquare || verifyPoint(r.roadA2.midPoint.position))
                    {
                        calcQueue.Add(r.roadA2);
                        queueDistances.Add(calculateDistance(r.roadA2.midPoint.position));
                    }
                }
                if (r.roadA3 && r.roadA3.calcSeed != currentSeed)
                {
                    if (r.roadA3.station != null && r.roadA3.station.city == end)
                    {
                        closestStation = r.roadA3.station;
                        finalRoad = r.roadA3;
                        furthestDistance = r.distanceFromSearchPoint;

                        return;
                    }
                    else if (!insideTargetSquare || verifyPoint(r.roadA3.midPoint.position))
                    {
                        calcQueue.Add(r.roadA3);
                        queueDistances.Add(calculateDistance(r.roadA3.midPoint.position));
                    }
                }
                if (r.roadB1 && r.roadB1.calcSeed != currentSeed)
                {
                    if (r.roadB1.station != null && r.roadB1.station.city == end)
                    {
                        closestStation = r.roadB1.station;
                        finalRoad = r.roadB1;
                        furthestDistance = r.distanceFromSearchPoint;

                        return;
                    }
                    else if (!insideTargetSquare || verifyPoint(r.roadB1.midPoint.position))
                    {
                        calcQueue.Add(r.roadB1);
                        queueDistances.Add(calculateDistance(r.roadB1.midPoint.position));
                    }
                }
                if (r.roadB2 && r.roadB2.calcSeed != currentSeed)
                {
                    if (r.roadB2.station != null && r.roadB2.station.city == end)
                    {
                        closestStation = r.roadB2.station;
                        finalRoad = r.roadB2;
                        furthestDistance = r.distanceFromSearchPoint;

                        return;
                    }
                    else if (!insideTargetSquare || verifyPoint(r.roadB2.midPoint.position))
                    {
                        calcQueue.Add(r.roadB2);
                        queueDistances.Add(calculateDistance(r.roadB2.midPoint.position));
                    }
                }
                if (r.roadB3 && r.roadB3.calcSeed != currentSeed)
                {
                    if (r.roadB3.station != null && r.roadB3.station.city == end)
                    {
                        closestStation = r.roadB3.station;
                        finalRoad = r.roadB3;
                        furthestDistance = r.distanceFromSearchPoint;

                        return;
                    }
                    else if (!insideTargetSquare || verifyPoint(r.roadB3.midPoint.position))
                    {
                        calcQueue.Add(r.roadB3);
                        queueDistances.Add(calculateDistance(r.roadB3.midPoint.position));
                    }
                }

                // Pushed on top of the remaining stack, so this road's neighbours are explored
                // before any of its siblings.
                if (calcQueue.Count != 0)
                    sortAndPush(r.distanceFromSearchPoint + 1);
            }
        }

        found = false;
    }

    /// <summary>
    /// Same depth-first search as search, but the target is a road whose depot is end, and the
    /// first-hop count is fixed at 1. Every neighbour scores 1000, so sortAndPush makes no swaps
    /// and the B3 neighbour, pushed last, is explored first; no distance guidance applies after the
    /// initial ranking. furthestDistance is set to the popped road's hop count plus one.
    /// </summary>
    static void searchTruck(TruckDepot end)
    {
        found = true;
        insideTargetSquare = false;

        startRoadsUnused.AddRange(calcStack);

        while (calcStack.Count > 0)
        {
            RoadScript r = calcStack.Pop();

            if (r.distanceFromSearchPoint == 1)
            {
                output = r;
            }

            if (r.distanceFromSearchPoint < maxDistance)
            {

                if (!insideTargetSquare)
                {
                    if (r.midPoint.position.x > cityDownX && r.midPoint.position.x < cityUpX && r.midPoint.position.z > cityUpZ && r.midPoint.position.z < cityDownZ)
                    {
                        insideTargetSquare = true;
                    }
                }

                if (r.roadA1 && r.roadA1.calcSeed != currentSeed)
                {
                    // A reference comparison against the depot object; closestStation is not
                    // touched.
                    if (r.roadA1.depot == end)
                    {
                        finalRoad = r.roadA1;
                        furthestDistance = r.distanceFromSearchPoint + 1;

                        return;
                    }
                    else if (!insideTargetSquare || verifyPoint(r.roadA1.midPoint.position))
                    {
                        calcQueue.Add(r.roadA1);
                        queueDistances.Add(1000);
                    }
                }
                if (r.roadA2 && r.roadA2.calcSeed != currentSeed)
                {
                    if (r.roadA2.depot == end)
                    {
                        finalRoad = r.roadA2;
                        furthestDistance = r.distanceFromSearchPoint + 1;

                        return;
                    }
                    else if (!insideTargetSquare || verifyPoint(r.roadA2.midPoint.position))
                    {
                        calcQueue.Add(r.roadA2);
                        queueDistances.Add(1000);
                    }
                }
                if (r.roadA3 && r.roadA3.calcSeed != currentSeed)
                {
                    if (r.roadA3.depot == end)
                    {
                        finalRoad = r.roadA3;
                        furthestDistance = r.distanceFromSearchPoint + 1;
                        return;
                    }
                    else if (!insideTargetSquare || verifyPoint(r.roadA3.midPoint.position))
                    {
                        calcQueue.Add(r.roadA3);
                        queueDistances.Add(1000);
                    }
                }
                if (r.roadB1 && r.roadB1.calcSeed != currentSeed)
                {
                    if (r.roadB1.depot == end)
                    {
                        finalRoad = r.roadB1;
                        furthestDistance = r.distanceFromSearchPoint + 1;
                        return;
                    }
                    else if (!insideTargetSquare || verifyPoint(r.roadB1.midPoint.position))
                    {
                        calcQueue.Add(r.roadB1);
                        queueDistances.Add(1000);
                    }
                }
                if (r.roadB2 && r.roadB2.calcSeed != currentSeed)
                {
                    if (r.roadB2.depot == end)
                    {
                        finalRoad = r.roadB2;
                        furthestDistance = r.distanceFromSearchPoint + 1;
                        return;
                    }
                    else if (!insideTargetSquare || verifyPoint(r.roadB2.midPoint.position))
                    {
                        calcQueue.Add(r.roadB2);
                        queueDistances.Add(1000);
                    }
                }
                if (r.roadB3 && r.roadB3.calcSeed != currentSeed)
                {
                    if (r.roadB3.depot == end)
                    {
                        finalRoad = r.roadB3;
                        furthestDistance = r.distanceFromSearchPoint + 1;
                        return;
                    }
                    else if (!insideTargetSquare || verifyPoint(r.roadB3.midPoint.position))
                    {
                        calcQueue.Add(r.roadB3);
                        queueDistances.Add(1000);
                    }
                }

                if (calcQueue.Count != 0)
                    sortAndPush(r.distanceFromSearchPoint + 1);
            }
        }

        found = false;
    }


    /// <summary>
    /// Truck version of searchPath. It leaves start through end B or end A and returns the only
    /// neighbour on that end without searching, or returns at once a neighbour whose depot is
    /// endCityStation. Otherwise the neighbours are scored and searched with searchTruck, and
    /// wideSearch may swap the chosen first hop. endCityStation's transform is read before any
    /// check, so it must not be null.
    /// </summary>
    public static RoadScript searchPathTruck(RoadScript start, TruckDepot endCityStation, bool searchFromEndB)
    {

        if (searchFromEndB)
        {
            if (start.roadB1 != null && start.roadB2 == null && start.roadB3 == null)
                return start.roadB1;
            else if (start.roadB1 == null && start.roadB2 != null && start.roadB3 == null)
                return start.roadB2;
            else if (start.roadB1 == null && start.roadB2 == null && start.roadB3 != null)
                return start.roadB3;

        }
        else
        {
            if (start.roadA1 != null && start.roadA2 == null && start.roadA3 == null)
                return start.roadA1;
            else if (start.roadA1 == null && start.roadA2 != null && start.roadA3 == null)
                return start.roadA2;
            else if (start.roadA1 == null && start.roadA2 == null && start.roadA3 != null)
                return start.roadA3;
        }




        calcQueue.Clear();
        queueDistances.Clear();

        referenceX = endCityStation.transform.position.x;
        referenceZ = endCityStation.transform.position.z;

        startP = new Vector2(referenceX, referenceZ);

        maxX = referenceX + targetableDistance;
        minX = referenceX - targetableDistance;

        maxZ = referenceZ + targetableDistance;
        minZ = referenceZ - targetableDistance;

        cityUpX = referenceX + 5;
        cityDownX = referenceX - 5;
        cityUpZ = referenceZ + 5;
        cityDownZ = referenceZ - 5;

        bool directConnection = (calcQueue.Count > 0 && calcQueue[0].midPoint.position.x > cityDownX && calcQueue[0].midPoint.position.x < cityUpX && calcQueue[0].midPoint.position.z > cityUpZ && calcQueue[0].midPoint.position.z < cityDownZ);






        if (searchFromEndB)
        {
            if (start.roadB1)
            {
                // Match by depot reference ends the call before a seed is taken.
                if (start.roadB1.depot == endCityStation)
                {
                    return start.roadB1;
                }
                calcQueue.Add(start.roadB1);
                if (directConnection)
                    queueDistances.Add(1000);
                else
                    queueDistances.Add(calculateDistance(start.roadB1.midPoint.position));
            }
            if (start.roadB2)
            {
                if (start.roadB2.depot == endCityStation)
                {
                    return start.roadB2;
                }
                calcQueue.Add(start.roadB2);
                if (directConnection)
                    queueDistances.Add(1000);
                else
                    queueDistances.Add(calculateDistance(start.roadB2.midPoint.position));
            }
            if (start.roadB3)
            {
                if (start.roadB3.depot == endCityStation)
                {
                    return start.roadB3;
                }
                calcQueue.Add(start.roadB3);
                if (directConnection)
                    queueDistances.Add(1000);
                else
                    queueDistances.Add(calculateDistance(start.roadB3.midPoint.position));
            }
        }
        else
        {
            if (start.roadA1)
            {
                if (start.roadA1.depot == endCityStation)
                {
                    return start.roadA1;
                }
                calcQueue.Add(start.roadA1);
                if (directConnection)
                    queueDistances.Add(1000);
                else
                    queueDistances.Add(calculateDistance(start.roadA1.midPoint.position));
            }
            if (start.roadA2)
            {
                if (start.roadA2.depot == endCityStation)
                {
                    return start.roadA2;
                }
                calcQueue.Add(start.roadA2);
                if (directConnection)
                    queueDistances.Add(1000);
                else
                    queueDistances.Add(calculateDistance(start.roadA2.midPoint.position));
            }
            if (start.roadA3)
            {
                if (start.roadA3.depot == endCityStation)
                {
                    return start.roadA3;
                }
                calcQueue.Add(start.roadA3);
                if (directConnection)
                    queueDistances.Add(1000);
                else
                    queueDistances.Add(calculateDistance(start.roadA3.midPoint.position));
            }
        }

        // The seed is taken only after the direct depot checks.
        currentSeed = seedSource++;

        startRoadsUnused.Clear();

        start.calcSeed = currentSeed;
        
        // The direct branch pushes the candidates as scored; the other branch ranks them by
        // lookahead first.
        if (directConnection)
        {

            sortAndPush(1);
            searchTruck(endCityStation);
            calcStack.Clear();
            wideSearch(start);
        }
        else
        {
            searchFirstFive();
            searchTruck(endCityStation);
            calcStack.Clear();
            wideSearch(start);
        }
        return output;
    }





    /// <summary>
    /// Looks for a first-hop road whose branch joins the found path in fewer hops than the path
    /// itself. It walks back from finalRoad, stamping path roads, then breadth-searches from every
    /// road in startRoadsUnused up to maxDistanceWideSearch hops. A branch that reaches a path road
    /// with a stored hop count above its own depth plus one makes its first hop the new output.
    /// Does nothing when no first hops were saved or finalRoad is null.
    /// </summary>
    public static void wideSearch(RoadScript fromTheRoad)
    {
        if (startRoadsUnused.Count == 0 || finalRoad == null)
            return;

        // Two fresh seeds: newSeed marks path roads and fromTheRoadSeed marks roads the breadth
        // search has reached. Both differ from recent stamps.
        int newSeed = seedSource++;

        int fromTheRoadSeed = seedSource++;

        bool firstDecrement = true;
        // Walk back: each step moves to a neighbour whose hop count equals furthestDistance and
        // counts down, so the loop ends after the road at hop 1 is stamped. For a target found
        // from r at hop 3, r, its hop-2 parent and the hop-1 road are stamped. Several ifs can
        // match in one pass, each continuing from the road just reached.
        while (furthestDistance > 0)
        {
            bool notFound = true;
            if (finalRoad.roadA1 && finalRoad.roadA1.distanceFromSearchPoint == furthestDistance)
            {
                furthestDistance--;
                finalRoad = finalRoad.roadA1;
                finalRoad.calcSeed = newSeed;
                notFound = false;
            }
            if (finalRoad.roadA2 && finalRoad.roadA2.distanceFromSearchPoint == furthestDistance)
            {
                furthestDistance--;
                finalRoad = finalRoad.roadA2;
                finalRoad.calcSeed = newSeed;
                notFound = false;
            }
            if (finalRoad.roadA3 && finalRoad.roadA3.distanceFromSearchPoint == furthestDistance)
            {
                furthestDistance--;
                finalRoad = finalRoad.roadA3;
                finalRoad.calcSeed = newSeed;
                notFound = false;
            }
            if (finalRoad.roadB1 && finalRoad.roadB1.distanceFromSearchPoint == furthestDistance)
            {
                furthestDistance--;
                finalRoad = finalRoad.roadB1;
                finalRoad.calcSeed = newSeed;
                notFound = false;
            }
            if (finalRoad.roadB2 && finalRoad.roadB2.distanceFromSearchPoint == furthestDistance)
            {
                furthestDistance--;
                finalRoad = finalRoad.roadB2;
                finalRoad.calcSeed = newSeed;
                notFound = false;
            }
            if (finalRoad.roadB3 && finalRoad.roadB3.distanceFromSearchPoint == furthestDistance)
            {
                furthestDistance--;
                finalRoad = finalRoad.roadB3;
                finalRoad.calcSeed = newSeed;
                notFound = false;
            }

            // On the first miss the expected count drops by one and the walk retries, which
            // crosses a gap of one. A second miss abandons the wide search and leaves output as
            // search set it.
            if (notFound)
            {
                if (firstDecrement)
                {
                    firstDecrement = false;
                    furthestDistance--;
                }
                else
                    return;
            }

        }
        
        // From here on, a calcSeed equal to currentSeed identifies a path road.
        currentSeed = newSeed;
        
        // Each first hop starts its own branch and serves as its own reference.
        for (int a = 0; a < startRoadsUnused.Count; a++)
        {
            startRoadsQueue.Enqueue(startRoadsUnused[a]);
            startRoadsQueueReference.Enqueue(startRoadsUnused[a]);
        }

        // Stamped so that no branch passes back through the start road.
        fromTheRoad.calcSeed = fromTheRoadSeed;
        while (startRoadsQueue.Count > 0)
        {
            RoadScript r = startRoadsQueue.Dequeue();
            RoadScript reference = startRoadsQueueReference.Dequeue();

            // Branch depth cap. First hops keep the hop count of 1 that sortAndPush gave them;
            // deeper branch roads get their depth written below.
            if (r.distanceFromSearchPoint < maxDistanceWideSearch)
            {
                if (r.roadA1 && r.roadA1.calcSeed != fromTheRoadSeed)
                {
                    // Joins the path. If the path road's hop count is greater than this branch
                    // would give it, the branch is shorter. Example: path X(1), Y(2), Z(3), W(4);
                    // first hop P reaches Q at 2, and Q touches W, so 4 > 3 and output becomes P.
                    // A path road that gives no saving is neither queued nor stamped, so other
                    // branches test it too.
                    if (r.roadA1.calcSeed == currentSeed)
                    {
                        if (r.roadA1.distanceFromSearchPoint > r.distanceFromSearchPoint + 1)
                        {
                            output = reference;
                            // break leaves the while loop, so the first shortcut found in breadth
                            // order wins.
                            break;
                        }
                    }
                    else
                    {
                        // A road off the path joins this branch. It is stamped so no other branch
                        // takes it, and its hop count is set for the depth cap and later
                        // comparisons.
                        startRoadsQueueReference.Enqueue(reference);
                        startRoadsQueue.Enqueue(r.roadA1);
                        r.roadA1.calcSeed = fromTheRoadSeed;
                        r.roadA1.distanceFromSearchPoint = r.distanceFromSearchPoint + 1;
                    }
                }
                if (r.roadA2 && r.roadA2.calcSeed != fromTheRoadSeed)
                {
                    if (r.roadA2.calcSeed == currentSeed)
                    {
                        if (r.roadA2.distanceFromSearchPoint > r.distanceFromSearchPoint + 1)
                        {
                            output = reference;
                            break;
                        }
                    }
                    else
                    {
                        startRoadsQueueReference.Enqueue(reference);
                        startRoadsQueue.Enqueue(r.roadA2);
                        r.roadA2.calcSeed = fromTheRoadSeed;
                        r.roadA2.distanceFromSearchPoint = r.distanceFromSearchPoint + 1;
                    }
                }
                if (r.roadA3 && r.roadA3.calcSeed != fromTheRoadSeed)
                {
                    if (r.roadA3.calcSeed == currentSeed)
                    {
                        if (r.roadA3.distanceFromSearchPoint > r.distanceFromSearchPoint + 1)
                        {
                            output = reference;
                            break;
                        }
                    }
                    else
                    {
                        startRoadsQueueReference.Enqueue(reference);
                        startRoadsQueue.Enqueue(r.roadA3);
                        r.roadA3.calcSeed = fromTheRoadSeed;
                        r.roadA3.distanceFromSearchPoint = r.distanceFromSearchPoint + 1;
                    }
                }
                if (r.roadB1 && r.roadB1.calcSeed != fromTheRoadSeed)
                {
                    if (r.roadB1.calcSeed == currentSeed)
                    {
                        if (r.roadB1.distanceFromSearchPoint > r.distanceFromSearchPoint + 1)
                        {
                            output = reference;
                            break;
                        }
                    }
                    else
                    {
                        startRoadsQueueReference.Enqueue(reference);
                        startRoadsQueue.Enqueue(r.roadB1);
                        r.roadB1.calcSeed = fromTheRoadSeed;
                        r.roadB1.distanceFromSearchPoint = r.distanceFromSearchPoint + 1;
                    }
                }
                if (r.roadB2 && r.roadB2.calcSeed != fromTheRoadSeed)
                {
                    if (r.roadB2.calcSeed == currentSeed)
                    {
                        if (r.roadB2.distanceFromSearchPoint > r.distanceFromSearchPoint + 1)
                        {
                            output = reference;
                            break;
                        }
                    }
                    else
                    {
                        startRoadsQueueReference.Enqueue(reference);
                        startRoadsQueue.Enqueue(r.roadB2);
                        r.roadB2.calcSeed = fromTheRoadSeed;
                        r.roadB2.distanceFromSearchPoint = r.distanceFromSearchPoint + 1;
                    }
                }
                if (r.roadB3 && r.roadB3.calcSeed != fromTheRoadSeed)
                {
                    if (r.roadB3.calcSeed == currentSeed)
                    {
                        if (r.roadB3.distanceFromSearchPoint > r.distanceFromSearchPoint + 1)
                        {
                            output = reference;
                            break;
                        }
                    }
                    else
                    {
                        startRoadsQueueReference.Enqueue(reference);
                        startRoadsQueue.Enqueue(r.roadB3);
                        r.roadB3.calcSeed = fromTheRoadSeed;
                        r.roadB3.distanceFromSearchPoint = r.distanceFromSearchPoint + 1;
                    }
                }
            }
        }



        // Both queues are cleared, including entries left over when a shortcut ended the loop
        // early.
        startRoadsQueueReference.Clear();
        startRoadsQueue.Clear();
    }

    /// <summary>
    /// Same walk-back and breadth search as wideSearch, but with no initial check. It needs
    /// finalRoad to be non-null and reads startRoadsUnused, finalRoad and furthestDistance as the
    /// last search left them. It consumes two seeds and may replace output.
    /// </summary>
    public static void widePreSearch(RoadScript fromTheRoad)
    {
        int newSeed = seedSource++;

        int fromTheRoadSeed = seedSource++;

        // The first miss in the walk-back lowers the expected count once; a second miss returns
        // without touching output.
        bool firstDecrement = true;
        while (furthestDistance > 0)
        {
            bool notFound = true;
            if (finalRoad.roadA1 && finalRoad.roadA1.distanceFromSearchPoint == furthestDistance)
            {
                furthestDistance--;
                finalRoad = finalRoad.roadA1;
                finalRoad.calcSeed = newSeed;
                notFound = false;
            }
            if (finalRoad.roadA2 && finalRoad.roadA2.distanceFromSearchPoint == furthestDistance)
            {
                furthestDistance--;
                finalRoad = finalRoad.roadA2;
                finalRoad.calcSeed = newSeed;
                notFound = false;
            }
            if (finalRoad.roadA3 && finalRoad.roadA3.distanceFromSearchPoint == furthestDistance)
            {
                furthestDistance--;
                finalRoad = finalRoad.roadA3;
                finalRoad.calcSeed = newSeed;
                notFound = false;
            }
            if (finalRoad.roadB1 && finalRoad.roadB1.distanceFromSearchPoint == furthestDistance)
            {
                furthestDistance--;
                finalRoad = finalRoad.roadB1;
                finalRoad.calcSeed = newSeed;
                notFound = false;
            }
            if (finalRoad.roadB2 && finalRoad.roadB2.distanceFromSearchPoint == furthestDistance)
            {
                furthestDistance--;
                finalRoad = finalRoad.roadB2;
                finalRoad.calcSeed = newSeed;
                notFound = false;
            }
            if (finalRoad.roadB3 && finalRoad.roadB3.distanceFromSearchPoint == furthestDistance)
            {
                furthestDistance--;
                finalRoad = finalRoad.roadB3;
                finalRoad.calcSeed = newSeed;
                notFound = false;
            }

            if (notFound)
            {
                if (firstDecrement)
                {
                    firstDecrement = false;
                    furthestDistance--;
                }
                else
                    return;
            }

        }

        // From here on, a calcSeed equal to currentSeed identifies a road stamped during the
        // walk-back.
        currentSeed = newSeed;

        for (int a = 0; a < startRoadsUnused.Count; a++)
        {
            startRoadsQueue.Enqueue(startRoadsUnused[a]);
            startRoadsQueueReference.Enqueue(startRoadsUnused[a]);
        }

        fromTheRoad.calcSeed = fromTheRoadSeed;
        while (startRoadsQueue.Count > 0)
        {
            RoadScript r = startRoadsQueue.Dequeue();
            RoadScript reference = startRoadsQueueReference.Dequeue();

            if (r.distanceFromSearchPoint < maxDistanceWideSearch)
            {
                if (r.roadA1 && r.roadA1.calcSeed != fromTheRoadSeed)
                {
                    // A path road reached with a smaller hop count than it stores makes this
                    // branch's first hop the output and ends the loop.
                    if (r.roadA1.calcSeed == currentSeed)
                    {
                        if (r.roadA1.distanceFromSearchPoint > r.distanceFromSearchPoint + 1)
                        {
                            output = reference;
                            break;
                        }
                    }
                    else
                    {
                        // A road off the path is stamped with fromTheRoadSeed, given its depth,
                        // and queued under the same first hop.
                        startRoadsQueueReference.Enqueue(reference);
                        startRoadsQueue.Enqueue(r.roadA1);
                        r.roadA1.calcSeed = fromTheRoadSeed;
                        r.roadA1.distanceFromSearchPoint = r.distanceFromSearchPoint + 1;
                    }
                }
                if (r.roadA2 && r.roadA2.calcSeed != fromTheRoadSeed)
                {
                    if (r.roadA2.calcSeed == currentSeed)
                    {
                        if (r.roadA2.distanceFromSearchPoint > r.distanceFromSearchPoint + 1)
                        {
                            output = reference;
                            break;
                        }
                    }
                    else
                    {
                        startRoadsQueueReference.Enqueue(reference);
                        startRoadsQueue.Enqueue(r.roadA2);
                        r.roadA2.calcSeed = fromTheRoadSeed;
                        r.roadA2.distanceFromSearchPoint = r.distanceFromSearchPoint + 1;
                    }
                }
                if (r.roadA3 && r.roadA3.calcSeed != fromTheRoadSeed)
                {
                    if (r.roadA3.calcSeed == currentSeed)
                    {
                        if (r.roadA3.distanceFromSearchPoint > r.distanceFromSearchPoint + 1)
                        {
                            output = reference;
                            break;
                        }
                    }
                    else
                    {
                        startRoadsQueueReference.Enqueue(reference);
                        startRoadsQueue.Enqueue(r.roadA3);
                        r.roadA3.calcSeed = fromTheRoadSeed;
                        r.roadA3.distanceFromSearchPoint = r.distanceFromSearchPoint + 1;
                    }
                }
                if (r.roadB1 && r.roadB1.calcSeed != fromTheRoadSeed)
                {
                    if (r.roadB1.calcSeed == currentSeed)
                    {
                        if (r.roadB1.distanceFromSearchPoint > r.distanceFromSearchPoint + 1)
                        {
                            output = reference;
                            break;
                        }
                    }
                    else
                    {
                        startRoadsQueueReference.Enqueue(reference);
                        startRoadsQueue.Enqueue(r.roadB1);
                        r.roadB1.calcSeed = fromTheRoadSeed;
                        r.roadB1.distanceFromSearchPoint = r.distanceFromSearchPoint + 1;
                    }
                }
                if (r.roadB2 && r.roadB2.calcSeed != fromTheRoadSeed)
                {
                    if (r.roadB2.calcSeed == currentSeed)
                    {
                        if (r.roadB2.distanceFromSearchPoint > r.distanceFromSearchPoint + 1)
                        {
                            output = reference;
                            break;
                        }
                    }
                    else
                    {
                        startRoadsQueueReference.Enqueue(reference);
                        startRoadsQueue.Enqueue(r.roadB2);
                        r.roadB2.calcSeed = fromTheRoadSeed;
                        r.roadB2.distanceFromSearchPoint = r.distanceFromSearchPoint + 1;
                    }
                }
                if (r.roadB3 && r.roadB3.calcSeed != fromTheRoadSeed)
                {
                    if (r.roadB3.calcSeed == currentSeed)
                    {
                        if (r.roadB3.distanceFromSearchPoint > r.distanceFromSearchPoint + 1)
                        {
                            output = reference;
                            break;
                        }
                    }
                    else
                    {
                        startRoadsQueueReference.Enqueue(reference);
                        startRoadsQueue.Enqueue(r.roadB3);
                        r.roadB3.calcSeed = fromTheRoadSeed;
                        r.roadB3.distanceFromSearchPoint = r.distanceFromSearchPoint + 1;
                    }
                }
            }
        }



        startRoadsQueueReference.Clear();
        startRoadsQueue.Clear();
    }



    /// <summary>
    /// True only strictly inside the ±targetableDistance square around the target in XZ; points on
    /// an edge fail, and height is ignored.
    /// </summary>
    static bool verifyPoint(Vector3 p)
    {
        return p.x > minX && p.x < maxX && p.z > minZ && p.z < maxZ;
    }

    /// <summary>
    /// Straight-line XZ distance from p to the target. With the target at (100, 40), p at (103, y,
    /// 44) gives 5.
    /// </summary>
    static float calculateDistance(Vector3 p)
    {
        return Vector2.Distance(new Vector2(p.x, p.z), startP);
    }

    /// <summary>
    /// Same measure, taking x and z as separate values.
    /// </summary>
    static float calculateDistance(float x, float z)
    {
        return Vector2.Distance(new Vector2(x, z), startP);
    }

}
