/*
 * Runs a train station that must sit next to a city. When placed, Start checks the terrain and
 * picks a revealed city in range. One frame later waitToRemoveHouses either destroys the station
 * because a town hall is in the way, or clears roads, locks nearby quarter zones, registers with
 * the city and charges the build price. The pendingTrains array holds one train slot per lane:
 * getFreeLane hands slots to arriving trains, addVehicle buys a new train into a slot, and levelUp
 * and SetLevelFromLoad grow the lanes and capacity. RemoveStation refunds returnMoney and unhooks
 * the station from the junction network and the city.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StationScript : TrainStation
{
    /// <summary>
    /// Centres of the water check in Start and of the clearing spheres in waitToRemoveHouses;
    /// pivotTr2 is the second centre for both.
    /// </summary>
    [SerializeField] public Transform pivotTr;
    [SerializeField] public Transform pivotTr2;
    public int rotation;

    /// <summary>
    /// Lane 0 to 3 spawn points: addVehicle places new trains at their position and rotation, and
    /// rotateTrain reuses their Y headings for trains that did not start facing SpawnA.
    /// </summary>
    [SerializeField] public Transform SpawnA;
    [SerializeField] public Transform SpawnB;
    [SerializeField] public Transform SpawnC;
    [SerializeField] public Transform SpawnD;
    [SerializeField] public Transform lockerA;
    [SerializeField] public Transform lockerB;

    /// <summary>
    /// Counterparts of SpawnA to SpawnD, used by addVehicle when the station rail has only a
    /// SecondEnd, and by rotateTrain for trains whose original heading matches SpawnA.
    /// </summary>
    [SerializeField] public Transform SpawnAI;
    [SerializeField] public Transform SpawnBI;
    [SerializeField] public Transform SpawnCI;
    [SerializeField] public Transform SpawnDI;
    /// <summary>
    /// Per-lane stop values passed to TrainScript.initialize and returned through getFreeLane's
    /// targetStopTime; each lane uses the same value whichever spawn set it uses.
    /// </summary>
    [SerializeField] public float progressTimeA = 0.8166f;
    [SerializeField] public float progressTimeB = 0.8f;
    [SerializeField] public float progressTimeAI = 0.2f;
    [SerializeField] public float progressTimeBI = 0.22f;
    [SerializeField] public float progressTimeC = 0.8f;
    [SerializeField] public float progressTimeCI = 0.2f;
    [SerializeField] public float progressTimeD = 0.8f;
    [SerializeField] public float progressTimeDI = 0.2f;

    /// <summary>
    /// Refund paid out by RemoveStation; it gains half of each payment, floored (the build price,
    /// then each upgrade).
    /// </summary>
    public int returnMoney;

    /// <summary>
    /// Station models for each level; levelUp and SetLevelFromLoad hide the old one and show the
    /// new one.
    /// </summary>
    public GameObject level1;
    public GameObject level2;
    public GameObject level3;

    /// <summary>
    /// Added to railSwitch.allSwitches in both the new-station and the loaded path of Start.
    /// </summary>
    public railSwitch localSwitch;
    /// <summary>
    /// True for a station restored from a save; Start then skips the city search, clearing and
    /// charge.
    /// </summary>
    public bool loaded;
    /// <summary>
    /// Bitmask with only layer 9 set, the same layer waitToRemoveHouses treats as quarter zones.
    /// </summary>
    public const int layermaskQuarter = (1 << 9);
    private void Start()
    {
        // если загружаеться станция из сохранения 
        if (loaded)
        {
            railSwitch.allSwitches.Add(localSwitch);
            // Restarts a lane's train only when it is not yet on the station rail and has a cached
            // station rail, passing the lane index.
            for (int i = 0; i < pendingTrains.Length; i++)
            {
                if (pendingTrains[i] != null) {

                    if (pendingTrains[i].onThisRail != rail)
                    {
                        if (pendingTrains[i].stationRailCache != null)
                        {
                            pendingTrains[i].restartStation(i);
                        }
                    }

                   
                }
            }
            // The early return keeps a restored station from searching for a city, clearing ground
            // or being charged again.
            return;
        }
        if(GameManager.instance.customMap != null)//если работаем с готичискими локациями то проверяем не на воде ли станция
        {
            // If the station origin or either pivot fails verifyWater, the station is destroyed
            // before anything is charged or registered.
            if (
                !GameManager.instance.customMap.verifyWater(transform.position) ||
                 !GameManager.instance.customMap.verifyWater(pivotTr.position) ||
                  !GameManager.instance.customMap.verifyWater(pivotTr2.position))
            {
                Destroy(this.gameObject);
                return;
            }
        }
     
        //ищем рядом город
        for (int i = 0; i < GameManager.instance.cities.Count; i++)
        {
            // Cities are checked in list order, and the first revealed one whose distance is
            // within stationDistances for its level is taken, even if a later one is closer.
            if (GameManager.instance.cities[i].revealed)
            {
                if (Vector3.Distance(transform.position, GameManager.instance.cities[i].transform.position) <= GameManager.instance.stationDistances[GameManager.instance.cities[i].level])
                {

                    city = GameManager.instance.cities[i];
                    break;
                }
            }
        }
        //если города  рядом нет то уничтожить станцию
        if (city == null) { Destroy(this.gameObject); return; }
        // The lane slots must exist before any train asks for a lane.
        pendingTrains = new TrainScript[lanes];
        // The city joins the passenger network of the junction that this rail's junction links to.
        rail.junction.linkedJunction.ConnectedCities.Add(city);
        // The clearing, the registration with the city and the charge wait for the coroutine.
        StartCoroutine(waitToRemoveHouses());

        railSwitch.allSwitches.Add(localSwitch);

     
    }
   
    //проверка  джанкшенов  если противоположный датчик смежный без джанкшенов а противоположный занимает отдельный джанкшен
    //то подключить его к общей сети пассажиров
    private void AntibugCheck() {
        // Runs only when the station is missing from its linked junction's ConnectedStations. It
        // adds the station and its city, then looks outward along each end of the rail for the
        // nearest junction of a different network and connects to it.
        if (!rail.junction.linkedJunction.ConnectedStations.Contains(this)) {
            print("HolyMoly");
            rail.junction.linkedJunction.ConnectedCities.Add(city);
            rail.junction.linkedJunction.ConnectedStations.Add(this);
            RailJunction mainStation = null;
            RailJunction otherStation = null;
            railScript_Tycoon mainStationRail = null;
            railScript_Tycoon otherStationRail = null;
            // Each walk stops at a dead end (null), on coming back to the station rail, or after
            // 500 steps, so a looped track cannot hang it.
            var current = rail.FirstEnd;
            var last = rail;
            int maxCheck = 500;
            while (current != null && current != rail && maxCheck > 0)
            {
                if (current.isJunction)
                {

                    print($"Here {current.junction.linkedJunction.transform.position}  {current.transform.position}");
                    if (current.junction.linkedJunction != rail.junction.linkedJunction)
                    {
                        mainStation = current.junction;
                        mainStationRail = last;
                        break;
                    }
                }
                var neighbor = current;
                // Steps to the end of the current rail that is not the one just left, so the walk
                // keeps going in one direction.
                current = current.FirstEnd == last ? current.SecondEnd : current.FirstEnd;
                last = neighbor;
                maxCheck--;
            }

            current = rail.SecondEnd;
            last = rail;
            maxCheck = 500;
            while (current != null && current != rail && maxCheck > 0)
            {
                if (current.isJunction)
                {
                    print("Here");
                    if (current.junction.linkedJunction != rail.junction.linkedJunction)
                    {
                        // The second side stops at the first foreign junction, but keeps it only
                        // if the first side found nothing or found a different network, so the
                        // same network is not connected twice.
                        if (mainStation == null || (mainStation.linkedJunction != current.junction.linkedJunction))
                        {
                            otherStation = current.junction;
                            otherStationRail = last;
                        }
                        break;
                    }
                }
                var neighbor = current;
                current = current.FirstEnd == last ? current.SecondEnd : current.FirstEnd;
                last = neighbor;
                maxCheck--;
            }
            if(mainStation != null)
            {
                print($"{mainStation.linkedJunction.transform.position}  {rail.junction.linkedJunction.transform.position}");
                // Connects through the neighbour the walk arrived from, with the track distance
                // between that junction's rail and the station rail.
                rail.junction.connectJunctions(mainStation, rail.FirstEnd, mainStationRail, railScript_Tycoon.getDistance(mainStation.thisRail, mainStationRail, rail));
            }
            if (otherStation != null)
            {
                print($"{otherStation.linkedJunction.transform.position}  {rail.junction.linkedJunction.transform.position}");
                rail.junction.connectJunctions(otherStation, rail.SecondEnd, otherStationRail, railScript_Tycoon.getDistance(otherStation.thisRail, otherStationRail, rail));
            }
        }
    }

    //обновить функциб станции
    public override bool levelUp()
    {
        bool status = false;
        // Level 1 goes to 2 and level 2 goes to 3; any other level falls to default and returns
        // false without charging.
        switch (level)
        {
            case 1:

                // Needs strictly more money than the price: with a price of 600, a balance of 600
                // is refused.
                if (GameManager.money > GameManager.instance.priceOfUpgradedTrainStation)
                {
                    level1.SetActive(false);
                    level2.SetActive(true);
                    // The same capacity is added to the station and to the city's station bonus,
                    // which RemoveStation later subtracts as one sum.
                    city.passangerCapacityBonusFromStations += GameManager.instance.trainstationLevel2Capacity;
                    city.updateLimits();
                    passangerCapacity += GameManager.instance.trainstationLevel2Capacity;
                    level++;
                    GUI_Tycoon.instance.pay(GameManager.instance.priceOfUpgradedTrainStation);
                    DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, GameManager.instance.priceOfUpgradedTrainStation);
                    // Half the upgrade price, floored, is added to the refund: a price of 601 adds
                    // 300.
                    returnMoney += Mathf.FloorToInt(GameManager.instance.priceOfUpgradedTrainStation * 0.5f);
                    status = true;
                    // Each successful upgrade adds one lane slot and keeps the trains already in
                    // lanes.
                    addLane();
                }
                break;
            case 2:

                if (GameManager.money > GameManager.instance.priceOfUpgradedTrainStation2)
                {
                    level2.SetActive(false);
                    level3.SetActive(true);
                    level++;
                    city.passangerCapacityBonusFromStations += GameManager.instance.trainstationLevel3Capacity;
                    city.updateLimits();
                    passangerCapacity += GameManager.instance.trainstationLevel3Capacity;
                    GUI_Tycoon.instance.pay(GameManager.instance.priceOfUpgradedTrainStation2);
                    DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, GameManager.instance.priceOfUpgradedTrainStation2);
                    returnMoney += Mathf.FloorToInt(GameManager.instance.priceOfUpgradedTrainStation2 * 0.5f);
                    // checkStation is called only when a station reaches level 3, here and in
                    // SetLevelFromLoad.
                    GameManager.instance.checkStation();
                    status = true;
                    addLane();
                }
                break;
            default:


                break;
        }

        return status;

    }
    //выбор уровня станции при загрузке из сохранения
    public void SetLevelFromLoad(int toLevel)
    {
        // Rebuilds the level state without charging. It reads city, so the city must already be
        // set, and it replaces pendingTrains, so it must run before lanes are filled.
        level1.SetActive(false);
        if (toLevel == 2)
        {
            level = 2;
            level2.SetActive(true);
            returnMoney += Mathf.FloorToInt(GameManager.instance.priceOfUpgradedTrainStation * 0.5f);
            passangerCapacity += GameManager.instance.trainstationLevel2Capacity;
            city.passangerCapacityBonusFromStations += GameManager.instance.trainstationLevel2Capacity;
            city.updateLimits();
            // Level 2 means three lanes, so getFreeLane can use index 2.
            lanes = 3;
            pendingTrains = new TrainScript[lanes];
        }
        else
        {
            // Any toLevel other than 2, level 1 included, is treated as level 3.
            level3.SetActive(true);
            // Adds both upgrades' refunds and capacities at once, matching what two levelUp calls
            // would have added.
            returnMoney += Mathf.FloorToInt(GameManager.instance.priceOfUpgradedTrainStation * 0.5f) + Mathf.FloorToInt(GameManager.instance.priceOfUpgradedTrainStation2 * 0.5f);
            passangerCapacity += GameManager.instance.trainstationLevel2Capacity + GameManager.instance.trainstationLevel3Capacity;
            city.passangerCapacityBonusFromStations += GameManager.instance.trainstationLevel2Capacity + GameManager.instance.trainstationLevel3Capacity;
            city.updateLimits();
            level = 3;
            lanes = 4;
            pendingTrains = new TrainScript[lanes];
            GameManager.instance.checkStation();
        }
    }
    //добавление полос для приема пассажиров
    void addLane()
    {
        // Grows the slot array by one; old trains keep their indices, and the new last slot starts
        // empty.
        lanes++;
        TrainScript[] train = pendingTrains;
        pendingTrains = new TrainScript[lanes];
        for (int i = 0; i < train.Length; i++)
        {
            pendingTrains[i] = train[i];
        }
    }
    IEnumerator waitToRemoveHouses()
    {
        //чистим сферой колиберов в размере нулевых спавнов станции выравнивая  окружающий ландшафт и ганяем проверки есть ли жилые здания в радиусе спавна верхней и нижней полосы 
        yield return null;
        // Runs one frame after Start. Any collider tagged TownHall in either sphere destroys the
        // station before anything is cleared or charged.
        bool canDestroy = true;
        // The first sphere is kept in col because the clearing loops below reuse its results.
        Collider[] col = Physics.OverlapSphere(pivotTr.position, 0.4f, mask);
        Collider[] col2 = null;

        for (int i = 0; i < col.Length; i++)
        {
            if (col[i].CompareTag("TownHall"))
            {
                Destroy(this.gameObject);
                canDestroy = false;
                break;
            }
        }

        if (canDestroy)
        {
            // The second sphere is only queried when the first found no town hall.
            col2 = Physics.OverlapSphere(pivotTr2.position, 0.4f, mask);
            for (int i = 0; i < col2.Length; i++)
            {
                if (col2[i].CompareTag("TownHall"))
                {
                    Destroy(this.gameObject);
                    canDestroy = false;
                    break;
                }
            }
        }

        if (canDestroy)
        {
            for (int i = 0; i < col.Length; i++)
            {
                // Skips colliders Unity reports as destroyed.
                if (col[i])
                {
                    // Layer 12 colliders are handled as roads and removed; layer 9 colliders lock
                    // a zone of the TesterScript on their parent.
                    if (col[i].gameObject.layer == 12)
                    {
                        col[i].gameObject.GetComponent<RoadScript>().RemoveRoad();

                    }
                    else if (col[i].gameObject.layer == 9)
                    {
                        TesterScript tests = col[i].transform.parent.gameObject.GetComponent<TesterScript>();
                        tests.lockZone(col[i].gameObject);
                        // lockedQuarters holds each TesterScript once, so RemoveStation unlocks it
                        // once.
                        if (!lockedQuarters.Contains(tests))
                        {
                            lockedQuarters.Add(tests);
                        }
                    }
                }
            }

            for (int i = 0; i < col2.Length; i++)
            {
                if (col2[i])
                {
                    if (col2[i].gameObject.layer == 12)
                    {
                        col2[i].gameObject.GetComponent<RoadScript>().RemoveRoad();

                    }
                    else if (col2[i].gameObject.layer == 9)
                    {
                        TesterScript tests = col2[i].transform.parent.gameObject.GetComponent<TesterScript>();
                        tests.lockZone(col2[i].gameObject);
                        if (!lockedQuarters.Contains(tests))
                        {
                            lockedQuarters.Add(tests);
                        }

                    }
                }
            }

            // The locker spheres only hit layer 9 and take the TesterScript from the hierarchy
            // root instead of the parent.
            col = Physics.OverlapSphere(lockerA.position, 0.4f, layermaskQuarter);

            for (int i = 0; i < col.Length; i++)
            {
                TesterScript tests = col[i].transform.root.gameObject.GetComponent<TesterScript>();
                tests.lockZone(col[i].gameObject);
                if (!lockedQuarters.Contains(tests))
                {
                    lockedQuarters.Add(tests);
                }
            }
            col = Physics.OverlapSphere(lockerB.position, 0.4f, layermaskQuarter);

            for (int i = 0; i < col.Length; i++)
            {
                TesterScript tests = col[i].transform.root.gameObject.GetComponent<TesterScript>();
                tests.lockZone(col[i].gameObject);
                if (!lockedQuarters.Contains(tests))
                {
                    lockedQuarters.Add(tests);
                }
            }
            // Registration with the city and the charge happen only on this success path.
            city.passangerCapacityBonusFromStations += passangerCapacity;
            city.updateLimits();
            city.allStations.Add(this);
            city.allTrainStations.Add(this);
            GUI_Tycoon.instance.pay(GameManager.instance.currentPrice);
            DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, GameManager.instance.currentPrice);
            // The refund starts at half the build price, floored: 1000 gives 500 and 999 gives
            // 499.
            returnMoney = Mathf.FloorToInt(GameManager.instance.currentPrice * 0.5f);
        }

        // The builder preview is turned off whether the station stayed or was destroyed.
        MyMovementTycoon.builderInstance.deactivatePreview();
    }


    //переключение позиции для поезда
    public override void rotateTrain(int lane, TrainScript train)
    {
        // The absolute Y difference is taken modulo 360 with a 10 degree margin: a train spawned
        // at 90 with SpawnA at 90 gives 0, so it gets the SpawnAI-set heading, and any other
        // heading gets the SpawnA-set one.
        if (Mathf.Abs(train.OriginalRotation.y - SpawnA.eulerAngles.y) % 360 < 10)// если поезд находиться на первом джанкшене или в начальной станции
        {
            // A lane outside 0 to 3 matches no case and leaves the train as it is.
            switch (lane)
            {
                case 0:
                    train.initialize(progressTimeA, SpawnAI.eulerAngles);
                    break;
                case 1:
                    train.initialize(progressTimeB, SpawnBI.eulerAngles);
                    break;
                case 2:
                    train.initialize(progressTimeC, SpawnCI.eulerAngles);
                    break;
                case 3:
                    train.initialize(progressTimeD, SpawnDI.eulerAngles);
                    break;
            }
        }
        else // тот же поезд возвращаеться со второго джанкшена
        {
            switch (lane)
            {
                case 0:
                    train.initialize(progressTimeA, SpawnA.eulerAngles);
                    break;
                case 1:
                    train.initialize(progressTimeB, SpawnB.eulerAngles);
                    break;
                case 2:
                    train.initialize(progressTimeC, SpawnC.eulerAngles);
                    break;
                case 3:
                    train.initialize(progressTimeD, SpawnD.eulerAngles);
                    break;
            }
        }
    }


    /// <summary>
    /// The lane must be below pendingTrains.Length, or the array access throws.
    /// </summary>
    public override bool hasFreeSpaceForVehicle(int lane)
    {
        return pendingTrains[lane] == null;
    }

    public override TrainScript getTrainAtLane(int lane)
    {
        return pendingTrains[lane];
    }

    public override int getFreeLane(out float targetStopTime, TrainScript incomingTrain)
    {
        // A train that already holds a lane gets that lane and stop value back, so asking twice
        // does not take a second slot.
        if (incomingTrain == pendingTrains[0])
        {
            targetStopTime = progressTimeA;
            return 0;
        }
        if (incomingTrain == pendingTrains[1])
        {
            targetStopTime = progressTimeB;
            return 1;
        }
        // Lane 2 is checked only from level 2 and lane 3 only from level 3, even if the array is
        // larger.
        if (level >= 2)
        {
            if (incomingTrain == pendingTrains[2])
            {
                targetStopTime = progressTimeC;
                return 2;
            }
            if (level >= 3)
            {
                if (incomingTrain == pendingTrains[3])
                {
                    targetStopTime = progressTimeD;
                    return 3;
                }
            }
        }

        // Otherwise the lowest empty lane allowed by the level is reserved for this train.
        if (pendingTrains[0] == null)
        {
            targetStopTime = progressTimeA;
            pendingTrains[0] = incomingTrain;
            // The station panel is refreshed only when it is open on this station.
            if (GUI_Tycoon.instance.stationCanvas.activated && (GUI_Tycoon.instance.stationCanvas.activeStation == this as Station))
                GUI_Tycoon.instance.stationCanvas.updateTrainChanges();
            return 0;

        }
        if (pendingTrains[1] == null)
        {
            targetStopTime = progressTimeB;
            pendingTrains[1] = incomingTrain;
            if (GUI_Tycoon.instance.stationCanvas.activated && (GUI_Tycoon.instance.stationCanvas.activeStation == this as Station))
                GUI_Tycoon.instance.stationCanvas.updateTrainChanges();
            return 1;
        }

        if (level >= 2)
        {
            if (pendingTrains[2] == null)
            {
                targetStopTime = progressTimeC;
                pendingTrains[2] = incomingTrain;

                if (GUI_Tycoon.instance.stationCanvas.activated && (GUI_Tycoon.instance.stationCanvas.activeStation == this as Station))
                    GUI_Tycoon.instance.stationCanvas.updateTrainChanges();
                return 2;
            }
            if (level == 3)
            {
                if (pendingTrains[3] == null)
                {

                    targetStopTime = progressTimeD;
                    pendingTrains[3] = incomingTrain;
                    if (GUI_Tycoon.instance.stationCanvas.activated && (GUI_Tycoon.instance.stationCanvas.activeStation == this as Station))
                        GUI_Tycoon.instance.stationCanvas.updateTrainChanges();
                    return 3;
                }
            }
        }
        // -1 with a stop value of 0 means every lane allowed by the level is taken.
        targetStopTime = 0;
        return -1;
    }

    public override bool getFreeLaneCheck()
    {
        // Scans every slot regardless of level, unlike getFreeLane.
        for (int i = 0; i < pendingTrains.Length; i++)
        {
            if (pendingTrains[i] == null) return true;
        }
        return false;
    }


    //ганяет проверку к одному из полп для спавна 
    public override void addVehicle(int prefabIndex, int lane)
    {
        GameObject tempTrain = null;
        if (rail == null)
        {
            Debug.LogError("NoRailInStation");
        }
        // The lane chooses the spawn point and stop value; a lane outside 0 to 3 uses lane A's.
        Transform StartingPointTr;
        railScript_Tycoon StartNextRail;
        Vector3 StarterUp = rail.otherSide.position;
        Vector3 EndUp = rail.transform.position;

        float progressTime;
        switch (lane)
        {
            case 0:
                StartingPointTr = SpawnA;
                progressTime = progressTimeA;
                break;
            case 1:
                StartingPointTr = SpawnB;
                progressTime = progressTimeB;
                break;
            case 2:
                StartingPointTr = SpawnC;
                progressTime = progressTimeC;
                break;
            case 3:
                StartingPointTr = SpawnD;
                progressTime = progressTimeD;
                break;
            default:
                StartingPointTr = SpawnA;
                progressTime = progressTimeA;
                break;
        }

        // With a FirstEnd the train starts there. With only a SecondEnd the start and end points
        // swap and the SpawnAI-set point is used, keeping the lane's stop value. With neither end
        // the next rail is null.
        if (rail.FirstEnd != null)
        {
            StartNextRail = rail.FirstEnd;
        }
        else if (rail.SecondEnd != null)
        {
            StartNextRail = rail.SecondEnd;
            StarterUp = rail.transform.position;
            EndUp = rail.otherSide.position;
            switch (lane)
            {
                case 0:
                    StartingPointTr = SpawnAI;

                    break;
                case 1:
                    StartingPointTr = SpawnBI;

                    break;
                case 2:
                    StartingPointTr = SpawnCI;

                    break;
                case 3:
                    StartingPointTr = SpawnDI;

                    break;
            }
        }
        else
        {
            StartNextRail = null;
        }




        // prefabIndex 1 to 4 picks LocoA to LocoD and charges locoCost at index prefabIndex minus
        // 1; index 4 also takes one from SuperMachinesLeft.
        switch (prefabIndex)
        {
            case 1:
                tempTrain = Instantiate(GameManager.instance.LocoA, StartingPointTr.transform.position, StartingPointTr.transform.rotation);
                GUI_Tycoon.instance.pay(GameManager.instance.locoCost[0]);
                DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, GameManager.instance.locoCost[0]);
                break;
            case 2:
                tempTrain = Instantiate(GameManager.instance.LocoB, StartingPointTr.transform.position, StartingPointTr.transform.rotation);
                GUI_Tycoon.instance.pay(GameManager.instance.locoCost[1]);
                DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, GameManager.instance.locoCost[1]);
                break;
            case 3:
                tempTrain = Instantiate(GameManager.instance.LocoC, StartingPointTr.transform.position, StartingPointTr.transform.rotation);
                GUI_Tycoon.instance.pay(GameManager.instance.locoCost[2]);
                DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, GameManager.instance.locoCost[2]);
                break;
            case 4:
                tempTrain = Instantiate(GameManager.instance.LocoD, StartingPointTr.transform.position, StartingPointTr.transform.rotation);
                GUI_Tycoon.instance.pay(GameManager.instance.locoCost[3]);
                DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, GameManager.instance.locoCost[3]);
                GameManager.instance.SuperMachinesLeft--;
                break;
        }
        TrainScript temp = tempTrain.GetComponentInChildren<TrainScript>();
        // The train learns the station rail, where it goes next, its stop value and the two end
        // points, swapped for a SecondEnd start.
        temp.initialize(rail, StartNextRail, progressTime, StarterUp, EndUp);
        temp.stationRailNumber = lane; // запоминаем номер полосы поезда

        // The spawn heading is stored so rotateTrain can later tell which way the train started.
        temp.OriginalRotation = StartingPointTr.transform.eulerAngles;
        // A new route starts with only this station's city and its city type.
        temp.runThisRoute = new Routes();
        temp.runThisRoute.citiesOnRoute.Add(city);
        temp.runThisRoute.colorsOnRoute.Add(city.typeOfCity);
        temp.targetStation = this;
        temp.referenceStation = this;
        // The train takes its lane slot and is listed on the city.
        pendingTrains[lane] = temp;
        city.trainsOverThisCity.Add(temp);

    }


    public void turnTrain(int lane)
    {
    }

    private void OnMouseEnter()
    {
        // Hovering opens the station panel only when getNonDestroy allows it.
        if (MyMovementTycoon.builderInstance.getNonDestroy())
            GUI_Tycoon.instance.activateStationCanvas(this);
    }
    private void OnMouseExit()
    {
        // Leaving hides the panel unless a click pinned it with hardActive; the tooltip always
        // hides.
        if (!GUI_Tycoon.instance.stationCanvas.hardActive)
        {
            GUI_Tycoon.instance.stationCanvas.deactivate();
        }
        GUI_Tycoon.instance.tooltipGO.SetActive(false);
    }

    private void OnMouseOver()
    {
        // A left click while the panel is open pins it open.
        if (Input.GetMouseButtonDown(0) && GUI_Tycoon.instance.stationCanvas.activated && MyMovementTycoon.builderInstance.getNonDestroy())
        {
            GUI_Tycoon.instance.stationCanvas.hardActive = true;
        }
        if (Input.GetMouseButtonUp(0) && GUI_Tycoon.instance.busStationCanvas.activated)
        {
            GUI_Tycoon.instance.stationCanvas.hardTime = Time.realtimeSinceStartup;
        }

    }

    public override void RemoveStation()
    {
        // Does nothing while any lane holds a train.
        for (int i = 0; i < pendingTrains.Length; i++)
        {
            if (pendingTrains[i])
            {
                return; //если есть  поезда то удаления не выполняем
            }
        }
        // If this rail's junction links to another junction, the station leaves that junction's
        // network lists.
        if (rail.junction.linkedJunction != rail.junction) // если это вспомогательный джанкшен 
        {
            rail.junction.linkedJunction.ConnectedStations.Remove(this);
            rail.junction.linkedJunction.networkList.Remove(rail.junction);
            // The city stays connected if another station in that network serves it.
            bool cont = false;
            for (int i = 0; i < rail.junction.linkedJunction.ConnectedStations.Count; i++)
            {
                if (rail.junction.linkedJunction.ConnectedStations[i].city == city)
                {
                    cont = true;
                    break;
                }
            }
            if (!cont)
            {
                rail.junction.linkedJunction.ConnectedCities.Remove(city);
            }

        }
        else
        {
            // If this junction leads a network with other members, it removes itself and makes the
            // first remaining member the new lead for all of them.
            if (rail.junction.networkList.Count > 1) // если перед станцией была  артерия жд  то требуеться перекинуть ее в одну из веток
            {
                rail.junction.networkList.Remove(rail.junction);
                rail.junction.ConnectedStations.Remove(this);
                RailJunction newJunc = rail.junction.networkList[0];
                for (int i = 0; i < rail.junction.networkList.Count; i++)
                {
                    rail.junction.networkList[i].linkedJunction = newJunc;
                }
                bool cont = false;
                for (int i = 0; i < rail.junction.ConnectedStations.Count; i++)
                {
                    if (rail.junction.ConnectedStations[i].city == city)
                    {
                        cont = true;
                        break;
                    }
                }
                if (!cont)
                {
                    rail.junction.ConnectedCities.Remove(city);
                }
                // The new lead takes over the station, network and city lists after this station
                // and, if no other station serves it, its city are removed.
                newJunc.ConnectedStations = rail.junction.ConnectedStations;
                newJunc.networkList = rail.junction.networkList;
                newJunc.ConnectedCities = rail.junction.ConnectedCities;

            }
        }

        //снимаем блокировку кварталов и стираем участок на миникарте
        for (int i = 0; i < lockedQuarters.Count; i++)
        {
            lockedQuarters[i].unlockZones();
        }
        // The minimap area to clear is offset by rotated and rotation: rotated with rotation 2
        // adds (3,0,0), rotated otherwise adds one unit forward, unrotated with rotation 2 adds
        // nothing, and unrotated otherwise takes two units back.
        if (rail.rotated)
        {
            if (rail.rotation == 2)
            {
                minimapScript.instance.unpaintRail(rail.rotation, rail.transform.position + new Vector3(3, 0, 0), true);
            }
            else
            {
                minimapScript.instance.unpaintRail(rail.rotation, rail.transform.position + Vector3.forward, true);
            }
        }
        else
        {
            if (rail.rotation == 2)
            {
                minimapScript.instance.unpaintRail(rail.rotation, rail.transform.position, true);
            }
            else
            {
                minimapScript.instance.unpaintRail(rail.rotation, rail.transform.position - Vector3.forward * 2, true);
            }
        }

        // The refund is logged as a negative purchase. With a build price of 1000 and a level 2
        // upgrade of 600, the refund is 500 plus 300, or 800.
        GUI_Tycoon.instance.earnMoney(returnMoney);
        DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, -returnMoney);
        city.allStations.Remove(this);
        city.allTrainStations.Remove(this);
        city.passangerCapacityBonusFromStations -= passangerCapacity;
        city.updateLimits();
        Destroy(this.gameObject);
    }
}
