/*
 * Moves a cargo truck over the road grid between its home depot and a target depot, one curve
 * segment at a time. Each frame, Update first decides whether to brake for the cars in
 * triggeringBuses, trains or a crash. It then advances evaluationTime by speed × deltaTime ×
 * typeMultiplier. When evaluationTime passes 1, the truck either unloads at its destination depot
 * or picks its next segment. That step always runs setNextWay, then setMultiplier, then
 * calculateAnimation, so the new curve and its speed scale are in place before the truck is
 * positioned. loadBus takes goods from the depot's city and plans the route with RoadStarBrute.
 * unloadBus stores the goods in the city warehouse and queues the truck at the depot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TruckScript : CarScript
{
    /// <summary>
    /// Caps how many units one trip can carry in loadBus, and picks the prefab in loadBusFromSave
    /// and the refund in recycleBus (cases 1, 2 and 3).
    /// </summary>
    public int level;
    /// <summary>
    /// Cargo meshes; loadBus, unloadBus and upgrade switch on the one that matches resource.
    /// </summary>
    public GameObject coalLoad;
    public GameObject woodLoad;
    public GameObject oilLoad;
    public GameObject boxLoad;
    public GameObject bricksLoad;
    /// <summary>
    /// Slot of this truck in homeStation.trucks; recycleBus may move the truck from slot index+5
    /// down into this slot.
    /// </summary>
    public int indexInStation;
    public TruckDepot homeStation;
    public TruckDepot targetStation;
    /// <summary>
    /// Pending destination; unloadBus makes it targetStation on the next unload at a city that has
    /// a warehouse.
    /// </summary>
    public TruckDepot newTarget;
    public float multiplier;
    /// <summary>
    /// Flipped by loadBus: true means the loaded truck is driving to homeStation, false means it is
    /// driving to targetStation.
    /// </summary>
    public bool targetIsHome;
    public Sprite icon;
    /// <summary>
    /// Set from the city's production in loadBus; reset to empty only after unloadBus has stored
    /// every loaded unit.
    /// </summary>
    public GameManager.Resource resource = GameManager.Resource.empty;
    /// <summary>
    /// Duration of the last finished trip, measured from TimeOnTheRoute (the Time.time of
    /// departure); -1 until one is recorded.
    /// </summary>
    public float lastRouteTime = -1;
    public float TimeOnTheRoute = -1;
    public AudioSource audio;
    public SphereCollider sphereCol;
    public int loadedCapacity;
    /// <summary>
    /// Absolute Time.time at which Update calls loadBus; 0 means nothing is pending, and while it
    /// is in the future Update returns at once.
    /// </summary>
    public float waitTime;
    /// <summary>
    /// Seconds the truck stands at the destination depot before loading again.
    /// </summary>
    const float loadTime = 3;
    /// <summary>
    /// Per-curve speed scales that setMultiplier assigns to typeMultiplier; a smaller value makes
    /// the same segment take longer at the same speed.
    /// </summary>
    const float straightMultiplier = 1.1173185f;
    /// <summary>
    /// Collider radii: small near depots, big once speed exceeds bigRadius.
    /// </summary>
    public const float smallRadius = 0.125f;
    public const float bigRadius = 0.175f;
    const float depotInLeft = 0.9633355f;
    const float depotInRight = 0.89037526f;
    const float depotOutLeft = 0.8306821f;
    const float depotOutRight = 1.0766813f;
    const float turnBackMultiplier = 0.777339f;
    /// <summary>
    /// Set by getOutOfStation so that Update leaves its preset start evaluationTime unscaled;
    /// Update clears it again.
    /// </summary>
    bool exception;

    /// <summary>
    /// Set after loading; Update calls the depot's unlogTruck once evaluationTime passes 0.5 on the
    /// following curve.
    /// </summary>
    public bool waitToUnlogTimer;
    /// <summary>
    /// Deadline for the stuck-truck warning; it is pushed ActiveTimeChecker seconds ahead while the
    /// truck is moving or still braking.
    /// </summary>
    float lastActiveTime;
    /// <summary>
    /// True while WarningMaker is showing this truck as stuck, so the warning is shown and hidden
    /// only once each.
    /// </summary>
    bool imobileActive;

    public const float ActiveTimeChecker = 300;

    /// <summary>
    /// Grows by moveCost for each road segment entered, and by 2 × moveCost more on bridges; each
    /// whole unit is paid out in searchNextWay.
    /// </summary>
    public float accumulatedCost;
    public float moveCost = 0.05f;

    /// <summary>
    /// While false, Update does nothing after the waitTime check.
    /// </summary>
    public bool started;
    public AudioClip startSound;
    public AudioClip ongoingSound;
    public AudioClip stopSound;

    private void Awake()
    {
        // Registers this truck's audio source and the truck itself in the global lists as soon as
        // the object exists.
        GUI_Tycoon.instance.allAudioSources.Add(audio);
        GameManager.instance.allTrucks.Add(this);
    }

    private void OnMouseEnter()
    {
        // Hovering shows the truck info canvas for this truck.
        GUI_Tycoon.instance.activateTruckCanvas(this);
    }

    private void OnMouseExit()
    {
        // A canvas pinned by a click (hardActive) stays open when the pointer leaves.
        if (!GUI_Tycoon.instance.truckCanvas.hardActive)
        {
            GUI_Tycoon.instance.truckCanvas.deactivate();
        }
        GUI_Tycoon.instance.tooltipGO.SetActive(false);
    }

    private void OnMouseOver()
    {
        // Clicking while the canvas is shown pins it.
        if (Input.GetMouseButtonDown(0) && GUI_Tycoon.instance.truckCanvas.activated)
        {
            GUI_Tycoon.instance.truckCanvas.hardActive = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // A pending wait blocks all movement. When it expires, loadBus runs; if the city is still
        // empty, loadBus sets started false and a new wait one second later, so the truck polls
        // once per second.
        if (waitTime > 0)
        {
            if (waitTime < Time.time)
            {
                started = true;
                waitTime = 0;
                loadBus();
            }
            else
            {
                return;
            }
        }

        if (!started)
        {
            return;
        }
        // givesOrder starts true whenever any car is listed in triggeringBuses; the branches below
        // then decide whether this truck really has to yield.
        CalcCollisions();

        givesOrder = triggeringBuses.Count > 0;

        if (givesOrder) //priorita
        {
            // Late in a right turn the truck yields only in narrow cases. Between 0.7 and 0.825 it
            // yields to active straight-moving cars bound for the same NextRoad. After 0.825 it
            // yields to cars that have just started (evaluationTime below 0.15) on the same road
            // and lie more than 0.025 along this truck's negative local z.
            if (animType == wayType.right && evaluationTime > 0.7f)
            {
                givesOrder = false;
                if (evaluationTime <= 0.825f)
                {
                    for (int i = 0; i < triggeringBuses.Count; i++)
                    {
                        triggerCar = triggeringBuses[i];
                        if (triggerCar == null)
                        {
                            // Destroyed cars are removed in place; i-- keeps the loop on the
                            // element that shifted into this index.
                            triggeringBuses.RemoveAt(i); i--;
                            continue;
                        }
                        if (triggerCar.isActiveAndEnabled)
                        {
                            if (triggerCar.animType == wayType.straight)
                            {
                                if (triggerCar.NextRoad == NextRoad)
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
                    for (int i = 0; i < triggeringBuses.Count; i++)
                    {
                        triggerCar = triggeringBuses[i];
                        if (triggerCar == null)
                        {
                            triggeringBuses.RemoveAt(i); i--;
                            continue;
                        }
                        if (triggerCar.isActiveAndEnabled)
                        {
                            if (triggerCar.evaluationTime < 0.15f)
                            {
                                if (triggerCar.onThisRoad == onThisRoad)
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
                }
            }
            else
            {
                givesOrder = false;
                for (int i = 0; i < triggeringBuses.Count; i++)
                {
                    if (triggeringBuses[i] == null)
                    {
                        triggeringBuses.RemoveAt(i); i--;
                        continue;
                    }
                    triggerCar = triggeringBuses[i];
                    // relPos is the other car's offset in this truck's local axes; relVel is this
                    // truck's local z offset as seen from the other car, less 0.001.
                    Vector3 relPos = transform.InverseTransformDirection(triggerCar.transform.position - transform.position);
                    float relVel = triggerCar.transform.InverseTransformDirection(transform.position - triggerCar.transform.position).z - 0.001f;

                    // A car is considered only if its local z is below -0.025 and below 1.25 ×
                    // relVel, and if it lies within smallRadius sideways.
                    if (relPos.z < -0.025f && relPos.z < relVel * 1.25f)
                    {
                        if (Mathf.Abs(relPos.x) < smallRadius)
                        {
                            if (relVel >= 0 || animType != wayType.right)
                            {
                                // For straight driving, a car with a different rotation that is
                                // not past 0.825 counts only if it also drives straight and this
                                // truck faces 0 or 180. Example: this truck at 0 and a straight
                                // car at 90 make this truck yield; this truck at 90 and the car at
                                // 0 skip that car with continue.
                                if (animType == wayType.straight || animType == wayType.bridgeRampDownStraight)
                                {
                                    if (triggerCar.rotation != rotation && triggerCar.evaluationTime <= 0.825f)
                                    {
                                        if (triggerCar.animType == wayType.straight || triggerCar.animType == wayType.bridgeRampDownStraight)
                                        {
                                            if (rotation == 0 || rotation == 180)
                                            {
                                                givesOrder = true;
                                                // Besides the braking below, speed drops to 70% on
                                                // each frame this condition holds.
                                                if (instaStopDistance < relPos.z)
                                                {
                                                    speed *= 0.7f;
                                                }
                                            }
                                        }
                                        continue;
                                    }
                                }
                                givesOrder = true;
                                if (instaStopDistance < relPos.z)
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

        // The truck stops for trains only between 0.4 and 0.85 of its curve and only below height
        // 0.1; yielding or a crash stops it anywhere.
        if ((trainCollisions && evaluationTime > 0.4f && evaluationTime < 0.85f && transform.position.y < 0.1f) || (givesOrder || crashed)) // prave je na prezbrojce
        {
            if (speed > 0)
            {
                // Braking is clamped at zero so speed never goes negative.
                speed = Mathf.Max(speed - Time.deltaTime * breakingSpeed, 0);

                // The stop clip is started once; the check on the current clip keeps it from
                // restarting every frame.
                if (audio.clip != stopSound)
                {
                    audio.clip = stopSound;
                    audio.loop = false;
                    audio.Play();
                }

                // Braking still counts as activity, so the stuck deadline moves ahead and any
                // stuck warning is hidden.
                lastActiveTime = Time.time + ActiveTimeChecker;
                if (imobileActive)
                {
                    imobileActive = false;
                    WarningMaker.instance.hideBus(this);
                }
            }
            else
            {
                // Only when fully stopped past the deadline does the stuck warning appear, once,
                // until the truck moves again.
                if (!imobileActive && lastActiveTime < Time.time)
                {
                    WarningMaker.instance.displayStuckedBus(this);
                    imobileActive = true;
                }
            }
        }
        else
        {
            if (speed < maxSpeed)
            {
                // Acceleration is added without clamping, so speed can pass maxSpeed by at most
                // one frame's step.
                speed += Time.deltaTime * acceleration;

                // Restarting after a stop plays the start clip; waitForSoundSwitch then swaps in
                // the looping clip.
                if (audio.clip == stopSound)
                {
                    audio.clip = startSound;
                    audio.loop = true;
                    audio.Play();
                    StartCoroutine(waitForSoundSwitch(startSound.length));
                }
            }

            lastActiveTime = Time.time + ActiveTimeChecker;
            if (imobileActive)
            {
                imobileActive = false;
                WarningMaker.instance.hideBus(this);
            }
        }

        // Example: speed 0.5, deltaTime 0.02 and typeMultiplier 1 add 0.01 per frame, so a segment
        // takes 100 frames.
        evaluationTime += speed * Time.deltaTime * typeMultiplier;

        if (waitToUnlogTimer)
        {
            if (evaluationTime > 0.5f)
            {
                onThisRoad.depot.unlogTruck();
                waitToUnlogTimer = false;
            }
        }

        // This compares speed against the radius constant; the collider shrinks back to
        // smallRadius in searchNextWay when the truck reaches its destination depot.
        if (!hasBigCollider && speed > bigRadius)
        {
            hasBigCollider = true;
            sphereCol.radius = bigRadius;
        }

        // Past 1 the current curve is finished.
        if (evaluationTime > 1)
        {
            // At the destination depot, loading is scheduled loadTime seconds ahead. setNextWay
            // turns the finished entry curve into a departure curve, so the truck waits already
            // placed for leaving. The return skips the overshoot rescaling.
            if ((targetIsHome && onThisRoad.depot == homeStation) || (!targetIsHome && onThisRoad.depot == targetStation))
            {
                waitTime = loadTime + Time.time;
                unloadBus();
                evaluationTime = 0;
                setNextWay();
                setMultiplier();
                calculateAnimation();
                return;
            }
            else
            {
                // The overshoot past 1 is carried into the next curve: divided by the old
                // multiplier, then multiplied by the new one. Example: 1.02 with old multiplier
                // 0.5 gives 0.04, and a right turn (1.1173185) then starts at about 0.0447.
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
                    exception = false;
                }
            }
        }
        calculateAnimation();
    }

    // put autobus onto the road ( when is created through scene )
    public void prepareToRide()
    {
        if (onThisRoad == null)
        {
            onThisRoad = homeStation.road;
            if (targetStation != null)
            {
                started = true;
                targetIsHome = true;
                if (isActiveAndEnabled)
                {
                    loadBus();
                }
            }
        }
        else
        {
            if (isActiveAndEnabled)
            {
                loadBus();
            }
        }
    }

    // instantiates the truck asset 
    public static TruckScript loadBusFromSave(int level)
    {

        // Levels other than 1 to 3 return null.
        switch (level)
        {
            case 1:
                return Instantiate(GameManager.instance.truckA).GetComponent<TruckScript>();

            case 2:
                return Instantiate(GameManager.instance.truckB).GetComponent<TruckScript>();

            case 3:
                return Instantiate(GameManager.instance.truckC).GetComponent<TruckScript>();
        }
        return null;

    }

    // turns on the visual resource objects  on truck
    public void loadBus()
    {
        // Fewer than one unit in the city means no trip: the truck stops and Update retries one
        // second later.
        if (onThisRoad.depot.city.resources < 1)
        {
            started = false;
            waitTime = Time.time + 1;
            return;
        }

        // Start of the trip, used by unloadBus to compute lastRouteTime.
        TimeOnTheRoute = Time.time;
        resource = onThisRoad.depot.city.production;

        // Example: 2.7 units in the city and level 3 give min(2, 3) = 2 loaded, leaving 0.7.
        loadedCapacity = Mathf.Min(Mathf.FloorToInt(onThisRoad.depot.city.resources), level);

        onThisRoad.depot.city.resources -= loadedCapacity;

        // The empty resource matches no case, so no cargo mesh is shown.
        switch (resource)
        {
            case GameManager.Resource.bricks:
                bricksLoad.SetActive(true);
                break;
            case GameManager.Resource.wood:
                woodLoad.SetActive(true);
                break;
            case GameManager.Resource.oil:
                oilLoad.SetActive(true);
                break;
            case GameManager.Resource.containers:
                boxLoad.SetActive(true);
                break;
            case GameManager.Resource.coal:
                coalLoad.SetActive(true);
                break;
        }

        // targetIsHome still describes the trip just finished, so the path goes to the opposite
        // depot, and the flag is then flipped to match the new trip.
        if (targetIsHome)
        {
            NextRoad = RoadStarBrute.searchPathFirstTruck(onThisRoad, targetStation, true);
            targetIsHome = false;
        }
        else
        {
            NextRoad = RoadStarBrute.searchPathFirstTruck(onThisRoad, homeStation, true);
            targetIsHome = true;
        }

        // The truck canvas is refreshed only when it is showing this truck.
        if (GUI_Tycoon.instance.truckCanvas.activated && GUI_Tycoon.instance.truckCanvas.activeTruck == this)
        {
            GUI_Tycoon.instance.truckCanvas.updatePassangerDetails();
            GUI_Tycoon.instance.truckCanvas.checkUpdate();
        }

        audio.clip = startSound;
        audio.Play();
        StartCoroutine(waitForSoundSwitch(startSound.length));

        // Chooses the depot exit curve from the side of the road that NextRoad is on.
        getInStation();

        waitToUnlogTimer = true;
    }

    // change sound when zvuk vystupu skonci
    private IEnumerator waitForSoundSwitch(float time)
    {
        // After the start clip's length, the looping driving sound takes over.
        yield return new WaitForSeconds(time);
        audio.clip = ongoingSound;
        audio.loop = true;
        audio.Play();
    }

    // when is truck unloadded
    public void unloadBus()
    {
        // TimeOnTheRoute stays -1 until the first load, so no trip time is recorded before then.
        if (TimeOnTheRoute > 0)
        {
            lastRouteTime = Time.time - TimeOnTheRoute;
        }

        // Without a warehouse nothing is stored, the cargo stays loaded and any pending newTarget
        // is kept.
        if (onThisRoad.depot.city.cityWareHouse == null)
        {
            return;
        }

        if (newTarget != null)
        {
            targetStation = newTarget;
            newTarget = null;
        }

        // The warehouse returns how many units it accepted; those are recorded and whatever it
        // refuses stays in loadedCapacity.
        int stored = 0;

        // stores the resources in city
        switch (resource)
        {
            case GameManager.Resource.bricks:
                stored = onThisRoad.depot.city.cityWareHouse.storeResourcesBricks(loadedCapacity);
                bricksLoad.SetActive(false);
                break;
            case GameManager.Resource.wood:
                stored = onThisRoad.depot.city.cityWareHouse.storeResourcesWood(loadedCapacity);
                woodLoad.SetActive(false);
                break;
            case GameManager.Resource.oil:
                stored = onThisRoad.depot.city.cityWareHouse.storeResourcesOil(loadedCapacity);
                oilLoad.SetActive(false);
                break;
            case GameManager.Resource.containers:
                stored = onThisRoad.depot.city.cityWareHouse.storeResourcesBoxes(loadedCapacity);
                boxLoad.SetActive(false);
                break;
            case GameManager.Resource.coal:
                stored = onThisRoad.depot.city.cityWareHouse.storeResourcesCoal(loadedCapacity);
                coalLoad.SetActive(false);
                break;
        }

        DataStorage.instance.addResources(stored);
        loadedCapacity -= stored;

        // Only a fully emptied truck takes its place at the depot. If another truck already holds
        // the depot, this one is queued in waitingList and deactivated, which stops its Update;
        // otherwise it marks the depot as occupied.
        if (loadedCapacity == 0)
        {
            resource = GameManager.Resource.empty;
            if (onThisRoad.depot.truckInDepot)
            {
                onThisRoad.depot.waitingList.Enqueue(this);
                gameObject.SetActive(false);
            }
            else
            {
                onThisRoad.depot.truckInDepot = true;
            }

            if (GUI_Tycoon.instance.truckCanvas.activated && GUI_Tycoon.instance.truckCanvas.activeTruck == this)
            {
                GUI_Tycoon.instance.truckCanvas.updatePassangerDetails();
            }
        }
    }

    // destroy a bus and return money
    public void recycleBus()
    {
        // Refund is half the level's price, or a quarter after a crash, by integer division;
        // example: price 1000 gives 500, or 250 when crashed.
        int refound = 0;
        switch (level)
        {
            case 1:
                refound = GameManager.instance.truckACost / (crashed ? 4 : 2);
                break;
            case 2:
                refound = GameManager.instance.truckBCost / (crashed ? 4 : 2);
                break;
            case 3:
                refound = GameManager.instance.truckCCost / (crashed ? 4 : 2);
                break;
        }
        GUI_Tycoon.instance.earnMoney(refound);
        // The refund is booked as a negative purchase.
        DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, -refound, DataStorage.kindOfSource.other, 0);

        // change depot  indexes for better fill in (when fum 1-4 and 5 is removed then 5 change with 1)
        if (indexInStation<5)
        {
            // Slot indexInStation+5 is the partner of slots 0 to 4; a truck found there is moved
            // into the slot being freed.
            int newi = indexInStation + 5;
            TruckScript ct = homeStation.trucks[newi];
            if (ct != null)
            {
                homeStation.trucks[newi] = null;
                homeStation.trucks[indexInStation] = ct;
                ct.indexInStation = indexInStation;
            }
        }

        // A crash leaves an explosion object; its emitter is cleaned up and the object destroyed
        // together with the truck.
        if (expl)
        {
            expl.GetComponent<Explosion>().emitter.cleanup();
            Destroy(expl);
        }

        WarningMaker.instance.hideBus(this);
        Destroy(gameObject);
    }

    public void upgrade(GameObject newGo)
    {
        // Replaces this truck with a new prefab at the same pose, copying route, motion state,
        // cargo and station slot. The new truck takes this truck's place in homeStation.trucks and
        // in the truck canvas; this object is then destroyed.
        TruckScript copy = Instantiate(newGo, transform.position, transform.rotation).GetComponent<TruckScript>();

        copy.homeStation = homeStation;
        copy.newTarget = newTarget;
        copy.targetIsHome = targetIsHome;
        copy.targetStation = targetStation;

        copy.accumulatedCost = accumulatedCost;
        copy.animType = animType;
        copy.evaluationTime = evaluationTime;
        copy.hasBigCollider = hasBigCollider;
        // The collider radius is copied explicitly, because the new prefab starts with its own
        // radius.
        if (hasBigCollider)
        {
            copy.sphereCol.radius = bigRadius;
        }
        copy.speed = speed;
        copy.started = started;
        copy.waitTime = waitTime;
        copy.rotation = rotation;
        copy.startPosition = startPosition;
        copy.typeMultiplier = typeMultiplier;

        copy.loadedCapacity = loadedCapacity;
        copy.resource = resource;
        // The new prefab's cargo meshes must be switched on to match the copied resource.
        switch (resource)
        {
            case GameManager.Resource.bricks:
                copy.bricksLoad.SetActive(true);
                break;
            case GameManager.Resource.wood:
                copy.woodLoad.SetActive(true);
                break;
            case GameManager.Resource.oil:
                copy.oilLoad.SetActive(true);
                break;
            case GameManager.Resource.containers:
                copy.boxLoad.SetActive(true);
                break;
            case GameManager.Resource.coal:
                copy.coalLoad.SetActive(true);
                break;
        }

        copy.indexInStation = indexInStation;
        homeStation.trucks[indexInStation] = copy;

        copy.NextRoad = NextRoad;
        copy.onThisRoad = onThisRoad;

        copy.waitToUnlogTimer = waitToUnlogTimer;

        GUI_Tycoon.instance.truckCanvas.activeTruck = copy;

        WarningMaker.instance.hideBus(this);
        Destroy(gameObject);
    }

    private void setNextWay() { //setup start of animation, based on ending current animation


        // Chooses the next curve from the one just finished. Leaving a depot leads to
        // getOutOfStation, which picks the first turn onto the road. Entering a depot leads to
        // getInStation, which picks the departure curve. Every other curve runs a path search for
        // the next road.
        switch (animType)
        {
            // switches
            case wayType.Station_fromLeft:
                getOutOfStation();
                break;
            case wayType.Station_fromRight:
                getOutOfStation();
                break;
            case wayType.Station_toLeft:
                getInStation();
                break;
            case wayType.Station_toRight:
                getInStation();
                break;

            case wayType.turnBack:
                getOutOfTurnBack();
                break;

            case wayType.bridgeRampDown:
                searchNextWayOutTheBridge();
                break;
            default:
                searchNextWay();
                break;
        }
    }

    public void crash()
    {
        // Freezes the truck where it stands: a straight curve starting at the current position
        // with zero progress and speed, and started false. Update then stops doing anything for
        // it.
        crashed = true;
        animType = wayType.straight;
        evaluationTime = 0;
        startPosition = transform.position;
        rotation = (int)transform.eulerAngles.y;
        speed = 0;

        started = false;

        // The explosion gets a random yaw between 0 and 360.
        expl = Instantiate(GameManager.instance.ExplosionCars, transform.position, Quaternion.Euler(0, UnityEngine.Random.Range(0, 360), 0));

        // The stuck warning is shown right away unless it is already up.
        if (!imobileActive)
        {
            // do dat listu neaktivnich busu alarm
            WarningMaker.instance.displayStuckedBus(this);
        }
    }

    public override void CrashIt()
    {
        base.CrashIt();
        // Clears started as well, so Update stops moving the truck after the base crash handling.
        started = false;
    }

    private void getOutOfTurnBack() //turn back animation
    {
        // Acts only after turning back onto the same road. otherHit is true when the truck is
        // nearer OtherPoint than the road's own position, and it tells the path search which end
        // the truck is at.
        if (onThisRoad == NextRoad)
        {
            bool otherHit = Vector3.SqrMagnitude(transform.position - onThisRoad.transform.position) > Vector3.SqrMagnitude(transform.position - onThisRoad.OtherPoint.position);

            NextRoad = RoadStarBrute.searchPathTruck(onThisRoad, targetIsHome ? homeStation : targetStation, otherHit);

            // The new curve starts partway along (0.73333 or 0.8193676). exception stays false
            // here, so Update then multiplies that start by typeMultiplier; for example, a right
            // turn resumes at about 0.8193676 × 1.1173185 ≈ 0.9155.
            if (onThisRoad.roadA3 == NextRoad || onThisRoad.roadB3 == NextRoad)
            {
                if (onThisRoad.roadB3 == NextRoad) // ride around
                {
                    // Links on the B side start at animPointA with the road's yaw + 180; links on
                    // the A side start at animPointB with the road's yaw. The straight case keeps
                    // the current rotation and is shifted 0.033 against transform.right.
                    startPosition = onThisRoad.animPointA.position;
                }
                else
                {
                    startPosition = onThisRoad.animPointB.position;
                }
                animType = wayType.straight; // WAY_STRAIT
                startPosition -= transform.right * 0.033f;
                evaluationTime = 0.733330f;
            }
            else if (onThisRoad.roadA2 == NextRoad || onThisRoad.roadB2 == NextRoad)
            {
                if (onThisRoad.roadA2 == NextRoad) // WAY_LEFT
                {
                    animType = wayType.left;
                    evaluationTime = 0.733330f;
                    startPosition = onThisRoad.animPointB.position;
                    rotation = (int)onThisRoad.transform.eulerAngles.y;
                }
                else
                {
                    animType = wayType.right;
                    evaluationTime = 0.8193676f;
                    startPosition = onThisRoad.animPointA.position;
                    rotation = (int)onThisRoad.transform.eulerAngles.y + 180;
                    if (rotation >= 360)
                    {
                        rotation -= 360;
                    }
                }
            }
            else
            {
                if (onThisRoad.roadA1 == NextRoad) // WAY_RIGHT
                {
                    animType = wayType.right;
                    evaluationTime = 0.8193676f;
                    startPosition = onThisRoad.animPointB.position;
                    rotation = (int)onThisRoad.transform.eulerAngles.y;
                }
                else
                {
                    animType = wayType.left;
                    evaluationTime = 0.733330f;
                    startPosition = onThisRoad.animPointA.position;
                    rotation = (int)onThisRoad.transform.eulerAngles.y + 180;
                    if (rotation >= 360)
                    {
                        rotation -= 360;
                    }
                }
            }
            return;
        }
    }
    private void searchNextWay() // gettint turn when is out of the depot
    {
        // With no next road there is nowhere to drive, so the truck is crashed in place.
        if (NextRoad==null)
        {
            crash();
            return;
        }
        // True when the road just left is one of NextRoad's A-side links, meaning the truck enters
        // NextRoad from its A side.
        bool roadAhit = NextRoad.roadA3 == onThisRoad || NextRoad.roadA2 == onThisRoad || NextRoad.roadA1 == onThisRoad;

        onThisRoad = NextRoad;
        NextRoad = RoadStarBrute.searchPathTruck(onThisRoad, targetIsHome ? homeStation : targetStation, roadAhit);

        // A truck with no target that would drive to the target is turned toward home, and its
        // entry side is flipped.
        if (targetStation == null && !targetIsHome)
        {
            roadAhit = !roadAhit;
            targetIsHome = true;
        }

        if (onThisRoad.depot != null)
        {
            // Reaching the destination depot's road starts the depot entry curve from animStartA
            // with the depot's yaw. An inverted depot swaps left and right. The return skips the
            // running cost.
            if ((targetIsHome && onThisRoad.depot == homeStation) || (!targetIsHome && onThisRoad.depot == targetStation))
            {
                if (onThisRoad.depot.invertedRoad)
                {
                    roadAhit = !roadAhit;
                }

                if (hasBigCollider)
                {
                    hasBigCollider = false;
                    sphereCol.radius = smallRadius;
                }

                if (roadAhit)
                {
                    animType = wayType.Station_toRight;
                }
                else
                {
                    animType = wayType.Station_toLeft;
                }
                startPosition = onThisRoad.depot.animStartA.transform.position;

                rotation = (int)onThisRoad.depot.transform.eulerAngles.y;
                if (rotation < 0)
                {
                    rotation += 360;
                }

                return;
            }
        }

        accumulatedCost += moveCost;
        // With moveCost 0.05, one unit is paid about every twenty segments; the remainder carries
        // over.
        if (accumulatedCost > 1)
        {
            accumulatedCost -= 1;
            GUI_Tycoon.instance.pay(1);
            DataStorage.instance.addPayment(DataStorage.kindOfPayment.run, 1, DataStorage.kindOfSource.other, 0);
        }
        
        // Without a path the truck keeps this road as its next one, so the side checks below pick
        // turnBack unless the road lists itself as a neighbour.
        if (NextRoad == null)
        {
            NextRoad = onThisRoad;
        }

        // On roads whose bodyResult is 102 or more, a ramp curve is used: up when the next road's
        // bodyResult is above 90, down otherwise. Bridges cost 2 × moveCost extra.
        if (onThisRoad.bodyResult >= 102) // bridge stuff
        {
            if (transform.eulerAngles.y != 90)
            {
                // Snaps yaw to the nearest multiple of 90 so the offsets use a clean right vector;
                // example: 89.6 becomes 90.
                float rot = Mathf.Round(transform.eulerAngles.y / 90) * 90;

                transform.eulerAngles = new Vector3(0, rot, 0);
            }

            startPosition = onThisRoad.animPointA.position - transform.right * 0.033f;

            if (NextRoad.bodyResult > 90)
            {
                animType = wayType.bridgeRampUp;
            }
            else
            {
                animType = wayType.bridgeRampDown;
            }
            accumulatedCost += moveCost * 2;

            // The curve functions expect rotation to be exactly 0, 90, 180 or 270.
            rotation = Mathf.RoundToInt(transform.eulerAngles.y / 90) * 90;
            if (rotation >= 360)
            {
                rotation -= 360;
            }
            return;
        }

        // Entering from the A side means leaving by a B-side link. Straight is B3, right is B2 and
        // left is B1, all starting at animPointA and facing the road's yaw + 180. Any other next
        // road is a turnBack.
        if (roadAhit)
        {
            if (onThisRoad.roadB3 == NextRoad)
            {
                animType = wayType.straight;
                if (transform.eulerAngles.y != 90)
                {
                    float rot = Mathf.Round(transform.eulerAngles.y / 90) * 90;
                    transform.eulerAngles = new Vector3(0, rot, 0);
                }
                // Straight lanes are shifted 0.033 against transform.right; turns start on the
                // anim point itself.
                startPosition = onThisRoad.animPointA.position - transform.right * 0.033f;
            }
            else if (onThisRoad.roadB2 == NextRoad)
            {
                animType = wayType.right;
                startPosition = onThisRoad.animPointA.position;
            }
            else if (onThisRoad.roadB1 == NextRoad)
            {
                animType = wayType.left;
                startPosition = onThisRoad.animPointA.position;
            }
            else
            {
                animType = wayType.turnBack;
                startPosition = onThisRoad.animPointA.position;
            }

            rotation = (int)onThisRoad.transform.eulerAngles.y + 180;
            if (rotation >= 360)
            {
                rotation -= 360;
            }
        }
        else
        {
            // Entering from the B side means leaving by an A-side link. Straight is A3, left is A2
            // and right is A1, all starting at animPointB and facing the road's own yaw.
            if (onThisRoad.roadA3 == NextRoad)
            {
                if (transform.eulerAngles.y != 90)
                {
                    float rot = Mathf.Round(transform.eulerAngles.y / 90) * 90;

                    transform.eulerAngles = new Vector3(0, rot, 0);
                }
                animType = wayType.straight;
                startPosition = onThisRoad.animPointB.position - transform.right * 0.033f;
            }
            else if (onThisRoad.roadA2 == NextRoad)
            {
                animType = wayType.left;
                startPosition = onThisRoad.animPointB.position;
            }
            else if (onThisRoad.roadA1 == NextRoad)
            {
                animType = wayType.right;
                startPosition = onThisRoad.animPointB.position;
            }
            else
            {
                animType = wayType.turnBack;
                startPosition = onThisRoad.animPointB.position;
            }

            rotation = (int)onThisRoad.transform.eulerAngles.y;
            if (rotation < 0)
            {
                rotation += 360;
            }
        }
    }


    private void getOutOfStation()
    {
        // If the truck is not on a depot road, it is placed on the road of the depot it is
        // leaving. That is targetStation while heading home, and homeStation otherwise.
        if (onThisRoad==null || onThisRoad.depot == null)
        {
            if (targetIsHome)
            {
                onThisRoad = targetStation.road;
                if (onThisRoad != null)
                {
                    if (onThisRoad != targetStation.road && onThisRoad.midPoint.position == targetStation.road.midPoint.position)
                    {
                        Destroy(onThisRoad.activeObjectBody);
                        Destroy(onThisRoad.gameObject);
                        print("Destr" + onThisRoad.midPoint.position);
                    }
                }
            }
            else
            {
                // A different road object found at the home depot road's midpoint is destroyed
                // before the truck is moved onto homeStation.road.
                if (onThisRoad != null)
                {
                    if (onThisRoad != homeStation.road && onThisRoad.midPoint.position == homeStation.road.midPoint.position)
                    {
                        Destroy(onThisRoad.activeObjectBody);
                        Destroy(onThisRoad.gameObject);
                        print("Destr" + onThisRoad.midPoint.position);
                    }
                }
                onThisRoad = homeStation.road;
            }
        }
        // Uses the same side rules and partial start values as getOutOfTurnBack, but on the depot
        // road.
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
            animType = wayType.straight; // WAY_STRAIT
            startPosition -= transform.right * 0.033f;
            evaluationTime = 0.733330f;
        }
        else if (onThisRoad.roadA2 == NextRoad || onThisRoad.roadB2 == NextRoad)
        {
            if (onThisRoad.roadA2 == NextRoad) // WAY_LEFT
            {
                animType = wayType.left;
                evaluationTime = 0.733330f;
                startPosition = onThisRoad.animPointB.position;
                rotation = (int)onThisRoad.transform.eulerAngles.y;
            }
            else
            {
                animType = wayType.right;
                evaluationTime = 0.8193676f;
                startPosition = onThisRoad.animPointA.position;
                rotation = (int)onThisRoad.transform.eulerAngles.y + 180;
                if (rotation >= 360)
                {
                    rotation -= 360;
                }
            }
        }
        else
        {
            if (onThisRoad.roadA1 == NextRoad) // WAY_RIGHT
            {
                animType = wayType.right;
                evaluationTime = 0.8193676f;
                startPosition = onThisRoad.animPointB.position;
                rotation = (int)onThisRoad.transform.eulerAngles.y;
            }
            else
            {
                animType = wayType.left;
                evaluationTime = 0.733330f;
                startPosition = onThisRoad.animPointA.position;
                rotation = (int)onThisRoad.transform.eulerAngles.y + 180;
                if (rotation >= 360)
                {
                    rotation -= 360;
                }
            }
        }

        // Tells Update not to scale the preset evaluationTime by typeMultiplier.
        exception = true;
    }

    public void getInStation()
    {
        // NextRoad on an A-side link normally means leaving to the right; an inverted depot road
        // swaps this to the left.
        if(onThisRoad.depot.invertedRoad)
        {
            if (NextRoad == onThisRoad.roadA1 || NextRoad == onThisRoad.roadA2 || NextRoad == onThisRoad.roadA3)
            {
                animType = wayType.Station_fromLeft;
                return;
            }
            else
            {
                animType = wayType.Station_fromRight;
            }
        }
        else
        {
            if (NextRoad == onThisRoad.roadA1 || NextRoad == onThisRoad.roadA2 || NextRoad == onThisRoad.roadA3)
            {
                animType = wayType.Station_fromRight;
            }
            else
            {
                animType = wayType.Station_fromLeft;
            }
        }
    }

    public void setMultiplier()
    {
        // typeMultiplier scales progress per curve: 1 for straight and left, about 1.117 for
        // right, 0.72149 for bridge ramps, and 3.6585 after a ramp. Example: a turnBack (0.777339)
        // takes about 1.29 times as long as a straight segment at the same speed.
        switch (animType)
        {
            case wayType.straight:
                typeMultiplier = 1;
                break;
            case wayType.bridgeRampUp:
                typeMultiplier = 0.72149f;
                break;
            case wayType.bridgeRampDown:
                typeMultiplier = 0.72149f;
                break;
            case wayType.bridgeRampDownStraight:
                typeMultiplier = 3.6585f;
                break;
            case wayType.left:
                typeMultiplier = 1;
                break;
            case wayType.right:
                typeMultiplier = straightMultiplier;
                break;
            case wayType.Station_toLeft:
                typeMultiplier = depotInLeft;
                break;
            case wayType.Station_toRight:
                typeMultiplier = depotInRight;
                break;
            case wayType.Station_fromLeft:
                typeMultiplier = depotOutLeft;
                break;
            case wayType.Station_fromRight:
                typeMultiplier = depotOutRight;
                break;
            case wayType.turnBack:
                typeMultiplier = turnBackMultiplier;
                break;
        }
    }
    public void calculateAnimation()
    {
        // Places the truck on its current curve at evaluationTime; Update calls it after every
        // change to animType or progress.
        switch (animType)//u onKTime transform position aktualni transformace podle casu
        {
            case wayType.straight:
                moveStraight();
                break;
            case wayType.left:
                moveLeft();
                break;
            case wayType.right:
                moveRight();
                break;
            case wayType.bridgeRampUp:
                moveRampUp();
                break;
            case wayType.bridgeRampDown:
                moveRampDownStraight();
                break;
            case wayType.bridgeRampDownStraight:
                afterRampStraight();
                break;
            case wayType.Station_fromLeft:
                depotMoveOutLeft();
                break;
            case wayType.Station_fromRight:
                depotMoveOutRight();
                break;
            case wayType.Station_toLeft:
                depotMoveInLeft();
                break;
            case wayType.Station_toRight:
                depotMoveInRight();
                break;
            case wayType.turnBack:
                moveBack();
                break;

        }
    }
    /// <summary>
    /// Station exit curves, one per rotation. Each adds the sampled curve offset to startPosition
    /// and takes the yaw from the curve. A rotation other than 0, 90, 180 or 270 leaves the truck
    /// where it is.
    /// </summary>
    public void moveOutLeft()
    {
        float currentRot;
        switch (rotation)
        {
            
            case 0:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_exitLeft.getPointInterpolated(evaluationTime, out currentRot);
                transform.eulerAngles = new Vector3(0, currentRot, 0);
                break;
            case 90:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_90_exitLeft.getPointInterpolated(evaluationTime, out currentRot);
                transform.eulerAngles = new Vector3(0, currentRot, 0);
                break;
            case 180:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_180_exitLeft.getPointInterpolated(evaluationTime, out currentRot);
                transform.eulerAngles = new Vector3(0, currentRot, 0);
                break;
            case 270:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_270_exitLeft.getPointInterpolated(evaluationTime, out currentRot);
                transform.eulerAngles = new Vector3(0, currentRot, 0);
                break;
        }
    }
    /// <summary>
    /// Same pattern as moveOutLeft, using the right-hand exit curves.
    /// </summary>
    public void moveOutRight()
    {
        float currentRot;
        switch (rotation)
        {
            
            case 0:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_exitRight.getPointInterpolated(evaluationTime, out currentRot);
                transform.eulerAngles = new Vector3(0, currentRot, 0);
                break;
            case 90:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_90_exitRight.getPointInterpolated(evaluationTime, out currentRot);
                transform.eulerAngles = new Vector3(0, currentRot, 0);
                break;
            case 180:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_180_exitRight.getPointInterpolated(evaluationTime, out currentRot);
                transform.eulerAngles = new Vector3(0, currentRot, 0);
                break;
            case 270:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_270_exitRight.getPointInterpolated(evaluationTime, out currentRot);
                transform.eulerAngles = new Vector3(0, currentRot, 0);
                break;
        }
    }

    /// <summary>
    /// Same pattern, using the narrow exit curves.
    /// </summary>
    public void moveOutStraight()
    {
        float currentRot;
        switch (rotation)
        {
            
            case 0:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_exitNarrow.getPointInterpolated(evaluationTime, out currentRot);
                transform.eulerAngles = new Vector3(0, currentRot, 0);
                break;
            case 90:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_90_exitNarrow.getPointInterpolated(evaluationTime, out currentRot);
                transform.eulerAngles = new Vector3(0, currentRot, 0);
                break;
            case 180:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_180_exitNarrow.getPointInterpolated(evaluationTime, out currentRot);
                transform.eulerAngles = new Vector3(0, currentRot, 0);
                break;
            case 270:
                transform.position = startPosition + CurveManager.instance.stanice_Inner_270_exitNarrow.getPointInterpolated(evaluationTime, out currentRot);
                transform.eulerAngles = new Vector3(0, currentRot, 0);
                break;
        }
    }
    /// <summary>
    /// Depot entry on the right for each of the four rotations, offset from startPosition
    /// (animStartA set in searchNextWay).
    /// </summary>
    public void depotMoveInRight()
    {
        float currentRot;
        switch (rotation)
        {

            case 0:
                transform.position = startPosition + CurveManager.instance.stanice_InRight0.getPointInterpolated(evaluationTime, out currentRot);
                transform.eulerAngles = new Vector3(0, currentRot, 0);
                break;
            case 90:
                transform.position = startPosition + CurveManager.instance.stanice_InRight90.getPointInterpolated(evaluationTime, out currentRot);
                transform.eulerAngles = new Vector3(0, currentRot, 0);
                break;
            case 180:
                transform.position = startPosition + CurveManager.instance.stanice_InRight180.getPointInterpolated(evaluationTime, out currentRot);
                transform.eulerAngles = new Vector3(0, currentRot, 0);
                break;
            case 270:
                transform.position = startPosition + CurveManager.instance.stanice_InRight270.getPointInterpolated(evaluationTime, out currentRot);
                transform.eulerAngles = new Vector3(0, currentRot, 0);
                break;
        }
    }
    /// <summary>
    /// Depot entry on the left, the mirror of depotMoveInRight.
    /// </summary>
    public void depotMoveInLeft()
    {
        float currentRot;
        switch (rotation)
        {

            case 0:
                transform.position = startPosition + CurveManager.instance.stanice_InLeft0.getPointInterpolated(evaluationTime, out currentRot);
                transform.eulerAngles = new Vector3(0, currentRot, 0);
                break;
            case 90:
                transform.position = startPosition + CurveManager.instance.stanice_InLeft90.getPointInterpolated(evaluationTime, out currentRot);
                transform.eulerAngles = new Vector3(0, currentRot, 0);
                break;
            case 180:
                transform.position = startPosition + CurveManager.instance.stanice_InLeft180.getPointInterpolated(evaluationTime, out currentRot);
                transform.eulerAngles = new Vector3(0, currentRot, 0);
                break;
            case 270:
                transform.position = startPosition + CurveManager.instance.stanice_InLeft270.getPointInterpolated(evaluationTime, out currentRot);
                transform.eulerAngles = new Vector3(0, currentRot, 0);
                break;
        }
    }
    /// <summary>
    /// Departure curve chosen by getInStation, starting from the position left by the entry curve.
    /// </summary>
    public void depotMoveOutLeft()
    {
        float currentRot;
        switch (rotation)
        {

            case 0:
                transform.position = startPosition + CurveManager.instance.stanice_OutLeft0.getPointInterpolated(evaluationTime, out currentRot);
                transform.eulerAngles = new Vector3(0, currentRot, 0);
                break;
            case 90:
                transform.position = startPosition + CurveManager.instance.stanice_OutLeft90.getPointInterpolated(evaluationTime, out currentRot);
                transform.eulerAngles = new Vector3(0, currentRot, 0);
                break;
            case 180:
                transform.position = startPosition + CurveManager.instance.stanice_OutLeft180.getPointInterpolated(evaluationTime, out currentRot);
                transform.eulerAngles = new Vector3(0, currentRot, 0);
                break;
            case 270:
                transform.position = startPosition + CurveManager.instance.stanice_OutLeft270.getPointInterpolated(evaluationTime, out currentRot);
                transform.eulerAngles = new Vector3(0, currentRot, 0);
                break;
        }
    }
    /// <summary>
    /// Right-hand departure, the mirror of depotMoveOutLeft.
    /// </summary>
    public void depotMoveOutRight()
    {
        float currentRot;
        switch (rotation)
        {

            case 0:
                transform.position = startPosition + CurveManager.instance.stanice_OutRight0.getPointInterpolated(evaluationTime, out currentRot);
                transform.eulerAngles = new Vector3(0, currentRot, 0);
                break;
            case 90:
                transform.position = startPosition + CurveManager.instance.stanice_OutRight90.getPointInterpolated(evaluationTime, out currentRot);
                transform.eulerAngles = new Vector3(0, currentRot, 0);
                break;
            case 180:
                transform.position = startPosition + CurveManager.instance.stanice_OutRight180.getPointInterpolated(evaluationTime, out currentRot);
                transform.eulerAngles = new Vector3(0, currentRot, 0);
                break;
            case 270:
                transform.position = startPosition + CurveManager.instance.stanice_OutRight270.getPointInterpolated(evaluationTime, out currentRot);
                transform.eulerAngles = new Vector3(0, currentRot, 0);
                break;
        }
    }
}
