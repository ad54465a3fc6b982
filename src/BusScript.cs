/*
 * Moves a bus back and forth between its home station and a station in its target city, carrying
 * passengers and charging running costs. Each frame, Update does several things in order. It
 * advances the normalized evaluationTime of the current road piece by speed, frame time and a
 * per-curve typeMultiplier. When the value passes 1, setNextWay asks RoadStarBrute for the next
 * road and picks a curve, setMultiplier rescales, and calculateAnimation places the bus on a
 * CurveManager curve. Reaching the target station parks the bus. Update then calls unloadBus, and
 * after loadTime it calls loadBus, which reverses direction by toggling targetIsHome. The
 * pendingEvents queue delays sound switches and station unlogging. recycleBus and upgrade remove
 * the bus while keeping the station slot array and the waiting queues consistent.
 */
using System.Collections.Generic;
using UnityEngine;

public class BusScript : CarScript
{
    /// <summary>
    /// Selects the refund base in recycleBus. Values 1, 2 and 3 map to busACost, busBCost and
    /// busCCost; any other value refunds nothing.
    /// </summary>
    public int level;
    /// <summary>
    /// Direct passengers on the current trip. loadBus sets it from removePassangers, unloadBus pays
    /// 2 money per passenger and resets it to 0, and recycleBus returns it to the departure city.
    /// </summary>
    public int passangersOnBoard = 0;
    public int passangerCapacity = 4;
    public BusStation homeStation;
    public BusStation targetStation;
    /// <summary>
    /// True while the trip heads back to the home city. loadBus flips it at each departure, and the
    /// path search, unloading and refunds all pick the city from it.
    /// </summary>
    public bool targetIsHome = false;
    public CityScript targetCity;
    /// <summary>
    /// A pending change of target city. unloadBus applies it only after the current trip is paid
    /// out, so a retarget never splits a trip.
    /// </summary>
    public CityScript newTarget;
    /// <summary>
    /// Slot in homeStation.buses. recycleBus and upgrade treat indices below 5 as the buses
    /// registered in busesOverThisCity, and indexInStation + 5 and + 10 as the next slots behind
    /// it.
    /// </summary>
    public int indexInStation;
    public Sprite icon;
    /// <summary>
    /// Set when the bus enters its target station road. Once evaluationTime passes parkTime, Update
    /// brakes, and at zero speed it unloads.
    /// </summary>
    public bool parkInStation = false;
    /// <summary>
    /// Point on the platform curve, in evaluationTime units, where braking starts. It depends on
    /// the entry side and the platform.
    /// </summary>
    public float parkTime = 0;
    /// <summary>
    /// Platform granted by the station, 0 to 2, or -1 while none is granted. waitToUnlog resets it
    /// to -1 so the next station grants a new one.
    /// </summary>
    public int parkLine;
    /// <summary>
    /// Added to accumulatedCost for each ordinary road piece, and twice for bridge pieces. At 0.05
    /// the bus pays 1 money roughly every twentieth piece.
    /// </summary>
    public float moveCost = 0.05f;
    public bool takeDirectPassangers = true;

    /// <summary>
    /// Duration of the last finished trip, measured from the loadBus that started it to the
    /// unloadBus that ended it.
    /// </summary>
    public float lastRouteTime = -1;
    /// <summary>
    /// Time.time when the current trip was loaded. It stays -1 until the first load, so unloadBus
    /// skips recording a route time before that.
    /// </summary>
    public float TimeOnTheRoute = -1;

    /// <summary>
    /// Played clips cycle as follows: startSound on departure or acceleration, then ongoingSound
    /// after startSound.length via a kind-0 timed event, then stopSound while braking.
    /// </summary>
    public AudioSource audio;
    public AudioClip startSound;
    public AudioClip ongoingSound;
    public AudioClip stopSound;

    /// <summary>
    /// Indirect passengers on board, counted per GameManager.cityType index.
    /// fillPassengers2ndLevelIndirect walks the first 7 entries.
    /// </summary>
    public int[] passangersSorted;

    /// <summary>
    /// Absolute time at which loading ends. 0 means the bus is not waiting at a platform.
    /// </summary>
    public float waitTime = 0;
    /// <summary>
    /// Set whenever loadBus fills passangersSorted. unloadBus clears it after giving the indirect
    /// passengers to the arrival city.
    /// </summary>
    public bool hasIndirectPassangers;

    /// <summary>
    /// Seconds the bus stays at a platform before loadBus runs. The unlog event fires the same
    /// number of seconds after loading.
    /// </summary>
    const float loadTime = 3f;

    /// <summary>
    /// Per-curve factors that setMultiplier copies into typeMultiplier. Each one scales how fast
    /// evaluationTime advances on that kind of curve.
    /// </summary>
    const float nastupiste1Multiplier = 0.54884744f;
    const float nastupiste3Multiplier = 0.43830812f;
    const float nastupiste2Multiplier = 0.36101082f;
    const float straightMultiplier = 1.1173185f;
    const float nastupiste1MultiplierI = 0.8035355f;
    const float nastupiste3MultiplierI = 0.4521613f;
    const float nastupiste2MultiplierI = 0.58048415f;
    const float stationOutLeft = 3.030303f;
    const float stationOutRight = 3.5236082f;
    const float stationOutStraight = 2.828294f;
    const float stationOutContinue = 5.614823f;
    const float turnBackMultiplier = 0.777339f;

    bool noWay;

    public List<timedEvents> pendingEvents = new List<timedEvents>();

    /// <summary>
    /// Set by setNextWay for pieces whose successor already sets an absolute evaluationTime. It
    /// tells Update not to rescale that value by the new multiplier.
    /// </summary>
    bool exception;

    /// <summary>
    /// Set by loadBus to loadTime seconds ahead. upgrade copies it only while that time is still in
    /// the future.
    /// </summary>
    public float waitToUnlogTimer;
    /// <summary>
    /// True while the bus sits in the target station's waitingListOfIncomingBuses. restartToStation
    /// clears it, and recycleBus and upgrade rewrite the queue using it.
    /// </summary>
    public bool inWaitingList = false;

    /// <summary>
    /// Radius toggles between smallRadius, used near stations, and 0.175, used at speed. The
    /// current size is tracked by hasBigCollider.
    /// </summary>
    public SphereCollider sphereCol;

    /// <summary>
    /// Running cost not yet charged. Each time it exceeds 1, one unit is paid and subtracted, so
    /// the fraction carries over between road pieces.
    /// </summary>
    public float accumulatedCost = 0;

    /// <summary>
    /// Update returns right after the loading check while this is false. Parking, crashing and
    /// CrashIt clear it; the load timer, prepareToRide and restartToStation set it.
    /// </summary>
    public bool started; // staci aby bol rozbeihnuty jedenkrat

    /// <summary>
    /// Next time at which Update asks the current station road's station to run check.
    /// </summary>
    public float TimerToCheckStation = 0;

    /// <summary>
    /// Deadline, refreshed while the bus moves or is still braking. If the bus is at zero speed
    /// past it, Update shows the stuck warning.
    /// </summary>
    float lastActiveTime = 0;
    /// <summary>
    /// Seconds a bus may stand still before WarningMaker reports it as stuck.
    /// </summary>
    public const float ActiveTimeChecker = 300;

    /// <summary>
    /// Whether WarningMaker currently shows this bus as stuck. It keeps show and hide calls paired.
    /// </summary>
    bool imobileActive = false;

    /// <summary>
    /// A delayed action checked each frame in Update. Kind 0 switches to the looping ongoing sound;
    /// any other kind runs waitToUnlog.
    /// </summary>
    public class timedEvents
    {
        public float triggerTime;
        public int kindOfEvent;
        public timedEvents(float t, int i)
        {
            kindOfEvent = i;
            // Turns the relative delay into an absolute trigger time. For example, t = 3 at
            // Time.time 10 fires after 13.
            triggerTime = Time.time + t;
        }
    }

    /// <summary>
    /// Hovering shows the bus panel for this bus.
    /// </summary>
    void OnMouseEnter()
    {
        GUI_Tycoon.instance.activateBusCanvas(this);
    }

    /// <summary>
    /// Leaving hides the panel unless a click pinned it with hardActive, and always hides the
    /// tooltip.
    /// </summary>
    private void OnMouseExit()
    {
        if (!GUI_Tycoon.instance.busCanvas.hardActive)
            GUI_Tycoon.instance.busCanvas.deactivate();
        GUI_Tycoon.instance.tooltipGO.SetActive(false);
    }

