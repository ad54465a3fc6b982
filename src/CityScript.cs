/*
 * Simulates one city: each frame it accrues waiting passengers, gives them destination city types,
 * spends a rating balance on building, and closes buildings when rating sinks. From level 2 on it
 * also runs a factory and a warehouse. The boarding and unloading methods keep three values moving
 * together: the float total passangers, the per-type counts in passangersSorted and the counter
 * nextPassangerSorting. Closed buildings wait in closedBuildings and reopen in list order once
 * rating allows. Start returns at once when loaded is set; init, setLevelFromLoad and loadFactory
 * instead rebuild quarters, level settings and the factory from supplied data.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CityScript : MonoBehaviour
{
    public string name;
    public int population;
    public float resources;
    public GameManager.Resource production;
    /// <summary>
    /// Created by BuildFactory or loadFactory; Update's consumption timer and both DeliverResources
    /// overloads work through it.
    /// </summary>
    public WareHouse cityWareHouse;
    public bool revealed;
    public float resourceIncome;
    /// <summary>
    /// Waiting passengers, kept as a float so fractional per-frame income adds up; whole passengers
    /// get a destination in Update once this total passes nextPassangerSorting.
    /// </summary>
    public float passangers;
    /// <summary>
    /// People per car: checkForNewCar lets the city run one car per maxPass inhabitants.
    /// </summary>
    public const int maxPass = 100;
    /// <summary>
    /// Share of population that counts toward passenger capacity in updateLimits.
    /// </summary>
    public float passangerLimitMultiply = 0.35f;
    /// <summary>
    /// Passenger capacity computed by updateLimits; while passangers exceeds it the city loses
    /// rating each frame, and a value of zero switches that test off.
    /// </summary>
    public float passangersapacity;
    /// <summary>
    /// Population that triggers the next level-up; set per level by lup, initLevel1 and
    /// setLevelFromLoad, and 500000 at level 3.
    /// </summary>
    public int nextLvlUp;
    public TruckDepot truckDepot;
    public AirshipDockyard airshipDepot;
    /// <summary>
    /// Sorting counter, one more than the number of passengers already given a destination. Start
    /// sets it to the starting count plus one, and every method that adds or removes sorted
    /// passengers shifts it by the same amount as passangers, so each new passenger is sorted only
    /// once.
    /// </summary>
    public int nextPassangerSorting=1;
    /// <summary>
    /// Rating balance that levels the city up as an alternative to reaching nextLvlUp; int.MaxValue
    /// at level 3 so rating alone never triggers a fourth level.
    /// </summary>
    int nextlvlUpRating;
    public string shortcut;
    public int currentMaxDistance;
    /// <summary>
    /// Quarters created by SpawnQuarters or init; construction, riots and BuildFactory pick from
    /// this list, and BuildFactory removes the two quarters it builds on.
    /// </summary>
    public List<TesterScript> quarters;
    /// <summary>
    /// Factory set from level 2 on; Update's production and the warehouse timer run only while it
    /// exists and population is positive.
    /// </summary>
    public Factory fac;
    /// <summary>
    /// Flat capacity added in updateLimits, doubled on medium and easy; reset to baseCityCapacity
    /// on every initialisation path.
    /// </summary>
    public int passangerCapacityBonusFromStations;
    /// <summary>
    /// Rating thresholds that move the city to level 2 and to level 3 when population has not yet
    /// done so.
    /// </summary>
    public static int ratingToLevelUp2 =1000;
    public static int ratingToLevelUp3 =10000;
    /// <summary>
    /// Rating the city must exceed before it builds. It is only ever raised: to
    /// (lowestValue+10)*1.25 of the quarter just built on, and to at least 1000 at level 3.
    /// </summary>
    public float breakLimit;
    /// <summary>
    /// This city's own type; it is kept out of intermediaryCities and passed to
    /// getPassangerCityTarget whenever passengers are sorted.
    /// </summary>
    public GameManager.cityType typeOfCity;
    /// <summary>
    /// One town hall object per level, index 0 to 2; levelling up hides the old one and raises the
    /// new one from below ground.
    /// </summary>
    public GameObject[] townHallsLevels;

    public GameObject GreensLevel;
    public MeshRenderer render;
    public float[] townHallHeight;
    public int reourcesUsable;
    public AirPort airport;
    /// <summary>
    /// Set for cities restored from saved data so that Start skips first-time setup.
    /// </summary>
    public bool loaded;
    /// <summary>
    /// Seed given to Random.InitState, so a city's greens rotation and the seeds of its generated
    /// quarters repeat for the same value.
    /// </summary>
    public int seedInGeneration;
    /// <summary>
    /// Handed to each spawned car as its cityIndex.
    /// </summary>
    public int indexInArray;
    /// <summary>
    /// Road on which this city's cars spawn, at its animPointA; found lazily by assignRoad.
    /// </summary>
    public RoadScript anyDefaultRoadScript;
    /// <summary>
    /// Cars counted against the per-population limit; raised in checkForNewCar and lowered in
    /// instantiateCarFromCrash when no replacement can spawn.
    /// </summary>
    public int workingCars;
    /// <summary>
    /// Bit masks for physics layers 13 and 12; roadLayer limits assignRoad's overlap search to
    /// layer 12.
    /// </summary>
    const int vehicleLayer = 1 << 13;
    const int roadLayer = 1 << 12;


    /// <summary>
    /// Earliest time for the next construction try; set 2/level seconds ahead after each try.
    /// </summary>
    float nextBuildTime;
    /// <summary>
    /// The first car check happens at 10 s of game time, then every 10 s after that.
    /// </summary>
    float nextCarCheckTime=10;
    /// <summary>
    /// City level from 1 to 3; lup applies the settings for the current value.
    /// </summary>
    public int level=1;
    /// <summary>
    /// Passenger income per second is passangerIncomeMultiply*population + basePassangerIncome,
    /// e.g. 0.0003*1000 + 0.1 = 0.4 passengers per second for 1000 inhabitants.
    /// </summary>
    public static float passangerIncomeMultiply= 0.0003f;
    public static float basePassangerIncome = 0.1f;
    /// <summary>
    /// Rating balance: grows while passengers stay under capacity, shrinks during overcrowding,
    /// pays for new and restored buildings, and is refunded when riots close buildings.
    /// </summary>
    public float currentRatingBilancy=1000;
    /// <summary>
    /// Riot threshold: buildings close while rating is below minus this value, set to 100, 250 and
    /// 1000 for levels 1 to 3.
    /// </summary>
    public float breakLimitNegative=100;
    public static int baseCityCapacity = 50;

    /// <summary>
    /// Waiting passengers per destination city type; the 7 slots are indexed by casting
    /// GameManager.cityType to int.
    /// </summary>
    public int[] passangersSorted=new int[7];

    /// <summary>
    /// Buildings closed by riots, still standing; Update reopens the first entry once rating
    /// exceeds lowestClosedBuildingPrice.
    /// </summary>
    public List<BuildingScript> closedBuildings= new List<BuildingScript>();
    /// <summary>
    /// Rating cost of closedBuildings[0], or float.MaxValue when the list is empty so the restore
    /// comparison in Update can never pass.
    /// </summary>
    public float lowestClosedBuildingPrice= float.MaxValue;
    public List<Station> allStations = new List<Station>();
    public List<TrainStation> allTrainStations = new List<TrainStation>();
    public List<BusStation> allBusStations = new List<BusStation>();
    /// <summary>
    /// Target greens scale for levels 2 and 3, reached gradually by transformGreen.
    /// </summary>
    public static float GreenSize2=6.5f;
    public static float GreenSize3=9.5f;
    /// <summary>
    /// Real time after which the next riot announcement may show; it starts far in the past so the
    /// first one is not delayed.
    /// </summary>
    public float lastRiotTime=-1000;
    /// <summary>
    /// Vehicles whose runs touch this city; recalculateIntermediateCities and indirect2ndLevel read
    /// them to find reachable city types.
    /// </summary>
    public List<TrainScript> trainsOverThisCity= new List<TrainScript>();
    public List<BusScript> busesOverThisCity=new List<BusScript>();
    public List<AirPlane> planesOverThisCity =new List<AirPlane>();
    public List<airship> airshipsOverThisCity =new List<airship>();

    /// <summary>
    /// City types reachable directly from here, rebuilt by recalculateIntermediateCities and
    /// extended by addIntermediateCity; indirect2ndLevel reads other cities' lists for a second
    /// hop.
    /// </summary>
    public List<GameManager.cityType> intermediaryCities =new List<GameManager.cityType>(0);
    /// <summary>
    /// Rating gained per second while not overcrowded; multiplied by 2 at level 2 and by 3 more at
    /// level 3, giving 0.25, 0.5 and 1.5.
    /// </summary>
    public float cityGrowMultiply=0.25f;
    /// <summary>
    /// Resets lowestClosedBuildingPrice from the head of closedBuildings, by the same rule as the
    /// inline updates in Update.
    /// </summary>
    public void recalcLockedBuildings()
    {
        if (closedBuildings.Count == 0) 
        {
            lowestClosedBuildingPrice = float.MaxValue;
        } 
        else 
        {
            lowestClosedBuildingPrice = closedBuildings[0].ratingCost;
        }
    }

    /// <summary>
    /// Mask for layer 0, used by SpawnQuarters' downward ray so that only objects on that layer
    /// block a quarter.
    /// </summary>
    int layerMask = 1 << 0;
    /// <summary>
    /// Lists each of the 7 city types, other than this city's own, that some vehicle over this city
    /// links to. A train counts when its route's colorsOnRoute contains the type. Buses count by
    /// the type of their target city or home station city. Planes and airships count by the city of
    /// their target or home airport. Endpoints that are this city or its airport are skipped.
    /// </summary>
    public void recalculateIntermediateCities()
    {
        // Cleared first so that types no longer served drop out.
        intermediaryCities.Clear();
        for (int i = 0; i < 7; i++)
        {
            GameManager.cityType tmp = (GameManager.cityType)i;
            if(tmp != typeOfCity)
            {
                // Set when a train has already added the type, so the bus, plane and airship loops
                // are skipped for it.
                bool broke = false;
                for (int ii = 0; ii < trainsOverThisCity.Count; ii++) 
                {
                    if(trainsOverThisCity[ii].runThisRoute.colorsOnRoute.Contains(tmp))
                    {
                        intermediaryCities.Add(tmp);
                        broke = true;
                        break;
                    }
                }
                if(!broke)
                {
                    for (int ii = 0; ii < busesOverThisCity.Count; ii++) 
                    {
                        // Buses without a target are ignored, including their home station.
                        if(busesOverThisCity[ii].targetCity != null)
                        {
                            if(busesOverThisCity[ii].targetCity != this && busesOverThisCity[ii].targetCity.typeOfCity == tmp)
                            {
                                intermediaryCities.Add(tmp);
                                break;
                            }
                            else if(busesOverThisCity[ii].homeStation.city != this && busesOverThisCity[ii].homeStation.city.typeOfCity == tmp)
                            {
                                intermediaryCities.Add(tmp);
                                break;
                            }
                        } 
                    }
                }
                if(!broke)
                {
                    for (int ii = 0; ii < planesOverThisCity.Count; ii++) 
                    {
                        if(planesOverThisCity[ii].targetAirport != null)
                        {
                            // Comparing against this city's airport rather than the city itself
                            // excludes flights that end here.
                            if(planesOverThisCity[ii].targetAirport != airport && planesOverThisCity[ii].targetAirport.city.typeOfCity == tmp)
                            {
                                intermediaryCities.Add(tmp);
                                break;
                            }
                            else if(planesOverThisCity[ii].homeAirport.city != this && planesOverThisCity[ii].homeAirport.city.typeOfCity == tmp)
                            {
                                intermediaryCities.Add(tmp);
                                break;
                            }
                        } 
                    }
                }
                if(!broke)
                {
                    for (int ii = 0; ii < airshipsOverThisCity.Count; ii++) 
                    {
                        if(airshipsOverThisCity[ii].targetAirport != null)
                        {
                            if(airshipsOverThisCity[ii].targetAirport != airport && airshipsOverThisCity[ii].targetAirport.city.typeOfCity == tmp)
                            {
                                intermediaryCities.Add(tmp);
                                break;
                            }
                            else if(airshipsOverThisCity[ii].homeAirport.city != this && airshipsOverThisCity[ii].homeAirport.city.typeOfCity == tmp)
                            {
                                intermediaryCities.Add(tmp);
                                break;
                            }
                        } 
                    }
                }
            }
        }
    }
    /// <summary>
    /// Replaces a lost car while keeping workingCars unchanged. When there is no spawn road, or
    /// vehicleNavigation rejects its spawn point, the slot is given up by decrementing workingCars
    /// instead.
    /// </summary>
    public void instantiateCarFromCrash()
    {
        // Without a spawn road the car is not replaced, and no new road lookup is tried here.
        if(anyDefaultRoadScript == null)
        {
            workingCars--;
        }
        else if(vehicleNavigation.getPointVerification(anyDefaultRoadScript.animPointA.position))
        {
            instantiateCar();
        }
        else
        {
            workingCars--;
        }
    }
    /// <summary>
    /// Spawns one random car prefab at the spawn road's animPointA, facing along it. It leaves
    /// workingCars alone; callers count the car.
    /// </summary>
    public void instantiateCar()
    {
        if (anyDefaultRoadScript == null) 
        {
            // Lazy lookup; if no road is within reach the call spawns nothing.
            assignRoad();
            if(anyDefaultRoadScript == null)
            {
                return;
            }
        }
        // Random.Range with ints excludes the upper bound, so the index always falls inside
        // regularCarPrefabs.
        GameObject transportingBus = Instantiate(GameManager.instance.regularCarPrefabs[Random.Range(0, GameManager.instance.regularCarPrefabs.Length)]);
        npcCar scriptt = transportingBus.GetComponent<npcCar>();

        scriptt.cityIndex = indexInArray;
        scriptt.onThisRoad= anyDefaultRoadScript;
        scriptt.transform.position = anyDefaultRoadScript.animPointA.position;
        scriptt.transform.rotation = anyDefaultRoadScript.animPointA.rotation;
        // The car's grid cell is registered before searchNextWayFromCreate and startCheck run, and
        // these three calls keep that order.
        vehicleNavigation.setCellsUnconditianaly(scriptt.transform.position, ref scriptt.currentCellPosX, ref scriptt.currentCellPosZ, scriptt);
        scriptt.searchNextWayFromCreate();
        scriptt.startCheck();
    }
    /// <summary>
    /// Two-hop reachability test. It returns true when desiredCityType appears in the
    /// intermediaryCities of any city on a train route over this city, or of any bus or plane
    /// endpoint city other than this one. The result therefore depends on those cities having run
    /// recalculateIntermediateCities.
    /// </summary>
    public bool indirect2ndLevel(GameManager.cityType desiredCityType)
    {
        for (int a = 0; a < trainsOverThisCity.Count; a++) 
        {
            for (int i = 0; i < trainsOverThisCity[a].runThisRoute.citiesOnRoute.Count; i++) 
            {
                // Any city on the route counts, this one included.
                if(trainsOverThisCity[a].runThisRoute.citiesOnRoute[i].intermediaryCities.Contains(desiredCityType))
                {
                    return true;
                }
            }
        }
        for (int ii = 0; ii < busesOverThisCity.Count; ii++) 
        {
            if(busesOverThisCity[ii].targetCity != null)
            {
                if(busesOverThisCity[ii].targetCity != this && busesOverThisCity[ii].targetCity.intermediaryCities.Contains(desiredCityType))
                {
                    return true;
                }
                else if(busesOverThisCity[ii].homeStation.city != this && busesOverThisCity[ii].homeStation.city.intermediaryCities.Contains(desiredCityType))
                {
                    return true;
                }
            } 
        }
        for (int ii = 0; ii < planesOverThisCity.Count; ii++) 
        {
            // Planes without a target are skipped entirely.
            if(planesOverThisCity[ii].targetAirport == null) continue;
            if(planesOverThisCity[ii].targetAirport != airport && planesOverThisCity[ii].targetAirport.city.intermediaryCities.Contains(desiredCityType))
            {
                return true;
            }
            else if(planesOverThisCity[ii].homeAirport.city != this && planesOverThisCity[ii].homeAirport.city.intermediaryCities.Contains(desiredCityType))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Scans colliders on layer 12 within 7 units of the city. The first road marked cityRoad with
    /// at least one of roadB1 to roadB3 set is taken. Past the middle of the hit list any road is
    /// accepted: with 6 hits, Length/2 is 3, so indices 4 and 5 qualify regardless. With no
    /// suitable hit, anyDefaultRoadScript stays null.
    /// </summary>
    void assignRoad()
    {
        Collider[] check = Physics.OverlapSphere (transform.position, 7, roadLayer);
        for (int i = 0; i < check.Length; i++) 
        {
            RoadScript road = check [i].gameObject.GetComponent<RoadScript> ();
            if (road) 
            {
                if ((road.cityRoad 
                    && (road.roadB1 != null 
                        || road.roadB2 != null 
                        || road.roadB3 != null))
                    || i > check.Length / 2)
                    {
                    anyDefaultRoadScript = road;
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Called every 10 s from Update; adds a car when one more still fits the limit of one per
    /// maxPass inhabitants and the spawn point passes vehicleNavigation's check.
    /// </summary>
    void checkForNewCar()
    {
        // E.g. population 250: with 1 car, 2*100 = 200 ≤ 250 allows a second; with 2 cars, 300 >
        // 250 stops.
        if ((workingCars + 1) * maxPass > population) {
            return;
        }

        if (anyDefaultRoadScript == null) 
        {
            assignRoad();
            if(anyDefaultRoadScript == null)
            {
                return;
            }
        }
        if(vehicleNavigation.getPointVerification(anyDefaultRoadScript.animPointA.position))
        {
            // Counted before spawning; instantiateCar does not return early here because the road
            // was just confirmed.
            workingCars++;
            instantiateCar();
        }
    }
    public void addIntermediateCity(GameManager.cityType newType)
    {
        if(!intermediaryCities.Contains(newType))
        {
            intermediaryCities.Add(newType);
        }
    }
    /// <summary>
    /// Drops toRemove of a vehicle's passengers back into this city's waiting pool and returns the
    /// vehicle's per-type array, changed in place. capacity is read as the number aboard. When
    /// everyone leaves, the whole array moves at once; otherwise each leaver comes from a weighted
    /// draw.
    /// </summary>
    public int[] returnPassangers(int[] sortedTrain, int toRemove, int capacity)
    {
        // Full unload: every per-type count moves over and the vehicle's array is zeroed.
        if(toRemove ==capacity)
        {
            returnPassangersAll(sortedTrain,toRemove);
            for (int i = 0; i < sortedTrain.Length; i++) 
            {
                sortedTrain[i]=0;
            }
            return sortedTrain;
        }
        //slowRemoval
        for (int ii = 0; ii < toRemove; ii++) 
        {
            // Picks the ii-th leaver uniformly among the capacity - ii still aboard, then walks
            // the per-type counts as cumulative ranges. E.g. counts [3,0,2] with capacity 5:
            // targetGrab 0 to 2 hits type 0, and 3 to 4 hits type 2.
            int targetGrab = Random.Range(0, capacity - ii); 
            int capStack=0;
            for (int i = 0; i < 7; i++) 
            {
                if(sortedTrain[i] > 0)
                {
                    capStack += sortedTrain[i];
                    if (targetGrab < capStack) 
                    {
                        sortedTrain[i]--;
                        passangersSorted[i]++;
                        break;
                    }
                }
            }
        }
        // Total and sorting counter rise together because these passengers already carry a
        // destination.
        passangers+=toRemove;
        nextPassangerSorting+=toRemove;
        return sortedTrain;
    }
    /// <summary>
    /// Adds every per-type count of sortedTrain into passangersSorted and takes toRemove as their
    /// sum for the totals; the array itself is left unchanged.
    /// </summary>
    public void returnPassangersAll(int[] sortedTrain, int toRemove)
    {
        for (int i = 0; i < sortedTrain.Length; i++) 
        {
            passangersSorted[i] += sortedTrain[i];
        }
        passangers+=toRemove;
        nextPassangerSorting+=toRemove;
    }
    /// <summary>
    /// Boards up to freeCapacity waiting passengers whose types are in supportedPassangerColors,
    /// and subtracts them from this city. It returns counts aligned with list positions and puts
    /// the total in newValue. When demand exceeds space, each type gets a floored proportional
    /// share, and the rounding remainder goes to the largest type, spilling to the others if that
    /// type runs short.
    /// </summary>
    public int[] removePassangers(List<GameManager.cityType> supportedPassangerColors, int freeCapacity, out int newValue)
    {
        int[] calculatedLoad =new int[supportedPassangerColors.Count];

        int canGet=0;
        int highestPass=0;
        int highestPassCount=0;
        // highestPassCount holds the list position of the largest type; on ties the earlier one
        // wins.
        for (int i = 0; i < supportedPassangerColors.Count; i++) 
        {
            int index = (int)supportedPassangerColors[i];
            int value = passangersSorted[index];
            if(value > highestPass)
            {
                highestPass=value;
                highestPassCount=i;
            }
            canGet+=value;
            calculatedLoad[i]=value;
        }
        if(canGet > freeCapacity)
        {
            // E.g. 10 and 5 waiting with freeCapacity 7: the coefficient is 7/15, the floors give
            // 4 and 2, newValue is 6, and the missing 1 goes to the first type, giving 5 and 2.
            float coeficient = (float)freeCapacity / (float)canGet;

            newValue =0;
            for (int i = 0; i < supportedPassangerColors.Count; i++) 
            {
                calculatedLoad[i] = Mathf.FloorToInt(calculatedLoad[i] * coeficient);
                newValue +=calculatedLoad[i];
            }
            if(newValue < freeCapacity)
            {
                int diff = (freeCapacity-newValue);
                calculatedLoad[highestPassCount]+=diff;
                    
                int check = passangersSorted[(int)supportedPassangerColors[highestPassCount]];
                // The top-up may exceed what that type has waiting. The excess is clamped off and
                // handed to the other types in list order, each up to its remaining count.
                if(calculatedLoad[highestPassCount] > check)
                {
                    diff -= (calculatedLoad[highestPassCount] - check);
                    calculatedLoad[highestPassCount] = check;

                    for (int i = 0; i < supportedPassangerColors.Count; i++) 
                    {
                        int loadIdinn = passangersSorted[(int)supportedPassangerColors[i]];
                        if(loadIdinn > calculatedLoad[i])
                        {
                            int dif = loadIdinn - calculatedLoad[i];
                            if(dif >= diff)
                            {
                                calculatedLoad[i] +=diff;
                                break;
                            }
                            else
                            {
                                calculatedLoad[i] +=dif;
                                diff -= dif;
                            }
                        }
                    }
                }
                // More than freeCapacity were waiting, so the redistribution can fill the space,
                // and newValue is set to it.
                newValue=freeCapacity;
            }
        }
        else
        {
            newValue= canGet;
        }

        for (int i = 0; i < supportedPassangerColors.Count; i++) 
        {
            // Only the computed loads come off, and none exceeds its type's waiting count.
            passangersSorted[(int)supportedPassangerColors[i]] -= calculatedLoad[i];
        }

        // Total and sorting counter drop by the same boarded amount.
        passangers-=newValue;
        nextPassangerSorting-=newValue;
        return calculatedLoad;
    }
    /// <summary>
    /// Same boarding rule as removePassangers, but the returned array has 7 slots indexed by city
    /// type instead of by list position, and highestPassCount holds a type index.
    /// </summary>
    public int[] removePassangersDirect(List<GameManager.cityType> supportedPassangerColors, int freeCapacity, out int newValue)
    {
        int[] calculatedLoad =new int[7];

        int canGet=0;
        int highestPass=0;
        int highestPassCount=0;
        for (int i = 0; i < supportedPassangerColors.Count; i++) 
        {
            int index = (int)supportedPassangerColors[i];
            int value = passangersSorted[index];
            if(value > highestPass)
            {
                highestPass=value;
                highestPassCount=index;
            }
            canGet+=value;
            calculatedLoad[index]=value;
        }
        if(canGet > freeCapacity)
        {
            float coeficient = (float)freeCapacity / (float)canGet;

            newValue =0;
            for (int i = 0; i < supportedPassangerColors.Count; i++)
            {
                int index = (int)supportedPassangerColors[i];
                calculatedLoad[index] = Mathf.FloorToInt(calculatedLoad[index] * coeficient);
                newValue +=calculatedLoad[index];
            }
            if(newValue < freeCapacity)
            {
                calculatedLoad[highestPassCount]+=(freeCapacity-newValue);
                    
                int passInside = passangersSorted[highestPassCount];

                if(calculatedLoad[highestPassCount] > passInside)
                {
                    // Recomputed from freeCapacity and newValue because the top-up was added
                    // straight into the array.
                    int diff = (freeCapacity-newValue);
                    diff -= (calculatedLoad[highestPassCount] - passInside);
                    calculatedLoad[highestPassCount] = passInside;

                    for (int i = 0; i < supportedPassangerColors.Count; i++) 
                    {
                        int index = (int)supportedPassangerColors[i];
                        int loadIdinn = passangersSorted[index];
                        if(loadIdinn > calculatedLoad[index])
                        {
                            int dif = loadIdinn - calculatedLoad[index];
                            if(dif >= diff)
                            {
                                calculatedLoad[index] +=diff;
                                break;
                            }
                            else
                            {
                                calculatedLoad[index] +=dif;
                                diff -= dif;
                            }
                        }
                    }
                }
                newValue=freeCapacity;
            }
        }
        else
        {
            newValue= canGet;
        }

        for (int i = 0; i < supportedPassangerColors.Count; i++) 
        {
            int index = (int)supportedPassangerColors[i];
            passangersSorted[index] -= calculatedLoad[index];
        }

        passangers-=newValue;
        nextPassangerSorting-=newValue;
        return calculatedLoad;
    }
    /// <summary>
    /// Removes howMany passengers from the per-type counts only, capped at the whole number of
    /// passengers; the caller adjusts the float total and the sorting counter. With several
    /// non-empty types, each removal hits a uniformly random one of them, retried until it finds
    /// one with passengers left. With a single type, the whole amount comes off that type.
    /// </summary>
    public void killPassangers(int howMany)
    {
        if(howMany > passangers)
        {
            howMany = Mathf.FloorToInt(passangers);
        }
        int avaliableKinds=0;
        List<int> kinds= new List<int>();
        for (int i = 0; i < 7; i++) 
        {
            if(passangersSorted[i]>0)
            {
                avaliableKinds++;
                kinds.Add(i);
            }
        }
        if(avaliableKinds > 1)
        {
            while(howMany > 0)
            {
                int rndKind = Random.Range(0, avaliableKinds);
                if(passangersSorted[kinds[rndKind]] > 0)
                {
                    passangersSorted[kinds[rndKind]]--;
                    howMany--;
                }
            }
        }
        else
        {
            passangersSorted[kinds[0]] -= howMany;
        }
    }
    /// <summary>
    /// Single-type boarding: takes the smaller of that type's waiting count and freeCapacity, e.g.
    /// 12 waiting with 5 free boards 5, and returns the count.
    /// </summary>
    public int removePassangers(GameManager.cityType supportedPassangerColors, int freeCapacity)
    {
        int canGet = passangersSorted[(int)supportedPassangerColors];
        int finalRemoove;
        if(canGet > freeCapacity)
        {
            finalRemoove = freeCapacity;
        }
        else
        {
            finalRemoove = canGet;
        }
        passangersSorted[(int)supportedPassangerColors] -= finalRemoove;
        passangers-=finalRemoove;
        nextPassangerSorting-=finalRemoove;
        return finalRemoove;
    }
    /// <summary>
    /// Moves the city to the centre of its unit cell on x and z, e.g. 3.7 becomes 3.5 and -0.2
    /// becomes -0.5; y is kept.
    /// </summary>
    public void fixTheCity()
    {
        transform.position = new Vector3(Mathf.Floor(transform.position.x)+0.5f, transform.position.y,Mathf.Floor(transform.position.z)+0.5f);
    }
    // Use this for initialization
    void Start ()
    {
        // A restored city keeps its saved state; the first-time setup below runs only for new
        // cities.
        if(loaded)
        {
            return;
        }
        // Applies the level-1 settings, since level still holds its default of 1.
        lup();
        // The resource is drawn before the seed is reset below, so it does not follow
        // seedInGeneration.
        production =  selectRandomResource();
        GameManager.instance.numberOfrevealedCities++;
        GUI_Tycoon.instance.updateRevealedCitiesText();
        // A city already flagged revealed is counted in sortedCities by its type; otherwise it is
        // only flagged now.
        if(revealed)
        {
            GameManager.instance.sortedCities[(int)typeOfCity]++;
        }
        else
        {
            revealed=true;
        }
        GameManager.instance.citiesRevealed.Add(this);
        // From here the greens rotation and the quarter seeds drawn in SpawnQuarters follow
        // seedInGeneration.
        Random.InitState(seedInGeneration);
        GreensLevel.transform.eulerAngles= new Vector3(0,Random.value*360, 0);
        SpawnQuarters();
        GUI_Tycoon.instance.createCityDetails(this);
        // The integer overload gives 10 to 19 starting passengers, each given a destination type,
        // and the sorting counter is set one past them.
        passangers=Random.Range(10,20);
        for (int i = 0; i < passangers; i++) 
        {
            passangersSorted[GameManager.instance.getPassangerCityTarget(typeOfCity)]++;
        }
        nextPassangerSorting=(int)passangers+1;
        passangerCapacityBonusFromStations=baseCityCapacity;

        // The first two revealed cities come without a reward; later ones pay 100, log the payment
        // and are announced.
        if(GameManager.instance.numberOfrevealedCities > 2)
        {
            GUI_Tycoon.instance.earnMoney(100); 
            DataStorage.instance.addPayment(DataStorage.kindOfPayment.reward, 100);
            GUI_Tycoon.instance.activateNewCityAnnouncement(this, 0);
            WarningMaker.instance.displayNewCity(this);
        }
    }
    /// <summary>
    /// Rebuilds quarters at given positions with given seeds instead of scanning the area; Xs, Zs
    /// and seeds are read in parallel by index. Quarters whose init returns false are not kept in
    /// the list.
    /// </summary>
    public void init (float[] Xs, float[] Zs,int[] seeds)
    {
        Random.InitState(seedInGeneration);
        GreensLevel.transform.eulerAngles = new Vector3(0, Random.value * 360, 0);
        for (int i = 0; i < Xs.Length; i++) 
        {
            Vector3 newPos= new Vector3(Xs[i], 0, Zs[i]);
            GameObject QuarterObj = Instantiate(GameManager.instance.Quarter, newPos ,Quaternion.identity);
            TesterScript thisQ = QuarterObj.GetComponent<TesterScript>();
            thisQ.city = this;
            thisQ.seed= seeds[i];
            if(thisQ.init())
            {
                quarters.Add(thisQ);
            }
        }
        revealed=true;
        GameManager.instance.citiesRevealed.Add(this);
    }
    /// <summary>
    /// Draws a production resource without replacement from GameManager's allbasicResources pool,
    /// so the first cities get distinct ones. Once the pool is empty, each of the five resources is
    /// equally likely; Random.Range(0,5) yields 0 to 4, so the default case is not reached.
    /// </summary>
    GameManager.Resource selectRandomResource()
    {
        if(GameManager.instance.allbasicResources.Count > 0)
        {
            int widthind = Random.Range(0, GameManager.instance.allbasicResources.Count);
            GameManager.Resource widthniji = GameManager.instance.allbasicResources[widthind];
            GameManager.instance.allbasicResources.RemoveAt(widthind);
            return widthniji;
        }
        switch (Random.Range(0,5)) 
        {
            case 0:
                return GameManager.Resource.bricks;
            case 1:
                return GameManager.Resource.wood;
            case 2:
                return GameManager.Resource.oil;
            case 3:
                return GameManager.Resource.containers;
            case 4:
                return GameManager.Resource.coal;
            default:
                return GameManager.Resource.bricks;
        }
    }
    public void addRating(int addedRating)
    {
        currentRatingBilancy+=addedRating;
    }
    /// <summary>
    /// Static scratch values shared by all cities, meaningful only during one SpawnQuarters call.
    /// </summary>
    static RaycastHit hit;
    static Forrest forest;
    /// <summary>
    /// Tries a quarter on every unit cell of a square around the city, out to maxCityDistance3+2
    /// cells and skipping the centre; a reach of 7 gives 15×15-1 = 224 cells. A ray cast down from
    /// 50 units above each cell on layer 0 decides. No hit makes a plain quarter. A hit on a
    /// Trees-tagged Forrest makes a quarter hidden under the forest and locked. Any other hit
    /// leaves the cell empty.
    /// </summary>
    public void SpawnQuarters ()
    {
        int DstInd = GameManager.instance.maxCityDistance3+2;
        for (int i = -DstInd; i <= DstInd; i++)
        {
            for (int ii = -DstInd; ii <= DstInd; ii++) 
            {
                if(i == 0 && ii == 0)
                {
                    continue;
                }
                else
                {
                    Vector3 newPos = transform.position+ new Vector3(i, 0, ii);

                    if (!Physics.Raycast(newPos + Vector3.up*50, Vector3.down,out hit,50,layerMask))
                    {
                        GameObject QuarterObj = Instantiate(GameManager.instance.Quarter, newPos ,Quaternion.identity);
                        TesterScript thisQ = QuarterObj.GetComponent<TesterScript>();
                        thisQ.city = this;
                        // Seeds are drawn from Random, so after Start's InitState they follow
                        // seedInGeneration.
                        thisQ.seed= Random.Range(int.MinValue,int.MaxValue);
                        if(thisQ.init())
                        {
                            quarters.Add(thisQ);
                        }
                    }
                    else if (hit.collider.gameObject.layer == 0 && hit.collider.CompareTag("Trees"))
                    {
                        forest = hit.collider.GetComponent<Forrest>();
                        if(forest)
                        {
                            GameObject QuarterObj = Instantiate(GameManager.instance.Quarter, newPos ,Quaternion.identity);
                            TesterScript thisQ = QuarterObj.GetComponent<TesterScript>();
                            thisQ.city = this;
                            thisQ.seed= Random.Range(int.MinValue,int.MaxValue);
                            if(thisQ.init())
                            {
                                quarters.Add(thisQ);
                            }
                            // The forest keeps a reference to the quarter under it, and
                            // lockZoneFromSave runs only after init.
                            forest.hiddenQuarter = thisQ;
                            thisQ.lockZoneFromSave();
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Applies the cumulative settings for a restored level 2 or 3, without lup's rewards, factory
    /// building or announcements; any value other than 2 takes the level-3 branch. cityGrowMultiply
    /// is multiplied once by 2 or by 6, matching the 2 and then 3 applied by two lup steps.
    /// </summary>
    public void setLevelFromLoad(int level)
    {
        passangerCapacityBonusFromStations=baseCityCapacity;
        // The level-1 town hall is hidden on either branch.
        townHallsLevels[0].SetActive(false);
        if(level == 2)
        {
            townHallsLevels[1].SetActive(true);
            // The town hall is put at ground level directly instead of rising through
            // buildCityHall.
            townHallsLevels[1].transform.position = new Vector3(townHallsLevels[1].transform.position.x, 0,townHallsLevels[1].transform.position.z);
            currentMaxDistance = GameManager.instance.maxCityDistance2;
            nextLvlUp = GameManager.instance.lvlUp3;
            cityGrowMultiply *= 2;
            nextlvlUpRating = ratingToLevelUp3;
            GreensLevel.transform.localScale = new Vector3(GreenSize2, GreensLevel.transform.lossyScale.y, GreenSize2);
            breakLimitNegative=250;
        }
        else
        {
            currentMaxDistance = GameManager.instance.maxCityDistance3;
            nextLvlUp = 500000;
            nextlvlUpRating = int.MaxValue;
            cityGrowMultiply *= 6;
            breakLimitNegative=1000;
            GreensLevel.transform.localScale = new Vector3(GreenSize3, GreensLevel.transform.lossyScale.y, GreenSize3);
            townHallsLevels[2].SetActive(true);
            townHallsLevels[2].transform.position = new Vector3(townHallsLevels[2].transform.position.x, 0,townHallsLevels[2].transform.position.z);
            GameManager.instance.bigCities++;
            // Unlike lup, raising breakLimit here does not credit the difference to the rating.
            if(1000 > breakLimit)
            {
                breakLimit = 1000;
            }
        }
    }
    /// <summary>
    /// Level-1 limits for a restored city, matching lup's level-1 case except breakLimitNegative,
    /// which keeps its field default of 100.
    /// </summary>
    public void initLevel1()
    {
        passangerCapacityBonusFromStations=baseCityCapacity;
        currentMaxDistance = GameManager.instance.maxCityDistance1;
        nextLvlUp = GameManager.instance.lvlUp2;
        nextlvlUpRating = ratingToLevelUp2; 
    }
    /// <summary>
    /// Recomputes passenger capacity from population and the station bonus, with the bonus counting
    /// double on medium and easy. E.g. population 400 and bonus 50 give 140+50 = 190 on hard and
    /// 240 otherwise. Update calls it after building and restoring so the overcrowding test uses
    /// current values.
    /// </summary>
    public void updateLimits()
    {
        switch(GameManager.difficulty)
        {
            case GameManager.Difficulty.hard:
                passangersapacity = passangerLimitMultiply * population + passangerCapacityBonusFromStations;
                break;
            case GameManager.Difficulty.medium:
                passangersapacity = passangerLimitMultiply * population + passangerCapacityBonusFromStations * 2;
                break;
            case GameManager.Difficulty.easy:
                passangersapacity = passangerLimitMultiply * population + passangerCapacityBonusFromStations * 2;
                break;
        } 
    }
    /// <summary>
    /// Applies the settings for the current level; Start calls it at level 1 and Update calls it
    /// right after incrementing level. Levels 2 and 3 also pay and log a reward and announce the
    /// city, and level 2 builds the factory and warehouse.
    /// </summary>
    void lup ()
    {
        switch (level)
        {
            case 1:
                currentMaxDistance = GameManager.instance.maxCityDistance1;
                nextLvlUp = GameManager.instance.lvlUp2;
                nextlvlUpRating = ratingToLevelUp2; 
                breakLimitNegative=100;
                break;
            case 2:
                currentMaxDistance = GameManager.instance.maxCityDistance2;
                nextLvlUp = GameManager.instance.lvlUp3;
                cityGrowMultiply *= 2;
                breakLimitNegative=250;
                nextlvlUpRating = ratingToLevelUp3;
                GUI_Tycoon.instance.earnMoney(200); 
                DataStorage.instance.addPayment(DataStorage.kindOfPayment.reward, 200);
                GUI_Tycoon.instance.activateNewCityAnnouncement(this, 1);

                WarningMaker.instance.displayNewFactory(this);
                BuildFactory();
                break;
            case 3:
                currentMaxDistance = GameManager.instance.maxCityDistance3;
                nextLvlUp = 500000;
                cityGrowMultiply *= 3;
                breakLimitNegative=1000;
                nextlvlUpRating = int.MaxValue;
                // Level 3 also increments GameManager's SuperMachinesLeft and ends by calling its
                // newCity.
                GameManager.instance.SuperMachinesLeft++;
                GUI_Tycoon.instance.earnMoney(500); 
                DataStorage.instance.addPayment(DataStorage.kindOfPayment.reward, 500);
                GUI_Tycoon.instance.activateNewCityAnnouncement(this, 2);
                WarningMaker.instance.displayNewBigCity(this);
                // Raising breakLimit to 1000 also credits the raised amount to the rating, e.g. a
                // breakLimit of 700 adds 300.
                if(1000 > breakLimit)
                {
                    currentRatingBilancy += (1000 - breakLimit);
                    breakLimit = 1000;
                }
                GameManager.instance.newCity();
                break;
        }
    }
    /// <summary>
    /// Next time a riot fee may be charged.
    /// </summary>
    float nextPaytime;

    /// <summary>
    /// True while no riot warning is shown; it lets Update show the warning once and hide it once
    /// per overcrowding episode.
    /// </summary>
    bool displayWarning=true;
    /// <summary>
    /// Static scratch references for the quarter search in Update, shared by all cities and
    /// meaningful only within one call.
    /// </summary>
    static TesterScript QuarterCache;
    static TesterScript QuarterRecalc;

    // Update is called once per frame
    void Update() 
    {
        // Accrues fractional passengers every frame at the rate described on
        // passangerIncomeMultiply.
        passangers += ((passangerIncomeMultiply*population + basePassangerIncome))*Time.deltaTime;
        if(Time.time > nextCarCheckTime)
        {
            checkForNewCar();
            nextCarCheckTime+=10;
        }
        // Overcrowding: rating falls by passangers*level²/(minimalPopulation*capacity) per second.
        // E.g. 300 passengers at level 2 with minimalPopulation 100 and capacity 200 gives
        // 1200/20000 = 0.06 per second. Cities at or below minimalPopulation lose nothing.
        if(passangers > passangersapacity && passangersapacity != 0)
        {
            if(displayWarning)
            {
                WarningMaker.instance.displayRiot(this);
                displayWarning=false;
            }
            if(population > GameManager.instance.minimalPopulation)
            {
                currentRatingBilancy -= Time.deltaTime * (passangers*level*level)/(GameManager.instance.minimalPopulation*passangersapacity);
            }
        }
        else
        {
            // Without overcrowding, rating grows steadily, and the riot warning clears once rating
            // is back above zero.
            currentRatingBilancy += Time.deltaTime*cityGrowMultiply;
            if(!displayWarning && currentRatingBilancy > 0)
            {
                WarningMaker.instance.hideRiot(this);
                displayWarning=true;
            }
        }
        // Factory output accrues only while resources are under 999, so it passes 999 by at most
        // one frame's production.
        if (fac  && population > 0) 
        {
            if(resources < 999)
            {
                resources += fac.CurrentProduction * Time.deltaTime;
            }
            // The warehouse consumes on a timer that shrinks with population, computed by integer
            // division that the population check above keeps valid. E.g. hard with population 600
            // gives 30000/600 = 50 s.
            if (Time.time > cityWareHouse.NextTimeEvaluation) 
            {
                cityWareHouse.consume();

                switch(GameManager.difficulty)
                {
                    case GameManager.Difficulty.hard:
                        cityWareHouse.NextTimeEvaluation = Time.time + 30000 / population;
                        break;
                    case GameManager.Difficulty.medium:
                        cityWareHouse.NextTimeEvaluation = Time.time + 40000 / population; 
                        break;
                    case GameManager.Difficulty.easy:
                        cityWareHouse.NextTimeEvaluation = Time.time + 50000 / population; 
                        break;
                }
            }
        }
        int newUsableResources = Mathf.FloorToInt(resources);
        if(reourcesUsable!=newUsableResources)
        {
            reourcesUsable=newUsableResources;
        }
        // At most one passenger is sorted per frame, catching the counter up to the float total.
        if (nextPassangerSorting < passangers) 
        {
            nextPassangerSorting++;
            passangersSorted[GameManager.instance.getPassangerCityTarget(typeOfCity)]++;
        }
        // Restoring takes priority over construction and riots in the same frame, and the head of
        // closedBuildings is reopened in list order, not by cost.
        if (lowestClosedBuildingPrice < currentRatingBilancy)
        {
            // restoreBuilding runs before the residents are returned to population and the
            // building leaves the list.
            closedBuildings[0].restoreBuilding();
            currentRatingBilancy -= lowestClosedBuildingPrice;
            int ppl= closedBuildings[0].population;
            population += ppl;
            GameManager.instance.totalPopulation += ppl;
            closedBuildings[0].closed=false;
            updateLimits();
            closedBuildings.RemoveAt(0);
            if (closedBuildings.Count > 0)
            {
                lowestClosedBuildingPrice = closedBuildings[0].ratingCost;
            }
            else
            {
                lowestClosedBuildingPrice = float.MaxValue;
            }
        }
        else if(Time.time > nextBuildTime && currentRatingBilancy > breakLimit)
        {
            // Construction runs at most every 2/level seconds and only while rating exceeds
            // breakLimit; quarters[0] is the fallback choice, so the list is expected to be
            // non-empty.
            float valueLowest = float.MaxValue;
            QuarterCache = quarters[0];
            bool hasCopy=false;
            bool normalRule=true;
            // At level 3, one try in ten looks for the quarter with the lowest SkyValue that has a
            // free sky slot. A candidate is taken when the quarter held so far, which starts as
            // quarters[0], has no SkyScript, or holds a hirise and has highestZone 1. Taking one
            // skips the normal search.
            if(level == 3 && Random.value < 0.1f)
            {
                for (int qrr = 0; qrr < quarters.Count; qrr++) 
                {
                    QuarterRecalc = quarters[qrr];
                    if(!QuarterRecalc.blockedSky && QuarterRecalc.Skycraper != null)
                    {
                        if(QuarterRecalc.SkyValue < valueLowest)
                        {

                            if(QuarterCache.SkyScript == null || (QuarterCache.SkyScript.buildingType == BuildingScript.type.hirise && QuarterCache.highestZone == 1))
                            {
                                valueLowest = QuarterRecalc.SkyValue;
                                QuarterCache = QuarterRecalc;
                                normalRule=false;                                
                            }
                        }
                    }
                }
            }
            // Normal search: the lowest lowestValue among unlocked quarters whose lowestZone does
            // not exceed the city level.
            if(normalRule)
            {
                for (int qrr = 0; qrr < quarters.Count; qrr++)
                {
                    QuarterRecalc = quarters[qrr];
                    if (QuarterRecalc.lowestValue < valueLowest && !QuarterRecalc.lockQuarter && QuarterRecalc.lowestZone <= level) 
                    {
                        // Precedence groups this as blocked below 2 OR (sky not blocked AND a
                        // Skycraper anchor exists).
                        if(QuarterRecalc.blocked[QuarterRecalc.lowestPriceIndex] < 2 || !QuarterRecalc.blockedSky && QuarterRecalc.Skycraper != null)
                        {
                            QuarterCache = QuarterRecalc;
                            valueLowest = QuarterRecalc.lowestValue;
                            hasCopy=true;
                        }
                    }
                }
                // When no quarter qualifies, construction waits one build pause and tries again.
                // Restoring closed buildings and riots still run.
                if(!hasCopy)
                {
                    nextBuildTime = Time.time + 2/(float)level;
                    return;
                }
            }

            float BuildingBreakeRating=0;
            BuildingScript targetBuilding=null;
            int peopleFreed=0;
            // Rating cost of the building now in the chosen slot, 0 for an empty slot; it is
            // charged on top of the new building's cost.
            BuildingBreakeRating = QuarterCache.buildingScripts[QuarterCache.lowestPriceIndex] == null ? 0 : QuarterCache.buildingScripts[QuarterCache.lowestPriceIndex].ratingCost ;
            // True when none of the four slots has the blocked value 10.
            bool allBuildingsBuild =  QuarterCache.blocked[0] != 10 && QuarterCache.blocked[1] != 10 && QuarterCache.blocked[2] != 10 && QuarterCache.blocked[3] != 10;
            // Tower path: a level-3 city and a quarter with highestZone 1 whose four slots are all
            // blocked at 2. A quarter without a tower gets a hirise that replaces all four
            // buildings; one with a hirise has it replaced by a skyscraper.
            if(allBuildingsBuild && !QuarterCache.blockedSky && QuarterCache.Skycraper != null && level == 3 && QuarterCache.highestZone == 1 && 
                QuarterCache.blocked[0] == 2 &&
                QuarterCache.blocked[1] == 2 &&
                QuarterCache.blocked[2] == 2 &&
                QuarterCache.blocked[3] == 2)
            {
                bool lockZone =false;
                if(QuarterCache.SkyScript == null)
                {
                    BuildingBreakeRating = QuarterCache.SkyValue;
                    // Replacing the four buildings costs the quarter's SkyValue, and the quarter
                    // locks afterwards only if one of its Zones is 2.
                    targetBuilding = randomBuildingSelector(BuildingScript.type.hirise, BuildingBreakeRating);
                    for (int iii = 0; iii < QuarterCache.Zones.Length; iii++) 
                    {
                        if(QuarterCache.Zones[iii] == 2)
                        {
                            lockZone=true;
                            break;
                        }
                    }
                }
                else
                {
                    // The skyscraper costs the hirise's ratingCost on top of its own and always
                    // locks the quarter.
                    BuildingBreakeRating = QuarterCache.SkyScript.ratingCost;
                    targetBuilding = randomBuildingSelector(BuildingScript.type.skyscraper, BuildingBreakeRating);
                    GameManager.instance.checkSkyScraper();
                    lockZone=true;
                }
                
                if(targetBuilding)
                {
                    // Population accounting: an open building's residents are subtracted, while a
                    // closed one already lost them at closing and only leaves closedBuildings.
                    if(QuarterCache.SkyScript != null)
                    {
                        if(QuarterCache.SkyScript.closed)
                        {
                            closedBuildings.Remove(QuarterCache.SkyScript);                    
                            if (closedBuildings.Count == 0) 
                            {
                                lowestClosedBuildingPrice = float.MaxValue;
                            } 
                            else 
                            {
                                lowestClosedBuildingPrice = closedBuildings[0].ratingCost;
                            }
                        }
                        else
                        {
                            population -= QuarterCache.SkyScript.population;
                            GameManager.instance.totalPopulation-= QuarterCache.SkyScript.population;
                        }
                        Destroy(QuarterCache.SkyScript.gameObject);
                    }
                    else
                    {
                        if(QuarterCache.buildingScripts[0].closed)
                        {
                            closedBuildings.Remove(QuarterCache.buildingScripts[0]);
                        }
                        else
                        {
                            peopleFreed += QuarterCache.buildingScripts[0].population;
                        }
                        if(QuarterCache.buildingScripts[1].closed)
                        {
                            closedBuildings.Remove(QuarterCache.buildingScripts[1]);
                        }
                        else
                        {
                            peopleFreed += QuarterCache.buildingScripts[1].population;
                        }
                        if(QuarterCache.buildingScripts[2].closed)
                        {
                            closedBuildings.Remove(QuarterCache.buildingScripts[2]);
                        }
                        else
                        {
                            peopleFreed += QuarterCache.buildingScripts[2].population;
                        }
                        if(QuarterCache.buildingScripts[3].closed)
                        {
                            closedBuildings.Remove(QuarterCache.buildingScripts[3]);
                        }
                        else
                        {
                            peopleFreed += QuarterCache.buildingScripts[3].population;
                        }

                        if (closedBuildings.Count == 0) 
                        {
                            lowestClosedBuildingPrice = float.MaxValue;
                        } 
                        else 
                        {
                            lowestClosedBuildingPrice = closedBuildings[0].ratingCost;
                        }
                        population -= peopleFreed;
                        GameManager.instance.totalPopulation-=peopleFreed;
                        Destroy(QuarterCache.buildingScripts[0].gameObject);
                        Destroy(QuarterCache.buildingScripts[1].gameObject);
                        Destroy(QuarterCache.buildingScripts[2].gameObject);
                        Destroy(QuarterCache.buildingScripts[3].gameObject);
                    }
                    // The new building is placed at the Skycraper anchor, lowered by its own high,
                    // with a random rotation of 0, 90, 180 or 270 degrees.
                    GameObject newBuilding = Instantiate(targetBuilding.gameObject, QuarterCache.Skycraper.transform.position - targetBuilding.high* Vector3.up, Quaternion.Euler(new Vector3(0,90 * Random.Range(0,4), 0)));
                    targetBuilding = newBuilding.GetComponent<BuildingScript>();
                    targetBuilding.city = this;
                    population += targetBuilding.population;
                    GameManager.instance.totalPopulation+= targetBuilding.population;
                    updateLimits();
                    currentRatingBilancy -= targetBuilding.ratingCost + BuildingBreakeRating;
                    // The next SkyValue grows with distance and the new building's cost, e.g.
                    // Distances[0] 2 and cost 100 give 5*100 + 16*(1 to 2) = 516 to 532; it also
                    // becomes the quarter's lowestValue.
                    QuarterCache.SkyValue = (QuarterCache.Distances[0] +3)*targetBuilding.ratingCost + (QuarterCache.Distances[0] +2 ) * (QuarterCache.Distances[0] +2) *(Random.value +1);
                    QuarterCache.lowestValue = QuarterCache.SkyValue;
                    QuarterCache.SkyScript = targetBuilding;
                    if(lockZone)
                    {
                        QuarterCache.lockQuarter=true;
                    }
                    //lock zone at 2nd lvl
                    return;
                }
            }
            else if(level - QuarterCache.Zones[QuarterCache.lowestPriceIndex] >= 1)
            {
                // Reached when the cheapest slot's zone is below the city level. A hirise is tried
                // first when the quarter has a free sky slot without a tower and that slot is
                // blocked at 2 or 3; otherwise the slot itself is upgraded below.
                if(allBuildingsBuild && !QuarterCache.blockedSky && QuarterCache.Skycraper != null && QuarterCache.SkyScript == null)
                {
                    if(QuarterCache.blocked[QuarterCache.lowestPriceIndex] == 2 || QuarterCache.blocked[QuarterCache.lowestPriceIndex] == 3)
                    {
                        BuildingBreakeRating = QuarterCache.SkyValue;
                        targetBuilding = randomBuildingSelector(BuildingScript.type.hirise, BuildingBreakeRating); 
                        if(targetBuilding)
                        {

                            if(QuarterCache.buildingScripts[0].closed)
                            {
                                closedBuildings.Remove(QuarterCache.buildingScripts[0]);
                            }
                            else
                            {
                                peopleFreed += QuarterCache.buildingScripts[0].population;
                            }
                            if(QuarterCache.buildingScripts[1].closed)
                            {
                                closedBuildings.Remove(QuarterCache.buildingScripts[1]);
                            }
                            else
                            {
                                peopleFreed += QuarterCache.buildingScripts[1].population;
                            }
                            if(QuarterCache.buildingScripts[2].closed)
                            {
                                closedBuildings.Remove(QuarterCache.buildingScripts[2]);
                            }
                            else
                            {
                                peopleFreed += QuarterCache.buildingScripts[2].population;
                            }
                            if(QuarterCache.buildingScripts[3].closed)
                            {
                                closedBuildings.Remove(QuarterCache.buildingScripts[3]);
                            }
                            else
                            {
                                peopleFreed += QuarterCache.buildingScripts[3].population;
                            }

                            if (closedBuildings.Count == 0) 
                            {
                                lowestClosedBuildingPrice = float.MaxValue;
                            } 
                            else 
                            {
                                lowestClosedBuildingPrice = closedBuildings[0].ratingCost;
                            }
                            population -= peopleFreed;
                            GameManager.instance.totalPopulation-=peopleFreed;
                            Destroy(QuarterCache.buildingScripts[0].gameObject);
                            Destroy(QuarterCache.buildingScripts[1].gameObject);
                            Destroy(QuarterCache.buildingScripts[2].gameObject);
                            Destroy(QuarterCache.buildingScripts[3].gameObject);

                            GameObject newBuilding = Instantiate(targetBuilding.gameObject, QuarterCache.Skycraper.transform.position - targetBuilding.high* Vector3.up, Quaternion.Euler(new Vector3(0,90 * Random.Range(0,4), 0)));
                            targetBuilding = newBuilding.GetComponent<BuildingScript>();
                            targetBuilding.city = this;
                            population += targetBuilding.population;
                            GameManager.instance.totalPopulation+= targetBuilding.population;
                            updateLimits();
                            currentRatingBilancy -= targetBuilding.ratingCost + BuildingBreakeRating;
                            QuarterCache.SkyValue = (QuarterCache.Distances[0] +3)*targetBuilding.ratingCost + (QuarterCache.Distances[0] +2 ) * (QuarterCache.Distances[0] +2) *(Random.value +1);
                            QuarterCache.lowestValue = QuarterCache.SkyValue;
                            QuarterCache.SkyScript = targetBuilding;

                            bool lockZone =false;
                            for (int iii = 0; iii < QuarterCache.Zones.Length; iii++) 
                            {
                                if(QuarterCache.Zones[iii] == 2)
                                {
                                    lockZone=true;
                                    break;
                                }
                            }

                            if(lockZone)
                            {
                                QuarterCache.lockQuarter=true;
                            }
                            //lock zone at 2nd lvl
                            return;
                        }
                    }
                }

                // Blocked value 1 gets an apartment. Below 1 gets a house, but only when the
                // building already there costs under 5 rating.
                if (QuarterCache.blocked[QuarterCache.lowestPriceIndex] == 1)
                {
                    targetBuilding = randomBuildingSelector(BuildingScript.type.apartment, BuildingBreakeRating);
                }
                else if(QuarterCache.blocked[QuarterCache.lowestPriceIndex] < 1 && BuildingBreakeRating < 5)
                {
                    targetBuilding = randomBuildingSelector(BuildingScript.type.house, BuildingBreakeRating);
                    // A house going into an empty slot lays a road at that corner with a 60%
                    // chance.
                    if(targetBuilding && QuarterCache.buildingScripts[QuarterCache.lowestPriceIndex] == null &&  Random.value > 0.4f)
                    {
                        buildRoad(QuarterCache.lowestPriceIndex, QuarterCache.transform.position);
                    }
                }
            }
            else
            {
                // Slot zone at or above the city level: only houses go into unblocked slots.
                if (QuarterCache.blocked[QuarterCache.lowestPriceIndex] < 1)
                {
                    targetBuilding = randomBuildingSelector(BuildingScript.type.house, BuildingBreakeRating);
                    if(targetBuilding && QuarterCache.buildingScripts[QuarterCache.lowestPriceIndex] == null && Random.value > 0.4f)
                    {
                        buildRoad(QuarterCache.lowestPriceIndex, QuarterCache.transform.position);
                    }
                }
            }

            // targetBuilding stays null when no rule applied; then nothing is built, but the build
            // pause still starts.
            if (targetBuilding) 
            {
                if (QuarterCache.buildingScripts[QuarterCache.lowestPriceIndex])
                {
                    if(!QuarterCache.buildingScripts[QuarterCache.lowestPriceIndex].closed)
                    {
                        // Replacing an open building evicts its residents; a closed one leaves
                        // closedBuildings and the cached price is refreshed.
                        int killInCIty = QuarterCache.buildingScripts[QuarterCache.lowestPriceIndex].population;
                        population -= killInCIty;
                        GameManager.instance.totalPopulation-= killInCIty;
                    }
                    else
                    {
                        closedBuildings.Remove(QuarterCache.buildingScripts[QuarterCache.lowestPriceIndex]);
                        if (closedBuildings.Count == 0) 
                        {
                            lowestClosedBuildingPrice = float.MaxValue;
                        } 
                        else 
                        {
                            lowestClosedBuildingPrice = closedBuildings[0].ratingCost;
                        }
                    }
                    Destroy (QuarterCache.buildingScripts[QuarterCache.lowestPriceIndex].gameObject);
                }
                // Placed at the slot's PosCol anchor, lowered by its high, with a random
                // quarter-turn rotation.
                GameObject newBuilding = Instantiate(targetBuilding.gameObject, QuarterCache.PosCol[QuarterCache.lowestPriceIndex].transform.position- targetBuilding.high* Vector3.up, Quaternion.Euler(new Vector3(0,90 * 
                    Random.Range(0,4), 0)));
                targetBuilding = newBuilding.GetComponent<BuildingScript>();
                targetBuilding.city = this;
                population += targetBuilding.population;
                GameManager.instance.totalPopulation+= targetBuilding.population;

                if(level < 3)
                {
                    // The level test uses population after the new building and rating before its
                    // cost is deducted below.
                    if(population >= nextLvlUp || currentRatingBilancy > nextlvlUpRating)
                    {
                        level++; 
                        lup();
                        if(level == 2)
                        {
                            townHallsLevels[0].SetActive(false);
                            // The greens grow and the new town hall rises over several frames
                            // through coroutines.
                            StartCoroutine(transformGreen(GreenSize2));
                            StartCoroutine(buildCityHall(1));
                            townHallsLevels[1].SetActive(true);
                        }
                        else
                        {
                            townHallsLevels[1].SetActive(false);
                            StartCoroutine(transformGreen(GreenSize3));
                            StartCoroutine(buildCityHall(2));
                            townHallsLevels[2].SetActive(true);
                        }
                        // Quarter values are recomputed for the new level.
                        for (int i = 0; i < quarters.Count; i++)
                        {
                            quarters[i].recalcValue();
                        }
                    }
                }
                updateLimits();
                currentRatingBilancy -= targetBuilding.ratingCost + BuildingBreakeRating;
                // breakLimit only ratchets up, e.g. lowestValue 30 gives (30+10)*1.25 = 50; the
                // quarter's lowestValue is read before Assign.
                float breakLevel = (QuarterCache.lowestValue + 10)*1.25f;
                if(breakLevel > breakLimit)
                {
                    breakLimit = breakLevel;
                }
                QuarterCache.Assign(targetBuilding, QuarterCache.lowestPriceIndex);
            }
            // The next build try waits 2/level seconds, e.g. about 0.67 s at level 3.
            nextBuildTime= Time.time + 2/(float)level;
        }
        else if(currentRatingBilancy < -breakLimitNegative)//next else-if -> city revolt
        {
            // When difficultyInt is above 0, a fee of 1 is charged and logged at most every 5, 3
            // or 1 seconds for levels 1 to 3.
            if(GameManager.difficultyInt > 0 && Time.time > nextPaytime)
            {
                GUI_Tycoon.instance.pay(1);
                DataStorage.instance.addPayment(DataStorage.kindOfPayment.fee, 1);
                switch (level)
                {
                    case 1:
                        nextPaytime= Time.time + 5;
                        break;
                    case 2:
                        nextPaytime= Time.time + 3;
                        break;
                    case 3:
                        nextPaytime= Time.time + 1;
                        break;
                }
            }
            // Each revolt frame closes at most one building in a random quarter: its open tower if
            // there is one, else the first open building among its four slots. That building's
            // ratingCost is refunded to rating, so closures go on frame by frame until rating is
            // back above -breakLimitNegative.
            TesterScript destroyTarget = quarters[Random.Range(0, quarters.Count)];
            if(destroyTarget.SkyScript && !destroyTarget.SkyScript.closed)
            {
                currentRatingBilancy += destroyTarget.SkyScript.ratingCost;
                int killInHouse = destroyTarget.SkyScript.population;
                population -= killInHouse;
                // Residents also leave the waiting passengers. When enough remain, they come off
                // random types through killPassangers; otherwise the whole pool and the sorting
                // counter are reset.
                passangers-=killInHouse;
                if(passangers > killInHouse)
                {
                    nextPassangerSorting-=killInHouse;
                    killPassangers(killInHouse);
                }
                else
                {
                    passangers=0;
                    nextPassangerSorting=1;
                    for (int iii = 0; iii < 7; iii++) 
                    {
                        passangersSorted[iii] =0;
                    }
                }
                GameManager.instance.totalPopulation-=killInHouse;
                destroyTarget.SkyScript.leaveBuilding();
                destroyTarget.SkyScript.closed=true;
                closedBuildings.Add(destroyTarget.SkyScript);
                // A closure that starts the list sets lowestClosedBuildingPrice; later ones leave
                // the head's price in place.
                if (closedBuildings.Count == 1)
                {
                    lowestClosedBuildingPrice = destroyTarget.SkyScript.ratingCost ;
                }
            }
            else
            {
                for (int i = 0; i < 4; i++) 
                {
                    BuildingScript newBreaked = destroyTarget.buildingScripts[i];
                    if(newBreaked && !newBreaked.closed)
                    {
                        currentRatingBilancy += newBreaked.ratingCost;
                        int killInHouse = newBreaked.population;
                        population -= killInHouse;
                        passangers-=killInHouse;
                        if(passangers > killInHouse)
                        {
                            nextPassangerSorting-=killInHouse;
                            killPassangers(killInHouse);
                        }
                        else
                        {
                            passangers=0;
                            nextPassangerSorting=1;
                            for (int ii = 0; ii < 7; ii++) 
                            {
                                passangersSorted[ii] =0;
                            }
                        }
                        GameManager.instance.totalPopulation-=killInHouse;
                        updateLimits();
                        newBreaked.leaveBuilding();
                        closedBuildings.Add(newBreaked);
                        newBreaked.closed=true;
                        if (closedBuildings.Count == 1)
                        {
                            lowestClosedBuildingPrice = newBreaked.ratingCost ;
                        }
                        break;
                    }
                }
            }
            // The riot announcement shows at most once every 5 real-time minutes and not while the
            // game is paused.
            if(GameManager.difficultyInt > 0 && Time.realtimeSinceStartup > lastRiotTime && Time.timeScale > 0)
            {
                lastRiotTime = Time.realtimeSinceStartup + 5*60;
                GUI_Tycoon.instance.activateNewCityAnnouncement(this, 3);
            }
        }
    }
    /// <summary>
    /// Coroutine that raises town hall i by 0.04 units per second of game time until it reaches
    /// ground level, then snaps it to the city's x and z at height 0.
    /// </summary>
    IEnumerator buildCityHall(int i)
    {
        while(townHallsLevels[i].gameObject.transform.position.y < 0)
        {
            townHallsLevels[i].gameObject.transform.position += new Vector3(0,Time.deltaTime*0.04f,0);
            yield return null;
        }
        townHallsLevels[i].gameObject.transform.position = new Vector3(transform.position.x, 0,transform.position.z);
    }
    /// <summary>
    /// Coroutine that widens the greens by 0.1 per second with a slight random turn until the world
    /// scale on x reaches targetSize, then sets it exactly.
    /// </summary>
    IEnumerator transformGreen(float targetSize)
    {
        while(GreensLevel.transform.lossyScale.x< targetSize)
        {
            float widtj = Time.deltaTime*0.1f;
            GreensLevel.transform.localScale += new Vector3(widtj,0,widtj);
            GreensLevel.transform.eulerAngles += new Vector3(0,Random.value* Time.deltaTime,0);
            yield return null;
        }
        GreensLevel.transform.localScale =new Vector3(targetSize, GreensLevel.transform.lossyScale.y, targetSize);
    }
    public static List <BuildingScript> cachedBuildings =new List<BuildingScript>();
    /// <summary>
    /// Returns a prefab, not an instance, picked uniformly from GameManager's list for the type;
    /// breakThisRating does not affect the pick. Callers instantiate the result and test it for
    /// null.
    /// </summary>
    public BuildingScript randomBuildingSelector(BuildingScript.type typeOfBuilding, float breakThisRating)
    {
        switch(typeOfBuilding)
        {
            case BuildingScript.type.house:
                return GameManager.instance.houses[Random.Range(0, GameManager.instance.houses.Count)];
            case BuildingScript.type.apartment:
                return GameManager.instance.apartmens[Random.Range(0, GameManager.instance.apartmens.Count)];
            case BuildingScript.type.hirise:
                return GameManager.instance.hirises[Random.Range(0, GameManager.instance.hirises.Count)];
            case BuildingScript.type.skyscraper:
                return GameManager.instance.scycrapers[Random.Range(0, GameManager.instance.scycrapers.Count)];
            default:
                return null;
        }
    }
    /// <summary>
    /// Places a city road at one corner of a quarter: index 0 to 3 selects the corner offset and a
    /// choice of two rotations. The road is built only if RoadScript.hasFreeSpace accepts that
    /// position and angle.
    /// </summary>
    void buildRoad(int index, Vector3 QuarterPosition)
    {
        Vector3 posRoad, rotRoad;
        switch (index)
        {
            case 0:
                if(Random.value > 0.5f)
                {
                    rotRoad = Vector3.zero;
                }
                else
                {
                    rotRoad = new Vector3(0,270,0);
                }
                posRoad = QuarterPosition + new Vector3(-0.5f, 0, 0.5f);
                break;
            case 1:
                if(Random.value > 0.5f)
                {
                    rotRoad = Vector3.zero;
                }
                else
                {
                    rotRoad = new Vector3(0,90,0);
                }
                posRoad = QuarterPosition + new Vector3(0.5f, 0, 0.5f);
                break;
            case 2:
                if(Random.value > 0.5f)
                {
                    rotRoad=new Vector3(0,180,0);
                }
                else
                {
                    rotRoad=new Vector3(0,90,0);
                }
                posRoad = QuarterPosition + new Vector3(0.5f, 0, -0.5f);
                break;
            case 3:
                if(Random.value > 0.5f)
                {
                    rotRoad = new Vector3(0,180,0);
                }
                else
                {
                    rotRoad = new Vector3(0,270,0);
                }
                posRoad = QuarterPosition + new Vector3(-0.5f, 0, -0.5f);
                break;
            default:
                posRoad = Vector3.zero;
                rotRoad = Vector3.zero;
                break;
        }
        if(RoadScript.hasFreeSpace (posRoad,(int)rotRoad.y))
        {
            GameObject obj = Instantiate (GameManager.instance.roadPrefab, posRoad, Quaternion.Euler (rotRoad));
            RoadScript road = obj.GetComponent<RoadScript> ();
            road.cityRoad=true;
            // Rotations of 180 or 270 are stored as 0 or 90 by moving the road to its OtherPoint,
            // so the same segment is laid from its other end; e.g. corner 2 drawn at 180 ends up
            // at rotation 0.
            if(rotRoad.y >= 180)
            {
                road.transform.position = road.OtherPoint.position;
                rotRoad.y -=180;
                road.transform.eulerAngles = rotRoad;
            }
        }
    }
    /// <summary>
    /// Builds the factory and its warehouse on two quarters between 6.5 and 8 units from the city
    /// centre, removing those quarters. Each site is drawn at random and redrawn until no collider
    /// within 0.75 on layer 0 has a root tagged Trees, Mountain, Station, Building or Rail. After
    /// 251 failed tries, trees are tolerated and the first tree found is removed.
    /// </summary>
    void BuildFactory()
    {
        TesterScript quter;
        bool badf;

        int count =250; //250 att
        do
        {
            quter = quarters[Random.Range(0,quarters.Count)];
            float kej=Vector3.Distance(quter.transform.position,gameObject.transform.position);
            // On custom maps the site must also pass verifyWater.
            badf =  kej  <= 6.5f 
                || kej >= 8
                || GameManager.instance.customMap!=null && !GameManager.instance.customMap.verifyWater(quter.transform.position);
            if(!badf)
            {
                Collider[] work = Physics.OverlapSphere(quter.transform.position, 0.75f, 1);
                
                if(count < 0)
                {
                    for(int ii=0;ii< work.Length;ii++)
                    {
                        if(work[ii].transform.root.CompareTag("Mountain") 
                        || work[ii].transform.root.CompareTag("Station")  
                        || work[ii].transform.root.CompareTag("Building")  
                        || work[ii].transform.root.CompareTag("Rail"))
                        {
                            badf=true;
                            break;
                        }
                    }
                    if(!badf)
                    {
                        for(int ii=0;ii< work.Length;ii++)
                        {
                            if(work[ii].transform.root.CompareTag("Trees"))
                            {
                                work[ii].gameObject.GetComponent<Forrest>().Remove();
                                break;
                            }
                        }
                    }
                }
                else
                {
                    for(int ii=0;ii< work.Length;ii++)
                    {
                        if(work[ii].transform.root.CompareTag("Trees") 
                        || work[ii].transform.root.CompareTag("Mountain") 
                        || work[ii].transform.root.CompareTag("Station")  
                        || work[ii].transform.root.CompareTag("Building")  
                        || work[ii].transform.root.CompareTag("Rail"))
                        {
                            badf=true;
                            break;
                        }
                    }
                }
            }
            count --;
        }while(badf);
        // The chosen quarter leaves the list before it is destroyed, so the warehouse search
        // cannot pick it again.
        quarters.Remove(quter);
        Destroy(quter.gameObject);

        GameObject factory;

        // The factory prefab follows the production resource, with coal mapped to weirdFactory.
        switch (production) 
        {
            case GameManager.Resource.wood:
                factory = GameManager.instance.woodFactory;
                break;
            case GameManager.Resource.oil:
                factory = GameManager.instance.petrolFactory;
                break;
            case GameManager.Resource.containers:
                factory = GameManager.instance.containerFactory;
                break;
            case GameManager.Resource.coal:
                factory = GameManager.instance.weirdFactory;
                break;
            case GameManager.Resource.bricks:
                factory = GameManager.instance.bricksFactory;
                break;
            default :
                factory = GameManager.instance.woodFactory;
                break;
        }
        //spawn new
        factory = Instantiate(factory, quter.transform.position + Vector3.up*GameManager.instance.factoryHeight, Quaternion.Euler(0, Random.Range(0, 3)*90, 0));
        // Rotation is 0, 90 or 180 degrees because Random.Range(0,3) yields 0 to 2; the first XP
        // threshold comes from Fac1LvlUP[0].
        fac = factory.GetComponent<Factory>();
        fac.nextLvlUpXP = GameManager.instance.Fac1LvlUP[0];
        fac.city=this;   

        count = 250; //250 att
        do
        {
            quter = quarters[Random.Range(0,quarters.Count)];
            float kej=Vector3.Distance(quter.transform.position,gameObject.transform.position);
            badf =  kej  <= 6.5f 
                || kej >= 8
                || GameManager.instance.customMap != null && !GameManager.instance.customMap.verifyWater(quter.transform.position);
            if(!badf)
            {
                Collider[] work = Physics.OverlapSphere(quter.transform.position, 0.75f, 1);
                
                if(count < 0)
                {
                    for(int ii=0;ii< work.Length;ii++)
                    {
                        if(work[ii].transform.root.CompareTag("Mountain") 
                        || work[ii].transform.root.CompareTag("Station")  
                        || work[ii].transform.root.CompareTag("Building")  
                        || work[ii].transform.root.CompareTag("Rail"))
                        {
                            badf=true;
                            break;
                        }
                    }
                    if(!badf)
                    {
                        for(int ii=0;ii< work.Length;ii++)
                        {
                            if(work[ii].transform.root.CompareTag("Trees"))
                            {
                                work[ii].gameObject.GetComponent<Forrest>().Remove();
                                break;
                            }
                        }
                    }
                }
                else
                {
                    for(int ii=0;ii< work.Length;ii++)
                    {
                        if(work[ii].transform.root.CompareTag("Trees") 
                        || work[ii].transform.root.CompareTag("Mountain") 
                        || work[ii].transform.root.CompareTag("Station")  
                        || work[ii].transform.root.CompareTag("Building")  
                        || work[ii].transform.root.CompareTag("Rail"))
                        {
                            badf=true;
                            break;
                        }
                    }
                }
            }
            count --;
        }while(badf);
        quarters.Remove(quter);
        Destroy(quter.gameObject);
        // BuildIt runs only after the warehouse site has been chosen.
        fac.BuildIt();
        GameObject warehouse;
        warehouse = GameManager.instance.warehouse;
        warehouse = Instantiate(warehouse, quter.transform.position + Vector3.up*GameManager.instance.factoryHeight, Quaternion.Euler(0, Random.Range(0, 3)*90, 0));
        cityWareHouse = warehouse.GetComponent<WareHouse>();
        cityWareHouse.city = this;
        cityWareHouse.maxOutResources();


        // The first consumption falls due 36000, 50000 or 90000 divided by population seconds
        // later, in integer division; Update schedules later ones.
        switch(GameManager.difficulty)
        {
            case GameManager.Difficulty.hard:
                cityWareHouse.NextTimeEvaluation = Time.time + 36000 / population;
                break;
            case GameManager.Difficulty.medium:
                cityWareHouse.NextTimeEvaluation = Time.time + 50000 / population; 
                break;
            case GameManager.Difficulty.easy:
                cityWareHouse.NextTimeEvaluation = Time.time + 90000 / population; 
                break;
        }
    }

    /// <summary>
    /// Moves up to number units from resources into the factory's XP and returns the amount moved,
    /// or 0 without a factory. At most one level-up happens per call: e.g. XP 90 with threshold
    /// 100, unloading 30 makes 120, then 20 after levelUp.
    /// </summary>
    public int UnloadResources(int number)
    {
        if(fac==null)
        {
            return 0;
        }
        if(number > resources)
        {
            number = Mathf.FloorToInt(resources);
        }
            fac.XP+=number;
            resources -= number;
            if(fac.XP > fac.nextLvlUpXP)
            {
                fac.XP-= (int)fac.nextLvlUpXP ;
                fac.levelUp();
            }
        return number;
    }
    /// <summary>
    /// Recreates the factory and warehouse from saved positions and rotations, choosing the factory
    /// prefab by production as BuildFactory does; no quarter is searched or removed here.
    /// </summary>
    public void loadFactory(Vector3 pos, Vector3 rot, Vector3 posW, Vector3 rotW)
    {
        GameObject factory;

        switch (production) 
        {
            case GameManager.Resource.wood:
                factory = GameManager.instance.woodFactory;
                break;
            case GameManager.Resource.oil:
                factory = GameManager.instance.petrolFactory;
                break;
            case GameManager.Resource.containers:
                factory = GameManager.instance.containerFactory;
                break;
            case GameManager.Resource.coal:
                factory = GameManager.instance.weirdFactory;
                break;
            case GameManager.Resource.bricks:
                factory = GameManager.instance.bricksFactory;
                break;
            default :
                factory = GameManager.instance.woodFactory;
                break;
        }
        //spawn new
        factory = Instantiate(factory, pos, Quaternion.Euler(rot));
        fac = factory.GetComponent<Factory>();
        fac.city=this;

        GameObject warehouse;
        warehouse = GameManager.instance.warehouse;
        warehouse = Instantiate(warehouse, posW, Quaternion.Euler(rotW ));
        cityWareHouse = warehouse.GetComponent<WareHouse>();
        cityWareHouse.city = this;
    }
    /// <summary>
    /// Stores one kind of resource in the warehouse and returns the amount the store call reports.
    /// It returns 0 when nothing is offered or there is no warehouse, and the full amount for an
    /// unmatched type.
    /// </summary>
    public int DeliverResources(int deliveredTypesIn, GameManager.Resource resourceType)
    {
        if(deliveredTypesIn == 0 || cityWareHouse == null )
        {
            return 0;// how many dleveried
        }
        switch (resourceType)
        {
            case GameManager.Resource.bricks:
                return cityWareHouse.storeResourcesBricks(deliveredTypesIn);
            case GameManager.Resource.wood:
                return cityWareHouse.storeResourcesWood(deliveredTypesIn);
            case GameManager.Resource.oil:
                return cityWareHouse.storeResourcesOil(deliveredTypesIn);
            case GameManager.Resource.containers:
                return cityWareHouse.storeResourcesBoxes(deliveredTypesIn);
            case GameManager.Resource.coal:
                return cityWareHouse.storeResourcesCoal(deliveredTypesIn);
            default:
                return deliveredTypesIn;
        }
    }
    /// <summary>
    /// Delivers a five-slot batch in which index 0 to 4 means wood, oil, bricks, containers and
    /// coal. It fills deliveredTypesOut with what each store call accepted and returns the sum;
    /// empty slots are skipped and stay 0.
    /// </summary>
    public int DeliverResources(out int[] deliveredTypesOut, int[] deliveredTypesIn)
    {
        int deliveredAmount =0;
        deliveredTypesOut = new int[5];
        if(deliveredTypesIn[0] > 0)
        {
            int value = cityWareHouse.storeResourcesWood(deliveredTypesIn[0]);
            deliveredAmount += value;
            deliveredTypesOut[0] = value;
        }

        if(deliveredTypesIn[1] > 0)
        {
            int value = cityWareHouse.storeResourcesOil(deliveredTypesIn[1]);
            deliveredAmount += value;
            deliveredTypesOut[1] = value;
        }

        if(deliveredTypesIn[2] > 0)
        {
            int value = cityWareHouse.storeResourcesBricks(deliveredTypesIn[2]);
            deliveredAmount += value;
            deliveredTypesOut[2] = value;
        }

        if(deliveredTypesIn[3] > 0)
        {
            int value = cityWareHouse.storeResourcesBoxes(deliveredTypesIn[3]);
            deliveredAmount += value;
            deliveredTypesOut[3] = value;
        }

        if(deliveredTypesIn[4] > 0)
        {
            int value = cityWareHouse.storeResourcesCoal(deliveredTypesIn[4]);
            deliveredAmount += value;
            deliveredTypesOut[4] = value;
        }

        return deliveredAmount;
    }
}
