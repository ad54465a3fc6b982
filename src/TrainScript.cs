/*
 * Moves one locomotive and its wagons over a graph of rail pieces, and runs its passenger, cargo
 * and routing logic. Each frame Update advances evaluationTime, a 0-to-1 progress along onThisRail
 * scaled by trainSpeed and typeMultiplier. When progress passes 1, Update shifts onThisRail,
 * previousRail and prepreviousRail forward, replans at junctions through RailStar.FindNextJunction
 * and picks the curve shape in typ; updateLocomotive and updateVagoons then place the models.
 * Station stops go through lane reservation with getFreeLane, the braking coroutines and
 * unloadTrain, and departure goes through StartTrain and loadTrain. Planned junction segments in
 * precalculatedJunctions are registered as incoming trains by fillTrainSegments and released by
 * the remove methods, either at once or later through precalculatedJunctionsCache, while each
 * rail's hasTrain and this train's trainInfront let trains follow and brake for one another.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TrainScript : MonoBehaviour
{
    /// <summary>
    /// Current speed in progress units per second before the per-rail multiplier is applied. Zero
    /// means stopped, which drives the restart logic at the top of Update, and the accelerating
    /// code caps it near baseSpeed.
    /// </summary>
    public double trainSpeed;
    /// <summary>
    /// Progress along onThisRail from 0 at CorrectPosition to 1 at TargetPosition. Update adds
    /// deltaTime × trainSpeed × typeMultiplier to it, and every wagon works out its own progress
    /// from this value in updateVagoons, so it is the single source of the train's position.
    /// </summary>
    public double evaluationTime; 

    /// <summary>
    /// Speed gained per second by speedUp and by followTrain when catching up, for example 0.1 per
    /// second, so reaching a baseSpeed of 1 from rest takes about ten seconds.
    /// </summary>
    public float SpeedUpMultiply = 0.1f;
    /// <summary>
    /// Deceleration factor that is proportional to speed: each braking step removes deltaTime ×
    /// max(BreakMultiply × trainSpeed, 0.01), so braking softens as speed falls but does not drop
    /// below a 0.01 floor.
    /// </summary>
    public float BreakMultiply = 0.35f;
    /// <summary>
    /// Speed added per second while the train creeps toward the stop point in breaksOnStation, used
    /// only when the train is slower than 0.2.
    /// </summary>
    public float trainSpeedAcceleration = 0.01f;
    /// <summary>
    /// Running cost added to costAccomodating for each rail entered, scaled per rail type in
    /// Update; the total is paid in chunks of 3.
    /// </summary>
    public float costMultiplier = 0.07f;

    /// <summary>
    /// Seats added per passenger wagon: the smaller value below level 3 and the larger one from
    /// level 3, both in AddVagoon and UpgradeVagoon.
    /// </summary>
    public const int passangervagoonCapacity = 12;
    public const int passangervagoonCapacityBig = 20;

    /// <summary>
    /// Top speed that speedUp and Update accelerate toward; Awake also derives targetBreakSpeedMax
    /// from it.
    /// </summary>
    public float baseSpeed = 1;
    /// <summary>
    /// Braking factor copied into slowBreak for non-emergency stops, so normal stops brake at 60
    /// percent of the full crash rate.
    /// </summary>
    public float slowerBreaking = 0.6f;
    /// <summary>
    /// Wagon limit checked by canAddVagoon against vagons.Count, a count that includes the
    /// non-cargo wagon at index 0.
    /// </summary>
    public int vagoonCapacity;

    /// <summary>
    /// Shape of the piece under the locomotive; updateLocomotive picks a movement function from it.
    /// Update sets it from the rail type and, on station rails, from stationRailNumber.
    /// </summary>
    public enum type
    {
        straight,
        CurveRight,
        CurveLeft,
        SikankaRight,
        SikankaLeft,
        CurveSmall,
        CurveExtraSmall,
        vyhybadlo,
        nastupiste3,
        nastupiste4,
        ramp,
        straightInAir
    }

    /// <summary>
    /// Wagons in order behind the locomotive. Index 0 is a wagon that never carries cargo, so the
    /// cargo loops start at 1, and each wagon's gap to the one ahead is stored in its
    /// timeBehindLocomotive.
    /// </summary>
    public List<VagoonScript> vagons;
    /// <summary>
    /// The station Update brakes at; it is set from RailStar.targetStation after each replan and
    /// compared with onThisRail.StopStation to decide between unloading and passing through.
    /// </summary>
    public TrainStation targetStation;
    public TrainStation fromStation;

    /// <summary>
    /// Carried over to the new train in upgrade and otherwise not read here.
    /// </summary>
    public TrainStation referenceStation;

    public Animator thisAnimator;

    /// <summary>
    /// Probe points used only in Start when the train is not initialized: testThis finds the rail
    /// underneath and testFront chooses the travel direction.
    /// </summary>
    public Transform testThis, testFront;
    /// <summary>
    /// onThisRail is the rail under the locomotive; dirRail is the next rail in the travel
    /// direction, and a null dirRail at a rail end causes a crash in Update.
    /// </summary>
    public railScript_Tycoon onThisRail, dirRail;
    /// <summary>
    /// Start and end world points of the current rail in the travel direction; Differential is
    /// TargetPosition minus CorrectPosition and gives the heading of straight pieces.
    /// </summary>
    public Vector3 CorrectPosition, Differential;

    /// <summary>
    /// speedingUp lets Update and the station code accelerate the train; breaking is set while a
    /// braking coroutine runs and is cleared to make that coroutine stop.
    /// </summary>
    public bool speedingUp, breaking;

    public MyEmitter emiter;

    /// <summary>
    /// Running cost accrued per rail entered; Update pays it to the bank in steps of 3 and keeps
    /// the remainder.
    /// </summary>
    public float costAccomodating;

    /// <summary>
    /// circle makes the route loop from its last city back to the first; inversed means a non-loop
    /// route is being travelled from high indices to low. setCircle clears inversed when looping is
    /// switched on.
    /// </summary>
    public bool circle, inversed;

    /// <summary>
    /// Floor that breaksOn holds the speed at. A value of 0 brakes to a stop, while
    /// targetBreakSpeedMax gives a slowdown that lasts until the next rail end clears breaking.
    /// </summary>
    public float targetBreakSpeed;

    /// <summary>
    /// Clips for starting, horn, running loop and braking; rozjezd is followed by the looping move
    /// clip once it has played.
    /// </summary>
    public AudioClip rozjezd, sirena, move, brzdeni;

    /// <summary>
    /// normal plays the start clip and the running loop; siren plays the horn on unloading and the
    /// brake sound.
    /// </summary>
    public AudioSource normal, siren;

    /// <summary>
    /// Converts speed into progress per second for the current rail. Shorter or longer pieces get
    /// smaller or larger values so the world speed stays comparable across rails.
    /// </summary>
    public float typeMultiplier;
    /// <summary>
    /// Current piece shape, kept in step with onThisRail by Update and Start.
    /// </summary>
    public type typ;
    public Transform parent;
    /// <summary>
    /// Base heading for the curve functions. For small and extra-small curves the x component does
    /// not hold a pitch; it holds the target heading that the curve turns toward.
    /// </summary>
    public Vector3 OriginalRotation, TargetPosition;

    /// <summary>
    /// Passengers aboard per city type (seven types), indexed by the integer value of
    /// GameManager.cityType; passangersUnsorted is their total.
    /// </summary>
    public int[] passangersSorted = new int[7];

    /// <summary>
    /// Once set, Update returns at once and the train is frozen.
    /// </summary>
    public bool crash;
    public int passangersUnsorted;

    /// <summary>
    /// Multiplier on braking deceleration: 1 for emergency stops, slowerBreaking for normal ones,
    /// and 2.16 when Update finds the path beyond a junction blocked.
    /// </summary>
    public float slowBreak;
    /// <summary>
    /// Position in runThisRoute.citiesOnRoute of the city being travelled toward; StartTrain steps
    /// it in the travel direction and turns it around at the route ends.
    /// </summary>
    public int routeIndex;

    /// <summary>
    /// Progress gap of the first cargo wagon behind vagons[0]; the following value is used for
    /// every later wagon. updateVagoons multiplies the gap by the rail multiplier before
    /// subtracting it.
    /// </summary>
    public const float timeDilatationOfCoalVagon = 0.1918f;
    public const float timeDilatationOfVagon = 0.2268f;

    /// <summary>
    /// Lane held at the current station, or -1 when getFreeLane found none free. It also selects
    /// the station lane curve in typ and the lane multiplier.
    /// </summary>
    public int stationRailNumber;
    /// <summary>
    /// Seats over all passenger wagons, grown by AddVagoon and UpgradeVagoon.
    /// </summary>
    public int passangersCapacity;
    public int ResourcesCapacity;
    /// <summary>
    /// Resource wagons with no cargo; together with Max(level, 2) units per wagon it gives the
    /// cargo that loadTrain can take.
    /// </summary>
    public int currentResourceFreeVagoons;

    /// <summary>
    /// Locomotive tier from 1 to 4. It selects the prefab, the passenger wagon size, the cargo per
    /// wagon (Max(level, 2)) and the fare rate.
    /// </summary>
    public int level = 1;

    public Routes runThisRoute;

    /// <summary>
    /// Cargo units aboard per resource index (five kinds); materialsUnsorted is their total, and
    /// each wagon holds Max(level, 2) units.
    /// </summary>
    public int[] materialsSorted = new int[5];
    public int materialsUnsorted;

    /// <summary>
    /// Set by initialize or upgrade so Start does not probe for a rail and keeps the given
    /// position.
    /// </summary>
    public bool initialized;

    public Sprite lokoSprite;
    /// <summary>
    /// Progress on the station rail where the train should come to rest, written through
    /// getFreeLane's out parameter; the braking coroutines steer toward it.
    /// </summary>
    public float targetStopTime;

    /// <summary>
    /// The last two rails left behind. Wagons that trail off the current rail are placed on them,
    /// and their hasTrain claims are cleared as the train moves on.
    /// </summary>
    public railScript_Tycoon previousRail, prepreviousRail;

    /// <summary>
    /// Lane reserved at the next station while the train is still on a station rail. The value -100
    /// means nothing is pending; Update moves a pending lane into stationRailNumber when the rail
    /// changes.
    /// </summary>
    public int nextStationRail = -100;

    /// <summary>
    /// Flag read by the train canvas when the route gives no station to go to.
    /// </summary>
    public bool noWayWarning;
    /// <summary>
    /// Train directly ahead on the track; while it is set, Update calls followTrain instead of free
    /// acceleration.
    /// </summary>
    public TrainScript trainInfront;
    public bool running;
    /// <summary>
    /// Set while followTrain is braking with the brake sound; clearing it restores the running loop
    /// or the start clip.
    /// </summary>
    private bool followingBreaking;

    /// <summary>
    /// Set when StartTrain finds its way blocked and a retry is pending; upgrade restarts that
    /// retry on the new train.
    /// </summary>
    public bool waitForStart;
    /// <summary>
    /// Makes the next station stop the last one: breaksOnStation sets running to false there
    /// instead of departing.
    /// </summary>
    public bool stopInNextStation;
    /// <summary>
    /// Set on an upgraded train so Start skips resetting speed and the rail probe.
    /// </summary>
    public bool ignoreStart;
    /// <summary>
    /// Set while a station stop is in progress; upgrade uses it to restart breaksOnStation on the
    /// new train.
    /// </summary>
    public bool waitsInStation;

    /// <summary>
    /// Explosion spawned by waitForCrash; recycleTrain cleans it up.
    /// </summary>
    GameObject expl;

    /// <summary>
    /// Station whose lane stationRailNumber refers to. passByStation sets it once per station so
    /// the same lane is not requested twice.
    /// </summary>
    public TrainStation stationRailCache;
    /// <summary>
    /// Segment from the junction ahead onward, as returned by RailStar.FindNextJunction. It is also
    /// the last element of precalculatedJunctions, and its wayToGo gives the next dirRail.
    /// </summary>
    public RailJunction.pathSegment startSegment;
    /// <summary>
    /// Next station, whose lane is reserved while the train is still on a station rail; Update
    /// copies it into stationRailCache on the next rail change.
    /// </summary>
    public TrainStation stationRailCache2;
    /// <summary>
    /// Time.time when the five-second loading pause ends; Update does not restart the train until
    /// 0.1 s after it.
    /// </summary>
    public float waitsForLoadTime;

    /// <summary>
    /// Route endpoints passed to RailStar.FindNextJunction: the city being headed for and the one
    /// after it.
    /// </summary>
    public CityScript CityCurrent, Citynext;

    /// <summary>
    /// True while a waitForRestart coroutine is pending. It blocks acceleration in Update and keeps
    /// a second restart coroutine from starting.
    /// </summary>
    public bool waitForRestartTrigger;
    public bool smokeIsOff;
    /// <summary>
    /// One-shot flag: the next call to removeTrainSegmentsNoQuestions clears it and returns without
    /// releasing anything.
    /// </summary>
    public bool doNotForceRecalc;
    /// <summary>
    /// Scratch path shared by every train for the lookahead in getTrainSegmentsPredict; each call
    /// overwrites it.
    /// </summary>
    public static List<RailJunction.pathSegment> precalculatedJunctionsPredict = new List<RailJunction.pathSegment>();
    /// <summary>
    /// True while the previous plan's reservations sit in precalculatedJunctionsCache waiting to be
    /// released once the train is past its junction.
    /// </summary>
    public bool waitToRemove;

    /// <summary>
    /// Transfer passengers as pairs of drop-off city and passenger type. unloadTrain hands them
    /// back to that city, and at most one pair per type is added.
    /// </summary>
    public List<KeyValuePair<CityScript, int>> indirectPassengersHigherLevels = new List<KeyValuePair<CityScript, int>>(0);

    /// <summary>
    /// Current plan from RailStar. The last element is the nearest segment (startSegment) and lower
    /// indices lie farther ahead, which is why the loops walk from Count - 1 down.
    /// </summary>
    public List<RailJunction.pathSegment> precalculatedJunctions = new List<RailJunction.pathSegment>();
    /// <summary>
    /// Deferred copy of a plan in reverse order, nearest segment at index 0, released by
    /// removeTrainSegmentsAfter.
    /// </summary>
    public List<RailJunction.pathSegment> precalculatedJunctionsCache = new List<RailJunction.pathSegment>();
    /// <summary>
    /// Junction most recently entered or passed; used as the start point when the plan is rebuilt
    /// or patched.
    /// </summary>
    public RailJunction lastPassedJunction;
    /// <summary>
    /// When false, the next rail change skips writing this train into dirRail.hasTrain once and
    /// then sets the flag again; the blocked-path branches in Update clear it.
    /// </summary>
    bool lockTrainInFrontWritting = true;
    /// <summary>
    /// True while this train's planned segments are registered as incoming trains; the remove
    /// methods check it so one fill is not released twice.
    /// </summary>
    public bool filled;
    /// <summary>
    /// One-shot flag that makes the next waitForRestart exit at once; it also stops Update from
    /// restarting a stopped train.
    /// </summary>
    bool instaStop = false;

    /// <summary>
    /// True during the 0.5 s delay in startTrainAgain, so overlapping retries are not started.
    /// </summary>
    bool restartTrainTrigger = false;
    /// <summary>
    /// Slowdown floor used when a conflict is predicted two junctions ahead; Update ends such a
    /// soft brake at the next rail end.
    /// </summary>
    float targetBreakSpeedMax;
    /// <summary>
    /// lastActiveTime is the time after which a stopped train is reported as stuck; imobileActive
    /// records that the warning is showing.
    /// </summary>
    float lastActiveTime = 0;
    bool imobileActive = false;
    /// <summary>
    /// Seconds a train may stand still before the stuck warning appears; each moving frame pushes
    /// the deadline this far ahead.
    /// </summary>
    public const float ActiveTimeChecker = 300f;
    /// <summary>
    /// Earliest time the brake clip may restart, so repeated braking calls do not cut the clip off.
    /// </summary>
    float NextBreakSoundTime;

    /// <summary>
    /// Scratch vector shared by moveRamp to avoid allocations; it is static, so it is only valid
    /// within a single call.
    /// </summary>
    private static Vector3 cachedVec;

    /// <summary>
    /// Registers the train with the game-wide list and audio list as soon as it is created, before
    /// Start runs.
    /// </summary>
    private void Awake()
    {
        GameManager.instance.allTrains.Add(this);
        GameManager.instance.checkAllTrains();
        GUI_Tycoon.instance.allAudioSources.Add(normal);
        GUI_Tycoon.instance.allAudioSources.Add(siren);
        // Derived once here, so baseSpeed must already have its value; with baseSpeed 1 the
        // soft-brake floor is 0.6.
        targetBreakSpeedMax = 0.6f * baseSpeed;
    }

    /// <summary>
    /// Spawns the locomotive prefab for a saved train, with levels 1 to 4 mapped to LocoA to LocoD,
    /// and returns its TrainScript.
    /// </summary>
    public static TrainScript instantiateTrainFromLoad(int level, Vector3 position, Vector3 rotation)
    {
        GameObject obj;
        switch (level)
        {
            case 1:
                obj = Instantiate(GameManager.instance.LocoA, position, Quaternion.Euler(rotation));
                break;
            case 2:
                obj = Instantiate(GameManager.instance.LocoB, position, Quaternion.Euler(rotation));
                break;
            case 3:
                obj = Instantiate(GameManager.instance.LocoC, position, Quaternion.Euler(rotation));
                break;
            case 4:
                obj = Instantiate(GameManager.instance.LocoD, position, Quaternion.Euler(rotation));
                break;
            default:
                obj = null;
                break;
        }
        // The script sits on a child of the spawned root, hence the search in children.
        return obj.GetComponentInChildren<TrainScript>();
    }

    /// <summary>
    /// protocolOverrided requests passing a blocked path; OverrideProtocolConfirmed becomes true
    /// once the delay in waitToSafetyOverride has passed.
    /// </summary>
    public bool protocolOverrided;
    bool protocolCoroutineIsRunning;
    public bool OverrideProtocolConfirmed;

    /// <summary>
    /// Marks the safety override and starts the confirmation timer only once; calls made while the
    /// timer runs just keep the request set.
    /// </summary>
    public void overrideProtocol()
    {
        protocolOverrided = true;
        if (!protocolCoroutineIsRunning)
        {
            StartCoroutine(waitToSafetyOverride());
        }
    }

    /// <summary>
    /// Confirms the override after a delay unless it was withdrawn in the meantime;
    /// getTrainSegments then consumes the confirmation and reports the path free once.
    /// </summary>
    IEnumerator waitToSafetyOverride()
    {
        protocolCoroutineIsRunning = true;
        // The wait is in scaled time: 2 s normally, or 5 s when the game runs at 2× or faster,
        // which at 2× is 2.5 real seconds.
        yield return new WaitForSeconds(Time.timeScale < 2 ? 2: 5);
        protocolCoroutineIsRunning = false;
        // Dropping trainInfront stops followTrain from holding the train behind the blocker.
        if (protocolOverrided)
        {
            print("Train Safety Protocol Overrided");
            OverrideProtocolConfirmed = true;
            trainInfront = null;
        }
    }

    /// <summary>
    /// Recomputes routeIndex after the route has changed; it does nothing while the train is not in
    /// service.
    /// </summary>
    public void findNewWayOut()
    {
        if (!running)
        {
            return;
        }

        // Standing at the target station: the index becomes the entry after that station's city,
        // for example 2 if the city is at index 1.
        if (onThisRail.stationRail && onThisRail.StopStation == targetStation)
        {
            for (int i = 0; i < runThisRoute.citiesOnRoute.Count; i++)
            {
                if (runThisRoute.citiesOnRoute[i] == onThisRail.StopStation.city)
                {
                    routeIndex = i + 1;
                    break;
                }
            }
        }
        else
        {
            // Elsewhere the index points back at CityCurrent; if the city is not on the new route,
            // routeIndex keeps its old value.
            for (int i = 0; i < runThisRoute.citiesOnRoute.Count; i++)
            {
                if (runThisRoute.citiesOnRoute[i] == CityCurrent)
                {
                    routeIndex = i;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Boards second-level transfer passengers: types that no route city serves directly or as an
    /// intermediary, sent to the first route city ahead that reports indirect2ndLevel for the type.
    /// It returns the number boarded and reduces the city's totals by the same amount.
    /// </summary>
    int fillPassengers2ndLevelIndirect()
    {
        int counter = 0;
        // Seats left after direct and first-level loading; counter grows toward it and the method
        // returns early as soon as it is reached.
        int freeSpace = passangersCapacity - passangersUnsorted;
        for (int j = 0; j < 7; j++) // try find current passengers
        {
            int passengersCounter = onThisRail.StopStation.city.passangersSorted[j];
            // Only types with nobody of that type aboard and somebody waiting at the current city
            // are considered.
            if (passangersSorted[j] == 0 && passengersCounter > 0)
            {
                bool notOnRoute = true;

                // A type counts as served if any route city has that type or lists it as an
                // intermediary; those passengers belong to loadTrain and findIndirectPassangers.
                for (int i = 0; i < runThisRoute.citiesOnRoute.Count; i++)
                {
                    if (runThisRoute.citiesOnRoute[i].typeOfCity == (GameManager.cityType)j || runThisRoute.citiesOnRoute[i].intermediaryCities.Contains((GameManager.cityType)j))
                    {
                        notOnRoute = false;
                        break;
                    }
                }

                // Skips types that the current city itself handles at the second level, because
                // those wait for a different route.
                if (notOnRoute && !onThisRail.StopStation.city.indirect2ndLevel((GameManager.cityType)j))
                {
                    // On a loop the search starts at routeIndex, runs to the end and then wraps
                    // from index 0; otherwise it looks only in the travel direction.
                    if (circle)
                    {
                        bool found = true;
                        for (int i = routeIndex; i < runThisRoute.citiesOnRoute.Count; i++) // go to next smaller
                        {
                            if (runThisRoute.citiesOnRoute[i].indirect2ndLevel((GameManager.cityType)j))
                            {
                                // Takes all waiting passengers of the type, or only what fits. For
                                // example, freeSpace 10, counter 7 and 5 waiting: 12 > 10, so 3
                                // board and counter reaches 10.
                                int tempValue = Mathf.Min((passengersCounter + counter > freeSpace ? freeSpace - counter : passengersCounter), passengersCounter);
                                onThisRail.StopStation.city.passangersSorted[j] -= tempValue;
                                passangersSorted[j] += tempValue;
                                counter += tempValue;

                                // A drop-off city is recorded only if no entry exists yet for this
                                // type, so later boardings of the same type leave at the first
                                // recorded city.
                                bool passengersSeekerNeed = true;
                                for (int k = 0; k < indirectPassengersHigherLevels.Count; k++)
                                {
                                    if (indirectPassengersHigherLevels[k].Value == j)
                                    {
                                        passengersSeekerNeed = false;
                                        break;
                                    }
                                }

                                if (passengersSeekerNeed)
                                {
                                    indirectPassengersHigherLevels.Add(new KeyValuePair<CityScript, int>(runThisRoute.citiesOnRoute[i], j));
                                }

                                // Train full: the city totals are reduced here because the return
                                // skips the shared update at the end of the method.
                                if (counter == freeSpace)
                                {
                                    onThisRail.StopStation.city.passangers -= counter;
                                    onThisRail.StopStation.city.nextPassangerSorting -= counter;
                                    return counter;
                                }
                                else
                                {
                                    // Clearing found records that a destination was matched ahead,
                                    // which skips the wrap-around scan; the break keeps one
                                    // destination per type.
                                    found = false;
                                    break;
                                }

                            }
                        }

                        // Wrap-around scan over the cities before routeIndex, reached only when
                        // the forward scan matched none.
                        if (found)
                        {
                            for (int i = 0; i < routeIndex; i++) // go to the begining
                            {
                                if (runThisRoute.citiesOnRoute[i].indirect2ndLevel((GameManager.cityType)j))
                                {
                                    int tempValue = Mathf.Min((passengersCounter + counter > freeSpace ? freeSpace - counter : passengersCounter), passengersCounter);
                                    onThisRail.StopStation.city.passangersSorted[j] -= tempValue;
                                    passangersSorted[j] += tempValue;
                                    counter += tempValue;

                                    bool passengersSeekerNeed = true;
                                    for (int k = 0; k < indirectPassengersHigherLevels.Count; k++)
                                    {
                                        if (indirectPassengersHigherLevels[k].Value == j)
                                        {
                                            passengersSeekerNeed = false;
                                            break;
                                        }
                                    }

                                    if (passengersSeekerNeed)
                                    {
                                        indirectPassengersHigherLevels.Add(new KeyValuePair<CityScript, int>(runThisRoute.citiesOnRoute[i], j));
                                    }

                                    if (counter == freeSpace)
                                    {
                                        onThisRail.StopStation.city.passangers -= counter;
                                        onThisRail.StopStation.city.nextPassangerSorting -= counter;
                                        return counter;
                                    }
                                    else
                                    {
                                        break;
                                    }

                                }
                            }
                        }
                    }
                    else
                    {
                        // Travelling backward: scans indices 0 through routeIndex inclusive and
                        // uses the first city that matches.
                        if (inversed)
                        {
                            for (int i = 0; i <= routeIndex; i++)
                            {
                                if (runThisRoute.citiesOnRoute[i].indirect2ndLevel((GameManager.cityType)j))
                                {
                                    int tempValue = Mathf.Min((passengersCounter + counter > freeSpace ? freeSpace - counter : passengersCounter), passengersCounter);
                                    onThisRail.StopStation.city.passangersSorted[j] -= tempValue;
                                    passangersSorted[j] += tempValue;
                                    counter += tempValue;

                                    bool passengersSeekerNeed = true;
                                    for (int k = 0; k < indirectPassengersHigherLevels.Count; k++)
                                    {
                                        if (indirectPassengersHigherLevels[k].Value == j)
                                        {
                                            passengersSeekerNeed = false;
                                            break;
                                        }
                                    }

                                    if (passengersSeekerNeed)
                                    {
                                        indirectPassengersHigherLevels.Add(new KeyValuePair<CityScript, int>(runThisRoute.citiesOnRoute[i], j));
                                    }

                                    if (counter == freeSpace)
                                    {
                                        onThisRail.StopStation.city.passangers -= counter;
                                        onThisRail.StopStation.city.nextPassangerSorting -= counter;
                                        return counter;
                                    }
                                    else
                                    {
                                        break;
                                    }

                                }
                            }
                        }
                        else
                        {
                            // Travelling forward: scans from routeIndex to the end of the route
                            // and uses the first match.
                            for (int i = routeIndex; i < runThisRoute.citiesOnRoute.Count; i++)
                            {
                                if (runThisRoute.citiesOnRoute[i].indirect2ndLevel((GameManager.cityType)j))
                                {
                                    int tempValue = Mathf.Min((passengersCounter + counter > freeSpace ? freeSpace - counter : passengersCounter), passengersCounter);
                                    onThisRail.StopStation.city.passangersSorted[j] -= tempValue;
                                    passangersSorted[j] += tempValue;
                                    counter += tempValue;

                                    bool passengersSeekerNeed = true;
                                    for (int k = 0; k < indirectPassengersHigherLevels.Count; k++)
                                    {
                                        if (indirectPassengersHigherLevels[k].Value == j)
                                        {
                                            passengersSeekerNeed = false;
                                            break;
                                        }
                                    }

                                    if (passengersSeekerNeed)
                                    {
                                        indirectPassengersHigherLevels.Add(new KeyValuePair<CityScript, int>(runThisRoute.citiesOnRoute[i], j));
                                    }

                                    if (counter == freeSpace)
                                    {
                                        onThisRail.StopStation.city.passangers -= counter;
                                        onThisRail.StopStation.city.nextPassangerSorting -= counter;
                                        return counter;
                                    }
                                    else
                                    {
                                        break;
                                    }

                                }
                            }
                        }
                    }
                }
            }
        }
        // Removes the boarded passengers from the city's waiting total and from its sorting
        // counter.
        onThisRail.StopStation.city.nextPassangerSorting -= counter;
        onThisRail.StopStation.city.passangers -= counter;
        return counter;
    }

    /// <summary>
    /// Restores wagon cargo after loading a save: each resource needs ceil(amount / Max(level, 2))
    /// wagons, so at level 1 five units take three wagons.
    /// </summary>
    public void fillCariageFromSave()
    {
        int j = 1;
        for (int i = 0; i < 5; i++)
        {
            // Floating-point division and CeilToInt round a partly filled wagon up to a whole one.
            int carnumber = Mathf.CeilToInt((float)materialsSorted[i] / (float)Mathf.Max(level, 2));
            for (int k = 0; k < carnumber; k++)
            {
                // j is a lower bound on where the next empty wagon can be; it starts at 1 so
                // vagons[0] is skipped.
                for (int l = j; l < vagons.Count; l++)
                {
                    if (vagons[l].type == GameManager.Resource.empty)
                    {
                        vagons[l].AddMaterial((GameManager.Resource)i);
                        j++;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Settles a stop at the target station: pays fares for passengers bound for this city, gives
    /// transfer passengers back to it, may reveal a new city, delivers cargo and empties the wagons
    /// whose cargo is gone.
    /// </summary>
    public void unloadTrain()
    {
        // Returns before any settling while no city is revealed.
        if (GameManager.instance.numberOfrevealedCities == 0)
        {
            return;
        }
        // Releases a deferred plan first if the junction just passed has it, then clears the
        // current plan's registrations outright.
        if (previousRail.isJunction && waitToRemove)
        {
            removeTrainSegmentsAfter();
        }
        removeTrainSegmentsNoQuestions();
        siren.clip = sirena;
        siren.Play();
        waitsInStation = false;
        // Passengers whose type index equals this city's type are the ones who arrive here.
        int payed = passangersSorted[(int)onThisRail.StopStation.city.typeOfCity];
        passangersSorted[(int)onThisRail.StopStation.city.typeOfCity] = 0;
        // Below level 4 the fare is 2 per passenger; at level 4 it is int(payed × 2.5), so 7
        // passengers earn 17, and that larger figure also feeds the city rating.
        if (level < 4)
        {
            GUI_Tycoon.instance.earnMoney(payed * 2);
            DataStorage.instance.addPayment(DataStorage.kindOfPayment.fare, payed * 2, DataStorage.kindOfSource.train, payed);
            onThisRail.StopStation.city.addRating(payed);
        }
        else
        {
            int temp = (int)(payed * 2.5f);
            DataStorage.instance.addPayment(DataStorage.kindOfPayment.fare, temp, DataStorage.kindOfSource.train, payed);
            GUI_Tycoon.instance.earnMoney(temp);
            onThisRail.StopStation.city.addRating(temp);
        }
        GameManager.instance.transportedPassangers += payed;
        GameManager.instance.checkPassengers();

        // Transfer passengers whose drop-off is this city go back into its waiting pool by type;
        // removing entry i and stepping i back keeps the loop from skipping the next entry.
        for (int i = 0; i < indirectPassengersHigherLevels.Count; i++)
        {
            if (indirectPassengersHigherLevels[i].Key == onThisRail.StopStation.city)
            {
                int j = indirectPassengersHigherLevels[i].Value;

                int tempCounter = passangersSorted[j];
                passangersSorted[j] = 0;
                payed += tempCounter;
                onThisRail.StopStation.city.passangersSorted[j] += tempCounter;
                onThisRail.StopStation.city.passangers += tempCounter;
                onThisRail.StopStation.city.nextPassangerSorting += tempCounter;
                indirectPassengersHigherLevels.RemoveAt(i);
                i--;
            }
        }

        // payed now covers both the paying and the transferred passengers, so the onboard total
        // drops by both.
        passangersUnsorted -= payed;
        // The reveal threshold is read at index numberOfrevealedCities - 2; exceeding it reveals a
        // city and restarts the count.
        if (GameManager.instance.transportedPassangersToReveal[GameManager.instance.numberOfrevealedCities - 2] < GameManager.instance.transportedPassangers)
        {
            GameManager.instance.revealCity();
            GameManager.instance.transportedPassangers = 0;
        }
        // Cargo is delivered only if something is aboard and the city has a warehouse.
        if (materialsUnsorted > 0 && onThisRail.StopStation.city.cityWareHouse != null)
        {
            int[] nono;
            // DeliverResources returns the units stored and fills nono with the amount taken per
            // resource; nono is then reused as the amount still aboard per resource.
            int storedMat = onThisRail.StopStation.city.DeliverResources(out nono, materialsSorted);
            DataStorage.instance.addResources(storedMat);
            if (storedMat > 0)
            {
                for (int i = 0; i < 5; i++)
                {
                    materialsSorted[i] -= nono[i];
                    nono[i] = materialsSorted[i];
                }
                // Each cargo wagon consumes one wagon-load from the remaining count; wagons whose
                // resource has run out are emptied. At level 2 with 3 units left over three
                // wagons: 3→1, 1→-1, and the third wagon is emptied.
                for (int i = 1; i < vagons.Count; i++)
                {
                    if (vagons[i].type != GameManager.Resource.passanger && vagons[i].type != GameManager.Resource.empty)
                    {
                        if (nono[(int)vagons[i].type] <= 0)
                        {
                            currentResourceFreeVagoons++;
                            vagons[i].StoreMaterial(vagons[i].type);
                        }
                        else
                        {
                            nono[(int)vagons[i].type] -= Mathf.Max(level, 2);
                        }
                    }
                }
                materialsUnsorted -= storedMat;
            }
        }
        if (GUI_Tycoon.instance.trainCanvas.activated && GUI_Tycoon.instance.trainCanvas.activeTrain == this)
        {
            GUI_Tycoon.instance.trainCanvas.updatePassangerDetails();
        }
    }

    /// <summary>
    /// Replaces this train with a higher-tier prefab at the same pose: copies state, moves the old
    /// wagons over, repoints every outside reference (route cities, station lanes, rail claims, the
    /// train behind, the target station) and then destroys the old locomotive and its first wagon.
    /// </summary>
    public void upgrade(GameObject prefab)
    {
        GameObject newTrain = Instantiate(prefab, transform.root.position, transform.root.rotation);
        TrainScript train = newTrain.GetComponentInChildren<TrainScript>();

        // Route cities track the trains that serve them, so the old entry is swapped for the new
        // one.
        for (int i = 0; i < runThisRoute.citiesOnRoute.Count; i++)
        {
            runThisRoute.citiesOnRoute[i].trainsOverThisCity.Remove(this);
            runThisRoute.citiesOnRoute[i].trainsOverThisCity.Add(train);
        }

        // The block below copies routing, cargo, motion and audio state. Arrays and lists are
        // assigned by reference, so both trains share the same instances until the old one is
        // destroyed.
        train.stationRailCache = stationRailCache;
        train.startSegment = startSegment;

        train.currentResourceFreeVagoons = currentResourceFreeVagoons;
        train.stationRailNumber = stationRailNumber;
        train.passangersSorted = passangersSorted;
        train.passangersUnsorted = passangersUnsorted;
        train.passangersCapacity = passangersCapacity;
        train.costAccomodating = costAccomodating;
        train.trainSpeed = trainSpeed;
        train.trainInfront = trainInfront;
        train.runThisRoute = runThisRoute;
        train.materialsSorted = materialsSorted;
        train.materialsUnsorted = materialsUnsorted;
        train.stopInNextStation = stopInNextStation;
        train.waitForStart = waitForStart;
        train.referenceStation = referenceStation;
        train.Differential = Differential;
        train.onThisRail = onThisRail;
        train.dirRail = dirRail;
        train.previousRail = previousRail;
        train.prepreviousRail = prepreviousRail;
        train.ResourcesCapacity = ResourcesCapacity;
        train.TargetPosition = TargetPosition;
        train.targetStation = targetStation;
        train.fromStation = fromStation;
        train.CorrectPosition = CorrectPosition;
        train.OriginalRotation = OriginalRotation;
        train.inversed = inversed;
        train.typeMultiplier = typeMultiplier;
        train.evaluationTime = evaluationTime;
        train.running = running;
        train.targetStopTime = targetStopTime;
        train.noWayWarning = noWayWarning;
        train.slowBreak = slowBreak;
        train.routeIndex = routeIndex;
        train.circle = circle;
        train.typ = typ;
        train.breaking = breaking;
        train.initialized = true;
        // ignoreStart keeps the new train's Start from zeroing its speed and probing for a rail.
        train.ignoreStart = true;
        train.thisAnimator.speed = thisAnimator.speed;
        train.emiter.gos = emiter.gos;
        train.emiter.index = emiter.index;
        train.emiter.dividedEmission = emiter.dividedEmission;
        train.emiter.enabled = emiter.enabled;
        train.speedingUp = speedingUp;
        train.waitsInStation = waitsInStation;
        train.normal.clip = normal.clip;
        train.normal.loop = normal.loop;
        // Detaches the new first wagon from its prefab hierarchy, as Start does, so it moves in
        // world space.
        train.vagons[0].transform.parent = null;

        train.precalculatedJunctions = precalculatedJunctions;
        train.waitForRestartTrigger = waitForRestartTrigger;
        train.indirectPassengersHigherLevels = indirectPassengersHigherLevels;

        train.CityCurrent = CityCurrent;
        train.waitsForLoadTime = waitsForLoadTime;
        train.Citynext = Citynext;

        train.stationRailCache2 = stationRailCache2;
        train.followingBreaking = followingBreaking;
        train.precalculatedJunctionsCache = precalculatedJunctionsCache;
        train.targetBreakSpeed = targetBreakSpeed;
        train.filled = filled;
        train.lastPassedJunction = lastPassedJunction;

        // The new component has none of the old one's coroutines running, so each pending wait is
        // started again on it.
        if (waitForRestartTrigger)
        {
            train.StartCoroutine(train.waitForRestart());
        }
        // Only the remaining part of the loading pause is waited out.
        if (waitsForLoadTime > Time.time)
        {
            train.StartCoroutine(train.waitsToUnload(waitsForLoadTime - Time.time));
        }

        // If the start clip is still playing, the switch to the running loop happens after its
        // remaining length.
        if (normal.clip == rozjezd)
        {
            train.StartCoroutine(train.updateSoundSpec());
        }

        // A lane reservation that names the old train is moved to the new one.
        if (onThisRail.stationRail)
        {
            for (int i = 0; i < onThisRail.StopStation.lanes; i++)
            {
                if (onThisRail.StopStation.pendingTrains[i] == this)
                {
                    onThisRail.StopStation.pendingTrains[i] = train;
                    break;
                }
            }
        }

        if (waitForStart)
        {
            train.StartCoroutine(train.startTrainAgain());
        }
        if (waitsInStation)
        {
            train.StartCoroutine(train.breaksOnStation());
        }
        GUI_Tycoon.instance.trainCanvas.activeTrain = train;
        // Old wagons from index 1 are appended behind the new train's own vagons[0]; the old
        // vagons[0] is destroyed at the end.
        for (int i = 1; i < vagons.Count; i++)
        {
            train.ChangeVagon(vagons[i]);
        }
        WarningMaker.instance.hideTrain(this);

        // Difference in spacing between the new and the old first wagon, which updateVagoonsDif
        // uses to snap wagons that would otherwise jump.
        float newTimeDif = train.vagons[0].timeBehindLocomotive - vagons[0].timeBehindLocomotive;

        train.vagons[0].Differential = vagons[0].Differential;
        train.vagons[0].transform.localEulerAngles = vagons[0].OriginalRotation;
        train.vagons[0].transform.position = vagons[0].CorrectPosition;
        // Going from level 2 or below to level 3 or above replaces every passenger wagon with the
        // large kind; the capacity is then set directly, so three passenger wagons give 60 seats.
        if (level <= 2 && train.level > 2)
        {
            int j = 0;
            for (int i = 1; i < train.vagons.Count; i++)
            {
                if (train.vagons[i].type == GameManager.Resource.passanger)
                {
                    train.vagons[i] = UpgradeVagoon(train.vagons[i], i, train);
                    j++;
                }
            }
            train.passangersCapacity = passangervagoonCapacityBig * j;
        }
        // Places the wagons on the track for the new spacing, copying old poses where the gap
        // shrank.
        train.updateVagoonsDif(newTimeDif, this);

        // The old train leaves the global list; every rail that holds it is pointed at the new
        // train.
        GameManager.instance.allTrains.Remove(this);
        if(onThisRail.hasTrain == this)
        {
            onThisRail.hasTrain = train;
        }
        if(dirRail && dirRail.hasTrain == this)
        {
            dirRail.hasTrain = train;
        }
        if (previousRail && previousRail.hasTrain == this)
        {
            previousRail.hasTrain = train;
        }

        // The train on the far side of prepreviousRail, the end not shared with previousRail, was
        // following the old train, so it now follows the new one.
        if (prepreviousRail && prepreviousRail.hasTrain == this)
        {
            prepreviousRail.hasTrain = train;
            if(prepreviousRail.FirstEnd == previousRail)
            {
                if(prepreviousRail.SecondEnd && prepreviousRail.SecondEnd.hasTrain)
                {
                    prepreviousRail.SecondEnd.hasTrain.trainInfront = train;
                }
            }
            else
            {
                if(prepreviousRail.FirstEnd && prepreviousRail.FirstEnd.hasTrain)
                {
                    prepreviousRail.FirstEnd.hasTrain.trainInfront = train;
                }
            }
        }

        // The target station may hold a reference to the old train, so it swaps in the new one.
        if (targetStation)
        {
            targetStation.replaceTrain(this, train);
        }

        // Only the old first wagon and the locomotive object are destroyed; the other old wagons
        // now belong to the new train.
        Destroy(vagons[0].gameObject);
        Destroy(parent.gameObject);
    }

    /// <summary>
    /// Hovering over the train opens its info panel.
    /// </summary>
    private void OnMouseEnter()
    {
        GUI_Tycoon.instance.activateTrainCanvas(this);
    }

    /// <summary>
    /// Leaving closes the panel unless a click pinned it, and always hides the tooltip.
    /// </summary>
    private void OnMouseExit()
    {
        if (!GUI_Tycoon.instance.trainCanvas.hardActive)
        {
            GUI_Tycoon.instance.trainCanvas.deactivate();
        }
        GUI_Tycoon.instance.tooltipGO.SetActive(false);
    }

    /// <summary>
    /// A left click while the panel is open pins it, so OnMouseExit keeps it open.
    /// </summary>
    private void OnMouseOver()
    {
        if (Input.GetMouseButtonDown(0) && GUI_Tycoon.instance.trainCanvas.activated)
        {
            GUI_Tycoon.instance.trainCanvas.hardActive = true;
        }
    }

    /// <summary>
    /// Sets up a new train: on an upgraded train it only resumes motion and the route; otherwise it
    /// stops the train, finds the rail under it, picks a direction and snaps the locomotive and
    /// wagons onto the track.
    /// </summary>
    void Start()
    {
        // Upgraded or loaded trains keep their copied state. A stopped one checks for a reserved
        // station ahead, and one with a known junction rebuilds its route plan.
        if (ignoreStart)
        {
            if (trainSpeed == 0)
            {
                checkToIncreaseTheSpeed();
            }
            if (lastPassedJunction)
            {
                initAfterLoad();
            }
            return;
        }
        // A fresh train starts at rest with the smoke emitter warmed up but switched off until
        // StartTrain.
        thisAnimator.speed = 0;
        trainSpeed = 0;
        emiter.HeatUp();
        emiter.enabled = false;

        // Without prior initialization the rail is found physically rather than being supplied.
        if (!initialized)
        {
            evaluationTime = 0;
            CorrectPosition = parent.transform.position;

            // The first collider tagged Rail within 0.05 units of testThis becomes the starting
            // rail.
            Collider[] colliders = Physics.OverlapSphere(testThis.position, 0.05f);
            for (int i = 0; i < colliders.Length; i++)
            {
                if (colliders[i].CompareTag("Rail"))
                {
                    onThisRail = colliders[i].gameObject.GetComponent<railScript_Tycoon>();
                    break;
                }
            }
            // The end nearer to testFront becomes the direction, with a missing end counted as
            // 1000 away; if FirstEnd is null the SecondEnd wins.
            if ((onThisRail.FirstEnd == null? 1000f: Vector3.Distance(onThisRail.FirstEnd.transform.position, testFront.transform.position))
            > (onThisRail.SecondEnd == null? 1000f: Vector3.Distance(onThisRail.SecondEnd.transform.position, testFront.transform.position)))
            {
                dirRail = onThisRail.SecondEnd;
            }
            else
            {
                dirRail = onThisRail.FirstEnd;
            }


            // Steps one rail ahead so the train begins on the neighbour, with dirRail pointing
            // past it in the same direction.
            if (dirRail.FirstEnd == onThisRail)
            {
                onThisRail = dirRail;
                dirRail = dirRail.SecondEnd;
            }
            else
            {
                onThisRail = dirRail;
                dirRail = dirRail.FirstEnd;
            }
        }

        // The lane number picks the shape for station rails; other values keep the current typ.
        switch (stationRailNumber)
        {
            case 0:
                typ = type.straight;
                break;
            case 1:
                typ = type.vyhybadlo;
                break;
            case 2:
                typ = type.nastupiste3;
                break;
            case 3:
                typ = type.nastupiste4;
                break;
        }
        updateMultiplier();

        // Detaching the first wagon lets it follow the track independently of the locomotive's
        // transform.
        vagons[0].transform.parent = null;

        updateLocomotive();
        updateVagoons();
    }

    /// <summary>
    /// Places the train on a known rail at a given progress, with the rail's end points; used
    /// instead of the probe in Start.
    /// </summary>
    public void initialize(railScript_Tycoon standOnRail, railScript_Tycoon directionRail, float Progress, Vector3 baseRailPosition, Vector3 baseRailPositionOther)
    {
        onThisRail = standOnRail;
        dirRail = directionRail;
        initialized = true;
        evaluationTime = Progress;
        CorrectPosition = baseRailPosition;
        TargetPosition = baseRailPositionOther;
        Differential = TargetPosition - CorrectPosition;
    }

    /// <summary>
    /// Reverses the train in place: swaps the end points, sets the heading and clears each wagon's
    /// cached rail so wagons look up their rails again.
    /// </summary>
    public void initialize(float Progress, Vector3 baseRailRotation)
    {
        evaluationTime = Progress;

        Vector3 temp = CorrectPosition;
        CorrectPosition = TargetPosition;
        TargetPosition = temp;

        OriginalRotation = baseRailRotation;
        Differential = TargetPosition - CorrectPosition;
        parent.eulerAngles = baseRailRotation;

        for (int i = 0; i < vagons.Count; i++)
        {
            vagons[i].onThisRailCache = null;
        }
    }

    /// <summary>
    /// Allows another wagon while the count is at or below the limit; since vagons[0] is counted, a
    /// limit of N allows N cargo wagons.
    /// </summary>
    public bool canAddVagoon()
    {
        return vagons.Count <= vagoonCapacity;
    }

    /// <summary>
    /// Boards passengers and then cargo at the current station. Direct passengers come first, then
    /// first-level transfers, then second-level transfers, each only while seats remain; cargo goes
    /// into empty resource wagons.
    /// </summary>
    public void loadTrain()
    {
        int freeSpace = passangersCapacity - passangersUnsorted;
        if (freeSpace > 0)
        {
            int[] loadedPassangers;
            // On a loop every route colour is a valid destination; on a back-and-forth route only
            // the colours of cities still ahead are.
            if (circle)
            {
                loadedPassangers = onThisRail.StopStation.city.removePassangers(runThisRoute.colorsOnRoute, freeSpace, out freeSpace);
                for (int i = 0; i < loadedPassangers.Length; i++)
                {
                    passangersSorted[(int)runThisRoute.colorsOnRoute[i]] += loadedPassangers[i];
                }
            }
            else
            {
                // Builds the list of colours ahead. For cities A, B and C with routeIndex 1
                // travelling forward, only B's and C's colours are taken and A's is left out.
                List<GameManager.cityType> colorList = new List<GameManager.cityType>();
                for (int i = 0; i < runThisRoute.colorsOnRoute.Count; i++)
                {
                    if (inversed)
                    {
                        for (int j = 0; j <= routeIndex; j++)
                        {
                            if (runThisRoute.citiesOnRoute[j].typeOfCity == runThisRoute.colorsOnRoute[i])
                            {
                                colorList.Add(runThisRoute.colorsOnRoute[i]);
                                break;
                            }
                        }
                    }
                    else
                    {
                        for (int j = routeIndex; j < runThisRoute.citiesOnRoute.Count; j++)
                        {
                            if (runThisRoute.citiesOnRoute[j].typeOfCity == runThisRoute.colorsOnRoute[i])
                            {
                                colorList.Add(runThisRoute.colorsOnRoute[i]);
                                break;
                            }
                        }
                    }
                }
                // freeSpace is passed as the limit, and afterwards the out value is added to
                // passangersUnsorted, so it then holds the count boarded.
                loadedPassangers = onThisRail.StopStation.city.removePassangers(colorList, freeSpace, out freeSpace);

                for (int i = 0; i < loadedPassangers.Length; i++)
                {
                    passangersSorted[(int)colorList[i]] += loadedPassangers[i];
                }
            }
            // Adds the boarded count to the onboard total.
            passangersUnsorted += freeSpace;

            // Transfer passengers are tried only while seats remain and the city still has someone
            // waiting.
            if (passangersUnsorted < passangersCapacity && onThisRail.StopStation.city.passangers >= 1)
            {
                int[] indirectInt;
                int counter = findIndirectPassangers(out indirectInt, passangersCapacity - passangersUnsorted);
                if (counter > 0)
                {
                    for (int i = 0; i < indirectInt.Length; i++)
                    {
                        passangersSorted[i] += indirectInt[i];
                    }

                    passangersUnsorted += counter;
                }

                // The second-level pass runs after the first-level pass and only if seats are
                // still left.
                if (passangersUnsorted < passangersCapacity && onThisRail.StopStation.city.passangers >= 1)
                {
                    passangersUnsorted += fillPassengers2ndLevelIndirect();
                }
            }
        }

        // Cargo capacity is empty resource wagons × Max(level, 2); for example two empty wagons at
        // level 3 take 6 units.
        int freeMaterial = currentResourceFreeVagoons * Mathf.Max(level, 2);
        if (freeMaterial > 0)
        {
            freeMaterial = onThisRail.StopStation.city.UnloadResources(freeMaterial);
            if(freeMaterial > 0)
            {
                materialsSorted[(int)onThisRail.StopStation.city.production] += freeMaterial;
                materialsUnsorted += freeMaterial;
                // Each loaded wagon takes one wagon-load from the loaded amount; the loop stops
                // when that amount reaches zero or below, leaving further empty wagons unfilled.
                for (int i = 1; i < vagons.Count; i++)
                {
                    if (vagons[i].type == GameManager.Resource.empty)
                    {
                        vagons[i].AddMaterial(onThisRail.StopStation.city.production);
                        freeMaterial -= Mathf.Max(level, 2);
                        currentResourceFreeVagoons--;
                        if (freeMaterial <= 0)
                        {
                            break;
                        }
                    }
                }
            }
        }

        if (GUI_Tycoon.instance.trainCanvas.activated && GUI_Tycoon.instance.trainCanvas.activeTrain == this)
        {
            GUI_Tycoon.instance.trainCanvas.updatePassangerDetails();
        }
    }

    /// <summary>
    /// Boards first-level transfer passengers: waiting types that the current city does not itself
    /// relay, sent to the first route city ahead that lists the type as an intermediary. The
    /// per-type counts go out through outputPassangers and the total is returned.
    /// </summary>
    private int findIndirectPassangers(out int[] outputPassangers, int freeSpace)
    {
        int counter = 0;
        outputPassangers = new int[7];
        for (int j = 0; j < onThisRail.StopStation.city.passangersSorted.Length; j++)
        {
            int passengersCounter = onThisRail.StopStation.city.passangersSorted[j];
            // Types that this city relays are skipped so they are not carried off again.
            if (passengersCounter > 0 && !onThisRail.StopStation.city.intermediaryCities.Contains((GameManager.cityType)j))
            {
                // On a loop the forward scan runs from routeIndex to the end, then wraps from 0 if
                // nothing matched.
                if (circle)
                {
                    for (int i = routeIndex; i < runThisRoute.citiesOnRoute.Count; i++) // go to next smaller
                    {
                        if (runThisRoute.citiesOnRoute[i].intermediaryCities.Contains((GameManager.cityType)j))
                        {
                            int tempValue = Mathf.Min((passengersCounter + counter > freeSpace ? freeSpace - counter : passengersCounter), passengersCounter);
                            onThisRail.StopStation.city.passangersSorted[j] -= tempValue;
                            outputPassangers[j] += tempValue;
                            counter += tempValue;

                            bool passengersSeekerNeed = true;
                            for (int k = 0; k < indirectPassengersHigherLevels.Count; k++)
                            {
                                if (indirectPassengersHigherLevels[k].Value == j)
                                {
                                    passengersSeekerNeed = false;
                                    break;
                                }
                            }

                            if (passengersSeekerNeed)
                            {
                                indirectPassengersHigherLevels.Add(new KeyValuePair<CityScript, int>(runThisRoute.citiesOnRoute[i], j));
                            }

                            if (counter == freeSpace)
                            {
                                onThisRail.StopStation.city.passangers -= counter;
                                onThisRail.StopStation.city.nextPassangerSorting -= counter;
                                return counter;
                            }
                            else
                            {
                                // Zeroing the local count marks that a destination was found,
                                // which skips the wrap-around scan; the break keeps one
                                // destination per type.
                                passengersCounter = 0;
                                break;
                            }

                        }
                    }

                    // Wrap-around scan over the cities before routeIndex, run only when the
                    // forward scan found none.
                    if (passengersCounter > 0)
                    {
                        for (int i = 0; i < routeIndex; i++) // go to the begining
                        {
                            if (runThisRoute.citiesOnRoute[i].intermediaryCities.Contains((GameManager.cityType)j))
                            {
                                int tempValue = Mathf.Min((passengersCounter + counter > freeSpace ? freeSpace - counter : passengersCounter), passengersCounter);
                                onThisRail.StopStation.city.passangersSorted[j] -= tempValue;
                                outputPassangers[j] += tempValue;
                                counter += tempValue;

                                bool passengersSeekerNeed = true;
                                for (int k = 0; k < indirectPassengersHigherLevels.Count; k++)
                                {
                                    if (indirectPassengersHigherLevels[k].Value == j)
                                    {
                                        passengersSeekerNeed = false;
                                        break;
                                    }
                                }

                                if (passengersSeekerNeed)
                                {
                                    indirectPassengersHigherLevels.Add(new KeyValuePair<CityScript, int>(runThisRoute.citiesOnRoute[i], j));
                                }

                                if (counter == freeSpace)
                                {
                                    onThisRail.StopStation.city.passangers -= counter;
                                    onThisRail.StopStation.city.nextPassangerSorting -= counter;
                                    return counter;
                                }
                                else
                                {
                                    break;
                                }

                            }
                        }
                    }
                }
                else
                {
                    // Travelling backward scans indices 0 through routeIndex; travelling forward
                    // scans routeIndex to the end, and the first match is used in both cases.
                    if (inversed)
                    {
                        for (int i = 0; i <= routeIndex; i++)
                        {
                            if (runThisRoute.citiesOnRoute[i].intermediaryCities.Contains((GameManager.cityType)j))
                            {
                                int tempValue = Mathf.Min((passengersCounter + counter > freeSpace ? freeSpace - counter : passengersCounter), passengersCounter);
                                onThisRail.StopStation.city.passangersSorted[j] -= tempValue;
                                outputPassangers[j] += tempValue;
                                counter += tempValue;

                                bool passengersSeekerNeed = true;
                                for (int k = 0; k < indirectPassengersHigherLevels.Count; k++)
                                {
                                    if (indirectPassengersHigherLevels[k].Value == j)
                                    {
                                        passengersSeekerNeed = false;
                                        break;
                                    }
                                }

                                if (passengersSeekerNeed)
                                {
                                    indirectPassengersHigherLevels.Add(new KeyValuePair<CityScript, int>(runThisRoute.citiesOnRoute[i], j));
                                }

                                if (counter == freeSpace)
                                {
                                    onThisRail.StopStation.city.passangers -= counter;
                                    onThisRail.StopStation.city.nextPassangerSorting -= counter;
                                    return counter;
                                }
                                else
                                {
                                    break;
                                }

                            }
                        }
                    }
                    else
                    {
                        for (int i = routeIndex; i < runThisRoute.citiesOnRoute.Count; i++)
                        {
                            if (runThisRoute.citiesOnRoute[i].intermediaryCities.Contains((GameManager.cityType)j))
                            {
                                int tempValue = Mathf.Min((passengersCounter + counter > freeSpace ? freeSpace - counter : passengersCounter), passengersCounter);
                                onThisRail.StopStation.city.passangersSorted[j] -= tempValue;
                                outputPassangers[j] += tempValue;
                                counter += tempValue;

                                bool passengersSeekerNeed = true;
                                for (int k = 0; k < indirectPassengersHigherLevels.Count; k++)
                                {
                                    if (indirectPassengersHigherLevels[k].Value == j)
                                    {
                                        passengersSeekerNeed = false;
                                        break;
                                    }
                                }

                                if (passengersSeekerNeed)
                                {
                                    indirectPassengersHigherLevels.Add(new KeyValuePair<CityScript, int>(runThisRoute.citiesOnRoute[i], j));
                                }

                                if (counter == freeSpace)
                                {
                                    onThisRail.StopStation.city.passangers -= counter;
                                    onThisRail.StopStation.city.nextPassangerSorting -= counter;
                                    return counter;
                                }
                                else
                                {
                                    break;
                                }

                            }
                        }
                    }
                }
            }
        }
        // The city totals are reduced once here for every passenger boarded in this pass.
        onThisRail.StopStation.city.nextPassangerSorting -= counter;
        onThisRail.StopStation.city.passangers -= counter;
        return counter;
    }

    /// <summary>
    /// Swaps one passenger wagon for the large kind at the same pose and spacing, linking it behind
    /// trainOfCast.vagons[index - 1], so index must be 1 or more. The capacity added goes to the
    /// instance this is called on.
    /// </summary>
    public VagoonScript UpgradeVagoon(VagoonScript oldVagon, int index, TrainScript trainOfCast)
    {
        GameObject newOne = Instantiate(GameManager.instance.VagoonPeople2, transform.position, transform.root.rotation);
        // Level 3 or above adds the larger seat count; lower levels add the smaller one.
        if(level >= 3)
        {
            passangersCapacity += passangervagoonCapacityBig;
        }
        else
        {
            passangersCapacity += passangervagoonCapacity;
        }
      
        VagoonScript newVagon = newOne.GetComponent<VagoonScript>();
        newVagon.locomotive = trainOfCast;
        newVagon.vagoonInFront = trainOfCast.vagons[index - 1];
        newVagon.timeBehindLocomotive = oldVagon.timeBehindLocomotive;

        newVagon.Differential = oldVagon.Differential;
        newVagon.transform.localEulerAngles = oldVagon.OriginalRotation;
        newVagon.transform.position = oldVagon.CorrectPosition;
        Destroy(oldVagon.gameObject);

        return newVagon;
    }

    /// <summary>
    /// Appends a resource or passenger wagon at the end of the train, at the pose of the last
    /// wagon, and then lets updateVagoons pull it to its place.
    /// </summary>
    public void AddVagoon(bool resources)
    {
        GameObject newOne;
        // A resource wagon adds one empty cargo slot; a passenger wagon adds seats according to
        // level.
        if (resources)
        {
            newOne = Instantiate(GameManager.instance.VagoonResource, transform.position, transform.root.rotation);
            ResourcesCapacity++;
            currentResourceFreeVagoons++;
        }
        else
        {
            if (level < 3)
            {
                newOne = Instantiate(GameManager.instance.VagoonPeople, transform.position, transform.root.rotation);
            }
            else
            {
                newOne = Instantiate(GameManager.instance.VagoonPeople2, transform.position, transform.root.rotation);
            }
            if (level >= 3)
            {
                passangersCapacity += passangervagoonCapacityBig;
            }
            else
            {
                passangersCapacity += passangervagoonCapacity;
            }
        }
        VagoonScript script = newOne.GetComponent<VagoonScript>();
        script.locomotive = this;
        script.vagoonInFront = vagons[vagons.Count - 1];
        // The wagon right behind vagons[0] gets the shorter gap; every later wagon gets the
        // standard one.
        script.timeBehindLocomotive = script.vagoonInFront == vagons[0] ? timeDilatationOfCoalVagon : timeDilatationOfVagon;
        // With no next rail the wagon's target is set to the locomotive's start point.
        if (dirRail == null)
        {
            script.TargetPosition = CorrectPosition;
        }
        script.Differential = script.vagoonInFront.Differential;
        script.transform.localEulerAngles = script.vagoonInFront.OriginalRotation;
        script.transform.position = script.vagoonInFront.CorrectPosition;
        vagons.Add(script);
        // Repositions every wagon at once so the new one does not sit at the last wagon's spot for
        // a frame.
        updateVagoons();
    }

    /// <summary>
    /// Attaches an existing wagon to the end of this train, taking over its locomotive link and
    /// gap, without moving it.
    /// </summary>
    public void ChangeVagon(VagoonScript script)
    {
        script.locomotive = this;
        int temp = vagons.Count;
        script.vagoonInFront = vagons[vagons.Count - 1];
        script.timeBehindLocomotive = script.vagoonInFront == vagons[0] ? timeDilatationOfCoalVagon : timeDilatationOfVagon;
        vagons.Add(script);
    }

    /// <summary>
    /// Relinks the wagon at index to the one now in front of it after the list has shifted, and
    /// sets the gap again.
    /// </summary>
    public void moveVagon(int index)
    {
        vagons[index].vagoonInFront = vagons[index - 1];
        vagons[index].timeBehindLocomotive = vagons[index].vagoonInFront == vagons[0] ? timeDilatationOfCoalVagon : timeDilatationOfVagon;
    }

    /// <summary>
    /// Places each wagon by subtracting its gap from the progress of the one ahead. A wagon that
    /// falls before 0 moves to the rail behind, and its leftover gap is rescaled by that rail's
    /// multiplier.
    /// </summary>
    public void updateVagoons()
    {
        railScript_Tycoon tempRail = onThisRail;
        railScript_Tycoon tempDir = dirRail;

        // currentTime carries the progress of the wagon in front from one loop pass to the next.
        float currentTime = (float)evaluationTime;
        float tempMultiplier = typeMultiplier;
        bool firstfirst = true;
        for (int i = 0; i < vagons.Count; i++)
        {
            // The gap is scaled by the multiplier of the rail the previous wagon is on.
            float timeBeforeCheck = currentTime - vagons[i].timeBehindLocomotive * tempMultiplier;
            if (timeBeforeCheck < 0)
            {
                // The first wagon to cross back lands on previousRail, heading toward onThisRail;
                // any later crossing uses prepreviousRail, heading toward previousRail.
                if (firstfirst)
                {
                    tempRail = previousRail;
                    tempDir = onThisRail;
                    firstfirst = false;
                }
                else
                {
                    tempDir = previousRail;
                    tempRail = prepreviousRail;
                }
                // At the start of play there may be no rail behind, and the remaining wagons are
                // left where they are for this frame.
                if (tempRail == null)
                {
                    return;
                }
                // Picks the multiplier of the rail behind, using the same table as
                // updateMultiplier.
                if (tempRail.isDiagonal)
                {
                    tempMultiplier = getRailTypeMutliply(tempRail);
                }
                else
                {
                    if (tempRail.stationRail)
                    {
                        switch (stationRailNumber)
                        {
                            case 0:
                                tempMultiplier = 1f / 3f;
                                break;
                            case 1:
                                tempMultiplier = 0.32416f;
                                break;
                            case 2:
                                tempMultiplier = 0.312759f;
                                break;
                            case 3:
                                tempMultiplier = 0.3225f;
                                break;
                        }
                    }
                    else
                    {
                        if(tempRail.type == railScript_Tycoon.animationType.tunnel)
                        {
                            tempMultiplier = tempRail.tunnelMultiplier;
                        }
                        else
                        {
                            if (tempRail.type == railScript_Tycoon.animationType.ramp)
                            {
                                tempMultiplier = 0.654f;
                            }
                            else
                            {
                                tempMultiplier = tempRail.correctCrossroad ? 0.906f : 1;
                            }
                        }
                        
                    }
                }

                // Rescales the overflow. With progress 0.05, gap 0.2268 and multiplier 1, the
                // overflow is 0.1768, a fraction 0.7795 of the gap; on a curve with multiplier
                // 0.6366 the wagon lands at 1 - 0.7795 × 0.2268 × 0.6366 ≈ 0.8875.
                float finalTime = currentTime - timeBeforeCheck;
                float timeMultiply = -timeBeforeCheck / (finalTime);
                currentTime = 1 - timeMultiply * vagons[i].timeBehindLocomotive * tempMultiplier;
            }
            else
            {
                currentTime = timeBeforeCheck;
            }
            // The wagon positions itself from its progress and the rail pair it was given.
            vagons[i].moveImpulse(currentTime, tempRail, tempDir);
        }
    }

    /// <summary>
    /// Same placement as updateVagoons, used right after upgrade: a wagon still on the locomotive's
    /// rail whose progress is below dif × multiplier copies the pose of the old train's next wagon
    /// before it is moved.
    /// </summary>
    public void updateVagoonsDif(float dif, TrainScript oldTrain)
    {
        railScript_Tycoon tempRail = onThisRail;
        railScript_Tycoon tempDir = dirRail;

        float currentTime = (float)evaluationTime;
        float tempMultiplier = typeMultiplier;
        bool firstfirst = true;
        for (int i = 0; i < vagons.Count; i++)
        {
            float timeBeforeCheck = currentTime - vagons[i].timeBehindLocomotive * tempMultiplier;
            if (timeBeforeCheck < 0)
            {
                if (firstfirst)
                {
                    tempRail = previousRail;
                    tempDir = onThisRail;
                    firstfirst = false;
                }
                else
                {
                    tempDir = previousRail;
                    tempRail = prepreviousRail;
                }
                if (tempRail == null)
                {
                    return;
                }
                if (tempRail.isDiagonal)
                {
                    tempMultiplier = getRailTypeMutliply(tempRail);
                }
                else
                {
                    if (tempRail.stationRail)
                    {
                        switch (stationRailNumber)
                        {
                            case 0:
                                tempMultiplier = 1f / 3f;
                                break;
                            case 1:
                                tempMultiplier = 0.32416f;
                                break;
                            case 2:
                                tempMultiplier = 0.312759f;
                                break;
                            case 3:
                                tempMultiplier = 0.3225f;
                                break;
                        }
                    }
                    else
                    {
                        if (tempRail.type == railScript_Tycoon.animationType.tunnel)
                        {
                            tempMultiplier = tempRail.tunnelMultiplier;
                        }
                        else
                        {
                            if (tempRail.type == railScript_Tycoon.animationType.ramp)
                            {
                                tempMultiplier = 0.654f;
                            }
                            else
                            {
                                tempMultiplier = tempRail.correctCrossroad ? 0.906f : 1;
                            }
                        }
                    }
                }

                float finalTime = currentTime - timeBeforeCheck;
                float timeMultiply = -timeBeforeCheck / (finalTime);
                currentTime = 1 - timeMultiply * vagons[i].timeBehindLocomotive * tempMultiplier;
            }
            else
            {
                currentTime = timeBeforeCheck;
                // Wagons close to the rail start would overlap their old spots under the new
                // spacing, so they take the pose of the old wagon at i + 1.
                if(timeBeforeCheck < dif * tempMultiplier)
                {
                    int j = i + 1;
                    if (j < oldTrain.vagons.Count)
                    {
                        vagons[i].Differential = oldTrain.vagons[j].Differential;
                        vagons[i].transform.localEulerAngles = oldTrain.vagons[j].OriginalRotation;
                        vagons[i].transform.position = oldTrain.vagons[j].CorrectPosition;
                    }

                }
            }
            vagons[i].moveImpulse(currentTime, tempRail, tempDir);
        }
    }

    /// <summary>
    /// Starts braking to a stop. The crash flag picks full braking strength and plays the brake
    /// sound when moving; otherwise the softer slowerBreaking factor is used.
    /// </summary>
    public void hitBreak(bool crash)
    {
        speedingUp = false;
        targetBreakSpeed = 0;
        // targetBreakSpeed is reset to 0 just above; callers that want a slowdown set it again
        // afterwards.
        if (crash)
        {
            slowBreak = 1;
        }
        else
        {
            slowBreak = slowerBreaking;
        }
        if (!breaking)
        {
            StartCoroutine(breaksOn());
        }
        // The brake sound is started only if a different clip is on the siren source or the last
        // brake clip has finished.
        if (crash && trainSpeed > 0)
        {
            // NextBreakSoundTime keeps a running brake clip from restarting.
            if (siren.clip != brzdeni || Time.time > NextBreakSoundTime)
            {
                NextBreakSoundTime = Time.time + brzdeni.length;
                siren.clip = brzdeni;
                siren.Play();
            }
        }
    }

    /// <summary>
    /// Brings the train into the station rail. It makes sure it holds a valid lane, stops and polls
    /// when none is free, and otherwise either creeps forward or brakes toward targetStopTime.
    /// </summary>
    public void hitBreakStation()
    {
        // The lane is requested again if the stored index is out of range or the station has it
        // booked for another train.
        if (stationRailNumber < 0 || stationRailNumber >= onThisRail.StopStation.pendingTrains.Length || onThisRail.StopStation.pendingTrains[stationRailNumber] != this)
        {
            stationRailNumber = onThisRail.StopStation.getFreeLane(out targetStopTime, this);
        }
      
        speedingUp = false;
        slowBreak = slowerBreaking;
        // No free lane: emergency stop, then startTrainAgainToStation polls every 0.5 s.
        if (stationRailNumber == -1)
        {
            hitBreak(true);
            StartCoroutine(startTrainAgainToStation());
        }
        else
        {
            if (breaking)
            {
                StopCoroutine("breaksOn");
            }
            // Marks the station stop as in progress; upgrade reads this.
            waitsInStation = true;
            // A slow train that is still short of the stop point creeps on; otherwise it brakes
            // into the station. With targetStopTime 0.6 and progress 0.4, 0.4 < 0.55, so it
            // creeps.
            if (trainSpeed < 0.2f)
            {
                // If the train is already on the station rail, speedUpBeforeStationSpec creeps and
                // then brakes on arrival; if not, StartTrainToPark only enables acceleration.
                if (evaluationTime < targetStopTime - 0.05f || !onThisRail.stationRail)
                {
                    if (onThisRail.stationRail)
                    {
                        StartCoroutine(speedUpBeforeStationSpec());
                    }
                    else
                    {
                        StartTrainToPark();
                    }
                }
                else
                {
                    StartCoroutine(breaksOnStation());
                }
            }
            else
            {
                StartCoroutine(breaksOnStation());
            }
        }
    }

    /// <summary>
    /// Same flow as hitBreakStation, but it keeps the current lane without checking it and creeps
    /// with StartTrainToPark even on the station rail.
    /// </summary>
    public void hitBreakStationEmergency()
    {

        speedingUp = false;
        slowBreak = slowerBreaking;
        if (stationRailNumber == -1)
        {
            hitBreak(true);
            StartCoroutine(startTrainAgainToStation());
        }
        else
        {
            if (breaking)
            {
                StopCoroutine("breaksOn");
            }
            waitsInStation = true;
            if (trainSpeed < 0.2f)
            {
                if (evaluationTime < targetStopTime - 0.05f || !onThisRail.stationRail)
                {
                    StartTrainToPark();
                }
                else
                {
                    StartCoroutine(breaksOnStation());
                }
            }
            else
            {
                StartCoroutine(breaksOnStation());
            }
        }
    }

    /// <summary>
    /// Used after loading when the next rail is the target station: checks or requests a lane there
    /// and sends the train onward to park.
    /// </summary>
    public void distantStationCheck(railScript_Tycoon stationRail)
    {
        if (stationRailNumber < 0 || stationRailNumber >= stationRail.StopStation.pendingTrains.Length || stationRail.StopStation.pendingTrains[stationRailNumber] != this)
        {
            stationRailNumber = stationRail.StopStation.getFreeLane(out targetStopTime, this);
        }

        speedingUp = false;
        slowBreak = slowerBreaking;
        if (stationRailNumber == -1)
        {
            hitBreak(true);
            StartCoroutine(startTrainAgainToStation());
        }
        else
        {
            if (breaking)
            {
                StopCoroutine("breaksOn");
            }
            waitsInStation = true;
            // Only acceleration is enabled here; the station braking starts once the train is on
            // the station rail.
            StartTrainToPark();
        }
    }

    /// <summary>
    /// Reserves a lane at a station the train is about to cross, once per station; if no lane is
    /// free the train stops and polls.
    /// </summary>
    void passByStation(railScript_Tycoon stationRail)
    {
        // The cache check keeps a second lane from being requested at a station already handled.
        if (stationRailCache != stationRail.StopStation)
        {

            stationRailCache = stationRail.StopStation;

            // getFreeLane also sets targetStopTime for that lane.
            stationRailNumber = stationRailCache.getFreeLane(out targetStopTime, this);

            if (stationRailNumber == -1)
            {
                StartCoroutine(startTrainAgainToStation());
                hitBreak(true);
            }
        }
    }

    /// <summary>
    /// Like passByStation, but for the next station while the train is still on a station rail; the
    /// lane is held in nextStationRail until the rail changes.
    /// </summary>
    void passByStationToCache(railScript_Tycoon stationRail)
    {
        if (stationRailCache2 != stationRail.StopStation)
        {
            stationRailCache2 = stationRail.StopStation;

            // The lane is requested from stationRailCache2 (the next station).
            nextStationRail = stationRailCache2.getFreeLane(out targetStopTime, this);

            if (nextStationRail == -1)
            {
                StartCoroutine(startTrainAgainToStation());
                hitBreak(true);
            }
        }
    }

    /// <summary>
    /// Lets a stopped train creep on when the next rail is a station that has this train's lane
    /// booked.
    /// </summary>
    public void checkToIncreaseTheSpeed()
    {
        if (dirRail && dirRail.stationRail && stationRailNumber >= 0)
        {
            if (dirRail.StopStation.pendingTrains[stationRailNumber] == this)
            {
                breaking = false;
                StartCoroutine(speedUpBeforeStation());
            }
        }
    }

    /// <summary>
    /// Polls every 0.5 s of scaled time for a free lane at stationRailCache, then lets the train
    /// creep toward it.
    /// </summary>
    public IEnumerator startTrainAgainToStation()
    {
        do
        {
            yield return new WaitForSeconds(0.5f);
            // The out parameter refreshes targetStopTime for the lane that is found.
            stationRailNumber = stationRailCache.getFreeLane(out targetStopTime, this);
        }
        while (stationRailNumber == -1);
        StopCoroutine("breaksOn");
        // A nearly stopped train first gets its start sound and acceleration flag.
        if (trainSpeed < 0.25f)
        {
            StartTrainToPark();
        }

        StartCoroutine(speedUpBeforeStation());
    }

    /// <summary>
    /// Called with a lane that has become free: stores it, cancels any pending restart wait, and
    /// creeps the train in.
    /// </summary>
    public void restartStation(int stationNr)
    {
        stationRailNumber = stationNr;
        // instaStop makes the next waitForRestart exit at once and stops Update from restarting
        // the train itself.
        if (waitForRestartTrigger)
        {
            waitForRestartTrigger = false;
            instaStop = true;
        }
        // Only a near-stopped train on that station's own rail plays the start sound.
        if (trainSpeed < 0.25f && onThisRail == stationRailCache.rail)
        {
            StartTrainToPark();
        }
        StartCoroutine(speedUpBeforeStation());
    }

    /// <summary>
    /// Removes the train: drops its rail claims, refunds the locomotive price, frees a level-4
    /// slot, unlinks it from the route cities, returns passengers to fromStation's city, releases
    /// its reservations and destroys every object.
    /// </summary>
    public void recycleTrain()
    {
        // Emitters are cleaned up before destruction, both the train's own and the explosion's.
        emiter.cleanup();
        if (dirRail && dirRail.hasTrain == this)
        {
            dirRail.hasTrain = null;
        }
        if (onThisRail && onThisRail.hasTrain == this)
        {
            onThisRail.hasTrain = null;
        }
        if (previousRail && previousRail.hasTrain == this)
        {
            previousRail.hasTrain = null;
        }
        if (prepreviousRail && prepreviousRail.hasTrain == this)
        {
            prepreviousRail.hasTrain = null;
        }
        // The refund is the price for this level and is logged as a negative purchase.
        if (expl== null)
        {
            GUI_Tycoon.instance.earnMoney(GameManager.instance.locoCost[level - 1]);
            DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, -GameManager.instance.locoCost[level - 1], DataStorage.kindOfSource.other, 0);
        }
        else
        {
            GUI_Tycoon.instance.earnMoney(GameManager.instance.locoCost[level - 1]);
            DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, -GameManager.instance.locoCost[level - 1], DataStorage.kindOfSource.other, 0);
        }
        
        // Level-4 locomotives are limited, and removing one frees a slot.
        if(level == 4)
        {
            GameManager.instance.SuperMachinesLeft++;
        }
        if (expl)
        {
            expl.GetComponent<Explosion>().emitter.cleanup();
            Destroy(expl);
        }
        // Each route city recomputes its intermediary cities once this train no longer serves it.
        for (int i = 0; i < runThisRoute.citiesOnRoute.Count; i++)
        {
            runThisRoute.citiesOnRoute[i].trainsOverThisCity.Remove(this);
            runThisRoute.citiesOnRoute[i].recalculateIntermediateCities();
        }

        // Passengers still aboard go back to the city they boarded in, grouped by type.
        if(passangersUnsorted > 0 && fromStation != null)
        {
            fromStation.city.returnPassangersAll(passangersSorted, passangersUnsorted);
        }
        // A deferred plan is released; otherwise the current plan is deferred and then released at
        // once, so both are cleared.
        if (waitToRemove)
        {
            removeTrainSegmentsAfter();
        }
        else
        {
            removeTrainSegments();
            removeTrainSegmentsAfter();
        }
        

        // Every wagon, vagons[0] included, is destroyed before the locomotive object.
        for (int i = 0; i < vagons.Count; i++)
        {
            Destroy(vagons[i].gameObject);
        }
        WarningMaker.instance.hideTrain(this);
        Destroy(parent.gameObject);
    }

    /// <summary>
    /// True when rst is attached to either end of the junction's rail, switch branches included.
    /// </summary>
    bool anyRelation(RailJunction rj, railScript_Tycoon rst)
    {
        return rj.thisRail.FirstEnd == rst || rj.FE_vyhybka1 == rst || rj.FE_vyhybka2 == rst || rj.thisRail.SecondEnd == rst || rj.SE_vyhybka1 == rst || rj.SE_vyhybka2 == rst;
    }

    /// <summary>
    /// Per-frame driver. A stopped train decides whether to restart; otherwise the method adjusts
    /// speed, advances progress and, when the rail end is crossed, hands over to the next rail:
    /// replanning, lane reservations, occupancy, shape and cost. It finishes by moving the models.
    /// </summary>
    void Update()
    {
        // Crashed trains do nothing until they are recycled.
        if (crash)
        {
            return;
        }
        // Paused game: nothing advances.
        if (Time.timeScale == 0) return;
        // Stopped train: stuck warning and restart checks; it returns before moving unless
        // speedingUp is set.
        if (trainSpeed == 0)
        {

            // The warning appears once, after more than ActiveTimeChecker seconds without motion.
            if (!imobileActive && lastActiveTime < Time.time)
            {
                WarningMaker.instance.displayStuckedTrain(this);
                imobileActive = true;
            }

            // Queued behind a stopped train: wait without retrying.
            if (running && trainInfront)
            {
                if (trainInfront.trainSpeed == 0) return;
            }
            else if (!speedingUp)
            {
                if (running)
                {
                    if (!restartTrainTrigger)
                    {
                        if (!waitForRestartTrigger)
                        {
                            
                            // Each step requires the previous one: service running, no pending
                            // restart, no pending wait, loading pause over, next rail free or
                            // ours, and the train not held at the junction where its plan starts.
                            if ((waitsForLoadTime + 0.1f) < Time.time)
                            {
                                if (dirRail == null || dirRail.hasTrain == null || dirRail.hasTrain == this)
                                {
                                    // The train is held when the cached station's junction is the
                                    // planned segment's target; otherwise the restart checks
                                    // continue.
                                    if (startSegment == null || stationRailCache == null || stationRailCache.rail.junction != startSegment.connectedJunction)
                                    {
                                        // Still in the first three quarters of a station rail: run
                                        // the station entry flow again.
                                        if (onThisRail.stationRail && evaluationTime < 0.75f)
                                        {
                                            hitBreakStation();
                                        }
                                        else
                                        {
                                            // instaStop leaves the restart to restartStation or
                                            // the pending coroutine.
                                            if (!instaStop)
                                            {
                                                // A stopped train on a station rail whose plan is
                                                // not registered retries StartTrain after a delay;
                                                // otherwise it goes straight to restartTrainAgain.
                                                if (trainSpeed == 0 && onThisRail.stationRail && !filled)
                                                {
                                                    StartCoroutine(startTrainAgain());
                                                }
                                                else
                                                {
                                                    restartTrainAgain();
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // A stopped train that is not speeding up does not move this frame.
                return;
            }
        }
        else
        {
            // Moving: the stuck deadline moves 300 s ahead and any warning is hidden.
            lastActiveTime = Time.time + ActiveTimeChecker;
            if (imobileActive)
            {
                imobileActive = false;
                WarningMaker.instance.hideTrain(this);
            }
        }

        // Speed control: follow the train ahead unless it is on a station rail, or accelerate
        // freely when the next rail is free or when creeping onto a station.
        if (!waitForRestartTrigger)
        {
            if (trainInfront)
            {
                if (!trainInfront.onThisRail.stationRail)
                {
                    followTrain();
                }
            }
            else if(!breaking && trainSpeed < baseSpeed)
            {
                if(dirRail && (dirRail.hasTrain == null || dirRail.hasTrain == this) || onThisRail.stationRail && speedingUp)
                {
                    speedUp();
                }
            } 
        }

        // Tentative new progress. With progress 0.99, deltaTime 0.02, speed 1 and multiplier 1 the
        // result is 1.01, which crosses onto the next rail.
        double dif = evaluationTime + Time.deltaTime * trainSpeed * typeMultiplier;
        if (dif >= 1)
        {
            // Passing a rail end ends a soft slowdown, which held at targetBreakSpeedMax, so speed
            // can recover.
            if(targetBreakSpeed == targetBreakSpeedMax && breaking)
            {
                breaking = false;
            }

            // No rail beyond: the train crashes.
            if (!dirRail)
            {
                crash = true;
                waitForCrash();
                return;
            }
            double currentTime = (1 - evaluationTime) / typeMultiplier;
            bool speedNotZero = true;
            // The rail two back drops out of the history, so its claim is released.
            if(prepreviousRail && prepreviousRail.hasTrain == this)
            {
                prepreviousRail.hasTrain = null;
            }

            // Leaving a station rail unregisters the train from that station.
            if(previousRail && previousRail.stationRail)
            {
                previousRail.StopStation.unlogTrain(this);
            }
            // A deferred plan is released once the nearest cached segment's junction rail is
            // behind the train.
            if (waitToRemove)
            {
                if(precalculatedJunctionsCache[0].connectedJunction.thisRail == previousRail)
                {
                    removeTrainSegmentsAfter();
                }
            }

            // Shifts the rail history one step before onThisRail and dirRail are advanced.
            prepreviousRail = previousRail;
            previousRail = onThisRail;
            // A lane reserved for the next station becomes current once the rail changes.
            if (nextStationRail != -100)
            {
                stationRailNumber = nextStationRail;
                stationRailCache = stationRailCache2;
                nextStationRail = -100;
            }

            // Entering a junction that is not the target station, with a plan present, advances
            // through the plan.
            if (dirRail.isJunction && dirRail.StopStation != targetStation && startSegment != null)
            {
               
                // If the train reached a different junction than planned, the matching segment
                // from the last junction replaces the nearest planned segment.
                if (dirRail.junction != startSegment.connectedJunction && lastPassedJunction != null)
                {
                    for (int i = 0; i < lastPassedJunction.connections.Count; i++)
                    {
                        if (lastPassedJunction.connections[i].connectedJunction == dirRail.junction)
                        {
                            startSegment = lastPassedJunction.connections[i];

                            precalculatedJunctions[precalculatedJunctions.Count - 1] = startSegment;
                            break;
                        }
                    }
                }

                // At the planned junction, or with no junction passed yet, the path onward is
                // replanned.
                if (dirRail.junction == startSegment.connectedJunction || lastPassedJunction == null)
                {
                    // Station junction: reserve a lane in passing, release the old plan and replan
                    // from index 0.
                    if (dirRail.stationRail)
                    {
                        passByStation(dirRail);
                        removeTrainSegments();
                        startSegment = RailStar.FindNextJunction(dirRail.junction, CityCurrent, Citynext, 0, precalculatedJunctions);

                        // No route beyond: the train continues through the rail by its plain ends.
                        if (startSegment == null)
                        {
                            if(dirRail.FirstEnd == onThisRail && dirRail.SecondEnd != null)
                            {
                                onThisRail = dirRail;
                                dirRail = dirRail.SecondEnd;
                            }
                            else
                            {
                                if (dirRail.SecondEnd == onThisRail && dirRail.FirstEnd != null)
                                {
                                    onThisRail = dirRail;
                                    dirRail = dirRail.FirstEnd;
                                }
                            }
                        }
                        else
                        {
                            // Route found: taking startSegment.wayToGo as the next rail, with
                            // RailStar's target as the new target.
                            filled = true;
                            targetStation = RailStar.targetStation;

                            onThisRail = dirRail;
                            dirRail = startSegment.wayToGo;
                        }
                    }
                    else
                    {
                        // A plan is already deferred, so it is replanned without releasing or
                        // registering again.
                        if (waitToRemove)
                        {
                            startSegment = RailStar.FindNextJunction(dirRail.junction, CityCurrent, Citynext, RailStar.getIndex(startSegment.endRail, startSegment.connectedJunction), precalculatedJunctions);

                            if (startSegment == null)
                            {
                                if (dirRail.FirstEnd == onThisRail && dirRail.SecondEnd != null)
                                {
                                    onThisRail = dirRail;
                                    dirRail = dirRail.SecondEnd;
                                }
                                else
                                {
                                    if (dirRail.SecondEnd == onThisRail && dirRail.FirstEnd != null)
                                    {
                                        onThisRail = dirRail;
                                        dirRail = dirRail.FirstEnd;
                                    }
                                }
                            }
                            else
                            {
                                targetStation = RailStar.targetStation;

                                onThisRail = dirRail;
                                dirRail = startSegment.wayToGo;
                            }
                        }
                        else
                        {
                            // Normal case: release the old plan, replan from the entry side given
                            // by getIndex, then register the new path.
                            removeTrainSegments();
                            startSegment = RailStar.FindNextJunction(dirRail.junction, CityCurrent, Citynext, RailStar.getIndex(startSegment.endRail, startSegment.connectedJunction), precalculatedJunctions);

                            if (startSegment == null)
                            {
                                if (dirRail.FirstEnd == onThisRail && dirRail.SecondEnd != null)
                                {
                                    onThisRail = dirRail;
                                    dirRail = dirRail.SecondEnd;
                                }
                                else
                                {
                                    if (dirRail.SecondEnd == onThisRail && dirRail.FirstEnd != null)
                                    {
                                        onThisRail = dirRail;
                                        dirRail = dirRail.FirstEnd;
                                    }
                                }
                            }
                            else
                            {
                                fillTrainSegments();
                                targetStation = RailStar.targetStation;

                                onThisRail = dirRail;
                                dirRail = startSegment.wayToGo;
                            }
                        }


                    }

                    // The plan block above already advanced the rails, so the plain step below is
                    // skipped.
                    speedNotZero = false;

                    // If the route leaves a station rail on the side it came in, the train must
                    // stop here.
                    if (onThisRail.stationRail && specialTurnBackCheck())
                    {
                        hitBreakStation();
                    }
                    // A station rail just beyond dirRail and tied to its junction gets a lane
                    // reserved in passing.
                    if (dirRail.SecondEnd && dirRail.SecondEnd.stationRail && anyRelation(dirRail.SecondEnd.junction, dirRail))
                    {
                        passByStation(dirRail.SecondEnd);
                    }
                    else
                    {
                        if (dirRail.FirstEnd && dirRail.FirstEnd.stationRail && anyRelation(dirRail.FirstEnd.junction, dirRail))
                        {
                            passByStation(dirRail.FirstEnd);
                        }
                    }
                }
            }

            // Set when the next rail leads nowhere; the train is then stopped after the occupancy
            // checks.
            bool cantGoFurther = false;
            // Plain step without a junction plan: move along whichever end of dirRail connects to
            // the current rail.
            if (speedNotZero) //predict
            {
                if (dirRail.FirstEnd == onThisRail && dirRail.SecondEnd != null)
                {
                    onThisRail = dirRail;
                    dirRail = dirRail.SecondEnd;
                    // Stop if this station rail is the target or the route turns back here.
                    if (onThisRail.stationRail)
                    {
                        if (onThisRail.StopStation == targetStation || specialTurnBackCheck())
                        {
                            hitBreakStation();
                        }
                    }
                    
                    // Next rail is a junction: checkPark may reserve a station lane on the planned
                    // exit.
                    if (dirRail.isJunction)
                    {
                        checkPark(dirRail.junction);
                    }
                    else
                    {
                        // A dead end beyond a non-station next rail means the train cannot go on.
                        if(dirRail.FirstEnd == onThisRail)
                        {
                            if(dirRail.SecondEnd == null)
                            {
                                if (!dirRail.stationRail)
                                {
                                    cantGoFurther = true;
                                }
                            }
                            else
                            {
                                if (dirRail.SecondEnd.stationRail)
                                {
                                    passByStation(dirRail.SecondEnd);
                                }
                            }
                        }
                        else
                        {
                            if(dirRail.FirstEnd == null)
                            {
                                if (!dirRail.stationRail)
                                {
                                    cantGoFurther = true;
                                }
                            }
                            else
                            {
                                if (dirRail.FirstEnd.stationRail)
                                {
                                    passByStation(dirRail.FirstEnd);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Same step entered from dirRail's SecondEnd side; only the target station is
                    // checked here.
                    if (dirRail.SecondEnd == onThisRail && dirRail.FirstEnd != null)
                    {
                        onThisRail = dirRail;
                        dirRail = dirRail.FirstEnd;
                        if (onThisRail.stationRail)
                        {
                            if (onThisRail.StopStation == targetStation)
                            {
                                hitBreakStation();
                            }
                        }

                        if (dirRail.isJunction)
                        {
                            checkPark(dirRail.junction);
                        }
                        else
                        {
                            if (dirRail.FirstEnd == onThisRail)
                            {
                                if (dirRail.SecondEnd == null)
                                {
                                    if (!dirRail.stationRail)
                                    {
                                        cantGoFurther = true;
                                    }
                                }
                                else
                                {
                                    if (dirRail.SecondEnd.stationRail)
                                    {
                                        passByStation(dirRail.SecondEnd);
                                    }
                                }
                            }
                            else
                            {
                                if (dirRail.FirstEnd == null)
                                {
                                    if (!dirRail.stationRail)
                                    {
                                        cantGoFurther = true;
                                    }
                                }
                                else
                                {
                                    if (dirRail.FirstEnd.stationRail)
                                    {
                                        passByStation(dirRail.FirstEnd);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // The current rail is not attached to either end of dirRail, which happens
                        // when it comes in from a switch branch, so the direction is unknown until
                        // the exit check below.
                        onThisRail = dirRail;
                        dirRail = null;

                        // Only when not already braking hard: the target station makes the train
                        // stop; otherwise the track ends.
                        if (!breaking || targetBreakSpeed == targetBreakSpeedMax)
                        {
                            if (onThisRail.stationRail)
                            {
                                if (onThisRail.StopStation == targetStation)
                                {
                                    hitBreakStation();
                                }
                            }
                            else
                            {
                                cantGoFurther = true;
                            }
                        }
                    }
                }

                // A station that is not the target is crossed: from a station rail its lane goes
                // into the next-station cache, and otherwise it is reserved directly.
                if (dirRail && dirRail.stationRail && dirRail.StopStation != targetStation)
                {
                    if (onThisRail.stationRail)
                    {
                        passByStationToCache(dirRail);
                    }
                    else
                    {
                        passByStation(dirRail);
                    }
                }
            }

            // Records the junction last entered: the current rail if it is a station junction,
            // otherwise the one just left.
            if (onThisRail.stationRail)
            {
                if (onThisRail.isJunction)
                {
                    lastPassedJunction = onThisRail.junction;
                }
            }
            else
            {
                if (previousRail && previousRail.isJunction)
                {
                    lastPassedJunction = previousRail.junction;
                }
            }

            // Cleared when the path is blocked, so no new train to follow is picked this frame.
            bool stillUseFiller = true;

            // Approaching the planned junction: replan beyond it and check whether that path is
            // free.
            if (dirRail && dirRail.isJunction && startSegment != null)
            {
                if (dirRail.StopStation != targetStation && dirRail.junction == startSegment.connectedJunction)
                {
                    if (dirRail.stationRail)
                    {
                        removeTrainSegments();
                        RailJunction.pathSegment resultSegment = RailStar.FindNextJunction(dirRail.junction, CityCurrent, Citynext, 0, precalculatedJunctions);
                        // Blocked or no route at a station junction: emergency station stop, stop
                        // following, poll every 0.5 s, and skip one hasTrain claim.
                        if (resultSegment == null || getTrainSegments())
                        {
                            hitBreakStationEmergency();
                            
                            trainInfront = null;
                            stillUseFiller = false;
                            if (!waitForRestartTrigger)
                            {
                                StartCoroutine(waitForRestart());
                            }
                            lockTrainInFrontWritting = false;
                        }
                        else
                        {
                            // A route that reverses at the station is registered now.
                            if (precalculatedJunctions.Count != 0)
                            {
                                if (specialTurnBackCheckRoute())
                                {
                                    fillTrainSegments();
                                }
                            }
                        }

                    }
                    else
                    {
                        removeTrainSegments();
                        RailJunction.pathSegment resultSegment = RailStar.FindNextJunction(dirRail.junction, CityCurrent, Citynext, RailStar.getIndex(startSegment.endRail, startSegment.connectedJunction), precalculatedJunctions);
                        // Blocked at a plain junction: full stop at the stronger 2.16 braking
                        // factor, set after hitBreak so it replaces the crash factor of 1.
                        if (resultSegment == null || getTrainSegments())
                        {
                            hitBreak(true);
                            // hitBreak starts the braking coroutine, which reads slowBreak on each
                            // step, so this value takes effect at once.
                            slowBreak = 2.16f;
                            stillUseFiller = false;
                            trainInfront = null;

                            if (!waitForRestartTrigger)
                            {
                                StartCoroutine(waitForRestart());
                            }
                            lockTrainInFrontWritting = false;
                        }
                        else
                        {
                            if (precalculatedJunctions.Count != 0)
                            {
                                fillTrainSegments();
                            }
                        }
                        
                    }


                }
            }


            // A junction rail entered from a switch branch with no dirRail: leave by the main end
            // opposite the branch side.
            if (dirRail == null && !onThisRail.stationRail && startSegment != null && onThisRail.junction) //station exit check 
            {
                if (onThisRail.junction.SE_vyhybka1 == previousRail || onThisRail.junction.SE_vyhybka2 == previousRail || onThisRail.junction.FE_vyhybka1 == previousRail || onThisRail.junction.FE_vyhybka2 == previousRail)
                {
                    // Coming from a SecondEnd branch means leaving by FirstEnd, and the other way
                    // round.
                    bool secondEnd = onThisRail.junction.SE_vyhybka1 == previousRail || onThisRail.junction.SE_vyhybka2 == previousRail;
                    dirRail = secondEnd ? onThisRail.FirstEnd : onThisRail.SecondEnd;
                    cantGoFurther = false;
                }
            }


            // The track ends ahead: brake to a stop.
            if (cantGoFurther)
            {
                hitBreak(true);
            }


            // The next rail is claimed by another train and no override is active: follow it,
            // unless that train is heading onto dirRail or onto this rail.
            if (dirRail && dirRail.hasTrain && dirRail.hasTrain != this && !protocolOverrided)
            {
                if (trainInfront == null || trainInfront != dirRail.hasTrain)
                {
                    if (stillUseFiller)
                    {
                        if (dirRail.hasTrain.dirRail != dirRail)
                        {
                            if (dirRail.hasTrain.dirRail != onThisRail)
                            {
                                trainInfront = dirRail.hasTrain;
                                slowBreak = slowerBreaking;
                            }
                        }
                    }
                }
            }
            else
            {
                // Path clear: stop following and restore the running loop, or the start clip if
                // the train stopped.
                if (trainInfront != null)
                {
                    trainInfront = null;
                    if (followingBreaking)
                    {
                        siren.clip = null;
                        followingBreaking = false;
                        if (trainSpeed > 0)
                        {
                            normal.clip = move;
                            normal.loop = true;
                            normal.Play();
                        }
                        else
                        {
                            callTrain();
                        }
                    }
                }
            }

            // Claims the next rail outside stations, except in the frame right after a blocked
            // path, when the claim is skipped once.
            if (dirRail && !dirRail.stationRail && !onThisRail.stationRail)
            {
                if (lockTrainInFrontWritting)
                {
                    dirRail.hasTrain = this;
                }
                else
                {
                    lockTrainInFrontWritting = true;
                }
            }

            // Lookahead two junctions out: a predicted conflict causes a soft slowdown to
            // targetBreakSpeedMax, with the gentle braking factor when the next rail is diagonal.
            if (dirRail) 
            {
                if (getTrainSegmentsPredict())
                {
                    hitBreak(!dirRail.isDiagonal);
                    targetBreakSpeed = targetBreakSpeedMax;
                }
            }
            // The end of onThisRail within 0.5 (summed x and z distance) of the old target becomes
            // the new start. For an old target at (3, 0, 5) and a rail at (3, 0, 5.2), 0.2 < 0.5,
            // so the train starts at the rail's own transform.
            if (Mathf.Abs(onThisRail.transform.position.x - TargetPosition.x) + Mathf.Abs(onThisRail.transform.position.z - TargetPosition.z) < 0.5f)
            {
                CorrectPosition = onThisRail.transform.position;
                TargetPosition = onThisRail.otherSide.transform.position;
                Differential = TargetPosition - CorrectPosition;
            }
            else
            {
                CorrectPosition = onThisRail.otherSide.transform.position;
                TargetPosition = onThisRail.transform.position;
                Differential = TargetPosition - CorrectPosition;
            }
            updateMultiplier();
            // Reset to 0; the straight-rail cases below only change it for headings other than +z.
            OriginalRotation = Vector3.zero;
            // Axis-aligned pieces: narrow curve, station lane, tunnel, ramp, bridges or straight
            // track.
            if (!onThisRail.isDiagonal)
            {
                // Narrow curve: snap the heading to 45 degrees and store the heading it turns
                // toward in OriginalRotation.x.
                if (onThisRail.type == railScript_Tycoon.animationType.narrowCurve)
                {
                    // For a heading of 88, 88 / 45 rounds to 2, giving 90.
                    OriginalRotation = new Vector3(0, (Mathf.Round(parent.localEulerAngles.y /45)) * 45, 0);
                    if (OriginalRotation.y >= 360)
                    {
                        OriginalRotation.y -= 360;
                    }
                    else if (OriginalRotation.y < 0)
                    {
                        OriginalRotation.y += 360;
                    }

                    float newRotationTarget;

                    // A heading within 10 degrees of an axis lets dirRail.rotation choose the turn
                    // side; otherwise the side comes from where a rail end lies in the
                    // locomotive's local frame.
                    float additionalRot = (parent.eulerAngles.y % 90);

                    // 88 % 90 is 88, which is at least 80, so the heading counts as on an axis.
                    if (additionalRot <= 10 || additionalRot >= 80)
                    {
                        newRotationTarget = dirRail.rotation == 1 ? OriginalRotation.y + 45 : OriginalRotation.y - 45;
                    }
                    else
                    {
                        // The near end is used when the other side is within 0.25; a point behind
                        // the locomotive (local z < 0) means a turn of +45.
                        if (Vector3.Distance(onThisRail.otherSide.position, (transform.position)) < 0.25f)
                        {
                            newRotationTarget = transform.InverseTransformPoint(onThisRail.transform.position).z < 0 ? OriginalRotation.y + 45 : OriginalRotation.y - 45;
                        }
                        else
                        {
                            newRotationTarget = transform.InverseTransformPoint(onThisRail.otherSide.position).z < 0 ? OriginalRotation.y + 45 : OriginalRotation.y - 45;
                        }
                    }

               
                    if (newRotationTarget >= 360)
                    {
                        newRotationTarget -= 360;
                    }
                    else if (newRotationTarget < 0)
                    {
                        newRotationTarget += 360;
                    }

                    // The target heading is normalized to [0, 360) and stored in x.
                    OriginalRotation.x = newRotationTarget;

                    typ = type.CurveExtraSmall;
                    // Running cost per rail: 1.15× on narrow curves, nothing on station rails,
                    // divided by tunnelMultiplier in tunnels, 2× on ramps, 1× on bridges and
                    // straights, and 1.5× on the diagonal family.
                    costAccomodating += costMultiplier * 1.15f;
                }
                else
                {
                    // Station rails take their shape from the held lane; -1 gives a straight
                    // pass-through.
                    if (onThisRail.stationRail)
                    {
                        switch (stationRailNumber)
                        {
                            case 0:
                                typ = type.straight;
                                break;
                            case 1:
                                typ = type.vyhybadlo;
                                break;
                            case 2:
                                typ = type.nastupiste3;
                                break;
                            case 3:
                                typ = type.nastupiste4;
                                break;
                            case -1:
                                typ = type.straight;
                                break;
                        }
                    }
                    else
                    {
                        // Tunnels move like straights; both bridge types use the raised straight,
                        // moveUp.
                        if(onThisRail.type == railScript_Tycoon.animationType.tunnel)
                        {
                            typ = type.straight;
                            costAccomodating += costMultiplier / (onThisRail.tunnelMultiplier);
                        }
                        else
                        {
                            if(onThisRail.type == railScript_Tycoon.animationType.ramp)
                            {
                                typ = type.ramp;
                                costAccomodating += costMultiplier * 2;
                            }
                            else
                            {
                                if(onThisRail.type == railScript_Tycoon.animationType.bridgeSteel)
                                {
                                    typ = type.straightInAir;
                                    costAccomodating += costMultiplier;
                                }
                                else
                                {
                                    if(onThisRail.type == railScript_Tycoon.animationType.bridgeStone)
                                    {
                                        typ = type.straightInAir;
                                        costAccomodating += costMultiplier;
                                    }
                                    else
                                    {
                                        typ = type.straight;
                                        costAccomodating += costMultiplier;
                                    }
                                }
                            }
                        }

                    }

                    // Heading from the direction of travel: +x gives 90, -x gives -90, -z gives
                    // 180, and +z keeps 0.
                    if (Differential.x > 0.5f)
                    {
                        OriginalRotation = new Vector3(0, 90, 0);
                    }
                    else if (Differential.x < -0.5f)
                    {
                        OriginalRotation = new Vector3(0, -90, 0);
                    }
                    else if (Differential.z < -0.5f)
                    {
                        OriginalRotation = new Vector3(0, 180, 0);
                    }

                    parent.localEulerAngles = OriginalRotation;
                }
            }
            else
            {
                // Diagonal family: curves, diagonals, small curves and S-bends.
                costAccomodating += costMultiplier * 1.5f;
                switch (onThisRail.type)
                {
                    case railScript_Tycoon.animationType.Curve:

                        // Curve: Differential is taken into the locomotive's local space, and its
                        // x sign chooses a left or right bend; the heading snaps to 90 degrees.
                        Differential = parent.InverseTransformVector(Differential);
                        OriginalRotation = new Vector3(0, (Mathf.Round(parent.localEulerAngles.y / 90)) * 90, 0);
                        if (OriginalRotation.y >= 360)
                        {
                            OriginalRotation.y -= 360;
                        }
                        else if (OriginalRotation.y < 0)
                        {
                            OriginalRotation.y += 360;
                        }

                        // A negative local x means the end point lies to the left.
                        if (Differential.x < 0)
                        {
                            typ = type.CurveLeft;
                        }
                        else
                        {
                            typ = type.CurveRight;
                        }


                        break;
                    // Diagonal: the heading comes from the signs of Differential, so -x with -z
                    // gives 225 and +x with +z gives 45.
                    case railScript_Tycoon.animationType.Diagonal:
                        typ = type.straight;
                        if (Differential.x < 0)
                        {
                            if (Differential.z < 0)
                            {
                                OriginalRotation = new Vector3(0, 225, 0);
                            }
                            else
                            {
                                OriginalRotation = new Vector3(0, 315, 0);
                            }
                        }
                        else
                        {
                            if (Differential.z < 0)
                            {
                                OriginalRotation = new Vector3(0, 135, 0);
                            }
                            else
                            {
                                OriginalRotation = new Vector3(0, 45, 0);
                            }
                        }
                        parent.localEulerAngles = OriginalRotation;
                        break;
                    // Small curve: like the narrow curve, but when not on an axis the turn side
                    // comes from dirRail's type, rotation and diagonal kind.
                    case railScript_Tycoon.animationType.SmallCurve:

                        // The remainder of the heading modulo 90 tells whether the locomotive is
                        // axis-aligned.
                        float additionalRot = (parent.eulerAngles.y % 90);

                        OriginalRotation = new Vector3(0, (Mathf.Round(parent.localEulerAngles.y / 45))* 45, 0);
                        if (OriginalRotation.y >=360)
                        {
                            OriginalRotation.y -= 360;
                        }
                        else if(OriginalRotation.y < 0)
                        {
                            OriginalRotation.y += 360;
                        }

                        float newRotationTarget;
                        if (additionalRot <= 10 || additionalRot >= 80)
                        {
                            newRotationTarget = dirRail.rotation == 1 ? OriginalRotation.y + 45 : OriginalRotation.y - 45;
                        }
                        else
                        {
                            // Off-axis, the shape of the next rail decides which way this curve
                            // bends.
                            if (dirRail.isDiagonal)
                            {
                                if ((int)dirRail.type == 0)
                                {
                                    if (dirRail.rotation == 3)
                                    {
                                        newRotationTarget = dirRail.usedType == railScript_Tycoon.diagonalType.CurveRot ? OriginalRotation.y + 45 : OriginalRotation.y - 45;
                                    }
                                    else
                                    {
                                        newRotationTarget = dirRail.usedType == railScript_Tycoon.diagonalType.Curve ? OriginalRotation.y + 45 : OriginalRotation.y - 45;
                                    }
                                }
                                else
                                {
                                    if (dirRail.usedType == railScript_Tycoon.diagonalType.smallCurve || dirRail.usedType == railScript_Tycoon.diagonalType.smallCurveI)
                                    {
                                        newRotationTarget = dirRail.rotation == 3 ? OriginalRotation.y + 45 : OriginalRotation.y - 45;
                                    }
                                    else
                                    {
                                        newRotationTarget = dirRail.rotation == 1 ? OriginalRotation.y + 45 : OriginalRotation.y - 45;
                                    }
                                }

                            }
                            else
                            {
                                newRotationTarget = dirRail.rotation == 0 ? OriginalRotation.y + 45 : OriginalRotation.y - 45;
                            }
                        }

                        if (newRotationTarget >= 360)
                        {
                            newRotationTarget -= 360;
                        }
                        else if (newRotationTarget < 0)
                        {
                            newRotationTarget += 360;
                        }

                        OriginalRotation.x = newRotationTarget;

                        typ = type.CurveSmall;
                       
                        break;
                    // S-bend: local x sign picks the side, with the heading snapped to 90 as for
                    // curves.
                    case railScript_Tycoon.animationType.Sikanka:
                        Differential = parent.InverseTransformVector(Differential);
                        OriginalRotation = new Vector3(0, (Mathf.Round(parent.localEulerAngles.y / 90)) * 90, 0);
                        if (OriginalRotation.y >= 360)
                        {
                            OriginalRotation.y -= 360;
                        }
                        else if (OriginalRotation.y < 0)
                        {
                            OriginalRotation.y += 360;
                        }

                        if (Differential.x < 0)
                        {
                            typ = type.SikankaLeft;
                        }
                        else
                        {
                            typ = type.SikankaRight;
                        }

                        break;
                }
            }
            // Pays running cost in steps of 3. At 0.07 per straight rail, about 43 rails give
            // 3.01, so 3 is paid and 0.01 is kept.
            if (costAccomodating > 3)
            {
                costAccomodating -= 3;
                GUI_Tycoon.instance.pay(3);
                DataStorage.instance.addPayment(DataStorage.kindOfPayment.run, 3, DataStorage.kindOfSource.train, 0);
            }
            // Carries the overshoot onto the new rail. With 0.01 left at multiplier 1 and 0.02 of
            // travel this frame, 0.01 remains, which is 0.0064 progress on a curve with multiplier
            // 0.6366.
            evaluationTime = Time.deltaTime * trainSpeed - currentTime;
            evaluationTime *= typeMultiplier;
        }
        else
        {
            evaluationTime = dif;
        }

        // Models are positioned after progress is final for this frame.
        updateLocomotive();
        updateVagoons();
    }

    /// <summary>
    /// Adjusts the plan after track has been removed. A deferred plan is dropped without being
    /// released. If the nearest planned segment now runs back into startSegment's origin,
    /// startSegment becomes the reverse segment, searched in connections and then blocked
    /// connections, and is registered unless a plan was deferred.
    /// </summary>
    public void fixAfterRemove()
    {
        bool observateJunction = waitToRemove;
        if (waitToRemove)
        {
            waitToRemove = false;
            precalculatedJunctionsCache.Clear();
        }

        // This holds when the nearest planned segment ends where startSegment begins.
        if (precalculatedJunctions[precalculatedJunctions.Count -1].connectedJunction == startSegment.originJunction)
        {
            lastPassedJunction = startSegment.connectedJunction;
            bool found = false;
            for (int i = 0; i < lastPassedJunction.connections.Count; i++)
            {
                if (lastPassedJunction.connections[i].connectedJunction == startSegment.originJunction)
                {
                    startSegment = lastPassedJunction.connections[i];
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                for (int i = 0; i < lastPassedJunction.connectionsBlocked.Count; i++)
                {
                    if (lastPassedJunction.connectionsBlocked[i].connectedJunction == startSegment.originJunction)
                    {
                        startSegment = lastPassedJunction.connectionsBlocked[i];
                        break;
                    }
                }
            }
            // A train that had a plan deferred is not registered again here.
            if (!observateJunction)
            {
                RailStar.addIncomingTrain(startSegment.connectedJunction, startSegment.endRail);
            }
        }

        // A pending restart is cancelled so the train resumes at once.
        if (waitForRestartTrigger)
        {
            waitForRestartTrigger = false;
            instaStop = true;
            breaking = false;
        }
    }

    /// <summary>
    /// Returns true when the planned path is blocked. It walks from the nearest segment outward and
    /// stops at the first segment whose chain ends; a station segment counts as blocked when trains
    /// are incoming or no lane is free. As a side effect it may overwrite targetStopTime.
    /// </summary>
    public bool getTrainSegments()
    {
        // A confirmed override is used up here: it reports the path free once, or, if the request
        // was withdrawn, runs the normal check.
        if (OverrideProtocolConfirmed)
        {
            OverrideProtocolConfirmed = false;
            if (protocolOverrided)
            {
                protocolOverrided = false;
                return false;
            }
            else
            {
                return getTrainSegments();
            }

        }
        else
        {
            for (int i = precalculatedJunctions.Count - 1; i >= 0; i--)
            {
                RailJunction.pathSegment item = precalculatedJunctions[i];

                // The end of a chain finishes the walk; that segment counts only if it is the
                // nearest one and has incoming trains.
                if (!item.originJunction.getChain(item))
                {
                    if (precalculatedJunctions.Count - 1 == i)
                    {
                        if (item.incomingTrains > 0)
                        {
                            return true;
                        }
                    }
                    return false;
                }

                // A station segment decides the result: incoming trains or no free lane means
                // blocked.
                if (item.connectedJunction.isStation)
                {
                    return item.incomingTrains > 0 || item.connectedJunction.thisRail.StopStation.getFreeLane(out targetStopTime, this) == -1;
                }
                if (item.incomingTrains > 0)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Looks one junction beyond the next rail for conflicts. Incoming traffic on a segment of the
    /// plan counts unless that junction offers another way, in which case the other way is planned
    /// into the shared scratch list and checked too.
    /// </summary>
    public bool getTrainSegmentsPredict()
    {
        // rst is the far end of dirRail, the rail after next.
        railScript_Tycoon rst = dirRail.FirstEnd == onThisRail ? dirRail.SecondEnd : dirRail.FirstEnd;
        if(rst && rst.isJunction && !rst.stationRail)
        {
            // Starts at Count - 2, skipping the nearest segment, which getTrainSegments already
            // covers.
            for (int i = precalculatedJunctions.Count - 2; i >= 0; i--)
            {
                RailJunction.pathSegment item = precalculatedJunctions[i];
                if (item.incomingTrains > 0)
                {
                    // With another way available, the answer depends on traffic along that way,
                    // checked up to the end of its chain.
                    if (rst.junction.getPartMultipleWay(item.wayToGo))
                    {
                        RailStar.FindNextJunction(rst.junction, CityCurrent, Citynext, RailStar.getIndex(item.endRail, item.connectedJunction), precalculatedJunctionsPredict);
                        for (int ib = precalculatedJunctionsPredict.Count - 1; ib >= 0; ib--)
                        {
                            if (precalculatedJunctionsPredict[ib].incomingTrains > 0)
                            {
                                return true;
                            }

                            if (!precalculatedJunctionsPredict[ib].originJunction.getChain(precalculatedJunctionsPredict[ib]))
                            {
                                break;
                            }
                        }
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    // A free segment at the end of its chain means nothing further ahead needs
                    // checking.
                    if (!item.originJunction.getChain(item))
                    {
                        return false;
                    }
                }

            }
            return false;
        }
        else
        {
            return false;
        }
       
    }

    bool breakIT = false;
    /// <summary>
    /// Registers this train as incoming on each planned segment from the nearest outward while the
    /// chain continues; the segment that ends the chain counts only if it is the nearest. The
    /// remove methods walk the same way, so the counts return to their earlier values.
    /// </summary>
    public void fillTrainSegments()
    {
        if (breakIT)
        {
            filled = true;
            breakIT = false;
            return;
        }

        for (int i = precalculatedJunctions.Count - 1; i >= 0; i--)
        {
            RailJunction.pathSegment item = precalculatedJunctions[i];

            if (!item.originJunction.getChain(item))
            {
                if (precalculatedJunctions.Count - 1 == i)
                {
                    RailStar.addIncomingTrain(item.connectedJunction, item.endRail);
                }

                break;
            }
            RailStar.addIncomingTrain(item.connectedJunction, item.endRail);
        }
        filled = true;
    }

    /// <summary>
    /// Registers again the segments beyond seg, and seg itself unless it is the nearest, within the
    /// chain; it does nothing unless the plan is registered and contains seg.
    /// </summary>
    public void fillFixTrainSegments(RailJunction.pathSegment seg)
    {
        if(filled && precalculatedJunctions.Contains(seg))
        {
            bool fixFound = false;
            RailJunction.pathSegment item;
            for (int i = precalculatedJunctions.Count - 1; i >= 0; i--)
            {
                item = precalculatedJunctions[i];

                if (!item.originJunction.getChain(item))
                {
                    break;
                }
                else
                {
                    if (fixFound)
                    {
                        RailStar.addIncomingTrain(item.connectedJunction, item.endRail);
                       
                    }
                    else
                    {
                        if (item == seg)
                        {
                            fixFound = true;
                            if(precalculatedJunctions.Count - 1 != i)
                            {
                                RailStar.addIncomingTrain(seg.connectedJunction, seg.endRail);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Mirror of fillFixTrainSegments that removes registrations; seg itself is exempt from the
    /// chain-end test.
    /// </summary>
    public void removeFixTrainSegments(RailJunction.pathSegment seg)
    {
        if (filled && precalculatedJunctions.Contains(seg))
        {
            bool fixFound = false;
            RailJunction.pathSegment item;
            for (int i = precalculatedJunctions.Count - 1; i >= 0; i--)
            {
                item = precalculatedJunctions[i];

                if (item != seg && !item.originJunction.getChain(item))
                {
                    break;
                }
                else
                {
                    if (fixFound)
                    {
                        RailStar.removeIncomingTrain(item.connectedJunction, item.endRail);

                    }
                    else
                    {
                        if (item == seg)
                        {
                            fixFound = true;
                            if (precalculatedJunctions.Count - 1 != i)
                            {
                                RailStar.removeIncomingTrain(seg.connectedJunction, seg.endRail);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// When the second planned segment starts at this junction and leads onto a station rail, a
    /// lane there is reserved in passing.
    /// </summary>
    void checkPark(RailJunction junct)
    {
        if(precalculatedJunctions.Count < 2)
        {
            return;
        }
        RailJunction.pathSegment found = precalculatedJunctions[precalculatedJunctions.Count - 2];
        if(found.originJunction == junct)
        {
            if (found.wayToGo.stationRail)
            {
                passByStation(found.wayToGo);
            }
        }
    }

    /// <summary>
    /// On a station rail, finds the segment from the farthest planned junction that leads onto
    /// startSegment.endRail (open connections first, then blocked ones) and checks its incoming
    /// count.
    /// </summary>
    public void trainStationIntersectionFix()
    {
        if (onThisRail.stationRail)
        {
            if (!precalculatedJunctions[0].connectedJunction.isStation)
            {
                for (int i = 0; i < precalculatedJunctions[0].connectedJunction.connections.Count; i++)
                {
                    if (precalculatedJunctions[0].connectedJunction.connections[i].wayToGo == startSegment.endRail)
                    {
                        evaluateStationInterSection(precalculatedJunctions[0].connectedJunction.connections[i]);
                        return;
                    }
                }
                for (int i = 0; i < precalculatedJunctions[0].connectedJunction.connectionsBlocked.Count; i++)
                {
                    if (precalculatedJunctions[0].connectedJunction.connectionsBlocked[i].wayToGo == startSegment.endRail)
                    {
                        evaluateStationInterSection(precalculatedJunctions[0].connectedJunction.connectionsBlocked[i]);
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Counts this train on a segment if it is not counted yet. With no incoming trains it is
    /// counted at once; otherwise the trains on the track up to the target junction are counted,
    /// and if there are more of them, this one included, than the recorded count, this train is
    /// added.
    /// </summary>
    void evaluateStationInterSection(RailJunction.pathSegment found)
    {
        if (found.incomingTrains == 0)
        {
            executeStationFix();
            found.incomingTrains++;
        }
        else
        {
            railScript_Tycoon onThisRailTemp = onThisRail;
            railScript_Tycoon dirRailTemp = dirRail;

            railScript_Tycoon middleRail;
            List<TrainScript> trainsFound = new List<TrainScript>();
            trainsFound.Add(this);
            // Walks rail by rail from the current position toward the target junction, collecting
            // distinct trains that plan to reach the same junction.
            while (dirRailTemp != startSegment.connectedJunction.thisRail && dirRailTemp != null)
            {
                if (dirRailTemp.hasTrain != null)
                {
                    if(dirRailTemp.hasTrain.startSegment.connectedJunction == startSegment.connectedJunction)
                    {
                        if (!trainsFound.Contains(dirRailTemp.hasTrain))
                        {
                            trainsFound.Add(dirRailTemp.hasTrain);
                        }
                    }
                }
                middleRail = onThisRailTemp;
                onThisRailTemp = dirRailTemp;
                dirRailTemp = dirRailTemp.FirstEnd == middleRail ? dirRailTemp.SecondEnd : dirRailTemp.FirstEnd;
            }

            if(trainsFound.Count > found.incomingTrains)
            {
                executeStationFix();
                found.incomingTrains++;
            }
        }
    }

    /// <summary>
    /// Replans from the station junction with the entry side taken from dirRail, then removes
    /// registrations from the second-nearest segment outward within the chain.
    /// </summary>
    void executeStationFix()
    {
        RailStar.FindNextJunction(onThisRail.junction, CityCurrent, Citynext, RailStar.getIndexFix(dirRail, onThisRail.junction), precalculatedJunctions);

        RailJunction.pathSegment item;
        for (int i = precalculatedJunctions.Count - 2; i >= 0; i--)
        {
            item = precalculatedJunctions[i];

            if (!item.originJunction.getChain(item))
            {
                if (precalculatedJunctions.Count - 2 == i)
                {
                    RailStar.removeIncomingTrain(item.connectedJunction, item.endRail);
                }

                break;
            }

            RailStar.removeIncomingTrain(item.connectedJunction, item.endRail);
        }
    }

    /// <summary>
    /// Adjusts the plan when a segment of the network is replaced by replace and replace2 around
    /// interSectedJunction. The branches depend on whether the train is on the replaced segment's
    /// end rail, has a deferred plan, or is heading into the intersected junction.
    /// </summary>
    public void ReplaceFirstSegment(RailJunction.pathSegment replace, RailJunction interSectedJunction, RailJunction.pathSegment replace2)
    {
        // The train stands on the replaced segment's target rail: on a station rail the nearest
        // planned segment becomes replace.
        if (onThisRail == replace.connectedJunction.thisRail)
        {
            lastPassedJunction = onThisRail.junction;
            if (onThisRail.stationRail)
            {
                if (precalculatedJunctions.Count > 0)
                {
                    precalculatedJunctions[precalculatedJunctions.Count - 1] = replace;
                    startSegment = replace;
                }
            }
        }
        else
        {
            // Deferred plan: patch the current plan or the cache, whichever holds the replaced
            // segment.
            if (waitToRemove)
            {
                if(startSegment != null)
                {
                    lastPassedJunction = startSegment.originJunction;
                }
                // replace starts on this rail and ends at the nearest segment's origin: replace2
                // takes the nearest slot, deferral ends, and the chain is checked for gaps.
                if(replace.originJunction.thisRail == onThisRail)
                {
                    if (replace.connectedJunction == (precalculatedJunctions[precalculatedJunctions.Count - 1].originJunction))
                    {
                        print(replace2.originJunction.transform.position + "  " + replace2.connectedJunction.transform.position + "  " + replace.originJunction.transform.position + "  " + replace.connectedJunction.transform.position + "  " + precalculatedJunctions.Count);
                        precalculatedJunctions[precalculatedJunctions.Count - 1] = replace2;
                        for (int i = precalculatedJunctions.Count - 1; i >= 0; i--)
                        {
                            
                            print(precalculatedJunctions[i].originJunction.transform.position + "  " + precalculatedJunctions[i].connectedJunction.transform.position);
                            
                        }
                        waitToRemove = false;
                      
                        brokenWayCheckFixer();
                       
                    }
                    else
                    {
                        waitToRemove = false;
                    }
                }
                else
                {
                    // replace ends at the origin of the nearest cached segment: replace2 takes its
                    // place in the cache.
                    if (replace.connectedJunction == (precalculatedJunctionsCache[0].originJunction))
                    {
                        precalculatedJunctionsCache[0] = replace2;
                    }
                    else
                    {
                        // Otherwise, if specCounterCheck passes, replace is inserted into the
                        // cache at index 2 and in front of the nearest segment of the plan.
                        if(replace.connectedJunction.specCounterCheck(replace.endRail))
                        {
                            if(precalculatedJunctionsCache.Count > 1)
                            {
                                precalculatedJunctionsCache.Add(null);
                                // Shifts the cache up from index 2. For [a, b, c], adding null and
                                // shifting gives [a, b, c, c], and writing index 2 gives [a, b,
                                // replace, c].
                                for (int i = precalculatedJunctionsCache.Count - 1; i > 2; i--)
                                {
                                    precalculatedJunctionsCache[i] = precalculatedJunctionsCache[i - 1];
                                }
                                precalculatedJunctionsCache[2] = replace;
                            }
                            else
                            {
                                precalculatedJunctionsCache.Add(replace);
                            }
                          
                            // Inserting before the last element keeps startSegment in the nearest
                            // slot.
                            if (precalculatedJunctions.Count > 0)
                            {
                                precalculatedJunctions.Add(precalculatedJunctions[precalculatedJunctions.Count - 1]);
                                precalculatedJunctions[precalculatedJunctions.Count - 2] = replace;
                            }
                            else
                            {
                                precalculatedJunctions.Add(replace);
                            }
                            brokenWayCheckFixer();

                        }
                    }
                }

            }
            else
            {
                // No deferral: replace ending at the nearest segment's origin is swapped for
                // replace2, which becomes startSegment.
                if (replace.connectedJunction == (precalculatedJunctions[precalculatedJunctions.Count - 1].originJunction))
                {
                    precalculatedJunctions[precalculatedJunctions.Count - 1] = replace2;
                    startSegment = replace2;
                    if (startSegment != null)
                    {
                        lastPassedJunction = startSegment.originJunction;
                    }
                }
                else
                {
                    // Heading into the intersected junction, not just leaving it: register there,
                    // then either undo replace's count or insert replace before the nearest
                    // segment.
                    if (previousRail != interSectedJunction.thisRail && precalculatedJunctions[precalculatedJunctions.Count - 1].connectedJunction == interSectedJunction)
                    {
                        RailStar.addIncomingTrain(interSectedJunction, precalculatedJunctions[precalculatedJunctions.Count - 1].endRail);
                        if (!replace.connectedJunction.specCounterCheck(replace.endRail))
                        {
                            RailStar.removeIncomingTrain(replace.connectedJunction, replace.endRail);
                        }
                        else
                        {
                            precalculatedJunctions.Add(precalculatedJunctions[precalculatedJunctions.Count - 1]);
                            precalculatedJunctions[precalculatedJunctions.Count - 2] = replace;
                            brokenWayCheckFixer();
                        }

                    }
                }
            }
        }
    }

    /// <summary>
    /// Walks the plan from the nearest segment outward and closes gaps where a segment's connected
    /// junction is not the next one's origin. A direct connection is inserted if one exists;
    /// otherwise a RailStar route from the gap is spliced in. The walk stops at the first gap it
    /// cannot bridge.
    /// </summary>
    void brokenWayCheckFixer()
    {
        for (int i = precalculatedJunctions.Count - 1; i > 0; i--)
        {
            if (precalculatedJunctions[i - 1].originJunction != precalculatedJunctions[i].connectedJunction)
            {
                bool backUpSolution = false;
                foreach (RailJunction.pathSegment item in precalculatedJunctions[i].connectedJunction.connections)
                {
                    if (item.connectedJunction == precalculatedJunctions[i - 1].originJunction)
                    {
                        backUpSolution = true;
                        // Insertion at i: for [s0, s1, s2] with a gap at i = 2 the result is [s0,
                        // s1, item, s2], and the next check compares s1 with item.
                        precalculatedJunctions.Add(null);
                        for (int j = precalculatedJunctions.Count - 1; j > i; j--)
                        {
                            precalculatedJunctions[j] = precalculatedJunctions[j - 1];
                        }
                        precalculatedJunctions[i] = item;
                        break;
                    }
                }

                if (!backUpSolution)
                {
                    List<RailJunction.pathSegment> bridgeList = new List<RailJunction.pathSegment>();

                    // A route from the gap's junction is searched; its tail from the entry that
                    // reaches the missing junction is spliced in.
                    RailStar.FindNextJunction(precalculatedJunctions[i].connectedJunction, CityCurrent, Citynext, RailStar.getIndexCompleteSpecI(precalculatedJunctions[i].endRail, precalculatedJunctions[i].connectedJunction), bridgeList);

                    for (int j = bridgeList.Count - 1; j >= 0; j--)
                    {
                        if (bridgeList[j].connectedJunction == precalculatedJunctions[i - 1].originJunction)
                        {
                            backUpSolution = true;
                            int extraBridgeConstruct = bridgeList.Count - j;
                            print("Super check found " + extraBridgeConstruct);
                            for (int b = 0; b < extraBridgeConstruct; b++)
                            {
                                precalculatedJunctions.Add(null);
                            }

                            for (int k = precalculatedJunctions.Count - 1; k >= (i + extraBridgeConstruct); k--)
                            {
                                precalculatedJunctions[k] = precalculatedJunctions[k - extraBridgeConstruct];
                            }
                            for (int k = bridgeList.Count - 1; j <= k; k--)
                            {
                                precalculatedJunctions[(i + extraBridgeConstruct) -1] = bridgeList[k];
                                i--;
                            }
                            i -= extraBridgeConstruct;
                            break;
                        }
                    }
                    if (!backUpSolution)
                    {
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same gap closing for the deferred cache, which is ordered nearest-first. Entries whose
    /// junctions have been destroyed are purged first, and RailStar.FindBridgeToMissingJunction
    /// supplies routes for gaps.
    /// </summary>
    void brokenWayCheckFixerLate() 
    {
        for (int j = 0; precalculatedJunctionsCache.Count > j; j++)
        {
            // Destroyed Unity objects compare equal to null, so removed junctions are caught here;
            // stepping j back keeps the loop from skipping the next entry.
            if (precalculatedJunctionsCache[j].originJunction == null || precalculatedJunctionsCache[j].connectedJunction == null)
            {
                precalculatedJunctionsCache.RemoveAt(j);                 
               j--;
               
            }
        }

        for (int i = 0; i < precalculatedJunctionsCache.Count - 1; i++)
        {
            if (precalculatedJunctionsCache[i + 1].originJunction != precalculatedJunctionsCache[i].connectedJunction)
            {
                bool backUpSolution = false;
                foreach (RailJunction.pathSegment item in precalculatedJunctionsCache[i].connectedJunction.connections)
                {
                    if (item.connectedJunction == precalculatedJunctionsCache[i + 1].originJunction)
                    {
                        backUpSolution = true;
                        precalculatedJunctionsCache.Add(null);
                        for (int j = precalculatedJunctionsCache.Count - 1; j > i + 1; j--)
                        {
                            precalculatedJunctionsCache[j] = precalculatedJunctionsCache[j - 1];
                        }
                        precalculatedJunctionsCache[i + 1] = item;
                        // Moving past the inserted segment makes the next check start with it.
                        i++;
                        break;
                    }
                }

                if (!backUpSolution)
                {
                    List<RailJunction.pathSegment> bridgeList = new List<RailJunction.pathSegment>();

                   RailStar.FindBridgeToMissingJunction(precalculatedJunctionsCache[i].connectedJunction, precalculatedJunctionsCache[i + 1].originJunction, RailStar.getIndexCompleteSpecI(precalculatedJunctionsCache[i].endRail, precalculatedJunctionsCache[i].connectedJunction), bridgeList);
                   

                    for (int j = bridgeList.Count - 1; j >= 0; j--)
                    {
                        if (bridgeList[j].connectedJunction == precalculatedJunctionsCache[i + 1].originJunction)
                        {
                            backUpSolution = true;
                            int extraBridgeConstruct = bridgeList.Count - j;
                            for (int b = 0; b < extraBridgeConstruct; b++)
                            {
                                precalculatedJunctionsCache.Add(null);
                            }

                            for (int k = precalculatedJunctionsCache.Count - 1; k >= (i + extraBridgeConstruct); k--)
                            {
                                precalculatedJunctionsCache[k] = precalculatedJunctionsCache[k - extraBridgeConstruct];
                            }
                            for (int k = bridgeList.Count - 1; 0 <= k; k--)
                            {
                                precalculatedJunctionsCache[i + 1] = bridgeList[k];
                                i++;
                            }
                            i -= extraBridgeConstruct;
                            break;
                        }
                    }
                    if (!backUpSolution)
                    {
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Releases the plan's registrations. On a station rail they are released at once; elsewhere
    /// they are deferred into the cache, nearest-first, until the train passes the junction. An
    /// existing deferral is left alone when it holds the same nearest segment, and is released
    /// first when it does not.
    /// </summary>
    public void removeTrainSegments()
    {
        if (precalculatedJunctions.Count == 0 || !filled)
        {
            return;
        }
        if (waitToRemove)
        {
            if (precalculatedJunctionsCache[0] == precalculatedJunctions[precalculatedJunctions.Count - 1])
            {
                return;
            }
            else
            {
                removeTrainSegmentsAfter();
            }
        }

        
        // Cleared before the walk so a second call cannot release the same plan again.
        filled = false;

        if (onThisRail.stationRail)
        {
            RailJunction.pathSegment item;
            for (int i = precalculatedJunctions.Count - 1; i >= 0; i--)
            {
                item = precalculatedJunctions[i];

                if (!item.originJunction.getChain(item))
                {
                    if (precalculatedJunctions.Count - 1 == i)
                    {
                        RailStar.removeIncomingTrain(item.connectedJunction, item.endRail);
                    }
                    break;
                }
                RailStar.removeIncomingTrain(item.connectedJunction, item.endRail);
            }
        }
        else
        {
            // Deferral reverses the order: [far, mid, near] becomes [near, mid, far].
            waitToRemove = true;
            precalculatedJunctionsCache.Clear();
            for (int i = precalculatedJunctions.Count - 1; i >= 0; i--)
            {
                precalculatedJunctionsCache.Add(precalculatedJunctions[i]);
            }
        }
    }

    /// <summary>
    /// Defers the current plan like removeTrainSegments, without checking filled or an existing
    /// deferral.
    /// </summary>
    public void storeSegments()
    {
        if (precalculatedJunctions.Count == 0)
        {
            return;
        }

        waitToRemove = true;
        precalculatedJunctionsCache.Clear();
        for (int i = precalculatedJunctions.Count - 1; i >= 0; i--)
        {
            precalculatedJunctionsCache.Add(precalculatedJunctions[i]);
        }
    }

    /// <summary>
    /// Releases the plan at once wherever the train is, unless a one-shot skip was requested.
    /// </summary>
    public void removeTrainSegmentsNoQuestions()
    {
        if (precalculatedJunctions.Count == 0 || !filled)
        {
            return;
        }
        if (doNotForceRecalc)
        {
            doNotForceRecalc = false;
            return;
        }

        filled = false;


        RailJunction.pathSegment item;
        for (int i = precalculatedJunctions.Count - 1; i >= 0; i--)
        {
            item = precalculatedJunctions[i];

            if (!item.originJunction.getChain(item))
            {
                if (precalculatedJunctions.Count - 1 == i)
                {
                    RailStar.removeIncomingTrain(item.connectedJunction, item.endRail);
                }
                break;
            }
            RailStar.removeIncomingTrain(item.connectedJunction, item.endRail);
        }
    }

    /// <summary>
    /// Ends a deferral: closes gaps in the cache, then releases from the nearest segment outward
    /// within the chain, the chain-end segment only if it comes first.
    /// </summary>
    public void removeTrainSegmentsAfter()
    {
        waitToRemove = false;
        brokenWayCheckFixerLate();
        if (precalculatedJunctionsCache.Count > 0)
        {
            RailJunction.pathSegment item;
            for (int i = 0; i < precalculatedJunctionsCache.Count; i++)
            {
                item = precalculatedJunctionsCache[i];

                if (!item.originJunction.getChain(item))
                {
                    if (i == 0)
                    {
                        RailStar.removeIncomingTrain(item.connectedJunction, item.endRail);
                    }
                    break;
                }
                RailStar.removeIncomingTrain(item.connectedJunction, item.endRail);
            }
        }
    }

    /// <summary>
    /// On a plan change ahead: with a deferral and a junction next, the deferral is released;
    /// otherwise the current plan is deferred and startSegment becomes the new segment.
    /// </summary>
    public void replaceAfter(RailJunction.pathSegment segRepl2)
    {
        if (dirRail.isJunction && waitToRemove)
        {
            removeTrainSegmentsAfter();
        }
        else
        {
            if (precalculatedJunctions.Count > 0)
            {
                if (waitToRemove)
                {
                    removeTrainSegmentsAfter();
                }
                storeSegments();
                startSegment = segRepl2;
            }
        }
    }

    /// <summary>
    /// Registers this train at the new segment's origin when its wayToGo is not the connected
    /// junction's own rail.
    /// </summary>
    public void replaceAfterOther(RailJunction.pathSegment segRepl2)
    {
        if(segRepl2.connectedJunction.thisRail != segRepl2.wayToGo)
        {
            RailStar.addIncomingTrain(segRepl2.originJunction, segRepl2.wayToGo);
        }

    }

    /// <summary>
    /// True when dirRail and previousRail are both on the same side of the current junction rail,
    /// FirstEnd side or SecondEnd side including switch branches, so the route leaves the way it
    /// came. It needs onThisRail.junction to be set.
    /// </summary>
    bool specialTurnBackCheck()
    {
        return (dirRail == onThisRail.FirstEnd || dirRail == onThisRail.junction.FE_vyhybka1 || dirRail == onThisRail.junction.FE_vyhybka2) && (previousRail == onThisRail.FirstEnd || previousRail == onThisRail.junction.FE_vyhybka1 || previousRail == onThisRail.junction.FE_vyhybka2) ||
            (dirRail == onThisRail.SecondEnd || dirRail == onThisRail.junction.SE_vyhybka1 || dirRail == onThisRail.junction.SE_vyhybka2) && (previousRail == onThisRail.SecondEnd || previousRail == onThisRail.junction.SE_vyhybka1 || previousRail == onThisRail.junction.SE_vyhybka2);
    }

    /// <summary>
    /// Compares the side of startSegment's target junction the train arrives on, endRail, with the
    /// side that precalculatedJunctions[1].wayToGo uses; different sides give true. Both start as
    /// side 2 (SecondEnd) and switch to 1 when they match the FirstEnd side.
    /// </summary>
    bool specialTurnBackCheckRoute()
    {
        if (precalculatedJunctions.Count == 1)
        {
            return false;
        }
        railScript_Tycoon compareRail1 = precalculatedJunctions[1].wayToGo;
        int oldE = 2;

        int newE = 2;

        if (startSegment.endRail == startSegment.connectedJunction.thisRail.FirstEnd || startSegment.endRail == startSegment.connectedJunction.FE_vyhybka1 || startSegment.endRail == startSegment.connectedJunction.FE_vyhybka2)
        {
            oldE = 1;
        }

        if (compareRail1 == startSegment.connectedJunction.thisRail.FirstEnd || compareRail1 == startSegment.connectedJunction.FE_vyhybka1 || compareRail1 == startSegment.connectedJunction.FE_vyhybka2)
        {
            newE = 1;
        }

        return !(newE == oldE);
    }
    #region rotating trains
    /// <summary>
    /// Dispatches on typ to the movement function, which places the locomotive's parent from the
    /// current progress and end points; typ values without a case leave the parent unchanged.
    /// </summary>
    public void updateLocomotive()
    {
        switch (typ)
        {
            case type.straight:
                moveTrainForward(parent, CorrectPosition, TargetPosition, (float)evaluationTime);
                break;
            case type.CurveLeft:
                moveTrainLeft(parent, OriginalRotation, (float)evaluationTime, CorrectPosition);
                break;
            case type.CurveRight:
                moveTrainRight(parent, OriginalRotation, (float)evaluationTime, CorrectPosition);
                break;
            case type.SikankaRight:
                moveTrainRightSikanka(parent, OriginalRotation, (float)evaluationTime, CorrectPosition);
                break;
            case type.SikankaLeft:
                moveTrainLeftSikanka(parent, OriginalRotation, (float)evaluationTime, CorrectPosition);
                break;
            case type.CurveSmall:
                moveTrainSmall(parent, OriginalRotation.y, OriginalRotation.x, (float)evaluationTime, CorrectPosition);
                break;
            case type.CurveExtraSmall:
                moveTrainExtraSmall(parent, OriginalRotation.y, OriginalRotation.x, (float)evaluationTime, CorrectPosition);
                break;
            case type.vyhybadlo:
                moveVyhybadlo(parent, OriginalRotation.y, (float)evaluationTime, CorrectPosition, onThisRail.transform.root.eulerAngles.y);
                break;
            case type.nastupiste3:
                moveNastupiste3(parent, OriginalRotation.y, (float)evaluationTime, CorrectPosition, onThisRail.transform.root.eulerAngles.y);
                break;
            case type.nastupiste4:
                moveNastupiste4(parent, OriginalRotation.y, (float)evaluationTime, CorrectPosition, onThisRail.transform.root.eulerAngles.y);
                break;
            case type.ramp:
                moveRamp(parent, (float)evaluationTime, CorrectPosition, Differential);
                break;
            case type.straightInAir:
                moveUp(parent, CorrectPosition, TargetPosition, (float)evaluationTime);
                break;
        }
    }

    /// <summary>
    /// Sets the progress-per-speed multiplier for onThisRail: the diagonal table, a fixed value per
    /// station lane, the tunnel's own value, a ramp value, or a value for straights that depends on
    /// correctCrossroad. Station lanes outside 0 to 3 keep the previous value.
    /// </summary>
    void updateMultiplier()
    {
        if (onThisRail.isDiagonal)
        {
            typeMultiplier = getRailTypeMutliply(onThisRail);
        }
        else
        {
            if (onThisRail.stationRail)
            {
                switch (stationRailNumber)
                {
                    case 0:
                        typeMultiplier = 1f / 3f;
                        break;
                    case 1:
                        typeMultiplier = 0.32416f;
                        break;
                    case 2:
                        typeMultiplier = 0.312759f;
                        break;
                    case 3:
                        typeMultiplier = 0.3225f;
                        break;
                }
            }
            else
            {
                if(onThisRail.type == railScript_Tycoon.animationType.tunnel)
                {
                    typeMultiplier = onThisRail.tunnelMultiplier;
                }
                else
                {
                    if (onThisRail.type == railScript_Tycoon.animationType.ramp)
                    {
                        typeMultiplier = 0.654f;
                    }
                    else
                    {
                        typeMultiplier = onThisRail.correctCrossroad ? 0.906f : 1;
                    }
                }
            }
         }
    }

    /// <summary>
    /// Straight motion: linear interpolation between the end points, with the heading snapped to 45
    /// degrees, so 47 becomes 45.
    /// </summary>
    public static void moveTrainForward(Transform target, Vector3 startPosition, Vector3 targetPosition, float evaluationTime)
    {
        target.position = Vector3.Lerp(startPosition, targetPosition, evaluationTime);
        target.localEulerAngles = new Vector3(0, 45 * Mathf.Round(target.localEulerAngles.y / 45), 0);
    }

    /// <summary>
    /// Left quarter turn of radius 1 in the start frame: it ends at local (-1, 0, 1) with the
    /// heading turned by -90. The rotation is reset first so TransformDirection uses the starting
    /// heading.
    /// </summary>
    public static void moveTrainLeft(Transform target, Vector3 originalRotation, float evaluationTime, Vector3 startPosition)
    {
        Vector3 position = Vector3.zero;
        position.x = -1 + Mathf.Cos(Mathf.PI / 2f * evaluationTime); // circle line
        position.z = Mathf.Sin(Mathf.PI / 2f * evaluationTime);

        target.localEulerAngles = originalRotation;

        target.position = startPosition + target.TransformDirection(position);
        target.localEulerAngles = new Vector3(0, originalRotation.y - 90 * evaluationTime, 0);
    }

    /// <summary>
    /// Mirror of moveTrainLeft: it ends at local (1, 0, 1) with the heading turned by +90.
    /// </summary>
    public static void moveTrainRight(Transform target, Vector3 originalRotation, float evaluationTime, Vector3 startPosition)
    {
        Vector3 position = Vector3.zero;
        position.x = 1 - Mathf.Cos(Mathf.PI / 2f * evaluationTime); // circle line
        position.z = Mathf.Sin(Mathf.PI / 2f * evaluationTime);

        target.localEulerAngles = originalRotation;

        target.position = startPosition + target.TransformDirection(position);
        target.localEulerAngles = new Vector3(0, originalRotation.y + 90 * evaluationTime, 0);
    }

    /// <summary>
    /// S-bend of two arcs of radius 0.5: it turns by +90 over the first half and back over the
    /// second. At t = 0.5 the offset is (0.5, 0, 0.5); at t = 1 it is (1, 0, 1) with the original
    /// heading.
    /// </summary>
    public static void moveTrainRightSikanka(Transform target, Vector3 originalRotation, float evaluationTime, Vector3 startPosition)
    {
        Vector3 position = Vector3.zero;
        position.x = (1f / 2f) - (1f / 2f) * Mathf.Cos(Mathf.PI * 2f / 2f * evaluationTime); // circle line
        target.localEulerAngles = originalRotation;
        if (evaluationTime < (1f / 2f))
        {
            position.z = (1f / 2f) * Mathf.Sin(Mathf.PI * 2f / 2f * evaluationTime);

            target.position = startPosition + target.TransformDirection(position);
            target.localEulerAngles = new Vector3(0, originalRotation.y + 180 * evaluationTime, 0);
        }
        else
        {
            position.z = 1f - (1f / 2f) * Mathf.Sin(Mathf.PI * 2f / 2f * evaluationTime);

            target.position = startPosition + target.TransformDirection(position);
            target.localEulerAngles = new Vector3(0, originalRotation.y + 90 - 180 * (evaluationTime - (1f / 2f)), 0);
        }
    }

    /// <summary>
    /// Mirror of moveTrainRightSikanka; it ends at (-1, 0, 1) with the original heading.
    /// </summary>
    public static void moveTrainLeftSikanka(Transform target, Vector3 originalRotation, float evaluationTime, Vector3 startPosition)
    {
        Vector3 position = Vector3.zero;
        position.x = -(1f / 2f) + (1f / 2f) * Mathf.Cos(Mathf.PI * 2f / 2f * evaluationTime); // circle line
        target.localEulerAngles = originalRotation;
        if (evaluationTime < (1f / 2f))
        {
            position.z = (1f / 2f) * Mathf.Sin(Mathf.PI * 2f / 2f * evaluationTime);

            target.position = startPosition + target.TransformDirection(position);
            target.localEulerAngles = new Vector3(0, originalRotation.y - 180 * evaluationTime, 0);
        }
        else
        {
            position.z = 1f - (1f / 2f) * Mathf.Sin(Mathf.PI * 2f / 2f * evaluationTime);

            target.position = startPosition + target.TransformDirection(position);
            target.localEulerAngles = new Vector3(0, originalRotation.y - 90 + 180 * (evaluationTime - (1f / 2f)), 0);
        }
    }

    /// <summary>
    /// Small curve: the start heading and the target heading select a precomputed curve in
    /// CurveManager. Subtracting the sample mirrors it, sampling at 1 - t runs it backwards, and
    /// +180 turns the sampled heading around; the final heading is set in world space.
    /// </summary>
    public static void moveTrainSmall(Transform target, float originalRotation, float targetRotation, float evaluationTime, Vector3 startPosition)
    {
        float updatedRotation = 0;
        switch ((int)originalRotation)
        {
            case 0:
                if (targetRotation == 45)
                {
                    target.transform.position = startPosition - CurveManager.instance.SmallCurve_180_135.getPointInterpolated(evaluationTime, out updatedRotation);
                    updatedRotation += 180;
                }
                else
                {
                    target.transform.position = startPosition + CurveManager.instance.SmallCurve_0_45.getPointInterpolated(evaluationTime, out updatedRotation);
                }
                break;
            case 90:
                if (targetRotation == 45)
                {
                    target.transform.position = startPosition - CurveManager.instance.SmallCurve_90_45.getPointInterpolated(evaluationTime, out updatedRotation);
                }
                else
                {
                    target.transform.position = startPosition - CurveManager.instance.SmallCurve_90_135.getPointInterpolated(evaluationTime, out updatedRotation);
                }
                updatedRotation += 180;
                break;
            case 180:
                if (targetRotation == 135)
                {
                    target.transform.position = startPosition - CurveManager.instance.SmallCurve_0_45.getPointInterpolated(evaluationTime, out updatedRotation);
                    updatedRotation += 180;
                }
                else
                {
                    target.transform.position = startPosition + CurveManager.instance.SmallCurve_180_135.getPointInterpolated(evaluationTime, out updatedRotation);
                }
                break;
            case 270:
                if (targetRotation == 315)
                {
                    target.transform.position = startPosition + CurveManager.instance.SmallCurve_90_135.getPointInterpolated(evaluationTime, out updatedRotation);
                }
                else
                {
                    target.transform.position = startPosition + CurveManager.instance.SmallCurve_90_45.getPointInterpolated(evaluationTime, out updatedRotation);
                }
                break;
            case 45:
                if (targetRotation == 0)
                {
                    target.transform.position = startPosition - CurveManager.instance.SmallCurve_135_90.getPointInterpolated(1 - evaluationTime, out updatedRotation);
                }
                else
                {
                    target.transform.position = startPosition - CurveManager.instance.SmallCurve_135_180.getPointInterpolated(1 - evaluationTime, out updatedRotation);
                }
                break;
            case 135:
                if (targetRotation == 90)
                {
                    target.transform.position = startPosition - CurveManager.instance.SmallCurve_45_90.getPointInterpolated(1 - evaluationTime, out updatedRotation);
                }
                else
                {
                    target.transform.position = startPosition - CurveManager.instance.SmallCurve_45_0.getPointInterpolated(1 - evaluationTime, out updatedRotation);
                }
                break;
            case 225:
                if (targetRotation == 180)
                {
                    target.transform.position = startPosition + CurveManager.instance.SmallCurve_135_90.getPointInterpolated(1 - evaluationTime, out updatedRotation);
                }
                else
                {
                    target.transform.position = startPosition + CurveManager.instance.SmallCurve_135_180.getPointInterpolated(1 - evaluationTime, out updatedRotation);
                }
                updatedRotation += 180;
                break;
            case 315:
                if (targetRotation == 270)
                {
                    target.transform.position = startPosition + CurveManager.instance.SmallCurve_45_90.getPointInterpolated(1 - evaluationTime, out updatedRotation);
                }
                else
                {
                    target.transform.position = startPosition + CurveManager.instance.SmallCurve_45_0.getPointInterpolated(1 - evaluationTime, out updatedRotation);
                }
                updatedRotation += 180;
                break;
        }
        target.eulerAngles = new Vector3(0, updatedRotation, 0);
    }

    /// <summary>
    /// Extra-small curve: same selection scheme as moveTrainSmall, with added unit offsets along x
    /// or z where the curve's start point is shifted.
    /// </summary>
    public static void moveTrainExtraSmall(Transform target, float originalRotation, float targetRotation, float evaluationTime, Vector3 startPosition)
    {
        float updatedRotation = 0;
        switch ((int)originalRotation)
        {
            case 0:
                if (targetRotation == 45)
                {
                    target.transform.position = startPosition + CurveManager.instance.ExtraSmallCurve_0_45.getPointInterpolated(1 - evaluationTime, out updatedRotation) + Vector3.forward;
                }
                else
                {
                    target.transform.position = startPosition - CurveManager.instance.ExtraSmallCurve_0_315.getPointInterpolated(1 - evaluationTime, out updatedRotation);
                }
                break;
            case 90:
                if (targetRotation == 45)
                {
                    target.transform.position = startPosition + CurveManager.instance.ExtraSmallCurve_90_135.getPointInterpolated(1 - evaluationTime, out updatedRotation) + Vector3.right;
                }
                else
                {
                    target.transform.position = startPosition + CurveManager.instance.ExtraSmallCurve_90_45.getPointInterpolated(1 - evaluationTime, out updatedRotation) + Vector3.right;
                    updatedRotation += 180;
                }
                break;
            case 180:
                if (targetRotation == 135)
                {
                    target.transform.position = startPosition + CurveManager.instance.ExtraSmallCurve_180_135.getPointInterpolated(1 - evaluationTime, out updatedRotation);
                    updatedRotation += 180;
                }
                else
                {
                    target.transform.position = startPosition + CurveManager.instance.ExtraSmallCurve_180_225.getPointInterpolated(1 - evaluationTime, out updatedRotation);
                }
                break;
            case 270:
                if (targetRotation == 315)
                {
                    target.transform.position = startPosition + CurveManager.instance.ExtraSmallCurve_270_315.getPointInterpolated(1 - evaluationTime, out updatedRotation);
                    updatedRotation += 180;
                }
                else
                {
                    target.transform.position = startPosition + CurveManager.instance.ExtraSmallCurve_270_225.getPointInterpolated(1 - evaluationTime, out updatedRotation);
                }
                break;
            case 45:
                if (targetRotation == 90)
                {
                    target.transform.position = startPosition - CurveManager.instance.ExtraSmallCurve_45_0.getPointInterpolated(evaluationTime, out updatedRotation);
                    updatedRotation += 180;
                }
                else
                {
                    target.transform.position = startPosition - CurveManager.instance.ExtraSmallCurve_45_90.getPointInterpolated(evaluationTime, out updatedRotation);
                }
                break;
            case 135:
                if (targetRotation == 90)
                {
                    target.transform.position = startPosition - CurveManager.instance.ExtraSmallCurve_135_90.getPointInterpolated(evaluationTime, out updatedRotation);
                }
                else
                {
                    target.transform.position = startPosition - CurveManager.instance.ExtraSmallCurve_135_180.getPointInterpolated(evaluationTime, out updatedRotation) - Vector3.forward;
                    updatedRotation += 180;
                }
                break;
            case 225:
                if (targetRotation == 270)
                {
                    target.transform.position = startPosition + CurveManager.instance.ExtraSmallCurve_225_180.getPointInterpolated(evaluationTime, out updatedRotation);
                }
                else
                {
                    target.transform.position = startPosition + CurveManager.instance.ExtraSmallCurve_225_270.getPointInterpolated(evaluationTime, out updatedRotation);
                    updatedRotation += 180;
                }
                break;
            case 315:
                if (targetRotation == 270)
                {
                    target.transform.position = startPosition + CurveManager.instance.ExtraSmallCurve_315_270.getPointInterpolated(evaluationTime, out updatedRotation);
                    updatedRotation += 180;
                }
                else
                {
                    target.transform.position = startPosition + CurveManager.instance.ExtraSmallCurve_315_0.getPointInterpolated(evaluationTime, out updatedRotation) + Vector3.forward;
                }
                break;
        }
        target.eulerAngles = new Vector3(0, updatedRotation, 0);
    }

    /// <summary>
    /// Station lane shape for vyhybadlo. If the heading equals the station's heading, a curve is
    /// sampled backwards with a 2-unit offset; otherwise the opposite curve is sampled forwards
    /// with a 1-unit offset. Negative headings are first moved into [0, 360).
    /// </summary>
    public static void moveVyhybadlo(Transform target, float originalRotation, float evaluationTime, Vector3 startPosition, float stationRotation)
    {
        if (originalRotation < 0)
        {
            originalRotation += 360;
        }
        float updatedRotation = 0;
        if (stationRotation == originalRotation)
        {
            switch ((int)originalRotation)
            {
                case 0:
                    target.transform.position = startPosition + CurveManager.instance.vyhybka0.getPointInterpolated(1 - evaluationTime, out updatedRotation) + new Vector3(0, 0, 2);
                    updatedRotation += 180;
                    break;
                case 90:
                    target.transform.position = startPosition + CurveManager.instance.vyhybka90.getPointInterpolated(1 - evaluationTime, out updatedRotation) + new Vector3(2, 0, 0);
                    updatedRotation += 180;
                    break;
                case 180:
                    target.transform.position = startPosition + CurveManager.instance.vyhybka180.getPointInterpolated(1 - evaluationTime, out updatedRotation) - new Vector3(0, 0, 2);
                    updatedRotation += 180;
                    break;
                case 270:
                    target.transform.position = startPosition + CurveManager.instance.vyhybka270.getPointInterpolated(1 - evaluationTime, out updatedRotation) - new Vector3(2, 0, 0);
                    updatedRotation += 180;
                    break;
            }
        }
        else
        {
            switch ((int)originalRotation)
            {
                case 0:
                    target.transform.position = startPosition + CurveManager.instance.vyhybka180.getPointInterpolated(evaluationTime, out updatedRotation) + new Vector3(0, 0, 1);
                    break;
                case 90:
                    target.transform.position = startPosition + CurveManager.instance.vyhybka270.getPointInterpolated(evaluationTime, out updatedRotation) + new Vector3(1, 0, 0);
                    break;
                case 180:
                    target.transform.position = startPosition + CurveManager.instance.vyhybka0.getPointInterpolated(evaluationTime, out updatedRotation) - new Vector3(0, 0, 1);
                    break;
                case 270:
                    target.transform.position = startPosition + CurveManager.instance.vyhybka90.getPointInterpolated(evaluationTime, out updatedRotation) - new Vector3(1, 0, 0);
                    break;
            }
        }

        target.eulerAngles = new Vector3(0, updatedRotation, 0);
    }

    /// <summary>
    /// Station lane shape for nastupiste3: the mirror pattern of moveVyhybadlo, sampled forwards
    /// with 1-unit offsets when the headings match and backwards with 2-unit offsets when they do
    /// not.
    /// </summary>
    public static void moveNastupiste3(Transform target, float originalRotation, float evaluationTime, Vector3 startPosition, float stationRotation)
    {
        if(originalRotation < 0)
        {
            originalRotation += 360;
        }
        float updatedRotation = 0;
        if (stationRotation == originalRotation)
        {
            switch(((int)originalRotation))
            {
                case 0:
                    target.transform.position = startPosition + CurveManager.instance.vyhybka2_0.getPointInterpolated(evaluationTime, out updatedRotation) + new Vector3(0, 0, 1);
                    updatedRotation += 180;
                break;
                case 90:
                    target.transform.position = startPosition + CurveManager.instance.vyhybka2_90.getPointInterpolated(evaluationTime, out updatedRotation) + new Vector3(1, 0, 0);
                    updatedRotation += 180;
                    break;
                case 180:
                    target.transform.position = startPosition + CurveManager.instance.vyhybka2_180.getPointInterpolated(evaluationTime, out updatedRotation) - new Vector3(0, 0, 1);
                    updatedRotation += 180;
                    break;
                case 270:
                    target.transform.position = startPosition + CurveManager.instance.vyhybka2_270.getPointInterpolated(evaluationTime, out updatedRotation) - new Vector3(1, 0, 0);
                    updatedRotation += 180;
                    break;
            }
        }
        else
        {
            switch (((int)originalRotation))
            {
                case 0:
                    target.transform.position = startPosition + CurveManager.instance.vyhybka2_180.getPointInterpolated(1 - evaluationTime, out updatedRotation) + new Vector3(0, 0, 2);
                    break;
                case 90:
                    target.transform.position = startPosition + CurveManager.instance.vyhybka2_270.getPointInterpolated(1 - evaluationTime, out updatedRotation) + new Vector3(2, 0, 0);
                    break;
                case 180:
                    target.transform.position = startPosition + CurveManager.instance.vyhybka2_0.getPointInterpolated(1 - evaluationTime, out updatedRotation) - new Vector3(0, 0, 2);
                    break;
                case 270:
                    target.transform.position = startPosition + CurveManager.instance.vyhybka2_90.getPointInterpolated(1 - evaluationTime, out updatedRotation) - new Vector3(2, 0, 0);
                    break;
            }
        }

        target.eulerAngles = new Vector3(0, updatedRotation, 0);
    }

    /// <summary>
    /// Fixed offsets for pieces in the air: bridgeUp is added by moveUp, and bridgeDown is used by
    /// moveRamp for descents.
    /// </summary>
    static Vector3 bridgeUp = new Vector3(0,-0.021f, 0);
    static Vector3 bridgeDown = new Vector3(0, 0.27f, -0.45f);

    /// <summary>
    /// Ramp motion. A start near ground level (y &lt; 0.05) climbs: the curve sample's z becomes
    /// negated height, its x is turned into forward distance along the clamped Differential, and
    /// the sampled angle becomes pitch. Otherwise the ramp is descended by sampling backwards,
    /// applying bridgeDown and subtracting from the start.
    /// </summary>
    public static void moveRamp(Transform target, float evaluationTime, Vector3 startPosition, Vector3 differencial)
    {
        float updatedRotation = 0;
        if (startPosition.y < 0.05)
        {
            cachedVec = CurveManager.instance.BridgeRamp.getPointInterpolated(evaluationTime, out updatedRotation);
            updatedRotation = -(-90 - updatedRotation);
            cachedVec.y = -cachedVec.z;
            cachedVec.z = Mathf.Clamp(differencial.z, -1, 1) * (1 - cachedVec.x);
            cachedVec.x = Mathf.Clamp(differencial.x, -1, 1) * (1 - cachedVec.x);
            target.transform.position = startPosition + cachedVec;
            target.localEulerAngles = new Vector3(updatedRotation, 45 * Mathf.Round(target.localEulerAngles.y / 45), 0);
        }
        else
        {
            cachedVec = CurveManager.instance.BridgeRamp.getPointInterpolated(1 - evaluationTime, out updatedRotation);
            updatedRotation = -90 - updatedRotation;
            cachedVec.y = bridgeDown.y + cachedVec.z;
            cachedVec.z = Mathf.Clamp(differencial.z, -1, 1) * (bridgeDown.z - cachedVec.x);
            cachedVec.x = Mathf.Clamp(differencial.x, -1, 1) * (bridgeDown.z - cachedVec.x);
            target.transform.position = startPosition - cachedVec;
            target.localEulerAngles = new Vector3(updatedRotation, 45 * Mathf.Round(target.localEulerAngles.y / 45), 0);
        }
    }

    /// <summary>
    /// Raised straight: interpolation with a fixed vertical offset, and the heading snapped to 45
    /// degrees.
    /// </summary>
    public static void moveUp(Transform target, Vector3 startPosition, Vector3 targetPosition, float evaluationTime)
    {
        target.position = Vector3.Lerp(startPosition, targetPosition, evaluationTime) + bridgeUp;
        target.localEulerAngles = new Vector3(0, 45 * Mathf.Round(target.localEulerAngles.y / 45), 0);
    }

    /// <summary>
    /// Station lane shape for nastupiste4, the same scheme as moveNastupiste3 on the vyhybka3
    /// curves.
    /// </summary>
    public static void moveNastupiste4(Transform target, float originalRotation, float evaluationTime, Vector3 startPosition, float stationRotation)
    {
        if (originalRotation < 0)
        {
            originalRotation += 360;
        }
        float updatedRotation = 0;
        if (stationRotation == originalRotation)
        {
            switch (((int)originalRotation))
            {
                case 0:
                    target.transform.position = startPosition + CurveManager.instance.vyhybka3_0.getPointInterpolated(evaluationTime, out updatedRotation) + new Vector3(0, 0, 1);
                    updatedRotation += 180;
                    break;
                case 90:
                    target.transform.position = startPosition + CurveManager.instance.vyhybka3_90.getPointInterpolated(evaluationTime, out updatedRotation) + new Vector3(1, 0, 0);
                    updatedRotation += 180;
                    break;
                case 180:
                    target.transform.position = startPosition + CurveManager.instance.vyhybka3_180.getPointInterpolated(evaluationTime, out updatedRotation) - new Vector3(0, 0, 1);
                    updatedRotation += 180;
                    break;
                case 270:
                    target.transform.position = startPosition + CurveManager.instance.vyhybka3_270.getPointInterpolated(evaluationTime, out updatedRotation) - new Vector3(1, 0, 0);
                    updatedRotation += 180;
                    break;
            }
        }
        else
        {
            switch (((int)originalRotation))
            {
                case 0:
                    target.transform.position = startPosition + CurveManager.instance.vyhybka3_180.getPointInterpolated(1 - evaluationTime, out updatedRotation) + new Vector3(0, 0, 2);
                    break;
                case 90:
                    target.transform.position = startPosition + CurveManager.instance.vyhybka3_270.getPointInterpolated(1 - evaluationTime, out updatedRotation) + new Vector3(2, 0, 0);
                    break;
                case 180:
                    target.transform.position = startPosition + CurveManager.instance.vyhybka3_0.getPointInterpolated(1 - evaluationTime, out updatedRotation) - new Vector3(0, 0, 2);
                    break;
                case 270:
                    target.transform.position = startPosition + CurveManager.instance.vyhybka3_90.getPointInterpolated(1 - evaluationTime, out updatedRotation) - new Vector3(2, 0, 0);
                    break;
            }
        }

        target.eulerAngles = new Vector3(0, updatedRotation, 0);
    }
    #endregion
    #region updates
    /// <summary>
    /// Adjusts speed to the train ahead. It brakes early when fast and the junction after the next
    /// rail is blocked; otherwise it brakes down to the leader's speed or accelerates up to it, and
    /// it brakes extra when the locomotive nearly touches the leader's last wagon.
    /// </summary>
    private void followTrain()
    {
        if (trainSpeed > 0.35f &&
            (dirRail.FirstEnd == onThisRail ? dirRail.SecondEnd && dirRail.SecondEnd.isJunction : dirRail.FirstEnd && dirRail.FirstEnd.isJunction) && getTrainSegments())
        {
            trainSpeed -= Time.deltaTime * Mathf.Max(BreakMultiply * (float)trainSpeed, 0.01f);
        }
        else
        {
            if (trainSpeed > trainInfront.trainSpeed)
            {
                // A leader below half our speed gets full braking, otherwise slowerBreaking
                // applies; speed is not lowered past the leader's. At speed 1 behind a leader at
                // 0.4 the rate is 0.35 per second.
                double speedTemp = trainInfront.trainSpeed / trainSpeed;
                double temp = trainSpeed - Time.deltaTime * Mathf.Max(BreakMultiply * (float)trainSpeed, 0.01f) * (speedTemp < 0.5 ? 1 : slowerBreaking);
                trainSpeed = temp > trainInfront.trainSpeed ? temp : trainInfront.trainSpeed;
                if (trainSpeed < 0)
                {
                    trainSpeed = 0;
                }
                else if (speedTemp <= 0.75f)
                {
                    if (siren.clip != brzdeni || Time.time > NextBreakSoundTime)
                    {
                        NextBreakSoundTime = Time.time + brzdeni.length;
                        siren.clip = brzdeni;
                        siren.Play();
                    }
                    normal.clip = null;
                    followingBreaking = true;
                }
                thisAnimator.speed = (float)trainSpeed;
            }
            else if (trainSpeed < (baseSpeed) && trainInfront.trainSpeed > 0)
            {
                // Catching up after following-braking restores the running loop, or the start clip
                // if the train stopped.
                if (followingBreaking)
                {
                    followingBreaking = false;
                    siren.clip = null;
                    if (trainSpeed > 0)
                    {
                        normal.clip = move;
                        normal.loop = true;
                        normal.Play();
                    }
                    else
                    {
                        callTrain();
                    }
                }
                double temp = trainSpeed + Time.deltaTime * SpeedUpMultiply;
                // Acceleration never takes the train past the leader's speed.
                trainSpeed = temp < trainInfront.trainSpeed ? temp : trainInfront.trainSpeed;
                thisAnimator.speed = (float)trainSpeed;
            }
        }

        if (trainSpeed > 0)
        {
            // Within 0.3 in both x and z of the leader's last wagon, the train brakes harder.
            Vector3 frontPosition = trainInfront.vagons[trainInfront.vagons.Count - 1].transform.position;

            if (Mathf.Abs(transform.position.x - frontPosition.x) < 0.3f)
            {
                if (Mathf.Abs(transform.position.z - frontPosition.z) < 0.3f)
                {
                    trainSpeed -= Time.deltaTime * Mathf.Max(BreakMultiply * (float)trainSpeed, 0.01f);
                    if (trainSpeed < 0)
                    {
                        trainSpeed = 0;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Linear acceleration toward baseSpeed, mirrored in the animator speed.
    /// </summary>
    private void speedUp()
    {
        if (trainSpeed < baseSpeed)
        {
            trainSpeed += Time.deltaTime * SpeedUpMultiply;
            thisAnimator.speed = (float)trainSpeed;
        }
    }

    /// <summary>
    /// Keeps speedingUp set until the train is on a station rail within 0.25 of its stop point or
    /// has reached speed 0.25; at the target station it then clears speedingUp so Update stops
    /// accelerating it.
    /// </summary>
    public IEnumerator speedUpBeforeStation()
    {
        speedingUp = true;
        while ((!onThisRail.stationRail || evaluationTime < targetStopTime - 0.25f) && trainSpeed < 0.25f)
        {
            yield return null;
        }
        if (targetStation == onThisRail.StopStation)
        {
            speedingUp = false;
        }
    }

    /// <summary>
    /// Creeps in with the start sound, then once on the station rail near the stop point, or at
    /// speed 0.2, brakes into the target station.
    /// </summary>
    public IEnumerator speedUpBeforeStationSpec()
    {
        StartTrainToPark();
        while ((!onThisRail.stationRail || evaluationTime < targetStopTime - 0.25f) && trainSpeed < 0.2f)
        {
            yield return null;
        }
        if (targetStation == onThisRail.StopStation)
        {
            speedingUp = false;
            StartCoroutine(breaksOnStation());
        }
    }

    /// <summary>
    /// Station stop in phases: brake while faster than 0.25, creep until within range of the stop
    /// point, wait out save loading, release the rails behind, close in on targetStopTime, stop,
    /// then unload and wait five seconds or go straight on.
    /// </summary>
    public IEnumerator breaksOnStation()
    {
        if (trainSpeed > 0.1f)
        {
            breaking = true;
            if (siren.clip != brzdeni || Time.time > NextBreakSoundTime)
            {
                siren.clip = brzdeni;
                NextBreakSoundTime = Time.time + brzdeni.length;
                siren.Play();
            }
            normal.clip = null;
        }

        // Speed-proportional braking times slowBreak; clearing breaking from outside ends this
        // phase early.
        while (trainSpeed > 0.25f && breaking)
        {
            trainSpeed -= Time.deltaTime * Mathf.Max(BreakMultiply * (float)trainSpeed, 0.01f) * slowBreak;
            thisAnimator.speed = (float)trainSpeed;
            yield return null;
        }

        // Creeps until progress reaches targetStopTime - 0.25 and is not beyond 0.98; with a stop
        // point of 0.6 that means until 0.35.
        while (evaluationTime < targetStopTime - 0.25f || evaluationTime > 0.98f)
        {
            if (trainSpeed < 0.2f)
            {
                trainSpeed += Time.deltaTime * trainSpeedAcceleration;
            }

            yield return null;
        }
        while (SaveGame.loading)
        {
            yield return null;
        }

        // The rails behind are released, or the train waiting on them stops following this one.
        if (previousRail && previousRail.hasTrain == this)
        {
            previousRail.hasTrain = null;
        }
        if (prepreviousRail)
        {
            if (prepreviousRail.hasTrain == this)
            {
                prepreviousRail.hasTrain = null;
            }
            else if (prepreviousRail.hasTrain)
            {
                prepreviousRail.hasTrain.trainInfront = null;
            }
        }

        // Speed equals the remaining distance, so the train slows as it closes in: at 0.55 with a
        // stop at 0.6 the speed is 0.05. The loop ends below 0.005 or when the train passes the
        // point.
        while (trainSpeed > 5e-3f && breaking)
        {
            trainSpeed = targetStopTime - evaluationTime;
            thisAnimator.speed = (float)trainSpeed;

            yield return null;
        }

        trainSpeed = 0;
        if (prepreviousRail)
        {
            if (prepreviousRail.hasTrain == this)
            {
                prepreviousRail.hasTrain = null;
            }
            else if (prepreviousRail.hasTrain)
            {
                prepreviousRail.hasTrain.trainInfront = null;
            }
        }

        if (previousRail)
        {
            if (previousRail.hasTrain == this)
            {
                previousRail.hasTrain = null;
            }
            else if (previousRail.hasTrain)
            {
                previousRail.hasTrain.trainInfront = null;
            }
        }
       
        // Not the target station: depart at once unless a restart is already pending.
        if (targetStation != onThisRail.StopStation)
        {
            if (!waitForRestartTrigger)
            {
                StartTrain();
            }
            breaking = false;
        }
        else
        {
            // Target station: unload, then wait five scaled seconds and start if still at rest,
            // unless this was to be the last stop.
            unloadTrain();
            breaking = false;
            thisAnimator.speed = (float)trainSpeed;
            trainInfront = null;
            if (!stopInNextStation)
            {
                waitsForLoadTime = Time.time + 5;
                yield return new WaitForSeconds(5);
                if (trainSpeed == 0)
                {
                    StartTrain();
                }
            }
            else
            {
                // The last stop takes the train out of service and turns the smoke off.
                running = false;
                stopInNextStation = false;
                emiter.enabled = false;
            }
        }
    }

    /// <summary>
    /// Resumes the rest of a loading pause on a new train and then starts if still at rest.
    /// </summary>
    public IEnumerator waitsToUnload(float timeW)
    {
        trainInfront = null;
        yield return new WaitForSeconds(timeW);
        if (trainSpeed == 0)
        {
            StartTrain();
        }
    }

    /// <summary>
    /// Brakes in proportion to speed, times slowBreak, until stopped or until breaking is cleared.
    /// Clamping at a positive targetBreakSpeed keeps the loop running, so a soft slowdown holds
    /// until Update clears breaking at the next rail end.
    /// </summary>
    private IEnumerator breaksOn()
    {
        breaking = true;
        while (trainSpeed > 0 && breaking)
        {
            // At speed 1, BreakMultiply 0.35 and slowBreak 0.6, speed first drops by 0.21 per
            // second.
            trainSpeed -= Time.deltaTime * Mathf.Max(BreakMultiply * (float)trainSpeed, 0.01f) * slowBreak;
            if (trainSpeed < targetBreakSpeed)
            {
                normal.clip = null;
                trainSpeed = targetBreakSpeed;
            }
            thisAnimator.speed = (float)trainSpeed;
            yield return null;
        }
        breaking = false;
        thisAnimator.speed = (float)trainSpeed;

        // A full stop checks whether a station ahead has a lane booked for this train, so it can
        // creep on.
        if (trainSpeed == 0)
        {
            checkToIncreaseTheSpeed();
        }

    }

    /// <summary>
    /// Crash effects: explosion at a random heading, smoke off, and the stuck warning unless it is
    /// already shown.
    /// </summary>
    public void waitForCrash()
    {
        expl = Instantiate(GameManager.instance.explosion, transform.position, Quaternion.Euler(0, Random.Range(0, 360), 0));

        emiter.enabled = false;

        if (!imobileActive)
        {
            WarningMaker.instance.displayStuckedTrain(this);
        }
    }
    #endregion
    /// <summary>
    /// Progress-per-speed multiplier for curved and diagonal rails. Curve and S-bend use 2/π, the
    /// inverse of the π/2 path length traced by their movement functions, so world speed matches a
    /// straight; unknown types log a message and use 0.5.
    /// </summary>
    public static float getRailTypeMutliply(railScript_Tycoon rail)
    {
        switch (rail.type)
        {
            case railScript_Tycoon.animationType.Curve:
                return 2 / (Mathf.PI * 1);
            case railScript_Tycoon.animationType.SmallCurve:
                return 0.65319514f;
            case railScript_Tycoon.animationType.Diagonal:
                return 1 / Mathf.Sqrt(2f);
            case railScript_Tycoon.animationType.Sikanka:
                return 2f / Mathf.PI;
            case railScript_Tycoon.animationType.ramp:
                return 0.65407f;
            default:
                print("Non implemented rail");
                return 0.5f;
        }
    }

    /// <summary>
    /// Small right curve made of two arcs joined at a fixed progress threshold, each with its own
    /// centre and turn rate.
    /// </summary>
    public static void moveTrainSmallRightOld(Transform target, Vector3 originalRotation, float evaluationTime, Vector3 startPosition)
    {
        target.localEulerAngles = originalRotation;
        if (evaluationTime < 0.6316069f)
        {
            float angle = Mathf.PI * evaluationTime / 1.5616438f;

            Vector3 position = Vector3.zero;
            position.x = (3f / 4f) - (3f / 4f) * Mathf.Cos(angle); // circle line
            position.z = (3f / 4f) * Mathf.Sin(angle);

            target.position = startPosition + target.TransformDirection(position);
            target.localEulerAngles = new Vector3(0, originalRotation.y + 115.26316f * evaluationTime, 0);
        }
        else
        {
            float angle = Mathf.PI * ((evaluationTime - 0.6316069f) / 2.3851936f + 1.5956645f);
            Vector3 position = Vector3.zero;
            position.x = 0.1915f + 1.1451f * Mathf.Cos(angle); // circle line
            position.z = 1.812f + 1.1451f * Mathf.Sin(angle);

            target.position = startPosition + target.TransformDirection(position);
            target.localEulerAngles = new Vector3(0, originalRotation.y + 72.801f - 75.46557f * (evaluationTime - 0.6316069f), 0);
        }
    }

    /// <summary>
    /// Mirror of moveTrainSmallRightOld for a left turn.
    /// </summary>
    public static void moveTrainSmallLeftOld(Transform target, Vector3 originalRotation, float evaluationTime, Vector3 startPosition)
    {
        target.localEulerAngles = originalRotation;
        if (evaluationTime < 0.6316069f)
        {
            float angle = Mathf.PI * evaluationTime / 1.5616438f;

            Vector3 position = Vector3.zero;
            position.x = -(3f / 4f) + (3f / 4f) * Mathf.Cos(angle); // circle line
            position.z = (3f / 4f) * Mathf.Sin(angle);

            target.position = startPosition + target.TransformDirection(position);
            target.localEulerAngles = new Vector3(0, originalRotation.y - 115.26316f * evaluationTime, 0);
        }
        else
        {
            float angle = Mathf.PI * ((evaluationTime - 0.6316069f) / 2.3851936f + 1.5956645f);
            Vector3 position = Vector3.zero;
            position.x = -0.1915f - 1.1451f * Mathf.Cos(angle); // circle line
            position.z = 1.812f + 1.1451f * Mathf.Sin(angle);

            target.position = startPosition + target.TransformDirection(position);
            target.localEulerAngles = new Vector3(0, originalRotation.y - 72.801f + 75.46557f * (evaluationTime - 0.6316069f), 0);

        }
    }

    /// <summary>
    /// Reverse-direction small curve made of two arcs, starting from a heading offset by +45
    /// degrees.
    /// </summary>
    public static void moveTrainSmallRightInverseOld(Transform target, Vector3 originalRotation, float evaluationTime, Vector3 startPosition)
    {
        target.localEulerAngles = new Vector3(0, originalRotation.y + 45f, 0);
        if (evaluationTime < 0.3683915f)
        {
            float angle = Mathf.PI * ((evaluationTime / 2.3851936f) + 1f / 4f);
            Vector3 position = Vector3.zero;
            position.x = -0.8085f + 1.1451f * Mathf.Cos(angle); // circle line
            position.z = -0.8085f + 1.1451f * Mathf.Sin(angle);

            target.position = startPosition + target.TransformDirection(position);
            target.localEulerAngles = new Vector3(0, originalRotation.y - 75.46557f * evaluationTime, 0);
        }
        else
        {
            float angle = Mathf.PI * (1f - evaluationTime) / 1.5616438f;
            Vector3 position = Vector3.zero;
            position.x = -(1f / 4f) - (3f / 4f) * Mathf.Cos(angle); // circle line
            position.z = 1f - (3f / 4f) * Mathf.Sin(angle);

            target.position = startPosition + target.TransformDirection(position);
            target.localEulerAngles = new Vector3(0, originalRotation.y - 27.801f + 115.26316f * (evaluationTime - 0.3683915f), 0);
        }
    }

    /// <summary>
    /// Mirror of moveTrainSmallRightInverseOld, starting from a heading offset by -45 degrees.
    /// </summary>
    public static void moveTrainSmallLeftInverseOld(Transform target, Vector3 originalRotation, float evaluationTime, Vector3 startPosition)
    {
        target.localEulerAngles = new Vector3(0, originalRotation.y - 45f, 0);
        if (evaluationTime < 0.3683915f)
        {
            float angle = Mathf.PI * ((evaluationTime / 2.3851936f) + 5f / 4f);
            Vector3 position = Vector3.zero;
            position.x = 0.8085f + 1.1451f * Mathf.Cos(angle); // circle line
            position.z = -0.8085f - 1.1451f * Mathf.Sin(angle);

            target.position = startPosition + target.TransformDirection(position);
            target.localEulerAngles = new Vector3(0, originalRotation.y + 75.46557f * evaluationTime, 0);
        }
        else
        {
            float angle = Mathf.PI * (1f - evaluationTime) / 1.5616438f;
            Vector3 position = Vector3.zero;
            position.x = (1f / 4f) + (3f / 4f) * Mathf.Cos(angle); // circle line
            position.z = 1f - (3f / 4f) * Mathf.Sin(angle);

            target.position = startPosition + target.TransformDirection(position);
            target.localEulerAngles = new Vector3(0, originalRotation.y + 27.801f - 115.26316f * (evaluationTime - 0.3683915f), 0);
        }
    }

    /// <summary>
    /// Toggles loop mode; switching it on also resets travel to the forward direction.
    /// </summary>
    public void setCircle()
    {
        if (circle)
        {
            circle = false;
        }
        else
        {
            inversed = false;
            circle = true;
        }
    }

    /// <summary>
    /// City after routeIndex in the travel direction. A loop wraps to index 0, a backward trip at
    /// index 0 bounces to index 1, and a forward trip at the last index bounces back one, so with
    /// three cities at index 2 it returns index 1. It returns null when no such city exists.
    /// </summary>
    CityScript getNextStation()
    {
        if (circle)
        {
            if (runThisRoute.citiesOnRoute.Count > routeIndex + 1)
            {
                return runThisRoute.citiesOnRoute[routeIndex + 1];
            }
            else
            {
                return runThisRoute.citiesOnRoute[0];
            }
        }
        else
        {
            if (inversed)
            {
                if (routeIndex - 1 >= 0)
                {
                    return runThisRoute.citiesOnRoute[routeIndex - 1];
                }
                else
                {
                    if (runThisRoute.citiesOnRoute.Count >= 2)
                    {
                        return runThisRoute.citiesOnRoute[1];
                    }
                }
            }
            else
            {
                if (runThisRoute.citiesOnRoute.Count > routeIndex + 1)
                {
                    return runThisRoute.citiesOnRoute[routeIndex + 1];
                }
                else
                {
                    if (routeIndex >= 1)
                    {
                        return runThisRoute.citiesOnRoute[routeIndex - 1];
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Enables acceleration and ends braking; a nearly stopped train also plays its start clip.
    /// </summary>
    public void StartTrainToPark()
    {
        speedingUp = true;
        breaking = false;
        if (trainSpeed < 0.05f)
        {
            callTrain();
        }

    }

    /// <summary>
    /// Sets the route endpoints used for planning from routeIndex.
    /// </summary>
    public void assignCities()
    {
        CityCurrent = runThisRoute.citiesOnRoute[routeIndex];
        Citynext = getNextStation();
    }

    /// <summary>
    /// Rebuilds routing after a save is loaded. The previous plan is rebuilt from
    /// lastPassedJunction and deferred, a new plan is made from the nearest junction, and a blocked
    /// start leads to braking and a retry, except for a train already moving onto its target
    /// station rail.
    /// </summary>
    public void initAfterLoad()
    {
        if (!running)
        {
            return;
        }
        // Missing cities fall back to the target station's city; with no target the train is left
        // alone.
        if (CityCurrent == null || Citynext == null)
        {
            if (targetStation != null)
            {
                CityCurrent = targetStation.city;
                Citynext = targetStation.city;
            }
            else
            {
                return;
            }
        }


        // On or approaching a non-station junction, the old plan is marked filled and deferred so
        // removeTrainSegmentsAfter can release it later.
        if (onThisRail.isJunction)
        {
            if (!onThisRail.stationRail)
            {
                RailStar.FindNextJunction(lastPassedJunction, CityCurrent, Citynext, 0, precalculatedJunctions);
                filled = true;
                removeTrainSegments();
            }
            startSegment = RailStar.FindNextJunction(onThisRail.junction, CityCurrent, Citynext, 0, precalculatedJunctions);
        }
        else
        {
            if (dirRail && dirRail.isJunction)
            {
                if (!dirRail.stationRail)
                {
                    RailStar.FindNextJunction(lastPassedJunction, CityCurrent, Citynext, 0, precalculatedJunctions);
                    filled = true;
                    removeTrainSegments();
                }
                startSegment = RailStar.FindNextJunction(dirRail.junction, CityCurrent, Citynext, 0, precalculatedJunctions);
            }
            else
            {
                startSegment = RailStar.FindNextJunction(lastPassedJunction, CityCurrent, Citynext, 0, precalculatedJunctions);
            }
        }

        // The check runs once and is reused in both conditions below.
        bool temp = getTrainSegments();
        if (startSegment == null || temp)
        {
            // Arriving at the target station while moving: each connection that leads back onto
            // previousRail has its incoming count lowered by one.
            if (onThisRail.stationRail && trainSpeed > 0 && previousRail != null && (targetStation == onThisRail.StopStation))
            {
                for (int i = 0; i < onThisRail.junction.connections.Count; i++)
                {
                    if (previousRail == onThisRail.junction.connections[i].wayToGo)
                    {
                        onThisRail.junction.connections[i].incomingTrains -= 1;
                    }
                }

                for (int i = 0; i < onThisRail.junction.connectionsBlocked.Count; i++)
                {
                    if (previousRail == onThisRail.junction.connectionsBlocked[i].wayToGo)
                    {
                        onThisRail.junction.connectionsBlocked[i].incomingTrains -= 1;
                    }
                }
            }
            else
            {
                if (startSegment == null || temp)
                {
                    hitBreak(true);
                    if (!restartTrainTrigger)
                    {
                        StartCoroutine(startTrainAgain());
                    }
                    return;
                }
            }
        }

        filled = true;
    }

    /// <summary>
    /// Picks the next leg after a station stop: sets the cities, skips the current city when the
    /// station belongs to it, releases the old plan and replans from the station junction. It falls
    /// back to staying when no route or no target results.
    /// </summary>
    void getNextTrackData(int oldIndex)
    {
        CityCurrent = runThisRoute.citiesOnRoute[routeIndex];
        Citynext = getNextStation();
        // Already at CityCurrent, so both endpoints advance one step along the route.
        if(onThisRail.StopStation.city == CityCurrent)
        {
            CityCurrent = Citynext;
            Citynext = getNextStation();
        }
       
        removeTrainSegments();
        startSegment = RailStar.FindNextJunction(onThisRail.junction, CityCurrent, Citynext, 0, precalculatedJunctions);
        lastPassedJunction = onThisRail.junction;
        // No segment: brake and retry StartTrain in 0.5 s.
        if (startSegment == null)
        {
            hitBreak(true);
            if (!restartTrainTrigger)
            {
                StartCoroutine(startTrainAgain());
            }
            return;
        }

       targetStation = RailStar.targetStation;
       dirRail = startSegment.wayToGo;
                        
       // No target station: stay, show the warning, and restore the route index from before
       // departure.
       if(targetStation == null)
        {
            noWayWarning = true;
            targetStation = onThisRail.StopStation;
            routeIndex = oldIndex;
            if (GUI_Tycoon.instance.trainCanvas.activated && GUI_Tycoon.instance.trainCanvas.activeTrain == this)
            {
                GUI_Tycoon.instance.trainCanvas.updateWarning();
            }
            return;
        }
        else
        {
            noWayWarning = false;
            if (GUI_Tycoon.instance.trainCanvas.activated && GUI_Tycoon.instance.trainCanvas.activeTrain == this)
            {
                GUI_Tycoon.instance.trainCanvas.updateWarning();
            }
        }
    }

    /// <summary>
    /// Used after loading to poll for a free lane at the cached station.
    /// </summary>
    public void waitForStationRailAfterLoad()
    {
        StartCoroutine(startTrainAgainToStation());
    }

    /// <summary>
    /// Resumes a braking in progress after loading, with the strength taken from the crash flag.
    /// </summary>
    public void loadBreaking()
    {
        if (trainSpeed <= 0)
        {
            return;
        }
        StartCoroutine(breaksOn());
        slowBreak = crash? 1 : slowerBreaking;
    }
    
    /// <summary>
    /// Departs the train. At its target station it steps routeIndex and plans the next leg; it then
    /// makes sure there is a next rail, waits and retries if the way is blocked, and otherwise
    /// registers the plan, may turn the train around, loads cargo and starts moving.
    /// </summary>
    public void StartTrain()
    {
       
        if(targetStation == onThisRail.StopStation)
        {
            fromStation = targetStation;
            int oldIndex = routeIndex;
            // Steps the index past the current city, turning around at the ends. With four cities
            // at index 3 going forward, 4 equals the count, so a non-loop route becomes inversed
            // at index 2 and a loop goes to 0; going back below 0 restarts forward at 1.
            for (int i = 0; i < runThisRoute.citiesOnRoute.Count; i++)
            {
                if(runThisRoute.citiesOnRoute[i] == onThisRail.StopStation.city)
                {
                    oldIndex = i;
                    routeIndex = i;
                    if (inversed)
                    {
                        routeIndex--;
                    }
                    else
                    {
                        routeIndex++;
                    }
                    
                    if (routeIndex == runThisRoute.citiesOnRoute.Count)
                    {
                        if (circle)
                        {
                            routeIndex = 0;
                        }
                        else
                        {
                            inversed = true;
                            routeIndex -= 2;
                        }
                    }
                    else
                    {
                        if (routeIndex < 0)
                        {
                            inversed = false;
                            routeIndex = 1;
                        }
                    }
                }
            }
            // An index equal to the route length after stepping ends the service.
            if (runThisRoute.citiesOnRoute.Count == routeIndex)
            {
                running = false;
                emiter.enabled = false;
                return;
            }
            getNextTrackData(oldIndex);
        }
        // Still targeting the current station after planning: stop here with the warning, snapping
        // to the stop point when one is set.
        if (targetStation == onThisRail.StopStation)
        {
            noWayWarning = true;
            if (targetStopTime != 0)
            {
                evaluationTime = targetStopTime;
            }
            trainSpeed = 0;
            emiter.enabled = false;
            running = false;
            if (GUI_Tycoon.instance.trainCanvas.activated && GUI_Tycoon.instance.trainCanvas.activeTrain == this)
            {
                GUI_Tycoon.instance.trainCanvas.updateWarning();
            }

            return;
        }

        // No next rail: one is planned from the station junction.
        if (dirRail == null)
        {
           
                startSegment = RailStar.FindNextJunction(onThisRail.junction, CityCurrent, Citynext, RailStar.getIndexCompleteSpec(dirRail, onThisRail.junction), precalculatedJunctions);
                if (startSegment == null)
                {
                    return;
                }
                dirRail = startSegment.wayToGo;
                if (dirRail == null)
                {
                    return;
                }
        }

        emiter.enabled = true;
        // Blocked departure: the next rail is held by a train on this rail or that rail, or by any
        // other train while at a station, or the path check fails. The train waits and retries in
        // 0.5 s.
        if (dirRail.hasTrain && (dirRail.hasTrain.onThisRail == onThisRail || dirRail.hasTrain.onThisRail == dirRail ||
            (onThisRail.stationRail && dirRail.hasTrain != this)) || getTrainSegments())
        {
            trainInfront = null;
            waitForStart = true;
            if (!restartTrainTrigger)
            {
                StartCoroutine(startTrainAgain());
            }
            if (onThisRail.stationRail)
            {
                // If dirRail is nearer the first wagon than the locomotive, the train faces away
                // from the exit, and the station turns it round.
                if (Vector3.Distance(dirRail.transform.position, parent.position) > Vector3.Distance(dirRail.transform.position, vagons[0].transform.root.position))
                {
                   
                    onThisRail.StopStation.rotateTrain(stationRailNumber, this);
                    updateLocomotive();
                    updateVagoons();
                }
                targetStation = onThisRail.StopStation;
            }
            return;
        }
        // Follow a train already on the next rail unless it is headed onto that rail or this one,
        // or the override is active.
        if (dirRail && dirRail.hasTrain && dirRail.hasTrain != this && dirRail.hasTrain.dirRail != dirRail && dirRail.hasTrain.dirRail != onThisRail && !protocolOverrided)
        {
            if (trainInfront == null || trainInfront != dirRail.hasTrain)
            {
                trainInfront = dirRail.hasTrain;
                slowBreak = slowerBreaking;
            }
        }
        else
        {
            if (trainInfront != null)
            {
                trainInfront = null;
            }
        }
        // Path clear: register it, record the junction being left and depart.
        fillTrainSegments();
        waitForRestartTrigger = false;
        if (onThisRail.junction)
        {
            lastPassedJunction = onThisRail.junction;
        }

        // Same facing check as above before leaving.
        if (Vector3.Distance(dirRail.transform.position, parent.position) > Vector3.Distance(dirRail.transform.position, vagons[0].transform.root.position))
        {
            if(onThisRail.StopStation == null)
            {
                Debug.Log("Train issue"+transform.position);
                return;
            }
            onThisRail.StopStation.rotateTrain(stationRailNumber, this);
            updateLocomotive();
            updateVagoons();
        }
        // Cargo and passengers are loaded only when departing from a station rail.
        if (onThisRail.stationRail)
        {
            loadTrain();
        }
        breaking = false;
        speedingUp = true;
        dirRail.hasTrain = this;
        callTrain();
        running = true;
        waitForStart = false;
    }

    /// <summary>
    /// Plays the start clip, then switches to the running loop after its length.
    /// </summary>
    public void callTrain()
    {
        normal.clip = rozjezd;
        normal.Play();
        StartCoroutine(updateSound());
    }

    /// <summary>
    /// Retries StartTrain after 0.5 s if the train is still at rest; the flag keeps duplicates from
    /// being started meanwhile.
    /// </summary>
    public IEnumerator startTrainAgain()
    {
        restartTrainTrigger = true;
        yield return new WaitForSeconds(0.5f);
        restartTrainTrigger = false;
        if (trainSpeed == 0)
        {
            StartTrain();
        }
    }

    /// <summary>
    /// Waits 0.5 s, then reruns restartTrainAgain; instaStop cancels a single run.
    /// </summary>
    public IEnumerator waitForRestart()
    {
        if (instaStop)
        {
            instaStop = false;
            yield break;
        }

        waitForRestartTrigger = true;
        yield return new WaitForSeconds(0.5f);
       
        waitForRestartTrigger = false;
        restartTrainAgain();
    }

    /// <summary>
    /// After loading, routes the train toward a station ahead or resumes motion when the path
    /// beyond is free.
    /// </summary>
    public void restartTrainCheckAfterLoad()
    {
        if(dirRail == null)
        {
            return;
        }
        if (dirRail.stationRail)
        {
            if (dirRail.StopStation == targetStation)
            {
                distantStationCheck(dirRail);
            }
            else
            {
                passByStation(dirRail);
            }
        }
        else
        {
            if (!getTrainSegments())
            {
                if (!waitForRestartTrigger)
                {
                    breaking = false;
                    speedingUp = true;
                }
            }
        }
    }

    /// <summary>
    /// Decides whether a stopped or held train may move on. Off a junction rail it finds the next
    /// rail and, at a junction ahead, replans and checks the path. On a junction rail it replans
    /// from there. A blocked path leads to braking and another check after 0.5 s.
    /// </summary>
    void restartTrainAgain()
    {
        if (!onThisRail.isJunction)
        {
            // With no next rail, the end of the current rail that is not previousRail is taken.
            if (dirRail == null)
            {
                if (previousRail != null)
                {
                    if (onThisRail.FirstEnd != previousRail)
                    {
                        dirRail = onThisRail.FirstEnd;
                    }
                    else
                    {
                        dirRail = onThisRail.SecondEnd;
                    }
                }
                if (dirRail == null)
                {
                    if (!waitForRestartTrigger)
                    {
                        StartCoroutine(waitForRestart());
                    }
                    return;
                }
            }
            if (CityCurrent == null && targetStation != null)
            {
                CityCurrent = targetStation.city;
            }

            // Next rail is a junction: if it is the current city's station with this train's lane,
            // the train may go in.
            if (dirRail.isJunction)
            {
                if (dirRail.junction.isStation && dirRail.StopStation.city == CityCurrent)
                {
                    if (stationRailNumber >= 0 && dirRail.StopStation.pendingTrains[stationRailNumber] == this)
                    {
                        breaking = false;
                        speedingUp = true;
                        lockTrainInFrontWritting = true;
                        waitForRestartTrigger = false;
                        return;
                    }
                }
                else
                {
                    
                    // Releases, replans from the junction with the entry side taken from
                    // onThisRail, and, if free, registers the path and then defers or releases it
                    // again before moving on.
                    removeTrainSegmentsNoQuestions();
                    RailJunction.pathSegment resultSegment = RailStar.FindNextJunction(dirRail.junction, CityCurrent, Citynext, RailStar.getIndexCompleteSpecI(onThisRail,dirRail.junction), precalculatedJunctions);
                    if(resultSegment != null && !getTrainSegments())
                    {
                        fillTrainSegments();
                        removeTrainSegments();
                        filled = true;
                        breaking = false;
                        speedingUp = true;
                        waitForRestartTrigger = false;
                        if (lockTrainInFrontWritting)
                        {
                            if (dirRail.hasTrain == null && !dirRail.stationRail)
                            {
                                dirRail.hasTrain = this;
                            }
                        }
                        else
                        {
                            lockTrainInFrontWritting = true;
                        }
                        return;
                    }

                    // Blocked: brake unless already stopping hard.
                    if (!breaking || targetBreakSpeed == targetBreakSpeedMax)
                    {
                        hitBreak(true);
                    }
                }
            }
            else
            {
                // Next rail is plain track: a slow train may accelerate, a fast one stops
                // accelerating.
                if (trainSpeed < 0.25f)
                {
                    breaking = false;
                    speedingUp = true;
                }
                else
                {
                    speedingUp = false;
                }
            }
           
            // Another check is scheduled unless one is already pending.
            if (!waitForRestartTrigger)
            {
                StartCoroutine(waitForRestart());
            }
        }
        else
        {
            RailJunction.pathSegment oldRes = startSegment;
            removeTrainSegments();
            // On a junction rail: replan from here with the entry side taken from dirRail.
            startSegment = RailStar.FindNextJunction(onThisRail.junction, CityCurrent, Citynext, RailStar.getIndexCompleteSpec(dirRail, onThisRail.junction), precalculatedJunctions);
            
            if (startSegment == null || getTrainSegments())
            {
                if (speedingUp)
                {
                    // slowBreak is restored after braking so the emergency call does not change
                    // the braking strength already in use.
                    float breakCopy = slowBreak;
                    if (onThisRail.stationRail)
                    {
                        hitBreakStationEmergency();
                    }
                    else
                    {
                        hitBreak(true);
                    }
                    slowBreak = breakCopy;
                }

                if (!waitForRestartTrigger)
                {
                    StartCoroutine(waitForRestart());
                }
                
            }
            else
            {
                // Moving on a station rail: the station braking is stopped before the train
                // leaves.
                if (onThisRail.stationRail && trainSpeed > 0)
                {
                    StopCoroutine("breaksOnStation");
                }
                waitForRestartTrigger = false;
                targetStation = RailStar.targetStation;
                dirRail = startSegment.wayToGo;
                breaking = false;
                speedingUp = true;

                if (lockTrainInFrontWritting)
                {
                    if (dirRail.hasTrain == null && !dirRail.stationRail)
                    {
                        dirRail.hasTrain = this;
                    }
                }
                else
                {
                    lockTrainInFrontWritting = true;
                }

            }
        }
    }

    /// <summary>
    /// Starts the running loop directly, used when restoring a moving train.
    /// </summary>
    public void loadSound()
    {
        normal.clip = move;
        normal.loop = true;
        normal.Play();
    }

    /// <summary>
    /// Waits out the rest of the start clip from its current play position, then loops the running
    /// sound.
    /// </summary>
    public IEnumerator updateSoundSpec()
    {
        yield return new WaitForSeconds(rozjezd.length - normal.time);
        normal.clip = move;
        normal.loop = true;
        normal.Play();
    }

    /// <summary>
    /// Waits the full start clip length, then loops the running sound.
    /// </summary>
    IEnumerator updateSound()
    {
        yield return new WaitForSeconds(rozjezd.length);
        normal.clip = move;
        normal.loop = true;
        normal.Play();
    }

}