    /// <summary>
    /// A left click while the panel is open pins it, so OnMouseExit keeps it visible.
    /// </summary>
    void OnMouseOver()
    {
        if (Input.GetMouseButtonDown(0) && GUI_Tycoon.instance.busCanvas.activated)
        {
            GUI_Tycoon.instance.busCanvas.hardActive = true;
        }
    }

    /// <summary>
    /// Registers the audio source and the bus with the global lists, then runs checkAllBuses. Audio
    /// starts enabled only when not loading a save and getDistanceCheck allows it.
    /// </summary>
    private void Awake()
    {
        GUI_Tycoon.instance.allAudioSources.Add(audio);
        GameManager.instance.allBuses.Add(this);
        GameManager.instance.checkAllBuses();
        if (!SaveGame.loading)
        {
            audio.enabled = getDistanceCheck();
        }
    }

    /// <summary>
    /// Per-frame order: finish loading, return early if stopped, run the station check, cull audio,
    /// fire timed events, resolve collisions into givesOrder, brake or accelerate, advance along
    /// the curve, switch pieces or join a station queue, and finally place the bus.
    /// </summary>
    public void Update()
    {
        // Loading ends here. The bus restarts, leaves park mode and loads passengers, which also
        // plans the next route. waitTime goes back to 0 so this runs once.
        if (waitTime > 0)
        {
            if (waitTime < Time.time)
            {
                started = true;
                parkInStation = false;
                loadBus();
                waitTime = 0;
            }
        }

        // A bus that is stopped, whether parked, queued or crashed, is neither moved nor animated.
        if (!started)
            return;

        // On a station road the check repeats every 20 seconds while no platform is held. When
        // parkLine is 0 to 2 the timer is not advanced, so check runs every frame until the bus
        // leaves that road.
        if (Time.time > TimerToCheckStation && onThisRoad.station != null)
        {
            onThisRoad.station.check();
            if (parkLine == -1)
            {
                TimerToCheckStation = Time.time + 20;
            }
        }

        // Audio is switched on or off only when getDistanceCheck changes, and the current clip
        // restarts when it is switched back on.
        if (audio.enabled)
        {
            if (!getDistanceCheck())
            {
                audio.enabled = false;
                audio.Stop();
            }
        }
        else
        {
            if (getDistanceCheck())
            {
                audio.enabled = true;
                audio.Play();
            }
        }


        // Expired events run in list order. The RemoveAt plus i-- keeps the loop index on the
        // element that slid into the freed position.
        for (int i = 0; i < pendingEvents.Count; i++)
        {
            if (pendingEvents[i].triggerTime < Time.time)
            {
                if (pendingEvents[i].kindOfEvent == 0)
                {
                    waitForSoundSwitch();
                }else
                {
                    waitToUnlog();
                }
                pendingEvents.RemoveAt(i);
                i--;
            }
        }

        CalcCollisions();

        // Any car in triggeringBuses makes this bus a candidate to yield. The branches below clear
        // givesOrder again unless one car meets their rules.
        givesOrder = triggeringBuses.Count > 0;


        if (givesOrder)
        {
            // Near the end of a right turn, the bus yields in one of two windows. Up to 0.825 it
            // yields only to a straight-going car headed for the same NextRoad. After that it
            // yields only to a car just starting on this road that lies on its negative local z
            // side.
            if (animType == wayType.right && evaluationTime > 0.7f) // exception in collisions - are we at the end of path
            {
                givesOrder = false;
                if (evaluationTime <= 0.825f)
                {
                    for (int i = 0; i < triggeringBuses.Count; i++)
                    {
                        triggerCar = triggeringBuses[i];
                        // Destroyed cars compare equal to null in Unity. They are dropped here,
                        // and i-- keeps the scan from skipping the next entry.
                        if (triggerCar == null)
                        {
                            triggeringBuses.RemoveAt(i);
                            i--;
                        }
                        else if (triggerCar.animType == wayType.straight || triggerCar.animType == wayType.bridgeRampDownStraight)
                        {
                            if (triggerCar.NextRoad == NextRoad)
                            {
                                givesOrder = true;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < triggeringBuses.Count; i++)
                    {
                        triggerCar = triggeringBuses[i];
                        if (triggerCar == null)
                        {
                            triggeringBuses.RemoveAt(i);
                            i--;
                        }
                        else if (triggerCar.evaluationTime < 0.15f && triggerCar.onThisRoad == onThisRoad)
                        {
                            if (transform.InverseTransformDirection(triggerCar.transform.position - transform.position).z < -0.025f)
                            {
                                givesOrder = true;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // General case. distVector is the other car's offset in this bus's frame, and
                // zMyOtherCar is this bus's z in the other car's frame minus 0.001. The bus can
                // yield only when the other car is on its negative z side, within smallRadius
                // sideways, and distVector.z is below 1.25 times zMyOtherCar.
                givesOrder = false;
                for (int i = 0; i < triggeringBuses.Count; i++)
                {
                    triggerCar = triggeringBuses[i];
                    if (triggerCar == null)
                    {
                        triggeringBuses.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        Vector3 distVector = transform.InverseTransformDirection(triggerCar.transform.position - transform.position);
                        float zMyOtherCar = triggerCar.transform.InverseTransformDirection(transform.position - triggerCar.transform.position).z - 0.001f; // :D to tu je kvoli komu je dalsie

                        // Worked example: distVector.z = -0.1 with zMyOtherCar = -0.05 gives -0.1
                        // < -0.0625, so this bus yields. With zMyOtherCar = -0.1 the test is -0.1
                        // < -0.125, so it does not.
                        if (distVector.z < -0.025f && distVector.z < zMyOtherCar * 1.25f && Mathf.Abs(distVector.x) < smallRadius) // and is after me and is not too side from me
                        {
                            // During a right turn, only cars for which this bus lies at
                            // zMyOtherCar >= 0 are considered.
                            if (zMyOtherCar >= 0 || animType != wayType.right)
                            {
                                // Two straight cars that are not parallel are at a junction. Only
                                // the bus heading 0 or 180 yields. Either way, continue moves on
                                // to the remaining cars instead of applying the generic rules
                                // below.
                                if (animType == wayType.straight || animType == wayType.bridgeRampDownStraight) // I am going straight
                                {
                                    if (triggerCar.rotation != rotation && triggerCar.evaluationTime <= 0.825f) // he is not parallel and not gone yet
                                    {
                                        if (triggerCar.animType == wayType.straight || triggerCar.animType == wayType.bridgeRampDownStraight) // in way car is also straight (and not parallel) - a junction
                                        {
                                            if (rotation == 0 || rotation == 180) // and I am going north south - the right has priority
                                            {
                                                givesOrder = true;
                                                // Besides yielding, speed is cut by 30% this frame
                                                // when instaStopDistance is below distVector.z. The
                                                // same rule repeats in the branches below.
                                                if (instaStopDistance < distVector.z)
                                                {
                                                    speed *= 0.7f;
                                                }
                                            }
                                        } // otherwise we turn or end (no other way)
                                        continue;
                                    }
                                }
                                // Leaving a station to the right, the bus yields to cars in the
                                // first half or the last 0.15 of their own piece.
                                if (animType == wayType.outOfStationRight)
                                {
                                    if (triggerCar.evaluationTime < 0.5f || triggerCar.evaluationTime > 0.85f)
                                    {
                                        givesOrder = true;
                                        if (instaStopDistance < distVector.z)
                                        {
                                            speed *= 0.7f;
                                        }
                                    }
                                }
                                else if (animType == wayType.Station_fromRight_1 || animType == wayType.Station_fromRight_2 || animType == wayType.Station_fromRight_3 ||
                                    animType == wayType.Station_fromLeft_1 || animType == wayType.Station_fromLeft_2 || animType == wayType.Station_fromLeft_3)
                                {
                                    // A bus pulling onto a platform ignores cars still before
                                    // 0.875 on ordinary straight, left or right pieces. Otherwise
                                    // it yields and stops scanning.
                                    if (((triggerCar.animType == wayType.straight || triggerCar.animType == wayType.left || triggerCar.animType == wayType.right) && triggerCar.evaluationTime < 0.875f))
                                    {
                                        continue;
                                    }
                                    givesOrder = true;
                                    if (instaStopDistance < distVector.z)
                                    {
                                        speed *= 0.7f;
                                    }
                                    break;
                                }
                                else
                                {
                                    // Any other combination yields to the first car that passed
                                    // the position test.
                                    givesOrder = true;
                                    if (instaStopDistance < distVector.z)
                                    {
                                        speed *= 0.7f;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        // The bus brakes in any of these cases: the train-collision window near ground level (&&
        // binds tighter than ||, so that whole clause is one alternative), a yield, being past
        // parkTime while parking, queued without a platform at the target station or past
        // mid-piece, or being crashed.
        if (trainCollisions && evaluationTime > 0.4f && evaluationTime < 0.85f && transform.position.y < 0.1f || givesOrder || (parkInStation && evaluationTime > parkTime) || (inWaitingList && parkLine == -1 && (onThisRoad.station == targetStation || evaluationTime > 0.5f)) || crashed)
        {
            if (speed > 0)
            {
                // A queued bus with no nearby cars brakes at half rate, so it slows more gradually
                // toward the queue.
                if (inWaitingList && triggeringBuses.Count==0)
                {
                    speed = Mathf.Max(speed - Time.deltaTime * breakingSpeed*0.5f, 0);
                }
                else
                {
                    speed = Mathf.Max(speed - Time.deltaTime * breakingSpeed, 0);
                }
                // The stop clip is set once when braking begins. The check on audio.clip keeps it
                // from restarting every frame.
                if (audio.clip != stopSound)
                {
                    audio.clip = stopSound;
                    audio.loop = false;
                    if (audio.enabled)
                    {
                        audio.Play();
                    }
                }

                // The stuck deadline keeps moving while the bus is still slowing, so the 300
                // seconds count from the moment speed reaches zero.
                lastActiveTime = Time.time + ActiveTimeChecker;
                
                if (imobileActive)
                {
                    imobileActive = false;
                    WarningMaker.instance.hideBus(this);
                }
            }
            else
            {
                // A parked bus stops updating. With a platform it unloads now and schedules
                // loadBus after loadTime through waitTime. With parkLine -1 it just waits until
                // restartToStation starts it again.
                if (parkInStation)
                {
                    started = false;
                    if (parkLine >= 0)
                    {
                        waitTime = loadTime + Time.time;
                        unloadBus();
                    }
                    
                    return;
                }

                // A bus standing still past lastActiveTime is reported once. The flag prevents
                // repeated warnings until it moves again.
                if (!imobileActive && lastActiveTime < Time.time)
                {
                    WarningMaker.instance.displayStuckedBus(this);
                    imobileActive = true;
                }


                // A crashed bus spawns one explosion, which recycleBus later cleans up. Clearing
                // started stops further Updates, so the spawn cannot repeat.
                if (crashed)
                {
                    started = false;
                    expl = Instantiate(GameManager.instance.explosion, transform.position, Quaternion.Euler(0, Random.Range(0, 360), 0));
                    if (!imobileActive)
                    {
                        WarningMaker.instance.displayStuckedBus(this);
                    }
                    return;
                }
            }
        }
        else
        {
            if (speed < maxSpeed)
            {
                speed += Time.deltaTime * acceleration;
                // Pulling away after a stop swaps in the looping start clip and queues a kind-0
                // event that switches to the ongoing sound once the start clip has played.
                if (audio.clip == stopSound)
                {
                    audio.clip = startSound;
                    audio.loop = true;
                    if (audio.enabled)
                    {
                        audio.Play();
                    }
                    pendingEvents.Add(new timedEvents(startSound.length, 0));
                }
            }


            lastActiveTime = Time.time + ActiveTimeChecker;

            if (imobileActive)
            {
                imobileActive = false;
                WarningMaker.instance.hideBus(this);
            }
        }

        // Progress scales with the curve factor. For example, speed 0.2 over a 0.02 s frame with
        // typeMultiplier 1 adds 0.004.
        evaluationTime += speed * Time.deltaTime * typeMultiplier;

        // The collider is widened once the bus is at speed. searchNextWay shrinks it back to
        // smallRadius when the bus enters its target station.
        if (!hasBigCollider && speed > 0.175f)
        {
            hasBigCollider = true;
            sphereCol.radius = 0.175f;
        }

        // The overshoot past 1 carries into the next piece. It is divided by the old multiplier
        // and multiplied by the new one. For example, 1.05 on a 0.5 curve becomes 0.1, then 0.2 on
        // a curve with multiplier 2.
        if (evaluationTime > 1)
        {
            evaluationTime--;
            evaluationTime /= typeMultiplier;
            setNextWay();
            setMultiplier();
            if (!exception)
            {
                evaluationTime *= typeMultiplier;
            }
            else
            {
                exception = false;// exption in pasing the lines
            }

        }
        else
        {
            // If the target station has gone away, the bus falls back to the target city's first
            // station. If that city has no stations, it drops the city and heads home.
            if (targetStation == null)
            {
                if (targetCity.allBusStations.Count > 0)
                {
                    targetStation = targetCity.allBusStations[0];
                }
                else
                {
                    targetCity = null;
                    targetIsHome = true;
                    targetStation = homeStation;
                }
            }

            if (NextRoad != null && NextRoad.station == targetStation && !inWaitingList && NextRoad!=onThisRoad && parkLine==-1 && NextRoad.station.waitingListOfIncomingBuses.Count > 0) // we are on end of way waiting outside station - line is not empty - we are the target - someone is in front of us - left but not
            {
                NextRoad.station.waitingListOfIncomingBuses.Enqueue(this);
                inWaitingList = true;
                // A queued bus re-checks the station 20 seconds later rather than at once.
                TimerToCheckStation = Time.time + 20;
            }
        }

        // Placement always follows the state changes above, so a piece switch made this frame is
        // drawn this frame.
        calculateAnimation();
    }

    /// <summary>
    /// Besides the base crash handling, stopping the bus keeps Update from running.
    /// </summary>
    public override void CrashIt()
    {
        base.CrashIt();
        started = false;
    }

    /// <summary>
    /// Puts the bus on its home station road and, when a target city is set, starts the first
    /// outbound trip through loadBus. If no target station is found after loading, the bus unlogs,
    /// forgets its target and parks at home.
    /// </summary>
    public void prepareToRide()
    {
        onThisRoad = homeStation.road;
        if (targetCity != null)
        {
            started = true;
            targetIsHome = true;
            if (enabled)
            {
                loadBus();


                targetStation = RoadStarBrute.closestStation;

                if (targetStation == null)
                {
                    homeStation.unlogBus(this);
                    targetCity = null;
                    homeStation.parkBus(this);
                }
            }
        }
    }

    /// <summary>
    /// Creates a bus prefab for save loading. Levels 1 to 3 map to BusA to BusC, and any other
    /// level returns null.
    /// </summary>
    public static BusScript loadBusFromSave(int level)
    {
        switch (level)
        {
            case 1: return Instantiate(GameManager.instance.BusA).GetComponent<BusScript>();
            case 2: return Instantiate(GameManager.instance.BusB).GetComponent<BusScript>();
            case 3: return Instantiate(GameManager.instance.BusC).GetComponent<BusScript>();
        }
        return null;
    }

    /// <summary>
    /// Fills free seats with passengers whose destination type the destination city reaches at the
    /// second level. Types already in the origin's intermediaries, or reachable from the origin at
    /// the second level, are skipped. Only bus slots still at 0 are filled.
    /// </summary>
    void fillPassengers2ndLevelIndirect(CityScript fromCity, CityScript toCity, int currentLoad)
    {
        int loaded = 0;
        int canLoad = passangerCapacity - currentLoad;

        for (int i = 0; i < 7; i++)
        {
            int fromCityPassID = fromCity.passangersSorted[i];
            if (passangersSorted[i] == 0 && fromCityPassID > 0)
            {
                if (fromCity.intermediaryCities.Contains((GameManager.cityType)i))
                {
                    continue;
                }
                if (fromCity.indirect2ndLevel((GameManager.cityType)i))
                {
                    continue;
                }
                if (toCity.indirect2ndLevel((GameManager.cityType)i))
                {
                    // Takes what still fits. With canLoad 3, loaded 1 and 4 waiting, this gives
                    // min(2, 4) = 2. With 1 waiting and nothing loaded, it takes 1.
                    int toLoadHere = Mathf.Min((fromCityPassID + loaded) > canLoad ? (canLoad - loaded) : fromCityPassID, fromCityPassID);
                    fromCity.passangersSorted[i] -= toLoadHere;
                    passangersSorted[i] += toLoadHere;
                    loaded += toLoadHere;
                    // When the bus is full, the origin's totals drop by everything loaded, and the
                    // method returns without scanning further types.
                    if (loaded == canLoad)
                    {
                        fromCity.passangers -= loaded;
                        fromCity.nextPassangerSorting -= loaded;
                        return;
                    }
                }
            }
        }
        // The origin's passenger count and nextPassangerSorting both drop by the total loaded, so
        // they stay in step with passangersSorted.
        fromCity.nextPassangerSorting -= loaded;
        fromCity.passangers -= loaded;
    }


    /// <summary>
    /// Starts a trip from the current station. It plans the first road toward the other city, flips
    /// targetIsHome, and takes direct passengers. If seats remain and the origin has intermediary
    /// cities, it adds indirect passengers: first through types the destination lists as
    /// intermediaries and the origin does not, then second-level ones.
    /// </summary>
    public void loadBus()
    {
        TimeOnTheRoute = Time.time;

        if (targetIsHome)
        {
            NextRoad = RoadStarBrute.searchPathFirst(onThisRoad, targetCity, true);
            targetIsHome = false;
            passangersOnBoard = homeStation.city.removePassangers(targetCity.typeOfCity, passangerCapacity);
            if (passangersOnBoard < passangerCapacity)
            {
                if (homeStation.city.passangers >= 1)
                {
                    if (homeStation.city.intermediaryCities.Count>0)
                    {
                        List<GameManager.cityType> pom = new List<GameManager.cityType>();
                        // pom holds the destination's intermediary types that the origin does not
                        // already serve, so passengers bound for those types ride along as
                        // indirect passengers.
                        for (int i = 0; i < targetCity.intermediaryCities.Count; i++)
                        {
                            if (!homeStation.city.intermediaryCities.Contains(targetCity.intermediaryCities[i]))
                            {
                                pom.Add(targetCity.intermediaryCities[i]);
                            }
                        }
                        passangersSorted = homeStation.city.removePassangersDirect(pom, passangerCapacity - passangersOnBoard, out var unp);
                        hasIndirectPassangers = true;
                        // unp is the number of indirect passengers just taken. It is added to the
                        // direct ones to find the seats left for the second-level pass.
                        int currentLoad = passangersOnBoard + unp; 
                        if (currentLoad < passangerCapacity)
                        {
                            if (homeStation.city.passangers >= 1)
                            {
                                fillPassengers2ndLevelIndirect(homeStation.city, targetCity, currentLoad);
                            }
                        }
                    }
                }
            }
        }
        else
        {
            // Return trip. It mirrors the branch above with the target city as origin and the home
            // city as destination.
            NextRoad = RoadStarBrute.searchPathFirst(onThisRoad, homeStation.city, true);
            targetIsHome = true;
            passangersOnBoard = targetCity.removePassangers(homeStation.city.typeOfCity, passangerCapacity);
            if (passangersOnBoard < passangerCapacity)
            {
                if (targetCity.passangers >= 1)
                {
                    if (targetCity.intermediaryCities.Count > 0)
                    {
                        List<GameManager.cityType> pom = new List<GameManager.cityType>();
                        for (int i = 0; i < homeStation.city.intermediaryCities.Count; i++)
                        {
                            if (!targetCity.intermediaryCities.Contains(homeStation.city.intermediaryCities[i]))
                            {
                                pom.Add(homeStation.city.intermediaryCities[i]);
                            }
                        }
                        passangersSorted = targetCity.removePassangersDirect(pom, passangerCapacity - passangersOnBoard, out var unp);
                        hasIndirectPassangers = true;


                        int currentLoad = passangersOnBoard + unp;
                        if (currentLoad < passangerCapacity)
                        {
                            if (targetCity.passangers >= 1)
                            {
                                fillPassengers2ndLevelIndirect(targetCity, homeStation.city, currentLoad);
                            }
                        }

                    }
                }
            }
        }

        // The station the bus will drive to is the one RoadStarBrute.closestStation holds after
        // the path search above.
        targetStation = RoadStarBrute.closestStation;

        // A kind-1 event releases the station after loadTime. The start sound plays now, and a
        // kind-0 event switches to the ongoing loop once it ends.
        pendingEvents.Add(new timedEvents(loadTime, 1));
        waitToUnlogTimer = Time.time + loadTime;


        audio.clip = startSound;
        if (audio.enabled)
        {
            audio.Play();
        }
        pendingEvents.Add(new timedEvents(startSound.length, 0));

        // The passenger details refresh only when this bus is the one shown in the open panel.
        if (GUI_Tycoon.instance.busCanvas.activated && GUI_Tycoon.instance.busCanvas.activeBus == this)
        {
            GUI_Tycoon.instance.busCanvas.updatePassangerDetails();
        }
    }

    /// <summary>
    /// Releases the station the bus just left, and runs only while the component is enabled. On a
    /// station road it frees the platform index, or the queued bus entry when no platform was held.
    /// Off the station, a bus heading home unlogs from every target city station, and an outbound
    /// bus unlogs from home.
    /// </summary>
    public void waitToUnlog()
    {
        if (enabled)
        {
            if (onThisRoad.station)
            {
                if (parkLine == -1)
                {
                    onThisRoad.station.unlogBus(this);
                }
                else
                {
                    onThisRoad.station.unlogBus(parkLine);
                }
            }
            else if (targetIsHome)
            {
                for (int i = 0; i < targetCity.allBusStations.Count; i++)
                {
                    targetCity.allBusStations[i].unlogBus(this);
                }
            }
            else
            {
                homeStation.unlogBus(this);
            }
            // Cleared so that the next station grants a fresh platform through getParkPermission.
            parkLine = -1;
        }
    }

    /// <summary>
    /// Settles an arrival. It pays 2 money per direct passenger (4 riders earn 8), records the trip
    /// time, and raises the arrival city's rating. It hands indirect passengers to the arrival
    /// city's pool under their own types for further travel, then counts progress toward revealing
    /// a city.
    /// </summary>
    public void unloadBus()
    {
        GUI_Tycoon.instance.earnMoney(passangersOnBoard * 2);
        DataStorage.instance.addPayment(DataStorage.kindOfPayment.fare, passangersOnBoard * 2, DataStorage.kindOfSource.bus, passangersOnBoard);
        if (TimeOnTheRoute > 0)
        {
            lastRouteTime = Time.time - TimeOnTheRoute;
        }
        if (targetIsHome)
        {
            homeStation.city.addRating(passangersOnBoard);

            // Indirect passengers are not paid or rated here. They are added back to the arrival
            // city's waiting totals, passangersSorted and nextPassangerSorting, and the bus slot
            // is zeroed.
            if (hasIndirectPassangers)
            {
                for (int i = 0; i < passangersSorted.Length; i++)
                {
                    if (passangersSorted[i] > 0)
                    {
                        int ref_p = passangersSorted[i];
                        homeStation.city.passangers += ref_p;
                        homeStation.city.passangersSorted[i] += ref_p;
                        homeStation.city.nextPassangerSorting += ref_p;
                        passangersSorted[i] = 0;
                    }
                }
                hasIndirectPassangers = false;
            }
        }
        else
        {
            targetCity.addRating(passangersOnBoard);
            
            if (hasIndirectPassangers)
            {
                for (int i = 0; i < passangersSorted.Length; i++)
                {
                    if (passangersSorted[i] > 0)
                    {
                        int ref_p = passangersSorted[i];
                        targetCity.passangers += ref_p;
                        targetCity.passangersSorted[i] += ref_p;
                        targetCity.nextPassangerSorting += ref_p;
                        passangersSorted[i] = 0;
                    }
                }
                hasIndirectPassangers = false;
            }
        }
        GameManager.instance.transportedPassangers += passangersOnBoard;
        GameManager.instance.checkPassengers();
        // The reveal threshold is read at numberOfrevealedCities - 2. Once the running total
        // exceeds it, a city is revealed and the total restarts from 0.
        if (GameManager.instance.transportedPassangersToReveal[GameManager.instance.numberOfrevealedCities - 2] < GameManager.instance.transportedPassangers)
        {
            GameManager.instance.revealCity();
            GameManager.instance.transportedPassangers = 0;
        }
        passangersOnBoard = 0;
        // A retarget requested during the trip takes effect only now, after the current passengers
        // are settled.
        if (newTarget != null)
        {
            targetCity = newTarget;
            newTarget = null;
        }
    }

    /// <summary>
    /// Kind-0 event target. It moves from the start clip to the looping ongoing clip.
    /// </summary>
    void waitForSoundSwitch()
    {
        audio.clip = ongoingSound;
        audio.loop = true;
        if (audio.enabled)
        {
            audio.Play();
        }
    }

    /// <summary>
    /// Sells the bus for half its level's price, or a quarter if crashed, using integer division: a
    /// cost of 101 refunds 50 or 25. It returns its passengers to the city it departed from,
    /// repairs the home station's slot rows and the target station's queue, then destroys the bus.
    /// </summary>
    public void recycleBus()
    {
        int cost = 0;

        switch (level)
        {
            case 1: cost = GameManager.instance.busACost / (crashed ? 4 : 2);
                break;
            case 2: cost = GameManager.instance.busBCost / (crashed ? 4 : 2);
                break;
            case 3: cost = GameManager.instance.busCCost / (crashed ? 4 : 2);
                break;
            default:
                break;
        }

        GUI_Tycoon.instance.earnMoney(cost);
        DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, -cost, DataStorage.kindOfSource.other, 0);

        // Direct passengers go back to the departure city, filed under the other city's type.
        // While heading home that is the target city, holding riders bound for home.
        if (passangersOnBoard > 0)
        {
            if (targetIsHome)
            {
                targetCity.passangers += passangersOnBoard;
                targetCity.nextPassangerSorting += passangersOnBoard;
                targetCity.passangersSorted[(int)homeStation.city.typeOfCity] += passangersOnBoard;
            }
            else
            {
                homeStation.city.passangers += passangersOnBoard;
                homeStation.city.nextPassangerSorting += passangersOnBoard;
                homeStation.city.passangersSorted[(int)targetCity.typeOfCity] += passangersOnBoard;
            }
        }
       
        // Indirect passengers go back to the same departure city under their own type index.
        if (hasIndirectPassangers)
        {
            for (int i = 0; i < passangersSorted.Length; i++)
            {
                if (passangersSorted[i] > 0)
                {
                    int ref_p = passangersSorted[i];
                    if (targetIsHome)
                    {
                        targetCity.passangers += ref_p;
                        targetCity.nextPassangerSorting += ref_p;
                        targetCity.passangersSorted[i] += ref_p;
                    }
                    else
                    {
                        homeStation.city.passangers += ref_p;
                        homeStation.city.nextPassangerSorting += ref_p;
                        homeStation.city.passangersSorted[i] += ref_p;
                    }
                }
            }
        }


        // Front-row bus (slot below 5). It leaves busesOverThisCity. If slot +5 is occupied, that
        // bus moves forward into this slot, the bus at +10 moves to +5, and the promoted bus
        // registers with the cities. Otherwise both cities recalculate their intermediate cities.
        if (indexInStation < 5)
        {
            homeStation.city.busesOverThisCity.Remove(this);
            if (targetCity)
                targetCity.busesOverThisCity.Remove(this);
            int indexNearest = indexInStation + 5;
            var nearest = homeStation.buses[indexNearest];
            if (nearest != null)
            {
                var farest = homeStation.buses[indexInStation + 10];
                if (farest != null)
                {
                    farest.indexInStation = indexNearest;
                    homeStation.buses[indexInStation + 10] = null;

                    homeStation.buses[indexNearest] = farest;
                    homeStation.buses[indexInStation] = nearest;

                    nearest.indexInStation = indexInStation;
                }
                else
                {
                    homeStation.buses[indexNearest] = null;
                    homeStation.buses[indexInStation] = nearest;

                    nearest.indexInStation = indexInStation;
                }
                homeStation.city.busesOverThisCity.Add(nearest);
                if (targetCity)
                    targetCity.busesOverThisCity.Add(nearest);
            }
            else
            {
                homeStation.city.recalculateIntermediateCities();
                if (targetCity)
                    targetCity.recalculateIntermediateCities();
            }
        }
        else if (indexInStation + 5 < 15 && homeStation.buses[indexInStation + 5] != null)
        {
            var pom = homeStation.buses[indexInStation + 5];
            homeStation.buses[indexInStation + 5] = null;
            pom.indexInStation = indexInStation;
            homeStation.buses[indexInStation] = pom;
        }

        // Rebuilds the queue without this bus while keeping the order of the others, since a Queue
        // cannot remove from the middle.
        if (inWaitingList)
        {
            BusScript[] busArr = targetStation.waitingListOfIncomingBuses.ToArray();
            targetStation.waitingListOfIncomingBuses.Clear();
            for (int i = 0; i < busArr.Length; i++)
            {
                if (busArr[i] != this)
                {
                    targetStation.waitingListOfIncomingBuses.Enqueue(busArr[i]);
                }
            }
        }

        // The explosion spawned by a crash is cleaned up through its emitter before its object is
        // destroyed.
        if (expl)
        {
            expl.GetComponent<Explosion>().emitter.cleanup();
            Destroy(expl);
        }
        GameManager.instance.allBuses.Remove(this);   

        WarningMaker.instance.hideBus(this);
        Destroy(gameObject);
    }

    /// <summary>
    /// Replaces this bus with a higher-level prefab at the same pose. It copies trip, motion,
    /// parking and passenger state. pendingEvents and passangersSorted are assigned as the same
    /// references, so queued events and indirect passengers carry over. It then swaps the new bus
    /// into the station slot, waiting queue, city lists and panel before destroying this one.
    /// </summary>
    public void upgrade(GameObject newGo)
    {
        BusScript newBus = Instantiate(newGo, transform.position, transform.rotation).GetComponent<BusScript>();

        newBus.homeStation = homeStation;
        newBus.targetCity = targetCity;
        newBus.newTarget = newTarget;
        newBus.targetIsHome = targetIsHome;
        newBus.targetStation = targetStation;
        newBus.accumulatedCost = accumulatedCost;
        newBus.animType = animType;
        newBus.enabled = enabled;
        newBus.evaluationTime = evaluationTime;
        newBus.hasBigCollider = hasBigCollider;
        if (hasBigCollider)
            newBus.sphereCol.radius = 0.175f;
        newBus.parkLine = parkLine;
        newBus.parkInStation = parkInStation;
        newBus.parkTime = parkTime;
        newBus.hasIndirectPassangers = hasIndirectPassangers;
        newBus.speed = speed;
        newBus.started = started;
        newBus.waitTime = waitTime;
        newBus.rotation = rotation;
        newBus.startPosition = startPosition;
        newBus.typeMultiplier = typeMultiplier;
        newBus.inWaitingList = inWaitingList;

        // The new bus takes this bus's place in the waiting queue without changing anyone's turn.
        if (inWaitingList)
        {
            BusScript[] busArr = targetStation.waitingListOfIncomingBuses.ToArray();
            targetStation.waitingListOfIncomingBuses.Clear();
            for (int i = 0; i < busArr.Length; i++)
            {
                if (busArr[i] == this)
                {
                    busArr[i] = newBus;
                }
                targetStation.waitingListOfIncomingBuses.Enqueue(busArr[i]);
            }
        }

        newBus.indexInStation = indexInStation;
        homeStation.buses[indexInStation] = newBus;
        newBus.NextRoad = NextRoad;
        newBus.onThisRoad = onThisRoad;
        newBus.passangersOnBoard = passangersOnBoard;
        newBus.passangersSorted = passangersSorted;

        newBus.pendingEvents = pendingEvents;
        // The unlog deadline carries over only while it is still in the future.
        if (waitToUnlogTimer > Time.time)
        {
            newBus.waitToUnlogTimer = waitToUnlogTimer;
        }
        if (indexInStation < 5)
        {
            homeStation.city.busesOverThisCity.Remove(this);
            homeStation.city.busesOverThisCity.Add(newBus);
            if (targetCity)
            {
                targetCity.busesOverThisCity.Remove(this);
                targetCity.busesOverThisCity.Add(newBus);
            }
        }

        // The panel's active bus is set to the new one whether or not the panel shows this bus.
        GUI_Tycoon.instance.busCanvas.activeBus = newBus;

        GameManager.instance.allBuses.Remove(this);
        WarningMaker.instance.hideBus(this);
        Destroy(gameObject);
    }

    /// <summary>
    /// Chooses how to find the next piece from the kind of piece just finished. Platform curves
    /// exit the station, the right station exit and the U-turn have their own search, and the ramp
    /// down uses the bridge search. exception is set for the right exit; getOutOfBack sets it
    /// itself.
    /// </summary>
    void setNextWay()
    {
        switch (animType)
        {
            case wayType.Station_fromLeft_1: getOutOfStation(); break;
            case wayType.Station_fromLeft_2: getOutOfStation(); break;
            case wayType.Station_fromLeft_3: getOutOfStation(); break;

            case wayType.Station_fromRight_1: getOutOfStation(); break;
            case wayType.Station_fromRight_2: getOutOfStation(); break;
            case wayType.Station_fromRight_3: getOutOfStation(); break;

            case wayType.outOfStationRight: searchNextWayOutRight(); exception = true; break;

            case wayType.turnBack: getOutOfBack(); break;

            case wayType.bridgeRampDown: searchNextWayOutTheBridge(); break;
            default: searchNextWay(); break;
        }
    }

    /// <summary>
    /// Continues after a U-turn. The direction counts as inverted when the bus is nearer OtherPoint
    /// than the road's own origin. It then searches the path and picks a straight, left or right
    /// curve. That curve starts at a fixed evaluationTime partway along rather than at 0, which is
    /// why exception is set.
    /// </summary>
    void getOutOfBack()
    {
        // The nearer end decides which side's links the path search uses.
        bool inverted = Vector3.SqrMagnitude(transform.position - onThisRoad.transform.position) > Vector3.SqrMagnitude(transform.position - onThisRoad.OtherPoint.position);
        NextRoad = RoadStarBrute.searchPath(onThisRoad, targetStation, targetIsHome ? homeStation.city : targetCity, inverted);


        if (onThisRoad.roadA3 == NextRoad || onThisRoad.roadB3 == NextRoad)
        {
            if (onThisRoad.roadB3 == NextRoad)
            {
                startPosition = onThisRoad.animPointA.position;
            }
            else
            {
                startPosition = onThisRoad.animPointB.position;
            }
            animType = wayType.straight;
            // A straight curve is shifted 0.033 sideways against transform.right, matching the
            // offset used on straight pieces elsewhere.
            startPosition -= transform.right * 0.033f;//ofset
            evaluationTime = 0.73333f;
        }
        else if (onThisRoad.roadA2 == NextRoad || onThisRoad.roadB2 == NextRoad)
        {
            if (onThisRoad.roadA2 == NextRoad)
            {
                animType = wayType.left;
                evaluationTime = 0.73333f;
                startPosition = onThisRoad.animPointB.position;
                rotation = (int)onThisRoad.transform.eulerAngles.y;
            }
            else
            {
                animType = wayType.right;
                evaluationTime = 0.8193676f;
                startPosition = onThisRoad.animPointA.position;
                // Reversed headings are wrapped into 0 to 359, so the move methods find a matching
                // curve. For example, yaw 270 + 180 = 450 becomes 90.
                rotation = (int)onThisRoad.transform.eulerAngles.y + 180;
                if (rotation >= 360) rotation -= 360;
            }
        }
        else if (onThisRoad.roadA1 == NextRoad)
        {
            animType = wayType.right;
            evaluationTime = 0.8193676f;
            startPosition = onThisRoad.animPointB.position;
            rotation = (int)onThisRoad.transform.eulerAngles.y;
        }
        else
        {
            animType = wayType.left;
            evaluationTime = 0.73333f;
            startPosition = onThisRoad.animPointA.position;
            rotation = (int)onThisRoad.transform.eulerAngles.y + 180;
            if (rotation >= 360) rotation -= 360;
        }
        exception = true;
    }

    /// <summary>
    /// Leaves a station through its right exit. The path search takes its direction from the
    /// station's invertedRoad. For an inverted station the bus picks among B-side links from
    /// animPointA; otherwise among A-side links from animPointB. Each curve starts at 0.108, or at
    /// 3/30 = 0.1 for the same-side turn.
    /// </summary>
    void searchNextWayOutRight()
    {
        NextRoad = RoadStarBrute.searchPath(onThisRoad, targetStation, targetIsHome ? homeStation.city : targetCity, onThisRoad.station.invertedRoad);
        if (onThisRoad.station.invertedRoad)
        {
            if (onThisRoad.roadB3 == NextRoad)
            {
                // Before a straight curve, the heading snaps to the nearest multiple of 90, so
                // 87.6 becomes 90. The 0.033 sideways offset is then taken along the snapped right
                // vector.
                if (transform.eulerAngles.y != 90f)
                {
                    var pom = Mathf.Round(transform.eulerAngles.y / 90f) * 90;
                    transform.eulerAngles = new Vector3(0, pom, 0);
                }

                animType = wayType.straight;
                evaluationTime = 0.108f;
                startPosition = onThisRoad.animPointA.position - transform.right * 0.033f;//ofset
            }
            else if (onThisRoad.roadB2 == NextRoad)
            {
                animType = wayType.right;
                evaluationTime = (3f / 30f);
                startPosition = onThisRoad.animPointA.position;
            }
            else
            {
                animType = wayType.left;
                evaluationTime = 0.108f;
                startPosition = onThisRoad.animPointA.position;
            }
        }
        else
        {
            if (onThisRoad.roadA3 == NextRoad)
            {
                if (transform.eulerAngles.y != 90f)
                {
                    var pom = Mathf.Round(transform.eulerAngles.y / 90f) * 90;
                    transform.eulerAngles = new Vector3(0, pom, 0);
                }
                animType = wayType.straight;
                evaluationTime = 0.108f;
                startPosition = onThisRoad.animPointB.position - transform.right * 0.033f;//offset
            }
            else if (onThisRoad.roadA2 == NextRoad)
            {
                animType = wayType.left;
                evaluationTime = (3f / 30f);
                startPosition = onThisRoad.animPointB.position;
            }
            else
            {
                animType = wayType.right;
                evaluationTime = 0.108f;
                startPosition = onThisRoad.animPointB.position;
            }
        }
        // The heading comes from the station's reference road, wrapped to be non-negative.
        rotation = (int)onThisRoad.station.referenceRoadPosition.eulerAngles.y;
        if (rotation < 0) rotation += 360;
    }

    /// <summary>
    /// Resumes a bus that was queued at its station without a platform. The queued curve,
    /// FromRight_1 or FromLeft_1, tells the entry side. parkLine picks the platform curve and its
    /// braking point, which here differ from the values used on a direct entry. The bus then starts
    /// and leaves the queue.
    /// </summary>
    public void restartToStation()
    {
        if (animType == wayType.Station_fromRight_1)
        {
            switch (parkLine)
            {
                case 0: parkTime = 0.53999996f; animType = wayType.Station_fromRight_1; break;
                case 1: parkTime = ((480f) / 1000f); animType = wayType.Station_fromRight_2; break;
                case 2: parkTime = ((510f) / 1000f); animType = wayType.Station_fromRight_3; break;
            }
        }
        else if (animType == wayType.Station_fromLeft_1)
        {
            switch (parkLine)
            {
                case 0: parkTime = 0.65999997f; animType = wayType.Station_fromLeft_1; break;
                case 1: parkTime = ((580f) / 1000f); animType = wayType.Station_fromLeft_2; break;
                case 2: parkTime = 0.60999995f; animType = wayType.Station_fromLeft_3; break;
            }
        }
        started = true;
        inWaitingList = false;
    }

    /// <summary>
    /// Drives a crashed bus straight ahead from its current pose. Update sees crashed and brakes it
    /// to a stop.
    /// </summary>
    public void crash()
    {
        crashed = true;
        animType = wayType.straight;
        evaluationTime = 0;
        startPosition = transform.position;
        rotation = (int)transform.eulerAngles.y;
    }

    /// <summary>
    /// Moves onto NextRoad and picks the curve for it. A missing NextRoad crashes the bus. The
    /// target station road triggers platform entry or queueing. A bridge body piece starts a ramp.
    /// Otherwise the bus pays running cost and chooses straight, left, right or turn back from the
    /// links on the side it enters.
    /// </summary>
    void searchNextWay()
    {
        if (NextRoad == null)
        {
            crash();
            return;
        }

        // The bus enters NextRoad inverted when the road it leaves is one of NextRoad's A-side
        // links.
        bool inverted = NextRoad.roadA3 == onThisRoad || NextRoad.roadA2 == onThisRoad || NextRoad.roadA1 == onThisRoad;

        onThisRoad = NextRoad;

        if (onThisRoad.station != null && onThisRoad.station == targetStation)
        {
            // Stations on inverted roads flip the side, so the correct entry curve family is
            // chosen.
            if (onThisRoad.station.invertedRoad)
            {
                inverted = !inverted;
            }

            // Permission is asked only once. A bus that already holds a platform, or re-enters,
            // keeps its parkLine.
            if (parkLine == -1)
            {
                parkLine = onThisRoad.station.getParkPermission(this);
            }
            parkInStation = true;
            if (hasBigCollider)
            {
                hasBigCollider = false;
                sphereCol.radius = smallRadius;
            }

            if (inverted)
            {
                switch (parkLine)
                {
                    case 0: parkTime = (480f / 1000f); animType = wayType.Station_fromRight_1; break;
                    case 1: parkTime = 0.45999998f; animType = wayType.Station_fromRight_2; break;
                    case 2: parkTime = 0.48000002f; animType = wayType.Station_fromRight_3; break;
                    // No platform is free. The bus is set to the first curve and joins the queue
                    // once; Update then brakes it until restartToStation runs.
                    case -1:
                        animType = wayType.Station_fromRight_1;
                        if (!inWaitingList)
                        {
                            onThisRoad.station.waitingListOfIncomingBuses.Enqueue(this);
                            inWaitingList = true;
                        }
                        break;
                    default: break;
                }
            }
            else
            {
                switch (parkLine)
                {
                    case 0: parkTime = (620f / 1000f); animType = wayType.Station_fromLeft_1; break;
                    case 1: parkTime = (570f / 1000f); animType = wayType.Station_fromLeft_2; break;
                    case 2: parkTime = 0.593f; animType = wayType.Station_fromLeft_3; break;
                    case -1:
                        animType = wayType.Station_fromLeft_1;
                        if (!inWaitingList)
                        {
                            onThisRoad.station.waitingListOfIncomingBuses.Enqueue(this);
                            inWaitingList = true;
                        }
                        break;
                    default: break;
                }
            }
            // All station entries start from the station's animStartA point with the station's
            // heading, wrapped to be non-negative.
            startPosition = onThisRoad.station.animStartA.transform.position;
            rotation = (int)onThisRoad.station.transform.eulerAngles.y;
            if (rotation < 0) rotation += 360;
        }
        else
        {
            NextRoad = RoadStarBrute.searchPath(onThisRoad, targetStation, targetIsHome ? homeStation.city : targetCity, inverted);
            // With no path found, the bus targets the road it is on, which ends in a turnBack
            // below.
            if (NextRoad == null)
            {
                NextRoad = onThisRoad;
            }
            // Ramp check: bodyResult at 102 or above marks a bridge body piece. The ramp goes up
            // when the next piece's bodyResult exceeds 90, otherwise down. Such pieces cost double
            // and return before the regular cost and curve choice.
            if (onThisRoad.bodyResult >= 102) // body
            {
                if (transform.eulerAngles.y != 90f)
                {
                    var pom = Mathf.Round(transform.eulerAngles.y / 90f) * 90;
                    transform.eulerAngles = new Vector3(0, pom, 0);
                }
                startPosition = onThisRoad.animPointA.position - transform.right * 0.033f;//ofset
                if (NextRoad.bodyResult > 90) // result
                {
                    animType = wayType.bridgeRampUp;
                }
                else
                {
                    animType = wayType.bridgeRampDown;
                }
                accumulatedCost += moveCost * 2;
                rotation = Mathf.RoundToInt(transform.eulerAngles.y / 90f) * 90;
                if (rotation >= 360)
                {
                    rotation -= 360;
                }
                return;
            }



            accumulatedCost += moveCost;
            // Charges whole units only. At 0.05 per piece the fraction builds up, and each time it
            // passes 1, one unit is paid and recorded as a running cost.
            if (accumulatedCost > 1f)
            {
                accumulatedCost--;
                GUI_Tycoon.instance.pay(1);
                DataStorage.instance.addPayment(DataStorage.kindOfPayment.run, 1, DataStorage.kindOfSource.bus, 0);


            }


            // Entering inverted, the bus uses the B-side links and starts at animPointA with the
            // road's heading reversed. Link 3 goes straight, link 2 turns right, link 1 turns
            // left, and a NextRoad on none of them means a U-turn.
            if (inverted)
            {
                if (onThisRoad.roadB3 == NextRoad)
                {
                    animType = wayType.straight;
                    if (transform.eulerAngles.y != 90f)
                    {
                        var pom = Mathf.Round(transform.eulerAngles.y / 90f) * 90;
                        transform.eulerAngles = new Vector3(0, pom, 0);
                    }
                    startPosition = onThisRoad.animPointA.position - transform.right * 0.033f;//ofset
                }
                else if (onThisRoad.roadB2 == NextRoad)
                {
                    animType = wayType.right;
                    startPosition = onThisRoad.animPointA.position;
                }
                else
                {
                    if (onThisRoad.roadB1 == NextRoad)
                    {
                        animType = wayType.left;
                    }
                    else
                    {
                        animType = wayType.turnBack;
                    }
                    startPosition = onThisRoad.animPointA.position;
                }
                rotation = (int)onThisRoad.transform.eulerAngles.y + 180;
                if (rotation >= 360) rotation -= 360;
            }
            else
            {
                // Entering normally, the bus uses the A-side links from animPointB with the road's
                // own heading. Link 3 goes straight, link 2 turns left, link 1 turns right, and
                // anything else means a U-turn.
                if (onThisRoad.roadA3 == NextRoad)
                {
                    if (transform.eulerAngles.y != 90f)
                    {
                        var pom = Mathf.Round(transform.eulerAngles.y / 90f) * 90;
                        transform.eulerAngles = new Vector3(0, pom, 0);
                    }
                    animType = wayType.straight;
                    startPosition = onThisRoad.animPointB.position - transform.right * 0.033f;//ofset
                }
                else if (onThisRoad.roadA2 == NextRoad)
                {
                    animType = wayType.left;
                    startPosition = onThisRoad.animPointB.position;
                }
                else
                {
                    if (onThisRoad.roadA1 == NextRoad)
                    {
                        animType = wayType.right;
                    }
                    else
                    {
                        animType = wayType.turnBack;
                    }
                    startPosition = onThisRoad.animPointB.position;
                }
                rotation = (int)onThisRoad.transform.eulerAngles.y; // direction of way
                if (rotation < 0) rotation += 360;
            }
        }

    }

    /// <summary>
    /// Picks the exit curve after a platform stop. If the bus is not on a station road, it first
    /// moves to the departure station's road: the nearest target city station when heading home,
    /// otherwise the home station. A different road object at the same midpoint is destroyed at
    /// that point.
    /// </summary>
    void getOutOfStation()
    {
        if (onThisRoad == null || onThisRoad.station == null)
        {
            if (targetIsHome)
            {
                int min = 0;
                float min_f = float.MaxValue;
                for (int i = 0; i < targetCity.allBusStations.Count; i++)
                {
                    float pom = Vector3.Distance(targetCity.allBusStations[i].road.transform.position, transform.position);
                    if (pom < min_f)
                    {
                        min_f = pom;
                        min = i;
                    }
                }
                if (onThisRoad != null && onThisRoad != targetCity.allBusStations[min].road && onThisRoad.midPoint.position== targetCity.allBusStations[min].road.midPoint.position)
                {
                    Destroy(onThisRoad.activeObjectBody);
                    Destroy(onThisRoad.gameObject);
                    print("Destr" + onThisRoad.midPoint.position);
                }
                onThisRoad = targetCity.allBusStations[min].road;
            }
            else
            {
                if (onThisRoad != null && onThisRoad != homeStation.road && onThisRoad.midPoint.position == homeStation.road.midPoint.position)
                {
                    Destroy(onThisRoad.activeObjectBody);
                    Destroy(onThisRoad.gameObject);
                    print("Destr" + onThisRoad.midPoint.position);
                }
                onThisRoad = homeStation.road;
            }
        }

        // On an inverted station the A-side links are used. A3 exits straight, A1 exits with
        // outOfStationLeftRight, A2 with outOfStationLeftLeft, and a missing A1 gives
        // outOfStationLeftLeft. Any other NextRoad uses the right exit.
        if (onThisRoad.station.invertedRoad)
        {
            if (onThisRoad.roadA3 == NextRoad) // go stright
            {
                animType = wayType.outOfStationLeftStraight;
            }
            else if (onThisRoad.roadA1 == NextRoad || onThisRoad.roadA2 == NextRoad) // my lines
            {
                if (onThisRoad.roadA1 == null) // dead end
                {
                    animType = wayType.outOfStationLeftLeft;
                }
                else
                {
                    // The nearer link is judged by squared distance from each link's midpoint to
                    // the station. A missing A2 counts as A1 being nearer.
                    if ((onThisRoad.roadA2 == null) || Vector3.SqrMagnitude(onThisRoad.roadA1.midPoint.position - onThisRoad.station.transform.position) < Vector3.SqrMagnitude(onThisRoad.roadA2.midPoint.position - onThisRoad.station.transform.position))
                    {
                        if (onThisRoad.roadA1 == NextRoad)
                        {
                            animType = wayType.outOfStationLeftRight;
                        }
                        else
                        {
                            animType = wayType.outOfStationLeftLeft;
                        }
                    }
                    else if (onThisRoad.roadA2 == NextRoad)
                    {
                        animType = wayType.outOfStationLeftLeft;
                    }
                    else
                    {
                        animType = wayType.outOfStationLeftRight;
                    }
                }
            }
            else if (onThisRoad.roadA2 != NextRoad) // oneway or other shit
            {
                animType = wayType.outOfStationRight;
            }
        }
        else if (onThisRoad.roadB3 == NextRoad) // go stright
        {
            animType = wayType.outOfStationLeftStraight;
        }
        else if (onThisRoad.roadB1 == NextRoad || onThisRoad.roadB2 == NextRoad) // my lines
        {
            if (onThisRoad.roadB1 == null) // dead end
            {
                animType = wayType.outOfStationLeftRight;
            }
            else
            {
                if ((onThisRoad.roadB2 == null) || Vector3.SqrMagnitude(onThisRoad.roadB1.midPoint.position - onThisRoad.station.transform.position) < Vector3.SqrMagnitude(onThisRoad.roadB2.midPoint.position - onThisRoad.station.transform.position))
                {
                    if (onThisRoad.roadB1 == NextRoad)
                    {
                        animType = wayType.outOfStationLeftLeft;
                    }
                    else
                    {
                        animType = wayType.outOfStationLeftRight;
                    }
                }
                else if (onThisRoad.roadB1 == NextRoad)
                {
                    animType = wayType.outOfStationLeftLeft;
                }
                else
                {
                    animType = wayType.outOfStationLeftRight;
                }
            }
        }
        else // oneway or other shit
        {
            animType = wayType.outOfStationRight;
        }
    }

    /// <summary>
    /// Sets the progress factor for the curve just chosen. Update divides the overshoot by the old
    /// factor before this call and multiplies by the new one after it.
    /// </summary>
    public void setMultiplier()
    {
        switch (animType)
        {
            case wayType.straight: typeMultiplier = 1f; break;
            case wayType.bridgeRampUp: typeMultiplier = 0.72149f; break;
            case wayType.bridgeRampDown: typeMultiplier = 0.72149f; break;
            case wayType.bridgeRampDownStraight: typeMultiplier = 3.6585f; break;
            // Left turns advance at the base rate, since 30/30 is 1.
            case wayType.left: typeMultiplier = ((30f / 30f)); break;
            case wayType.right: typeMultiplier = straightMultiplier; break;
            case wayType.Station_fromLeft_1: typeMultiplier = nastupiste1Multiplier; break;
            case wayType.Station_fromLeft_2: typeMultiplier = nastupiste2Multiplier; break;
            case wayType.Station_fromLeft_3: typeMultiplier = nastupiste3Multiplier; break;
            case wayType.Station_fromRight_1: typeMultiplier = nastupiste1MultiplierI; break;
            case wayType.Station_fromRight_2: typeMultiplier = nastupiste2MultiplierI; break;
            case wayType.Station_fromRight_3: typeMultiplier = nastupiste3MultiplierI; break;
            case wayType.outOfStationLeftLeft: typeMultiplier = stationOutLeft; break;
            case wayType.outOfStationLeftRight: typeMultiplier = stationOutRight; break;
            case wayType.outOfStationLeftStraight: typeMultiplier = stationOutStraight; break;
            case wayType.outOfStationRight: typeMultiplier = stationOutContinue; break;
            case wayType.turnBack: typeMultiplier = turnBackMultiplier; break;
        }
    }

    /// <summary>
    /// Places the bus on the curve for its current piece type, using startPosition, rotation and
    /// evaluationTime.
    /// </summary>
    public void calculateAnimation()
    {
        switch (animType)
        {
            case wayType.straight: moveStraight(); break;
            case wayType.bridgeRampUp: moveRampUp(); break;
            case wayType.bridgeRampDown: moveRampDownStraight(); break;
            case wayType.bridgeRampDownStraight: afterRampStraight(); break;
            case wayType.left: moveLeft(); break;
            case wayType.right: moveRight(); break;
            case wayType.Station_fromLeft_1: moveStationFromLeft_1(); break;
            case wayType.Station_fromLeft_2: moveStationFromLeft_2(); break;
            case wayType.Station_fromLeft_3: moveStationFromLeft_3(); break;
            case wayType.outOfStationLeftLeft: moveOutLeft(); break;
            case wayType.outOfStationLeftRight: moveOutRight(); break;
            case wayType.outOfStationLeftStraight: moveOutStraight(); break;
            case wayType.outOfStationRight: moveContinue(); break;
            case wayType.Station_fromRight_1: moveStationFromRight_1(); break;
            case wayType.Station_fromRight_2: moveStationFromRight_2(); break;
            case wayType.Station_fromRight_3: moveStationFromRight_3(); break;
            case wayType.turnBack: moveBack(); break;
        }
    }

    /// <summary>
    /// Station left exit. The position is startPosition plus the curve's point at evaluationTime,
    /// and the yaw comes from the curve. Each of the headings 0, 90, 180 and 270 has its own curve,
    /// and any other rotation value leaves the transform unchanged.
    /// </summary>
    public void moveOutLeft()
    {
        float rot = 0;
        switch (rotation)
        {
            case 0:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_exitLeft.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 90:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_90_exitLeft.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 180:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_180_exitLeft.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 270:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_270_exitLeft.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
        }
    }

    /// <summary>
    /// Station right-turn exit, placed the same way from the exitRight curve for the current
    /// heading.
    /// </summary>
    public void moveOutRight()
    {
        float rot = 0;
        switch (rotation)
        {
            case 0:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_exitRight.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 90:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_90_exitRight.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 180:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_180_exitRight.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 270:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_270_exitRight.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
        }
    }

    /// <summary>
    /// Straight station exit, using the exitNarrow curves for each heading.
    /// </summary>
    public void moveOutStraight()
    {
        float rot = 0;
        switch (rotation)
        {
            case 0:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_exitNarrow.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 90:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_90_exitNarrow.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 180:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_180_exitNarrow.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 270:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_270_exitNarrow.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
        }
    }

    /// <summary>
    /// Platform 0 entry from the left side, on the lvl1 inner curves.
    /// </summary>
    public void moveStationFromLeft_1()
    {
        float rot = 0;
        switch (rotation)
        {
            case 0:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_lvl1.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 90:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_lvl1_90.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 180:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_lvl1_180.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 270:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_lvl1_270.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
        }
    }
    /// <summary>
    /// Platform 0 entry from the right side, on the lvl1 outer curves.
    /// </summary>
    public void moveStationFromRight_1()
    {
        float rot = 0;
        switch (rotation)
        {
            case 0:
                transform.position = startPosition + CurveManager.instance.stanice_Outer_lvl1.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 90:
                transform.position = startPosition + CurveManager.instance.stanice_Outer_lvl1_90.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 180:
                transform.position = startPosition + CurveManager.instance.stanice_Outer_lvl1_180.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 270:
                transform.position = startPosition + CurveManager.instance.stanice_Outer_lvl1_270.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
        }
    }
    /// <summary>
    /// Right-exit continuation from the station, on the exitContinue curves. The starting
    /// evaluationTime comes from the curve choice made on the previous piece.
    /// </summary>
    public void moveContinue()
    {
        float rot = 0;
        switch (rotation)
        {
            case 0:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_exitContinue.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 90:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_90_exitContinue.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 180:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_180_exitContinue.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 270:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_270_exitContinue.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
        }
    }
    /// <summary>
    /// Station_fromLeft_3 is placed on the lvl2 inner curves.
    /// </summary>
    public void moveStationFromLeft_3()
    {
        float rot = 0;
        switch (rotation)
        {
            case 0:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_lvl2.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 90:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_lvl2_90.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 180:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_lvl2_180.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 270:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_lvl2_270.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
        }
    }
    /// <summary>
    /// Station_fromLeft_2 is placed on the lvl3 inner curves.
    /// </summary>
    public void moveStationFromLeft_2()
    {
        float rot = 0;
        switch (rotation)
        {
            case 0:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_lvl3.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 90:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_lvl3_90.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 180:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_lvl3_180.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 270:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_lvl3_270.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
        }
    }

    /// <summary>
    /// Station_fromRight_3 is placed on the lvl2 outer curves.
    /// </summary>
    public void moveStationFromRight_3()
    {
        float rot = 0;
        switch (rotation)
        {
            case 0:
                transform.position = startPosition + CurveManager.instance.stanice_Outer_lvl2.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 90:
                transform.position = startPosition + CurveManager.instance.stanice_Outer_lvl2_90.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 180:
                transform.position = startPosition + CurveManager.instance.stanice_Outer_lvl2_180.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 270:
                transform.position = startPosition + CurveManager.instance.stanice_Outer_lvl2_270.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
        }
    }
    /// <summary>
    /// Station_fromRight_2 is placed on the lvl3 outer curves. As with the others, only the four
    /// right-angle headings move the bus.
    /// </summary>
    public void moveStationFromRight_2()
    {
        float rot = 0;
        switch (rotation)
        {
            case 0:
                transform.position = startPosition + CurveManager.instance.stanice_Outer_lvl3.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 90:
                transform.position = startPosition + CurveManager.instance.stanice_Outer_lvl3_90.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 180:
                transform.position = startPosition + CurveManager.instance.stanice_Outer_lvl3_180.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
            case 270:
                transform.position = startPosition + CurveManager.instance.stanice_Outer_lvl3_270.getPointInterpolated(evaluationTime, out rot);
                transform.eulerAngles = new Vector3(0, rot, 0);
                break;
        }
    }
}
