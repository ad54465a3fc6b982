/*
 * Finds which neighbouring road to take next from a start road to reach a city's bus station or a
 * truck depot, using a breadth-first search over the road graph. Each road links to up to six
 * others, three at end A and three at end B. The public entry points put the start road's
 * neighbours into a shared static queue and record them as first hops in a list. Every road
 * reached then carries an index into that list, so the first hop leading to the target can be read
 * from the first road that matches. Roads are marked visited by stamping a per-search seed instead
 * of clearing flags, and a null entry in the queue separates layers so the search can prune by
 * depth. All state is static and reused, so calls must not overlap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;


public static class RoadStarBrute
{
    /// <summary>
    /// Half-width of the square around the target that each entry point stores in minX, maxX, minZ
    /// and maxZ.
    /// </summary>
    private const float targetableDistance = 15f;
    private const float cityLock = 10f;
    /// <summary>
    /// Layer limit: once the search has passed 200 layers, killCHeck refuses every new road, so the
    /// queue drains and the search ends with no result.
    /// </summary>
    private const int maxDistance = 200;
    /// <summary>
    /// At exactly layer 100, a road's neighbours are queued only if the road's Manhattan distance
    /// to the target in x and z is under this value.
    /// </summary>
    private const int optiDistance = 100;
    /// <summary>
    /// When seedSource passes this value, the two First entry points reset it to int.MinValue.
    /// </summary>
    private const int seedLimit = 200000000;

    private static float referenceX;
    private static float referenceZ;

    private static float maxX;
    private static float maxZ;
    private static float minX;
    private static float minZ;

    /// <summary>
    /// Shared FIFO of roads waiting to be expanded; null entries mark layer boundaries (see
    /// search).
    /// </summary>
    private static Queue<RoadScript> calcStack = new Queue<RoadScript>(256);
    /// <summary>
    /// The start road's neighbours in the order they were seeded, at most six. A road's
    /// distanceFromSearchPoint is an index into this list and names the first hop its path began
    /// with.
    /// </summary>
    private static List<RoadScript> calcStackBase = new List<RoadScript>(6);

    private static bool insideTargetSquare;
    private static RoadScript output;

    /// <summary>
    /// Next seed to hand out. Each search takes one and increments it, and a road whose calcSeed
    /// equals currentSeed counts as visited, so no per-road reset is needed between searches.
    /// </summary>
    public static int seedSource = int.MinValue;
    private static int currentSeed;
    private static int layerCounter = 0;
    
    /// <summary>
    /// Set to false by the entry points that give up because the target city has no bus stations or
    /// the depot is missing.
    /// </summary>
    public static bool found;
    /// <summary>
    /// The station a city search actually reached, which can differ from the nearest station chosen
    /// as the distance reference. searchPathFirst's single-exit shortcut also sets it.
    /// </summary>
    public static BusStation closestStation;

    private static RoadScript turnBackRoad;
    /// <summary>
    /// Target position as (x, z): its y component holds the world z coordinate that killCHeck
    /// reads.
    /// </summary>
    private static Vector2 startP;

    /// <summary>
    /// Road currently being expanded. killCHeck reads it, so it must be assigned before any
    /// killCHeck call.
    /// </summary>
    private static RoadScript calcRoad;

	/// <summary>
	/// Chooses the next road from start toward endCity, considering neighbours at both ends of
	/// start. Returns null if the city has no stations, if start has no neighbours, or if the
	/// search reaches no station within its limits.
	/// </summary>
	public static RoadScript searchPathFirst(RoadScript start, CityScript endCity, bool safetyProtocolOverride = true)
    {
	    BusStation targetStation = null;

		// Wraps the seed counter back to its lowest value once it exceeds seedLimit.
		if (seedSource > seedLimit)
		{
			seedSource = int.MinValue;
		}

		if (endCity.allBusStations.Count == 0)
		{
			found = false;
			return null;
		}

		if (endCity.allBusStations.Count == 1)
		{
			targetStation = endCity.allBusStations[0];
		}
		else
		{
			// Picks the station nearest start in the x-z plane, measured to each station's road
			// midpoint. The comparison is strict, so on a tie the earlier station in the list
			// wins.
			var shortestDistance = 1000000f;
			var start2D = new Vector2(start.midPoint.position.x, start.midPoint.position.z);
			for (var i = 0; i < endCity.allBusStations.Count; i++)
			{
				var pos = endCity.allBusStations[i].road.midPoint.position;
				var newDist = Vector2.Distance(new Vector2(pos.x, pos.z), start2D);
				if (newDist < shortestDistance)
				{
					shortestDistance = newDist;
					targetStation = endCity.allBusStations[i];
				}
			}
		}

		// Clears leftovers from a previous search, which may have returned early with roads still
		// queued.
		calcStack.Clear();
		calcStackBase.Clear();

		referenceX = targetStation.transform.position.x;
		referenceZ = targetStation.transform.position.z;
		startP = new Vector2(referenceX, referenceZ);

		// Stamping start first keeps the expansion from stepping back through it.
		currentSeed = seedSource++;
		start.calcSeed = currentSeed;

		// Seeds all six neighbours in the order A3, B3, A1, A2, B1, B2, and each gets its own
		// index in calcStackBase. Example: if only roadB3 and roadA2 exist, B3 gets index 0 and A2
		// gets index 1, and every road later reached through A2 carries 1.
		if (start.roadA3)
		{
			start.roadA3.distanceFromSearchPoint = 0;
			calcStack.Enqueue(start.roadA3);
			calcStackBase.Add(start.roadA3);
			start.roadA3.calcSeed = currentSeed;
		}

		if (start.roadB3)
		{
			start.roadB3.distanceFromSearchPoint = calcStackBase.Count;
			calcStack.Enqueue(start.roadB3);
			calcStackBase.Add(start.roadB3);
			start.roadB3.calcSeed = currentSeed;
		}

		if (start.roadA1)
		{
			start.roadA1.distanceFromSearchPoint = calcStackBase.Count;
			calcStack.Enqueue(start.roadA1);
			calcStackBase.Add(start.roadA1);
			start.roadA1.calcSeed = currentSeed;
		}

		if (start.roadA2)
		{
			start.roadA2.distanceFromSearchPoint = calcStackBase.Count;
			calcStack.Enqueue(start.roadA2);
			calcStackBase.Add(start.roadA2);
			start.roadA2.calcSeed = currentSeed;
		}

		if (start.roadB1)
		{
			start.roadB1.distanceFromSearchPoint = calcStackBase.Count;
			calcStack.Enqueue(start.roadB1);
			calcStackBase.Add(start.roadB1);
			start.roadB1.calcSeed = currentSeed;
		}

		if (start.roadB2)
		{
			start.roadB2.distanceFromSearchPoint = calcStackBase.Count;
			calcStack.Enqueue(start.roadB2);
			calcStackBase.Add(start.roadB2);
			start.roadB2.calcSeed = currentSeed;
		}

		// A start with no neighbours returns null without running the search or touching found.
		if (calcStack.Count == 0)
		{
			return null;
		}

		// With a single exit there is nothing to choose, so it is returned without a search and
		// the target station is reported as closestStation.
		if (safetyProtocolOverride && calcStack.Count == 1)
		{
			closestStation = targetStation;
			return calcStack.Dequeue();
		}

	    maxX = referenceX + targetableDistance;
	    minX = referenceX - targetableDistance;
	    maxZ = referenceZ + targetableDistance;
	    minZ = referenceZ - targetableDistance;

		// search sets output, or leaves it null when no station of endCity is reached.
		search(endCity);

		return output;
	}

	/// <summary>
	/// Decides whether neighbours of calcRoad may be queued, based on the current layer. Above
	/// layer 200 it always refuses. At exactly layer 100 it allows only roads whose |dx| + |dz| to
	/// the target is under 100; for example, a road 30 away in x and 80 in z gives 110 and is cut
	/// off. Every other layer is allowed. Targets are tested before this call, so a neighbour that
	/// is the goal is still found when expansion is refused.
	/// </summary>
	private static bool killCHeck()
	{
		if (layerCounter > maxDistance)
		{
			return false;
		}

		if (layerCounter == optiDistance)
		{
			return Mathf.Abs(calcRoad.midPoint.position.x - startP.x) + Mathf.Abs(calcRoad.midPoint.position.z - startP.y) < optiDistance;
		}

		return true;
	}

	/// <summary>
	/// Breadth-first expansion from the seeded queue. It stops at the first neighbour with a
	/// station in city, setting output to the first hop that road descends from and closestStation
	/// to that station.
	/// </summary>
	private static void search(CityScript city)
	{
		output = null;
		// The null sentinel marks the end of the seeded layer. Each time it is dequeued, the layer
		// count rises and, if roads remain, the sentinel is put back behind them, so only one
		// sentinel is ever in the queue.
		calcStack.Enqueue(null);
		layerCounter = 0;
	    while (calcStack.Count > 0)
	    {
			calcRoad = calcStack.Dequeue();

			if (calcRoad == null)
			{
				layerCounter++;

				// Re-queuing only when roads remain lets the loop end once the sentinel is all
				// that is left; otherwise it would cycle forever.
				if (calcStack.Count > 0)
				{
					calcStack.Enqueue(null);
				}

			    continue;
			}

            // Each neighbour is handled the same way, in the order A1, A2, A3, B1, B2, B3. It is
            // skipped if already stamped this search and returned if it holds a station of city.
            // Otherwise it is stamped, given its parent's first-hop index and queued, if killCHeck
            // allows. A road that killCHeck refuses stays unstamped and can still be reached from
            // another parent.
            if (calcRoad.roadA1 != null && calcRoad.roadA1.calcSeed != currentSeed)
            {
                if (calcRoad.roadA1.station != null && calcRoad.roadA1.station.city == city)
                {
					closestStation = calcRoad.roadA1.station;
                    // distanceFromSearchPoint here is the first-hop index carried down from
                    // seeding, not a distance.
                    output = calcStackBase[calcRoad.distanceFromSearchPoint];
                    return;
                }
                else
                {
	                if (killCHeck())
	                {
						// Stamping on enqueue rather than on dequeue keeps a road from entering
						// the queue twice in one search.
						calcRoad.roadA1.calcSeed = currentSeed;
	                    calcRoad.roadA1.distanceFromSearchPoint = calcRoad.distanceFromSearchPoint;
	                    calcStack.Enqueue(calcRoad.roadA1);
	                }
                }
            }

            if (calcRoad.roadA2 != null && calcRoad.roadA2.calcSeed != currentSeed)
            {
                if (calcRoad.roadA2.station != null && calcRoad.roadA2.station.city == city)
                {
					closestStation = calcRoad.roadA2.station;
                    output = calcStackBase[calcRoad.distanceFromSearchPoint];
                    return;
                }
                else
                {
	                if (killCHeck())
	                {
						calcRoad.roadA2.calcSeed = currentSeed;
	                    calcRoad.roadA2.distanceFromSearchPoint = calcRoad.distanceFromSearchPoint;
	                    calcStack.Enqueue(calcRoad.roadA2);
	                }
                }
            }

            if (calcRoad.roadA3 != null && calcRoad.roadA3.calcSeed != currentSeed)
            {
                if (calcRoad.roadA3.station != null && calcRoad.roadA3.station.city == city)
                {
					closestStation = calcRoad.roadA3.station;
                    output = calcStackBase[calcRoad.distanceFromSearchPoint];
                    return;
                }
                else
                {
	                if (killCHeck())
	                {
						calcRoad.roadA3.calcSeed = currentSeed;
	                    calcRoad.roadA3.distanceFromSearchPoint = calcRoad.distanceFromSearchPoint;
	                    calcStack.Enqueue(calcRoad.roadA3);
	                }
                }
            }

            if (calcRoad.roadB1 != null && calcRoad.roadB1.calcSeed != currentSeed)
            {
                if (calcRoad.roadB1.station != null && calcRoad.roadB1.station.city == city)
                {
					closestStation = calcRoad.roadB1.station;
                    output = calcStackBase[calcRoad.distanceFromSearchPoint];
                    return;
                }
                else
                {
	                if (killCHeck())
	                {
						calcRoad.roadB1.calcSeed = currentSeed;
	                    calcRoad.roadB1.distanceFromSearchPoint = calcRoad.distanceFromSearchPoint;
	                    calcStack.Enqueue(calcRoad.roadB1);
	                }
                }
            }

            if (calcRoad.roadB2 != null && calcRoad.roadB2.calcSeed != currentSeed)
            {
                if (calcRoad.roadB2.station != null && calcRoad.roadB2.station.city == city)
                {
					closestStation = calcRoad.roadB2.station;
                    output = calcStackBase[calcRoad.distanceFromSearchPoint];
                    return;
                }
                else
                {
	                if (killCHeck())
	                {
						calcRoad.roadB2.calcSeed = currentSeed;
	                    calcRoad.roadB2.distanceFromSearchPoint = calcRoad.distanceFromSearchPoint;
	                    calcStack.Enqueue(calcRoad.roadB2);
	                }
                }
            }

            if (calcRoad.roadB3 != null && calcRoad.roadB3.calcSeed != currentSeed)
            {
                if (calcRoad.roadB3.station != null && calcRoad.roadB3.station.city == city)
                {
					closestStation = calcRoad.roadB3.station;
                    output = calcStackBase[calcRoad.distanceFromSearchPoint];
                    return;
                }
                else
                {
	                if (killCHeck())
	                {
						calcRoad.roadB3.calcSeed = currentSeed;
	                    calcRoad.roadB3.distanceFromSearchPoint = calcRoad.distanceFromSearchPoint;
	                    calcStack.Enqueue(calcRoad.roadB3);
	                }
                }
            }
        }
	}

	/// <summary>
	/// Same layered breadth-first expansion as the city search, but a road matches when its depot
	/// equals depot. closestStation is left unchanged.
	/// </summary>
	private static void search(TruckDepot depot)
	{
		output = null;
		calcStack.Enqueue(null);
		layerCounter = 0;
		while (calcStack.Count > 0)
		{
			calcRoad = calcStack.Dequeue();

			if (calcRoad == null)
			{
				layerCounter++;
				if (calcStack.Count > 0)
				{
					calcStack.Enqueue(null);
				}

				continue;
			}

			if (calcRoad.roadA1 != null && calcRoad.roadA1.calcSeed != currentSeed)
			{
				// A null depot argument matches the first road whose depot is also null.
				if (calcRoad.roadA1.depot == depot)
				{
					output = calcStackBase[calcRoad.distanceFromSearchPoint];
					return;
				}
				else
				{
					if (killCHeck())
					{
						calcRoad.roadA1.calcSeed = currentSeed;
						calcRoad.roadA1.distanceFromSearchPoint = calcRoad.distanceFromSearchPoint;
						calcStack.Enqueue(calcRoad.roadA1);
					}
				}
			}

			if (calcRoad.roadA2 != null && calcRoad.roadA2.calcSeed != currentSeed)
			{
				if (calcRoad.roadA2.depot == depot)
				{
					output = calcStackBase[calcRoad.distanceFromSearchPoint];
					return;
				}
				else
				{
					if (killCHeck())
					{
						calcRoad.roadA2.calcSeed = currentSeed;
						calcRoad.roadA2.distanceFromSearchPoint = calcRoad.distanceFromSearchPoint;
						calcStack.Enqueue(calcRoad.roadA2);
					}
				}
			}

			if (calcRoad.roadA3 != null && calcRoad.roadA3.calcSeed != currentSeed)
			{
				if (calcRoad.roadA3.depot == depot)
				{
					output = calcStackBase[calcRoad.distanceFromSearchPoint];
					return;
				}
				else
				{
					if (killCHeck())
					{
						calcRoad.roadA3.calcSeed = currentSeed;
						calcRoad.roadA3.distanceFromSearchPoint = calcRoad.distanceFromSearchPoint;
						calcStack.Enqueue(calcRoad.roadA3);
					}
				}
			}

			if (calcRoad.roadB1 != null && calcRoad.roadB1.calcSeed != currentSeed)
			{
				if (calcRoad.roadB1.depot == depot)
				{
					output = calcStackBase[calcRoad.distanceFromSearchPoint];
					return;
				}
				else
				{
					if (killCHeck())
					{
						calcRoad.roadB1.calcSeed = currentSeed;
						calcRoad.roadB1.distanceFromSearchPoint = calcRoad.distanceFromSearchPoint;
						calcStack.Enqueue(calcRoad.roadB1);
					}
				}
			}

			if (calcRoad.roadB2 != null && calcRoad.roadB2.calcSeed != currentSeed)
			{
				if (calcRoad.roadB2.depot == depot)
				{
					output = calcStackBase[calcRoad.distanceFromSearchPoint];
					return;
				}
				else
				{
					if (killCHeck())
					{
						calcRoad.roadB2.calcSeed = currentSeed;
						calcRoad.roadB2.distanceFromSearchPoint = calcRoad.distanceFromSearchPoint;
						calcStack.Enqueue(calcRoad.roadB2);
					}
				}
			}

			if (calcRoad.roadB3 != null && calcRoad.roadB3.calcSeed != currentSeed)
			{
				if (calcRoad.roadB3.depot == depot)
				{
					output = calcStackBase[calcRoad.distanceFromSearchPoint];
					return;
				}
				else
				{
					if (killCHeck())
					{
						calcRoad.roadB3.calcSeed = currentSeed;
						calcRoad.roadB3.distanceFromSearchPoint = calcRoad.distanceFromSearchPoint;
						calcStack.Enqueue(calcRoad.roadB3);
					}
				}
			}
		}
	}


    /// <summary>
    /// Chooses the next road when leaving start through one end only, B if searchFromEndB and A
    /// otherwise, toward endCity. A given endCityStation serves only as the distance reference for
    /// pruning; any station in endCity still counts as a match.
    /// </summary>
    public static RoadScript searchPath(RoadScript start, BusStation endCityStation, CityScript endCity, bool searchFromEndB)
    {

		// If exactly one of the three links at that end exists, it is returned at once, with no
		// search and no change to closestStation. No links, or several, fall through.
		if (searchFromEndB)
		{
			if (start.roadB1 != null && start.roadB2 == null && start.roadB3 == null)
			{
				return start.roadB1;
			}
			else if (start.roadB1 == null && start.roadB2 != null && start.roadB3 == null)
			{
				return start.roadB2;
			}
			else if (start.roadB1 == null && start.roadB2 == null && start.roadB3 != null)
			{
				return start.roadB3;
			}
		}
		else
		{
			if (start.roadA1 != null && start.roadA2 == null && start.roadA3 == null)
			{
				return start.roadA1;
			}
			else if (start.roadA1 == null && start.roadA2 != null && start.roadA3 == null)
			{
				return start.roadA2;
			}
			else if (start.roadA1 == null && start.roadA2 == null && start.roadA3 != null)
			{
				return start.roadA3;
			}
		}

		// Without a given station, the nearest one is chosen, measured here to the station's own
		// transform rather than to its road midpoint.
		if (endCityStation == null)
		{
			var targetStation = 0;
			if (endCity.allBusStations.Count == 0)
			{
				found = false;
				return null;
			}

			if (endCity.allBusStations.Count == 1)
			{
				endCityStation = endCity.allBusStations[0];
			}
			else
			{
				var shortestDistance = 1000000f;
				var start2D = new Vector2(start.midPoint.position.x, start.midPoint.position.z);
				for (var i = 0; i < endCity.allBusStations.Count; i++)
				{
					var pos = endCity.allBusStations[i].transform.position;
					var newDist = Vector2.Distance(new Vector2(pos.x, pos.z), start2D);
					if (newDist < shortestDistance)
					{
						shortestDistance = newDist;
						targetStation = i;
						endCityStation = endCity.allBusStations[targetStation];
					}
				}
			}
		}

		calcStack.Clear();
		calcStackBase.Clear();

		referenceX = endCityStation.transform.position.x;
		referenceZ = endCityStation.transform.position.z;
		startP = new Vector2(referenceX, referenceZ);

		maxX = referenceX + targetableDistance;
		minX = referenceX - targetableDistance;
		maxZ = referenceZ + targetableDistance;
		minZ = referenceZ - targetableDistance;

		// Unlike the First entry points, this method does not wrap seedSource before taking a
		// seed.
		currentSeed = seedSource++;

		if (searchFromEndB)
		{

			// First hops at end B are tested directly, in the order B3, B1, B2. A station of
			// endCity on one of them is returned immediately; the rest get consecutive
			// calcStackBase indexes.
			if (start.roadB3)
			{
				if (start.roadB3.station && start.roadB3.station.city == endCity)
				{
					closestStation = start.roadB3.station;
					return start.roadB3;
				}
				else
				{
					start.roadB3.distanceFromSearchPoint = calcStackBase.Count;
					calcStack.Enqueue(start.roadB3);
					calcStackBase.Add(start.roadB3);
					start.roadB3.calcSeed = currentSeed;
				}
			}

			if (start.roadB1)
			{
				if (start.roadB1.station && start.roadB1.station.city == endCity)
				{
					closestStation = start.roadB1.station;
					return start.roadB1;
				}
				else
				{
					start.roadB1.distanceFromSearchPoint = calcStackBase.Count;
					calcStack.Enqueue(start.roadB1);
					calcStackBase.Add(start.roadB1);
					start.roadB1.calcSeed = currentSeed;
				}
			}

			if (start.roadB2)
			{
				if (start.roadB2.station && start.roadB2.station.city == endCity)
				{
					closestStation = start.roadB2.station;
					return start.roadB2;
				}
				else
				{
					start.roadB2.distanceFromSearchPoint = calcStackBase.Count;
					calcStack.Enqueue(start.roadB2);
					calcStackBase.Add(start.roadB2);
					start.roadB2.calcSeed = currentSeed;
				}
			}


		}
		else
		{
			// End A is handled the same way, in the order A3, A1, A2.
			if (start.roadA3)
			{
				if (start.roadA3.station && start.roadA3.station.city == endCity)
				{
					closestStation = start.roadA3.station;
					return start.roadA3;
				}
				else
				{
					start.roadA3.distanceFromSearchPoint = calcStackBase.Count;
					calcStack.Enqueue(start.roadA3);
					calcStackBase.Add(start.roadA3);
					start.roadA3.calcSeed = currentSeed;
				}
			}

			if (start.roadA1)
			{
				if (start.roadA1.station && start.roadA1.station.city == endCity)
				{
					closestStation = start.roadA1.station;
					return start.roadA1;
				}
				else
				{
					start.roadA1.distanceFromSearchPoint = calcStackBase.Count;
					calcStack.Enqueue(start.roadA1);
					calcStackBase.Add(start.roadA1);
					start.roadA1.calcSeed = currentSeed;
				}
			}

			if (start.roadA2)
			{
				if (start.roadA2.station && start.roadA2.station.city == endCity)
				{
					closestStation = start.roadA2.station;
					return start.roadA2;
				}
				else
				{
					start.roadA2.distanceFromSearchPoint = calcStackBase.Count;
					calcStack.Enqueue(start.roadA2);
					calcStackBase.Add(start.roadA2);
					start.roadA2.calcSeed = currentSeed;
				}
			}


		}

		// start is stamped only after its neighbours, but before search, so the expansion cannot
		// step back through it. If the chosen end has no links, the queue is empty and search ends
		// at once with null.
		start.calcSeed = currentSeed;

		search(endCity);

		return output;
	}

	/// <summary>
	/// Depot counterpart of searchPath, with the same single-link shortcut and one-end seeding.
	/// First hops, in the order B1, B2, B3 or A1, A2, A3, are returned directly when their depot is
	/// the target. It sets neither found nor closestStation.
	/// </summary>
	public static RoadScript searchPathTruck(RoadScript start, TruckDepot endCityStation, bool searchFromEndB)
	{

		if (searchFromEndB)
		{
			if (start.roadB1 != null && start.roadB2 == null && start.roadB3 == null)
			{
				return start.roadB1;
			}
			else if (start.roadB1 == null && start.roadB2 != null && start.roadB3 == null)
			{
				return start.roadB2;
			}
			else if (start.roadB1 == null && start.roadB2 == null && start.roadB3 != null)
			{
				return start.roadB3;
			}
		}
		else
		{
			if (start.roadA1 != null && start.roadA2 == null && start.roadA3 == null)
			{
				return start.roadA1;
			}
			else if (start.roadA1 == null && start.roadA2 != null && start.roadA3 == null)
			{
				return start.roadA2;
			}
			else if (start.roadA1 == null && start.roadA2 == null && start.roadA3 != null)
			{
				return start.roadA3;
			}
		}

		calcStack.Clear();
		calcStackBase.Clear();

		referenceX = endCityStation.transform.position.x;
		referenceZ = endCityStation.transform.position.z;
		startP = new Vector2(referenceX, referenceZ);

		maxX = referenceX + targetableDistance;
		minX = referenceX - targetableDistance;
		maxZ = referenceZ + targetableDistance;
		minZ = referenceZ - targetableDistance;

		currentSeed = seedSource++;
		start.calcSeed = currentSeed;

		if (searchFromEndB)
		{
			if (start.roadB1)
			{
				if (start.roadB1.depot == endCityStation)
				{
					return start.roadB1;
				}
				else
				{
					// Index 0 equals calcStackBase.Count here because the list was just cleared.
					start.roadB1.distanceFromSearchPoint = 0;
					calcStack.Enqueue(start.roadB1);
					calcStackBase.Add(start.roadB1);
					start.roadB1.calcSeed = currentSeed;
				}
			}

			if (start.roadB2)
			{
				if (start.roadB2.depot == endCityStation)
				{
					return start.roadB2;
				}
				else
				{
					start.roadB2.distanceFromSearchPoint = calcStackBase.Count;
					calcStack.Enqueue(start.roadB2);
					calcStackBase.Add(start.roadB2);
					start.roadB2.calcSeed = currentSeed;
				}
			}

			if (start.roadB3)
			{
				if (start.roadB3.depot == endCityStation)
				{
					return start.roadB3;
				}
				else
				{
					start.roadB3.distanceFromSearchPoint = calcStackBase.Count;
					calcStack.Enqueue(start.roadB3);
					calcStackBase.Add(start.roadB3);
					start.roadB3.calcSeed = currentSeed;
				}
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
				else
				{
					start.roadA1.distanceFromSearchPoint = calcStackBase.Count;
					calcStack.Enqueue(start.roadA1);
					calcStackBase.Add(start.roadA1);
					start.roadA1.calcSeed = currentSeed;
				}
			}

			if (start.roadA2)
			{
				if (start.roadA2.depot == endCityStation)
				{
					return start.roadA2;
				}
				else
				{
					start.roadA2.distanceFromSearchPoint = calcStackBase.Count;
					calcStack.Enqueue(start.roadA2);
					calcStackBase.Add(start.roadA2);
					start.roadA2.calcSeed = currentSeed;
				}
			}

			if (start.roadA3)
			{
				if (start.roadA3.depot == endCityStation)
				{
					return start.roadA3;
				}
				else
				{
					start.roadA3.distanceFromSearchPoint = calcStackBase.Count;
					calcStack.Enqueue(start.roadA3);
					calcStackBase.Add(start.roadA3);
					start.roadA3.calcSeed = currentSeed;
				}
			}
		}

		search(endCityStation);

		return output;
	}

    /// <summary>
    /// Depot counterpart of searchPathFirst, seeding all six neighbours of start in the order A1,
    /// A2, A3, B1, B2, B3. Unity's bool conversion makes a destroyed depot count as missing, just
    /// like a null one.
    /// </summary>
    public static RoadScript searchPathFirstTruck(RoadScript start, TruckDepot endTarget, bool safetyProtocolOverride = true)
    {

		if (!endTarget)
		{
			found = false;
			return null;
		}

		if (seedSource > seedLimit)
		{
			seedSource = int.MinValue;
		}

		calcStack.Clear();
		calcStackBase.Clear();

		referenceX = endTarget.transform.position.x;
		referenceZ = endTarget.transform.position.z;
		startP = new Vector2(referenceX, referenceZ);

		currentSeed = seedSource++;
		
		maxX = referenceX + targetableDistance;
		minX = referenceX - targetableDistance;
		maxZ = referenceZ + targetableDistance;
		minZ = referenceZ - targetableDistance;

		if (start.roadA1)
		{
			start.roadA1.distanceFromSearchPoint = 0;
			calcStack.Enqueue(start.roadA1);
			calcStackBase.Add(start.roadA1);
			start.roadA1.calcSeed = currentSeed;
		}

		if (start.roadA2)
		{
			start.roadA2.distanceFromSearchPoint = calcStackBase.Count;
			calcStack.Enqueue(start.roadA2);
			calcStackBase.Add(start.roadA2);
			start.roadA2.calcSeed = currentSeed;
		}

		if (start.roadA3)
		{
			start.roadA3.distanceFromSearchPoint = calcStackBase.Count;
			calcStack.Enqueue(start.roadA3);
			calcStackBase.Add(start.roadA3);
			start.roadA3.calcSeed = currentSeed;
		}

		if (start.roadB1)
		{
			start.roadB1.distanceFromSearchPoint = calcStackBase.Count;
			calcStack.Enqueue(start.roadB1);
			calcStackBase.Add(start.roadB1);
			start.roadB1.calcSeed = currentSeed;
		}

		if (start.roadB2)
		{
			start.roadB2.distanceFromSearchPoint = calcStackBase.Count;
			calcStack.Enqueue(start.roadB2);
			calcStackBase.Add(start.roadB2);
			start.roadB2.calcSeed = currentSeed;
		}

		if (start.roadB3)
		{
			start.roadB3.distanceFromSearchPoint = calcStackBase.Count;
			calcStack.Enqueue(start.roadB3);
			calcStackBase.Add(start.roadB3);
			start.roadB3.calcSeed = currentSeed;
		}

		if (calcStack.Count == 0)
		{
			return null;
		}

		// A single exit is returned without a search; start stays unstamped on this path, since no
		// expansion follows.
		if (safetyProtocolOverride && calcStack.Count == 1)
		{
			return calcStack.Dequeue();
		}

		// start is stamped after seeding but before search, which is all the expansion needs to
		// avoid stepping back through it.
		start.calcSeed = currentSeed;

		search(endTarget);

		return output;
	}
}
