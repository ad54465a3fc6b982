/*
 * Manages a bus stop: where it is placed, its three upgrade levels, its lanes, and the buses it
 * owns. A newly placed stop is checked in Start and the waitToRemoveHouses coroutine, then
 * charged. A stop rebuilt by instantiateStation skips the charge, and Start only tidies its lanes.
 * Buses live in the 15-slot buses array. Up to level lanes hold buses in linesOccupied, and the
 * rest wait in waitingList, or in the incoming queue if they are arriving. Whenever a lane frees
 * up, unlogBus hands it to the next eligible waiting bus, or else to a queued incoming bus.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class BusStation : Station {
	
	public Transform pivotTr;
	
	public GameObject level1;
	public GameObject level2;
	public GameObject level3;

	public BusScript[] buses;
	/// <summary>
	/// Indexed by lane; only the first level entries are read or filled, and null marks a free
	/// lane.
	/// </summary>
	public BusScript[] linesOccupied;
	/// <summary>
	/// Parking spots for waiting buses; parkBus and unlogBus index up to 3, so at least four
	/// transforms are needed.
	/// </summary>
	public Transform[] waitingQueueTransformsLvl1_2;
	public List<BusScript> waitingList = new List<BusScript>(3);

	public BusStation referenceBusStation;
	public Transform referenceTransformForGUI;

	public const float level1StartTime = 0.7f;
	public const float level2StartTime = 0.62f;
	public const float level3StartTime = 0.65f;

	/// <summary>
	/// Starting animation times for lanes 0, 1 and 2, used when unlogBus or addBus sends a bus out
	/// of a lane.
	/// </summary>
	public const float level1StartTime_I = 0.58f;
	public const float level2StartTime_I = 0.52f;
	public const float level3StartTime_I = 0.55f;

	/// <summary>
	/// Buses heading for this stop with no lane yet; unlogBus hands a freed lane to the front bus
	/// when no waiting bus qualifies.
	/// </summary>
	public Queue<BusScript> waitingListOfIncomingBuses = new Queue<BusScript>();

	/// <summary>
	/// Refund paid on removal: half of each price paid, floored, e.g. a price of 101 adds 50.
	/// </summary>
	public int returnMoney;

	public List<CityScript> connectedCities = new List<CityScript>();

	public RoadScript road;

	public bool loaded;
	public Transform animStartA;
	public bool invertedRoad;
	public Transform referenceRoadPosition;

	public const float maxBusDistance = 120f;

	void Start(){
		// A loaded stop first gives free lanes to incoming buses, then releases lanes whose bus is
		// more than about 1.22 units (square root of 1.5) away.
		if (loaded){
			if (waitingListOfIncomingBuses.Count > 0){
				for (int i = 0; i < level; i++){
					if (linesOccupied[i] == null){
						unlogBus(i);
					}
				}
			}
			for (int i = 0; i < level; i++){
				if (linesOccupied[i] != null && (linesOccupied[i].transform.position - transform.position).sqrMagnitude > 1.5f){
					unlogBus(i);
				}
			}
		} else {

			// A newly placed stop binds to the first revealed city within that city's level's
			// station distance, else it is destroyed.
			if (GameManager.instance.customMap != null && !GameManager.instance.customMap.verifyWater(transform.position)){
				Destroy(gameObject);
				return;// ------------ returns here
			}

			buses = new BusScript[15];
			for (int i = 0; i < GameManager.instance.cities.Count; i++){
				if (GameManager.instance.cities[i].revealed && 
				    Vector3.Distance(transform.position, GameManager.instance.cities[i].transform.position) <= GameManager.instance.stationDistances[GameManager.instance.cities[i].level]){
					city = GameManager.instance.cities[i];
					break;
				}
			}
			if (city == null){
				Destroy(gameObject);
				return;// -------------- returns here
			}
			// Checks the road midpoint against layer 12; a road from another object there replaces
			// this stop's own road, so the stop joins that road.
			Collider[] cols = Physics.OverlapSphere(road.midPoint.position, 0.1f, 1 << 12);
			for (int i = 0; i < cols.Length; i++){
				if (cols[i].transform.root != transform.root){
					DestroyImmediate(road.gameObject);
					road = cols[i].transform.root.gameObject.GetComponentInChildren<RoadScript>();
					if (road == null){
						DestroyImmediate(gameObject);
						MyMovementTycoon.builderInstance.deactivatePreview();
						return;// ------------ return here
					}
					road.station = this;
					chechkInvertion();
					break;
				}
			}
			// Payment and house locking happen in the coroutine, one frame later.
			StartCoroutine(waitToRemoveHouses());
		}
	}

	public void parkBus(BusScript bus){
		// Counts 0 to 3 put the bus on queue spot Count; from the fifth waiting bus on, it is
		// hidden until unlogBus moves it forward.
		switch(waitingList.Count){
		case 0:
			bus.transform.position = waitingQueueTransformsLvl1_2[waitingList.Count].position;
			bus.transform.rotation = waitingQueueTransformsLvl1_2[waitingList.Count].rotation;
			break;
		case 1:
			bus.transform.position = waitingQueueTransformsLvl1_2[waitingList.Count].position;
			bus.transform.rotation = waitingQueueTransformsLvl1_2[waitingList.Count].rotation;
			break;
		case 2:
			bus.transform.position = waitingQueueTransformsLvl1_2[waitingList.Count].position;
			bus.transform.rotation = waitingQueueTransformsLvl1_2[waitingList.Count].rotation;
			break;
		case 3:
			bus.transform.position = waitingQueueTransformsLvl1_2[waitingList.Count].position;
			bus.transform.rotation = waitingQueueTransformsLvl1_2[waitingList.Count].rotation;
			break;
		default:
			bus.gameObject.SetActive(false);
			break;
		}
		// The parked bus stops updating and its trigger sphere is off until unlogBus enables both
		// again.
		bus.targetIsHome = true;
		bus.sphereCol.enabled = false;
		bus.enabled = false;
		waitingList.Add(bus);
	}

	/// <summary>
	/// Rebuilds a saved level without charging. For level 3 it adds both upgrade capacities and
	/// both half-price refunds at once, because the level 2 step never ran.
	/// </summary>
	void SetLevelFromLoad(int newLevel){
		level1.SetActive(false);
		level  = newLevel;
		if (level == 2){
			level2.SetActive(true);
			level = 2;
			city.passangerCapacityBonusFromStations += GameManager.instance.busStationLevel2Capacity;
			returnMoney += Mathf.FloorToInt(GameManager.instance.priceofUpgradedBusStop * 0.5f);
		} else {
			level3.SetActive(true);
			level = 3;
			city.passangerCapacityBonusFromStations += GameManager.instance.busStationLevel2Capacity + GameManager.instance.busStationLevel3Capacity;
			city.updateLimits();
			returnMoney += Mathf.FloorToInt(GameManager.instance.priceofUpgradedBusStop * 0.5f) + Mathf.FloorToInt(GameManager.instance.priceofUpgradedBusStop2 * 0.5f);
		}
	}

	public void findConnectedCities(){
		connectedCities.Clear();
		// Rebuilds the list from scratch: every other revealed city with at least one bus stop
		// that the path search can reach from this stop's road.
		for (int i = 0; i < GameManager.instance.numberOfrevealedCities; i++){
			if ((GameManager.instance.citiesRevealed[i] != city) && 
			    (GameManager.instance.citiesRevealed[i].allBusStations.Count > 0) && 
			    (RoadStarBrute.searchPathFirst(road, GameManager.instance.citiesRevealed[i], false) != null)){
				connectedCities.Add(GameManager.instance.citiesRevealed[i]);
			}
		}
	}

	public void check(){
		// Same distance check as in Start, for releasing lanes whose bus has driven off.
		for (int i = 0; i < level; i++){
			if (linesOccupied[i] != null && (linesOccupied[i].transform.position - transform.position).sqrMagnitude > 1.5f){
				unlogBus(i);
			}
		}
	}

	/// <summary>
	/// Rebuilds a saved stop. loaded is set so that Start takes the tidy-up path instead of the
	/// placement and payment path. city is an index into citiesRevealed. The given tester replaces
	/// any locked quarters.
	/// </summary>
	public static BusStation instantiateStation(Vector3 position, Vector3 rotation, int level, int city, TesterScript tester){
		GameObject reference = (GameObject)Instantiate(GameManager.instance.busStop, position, Quaternion.Euler(rotation));
		BusStation station = reference.GetComponent<BusStation>();
		station.city = GameManager.instance.citiesRevealed[city];
		station.city.allBusStations.Add(station);
		station.city.allStations.Add(station);
		station.loaded = true;
		station.buses = new BusScript[15];
		station.returnMoney = Mathf.FloorToInt(GameManager.instance.priceofBasicBusStop * 0.5f);
		if (level != 1){
			station.SetLevelFromLoad(level);
		}

		if (tester){
			station.lockedQuarters.Clear();
			station.lockedQuarters.Add(tester);
			tester.lockZoneFromSave();
		}
		return station;
	}


	public void replaceRoad(RoadScript newRoad){
		// The old road is destroyed at once, so that only the new road keeps a station link to
		// this stop.
		DestroyImmediate(road.gameObject);
		road = newRoad;
		road.station = this;
		chechkInvertion();
	}

	void chechkInvertion(){
		// Unity's Vector3 equality allows tiny differences, so small float drift still counts as
		// not inverted.
		invertedRoad = road.transform.position != referenceRoadPosition.position;
	}

	/// <summary>
	/// Fills the lane fromLane. The first pass finds the first waiting bus that has a target, or
	/// that has a slot above 4 whose pair slot (index % 5) has one. The buses after it each move up
	/// one parking spot. Example: waitingList holds A (slot 2, no target) and B (target); freeing
	/// lane 1 picks B at index 1 and removes it.
	/// </summary>
	public void unlogBus(int fromLane){
		bool canAdd = waitingList.Count > 0;
		int index = -1;
		if (canAdd){
			canAdd = false;
			for (int i = 0; i < waitingList.Count; i++){
				if (canAdd){
					if (i <= 4){
						waitingList[i].transform.position = waitingQueueTransformsLvl1_2[i - 1].position;
						waitingList[i].transform.rotation = waitingQueueTransformsLvl1_2[i - 1].rotation;
						// The bus at list index 4 was hidden by parkBus and now becomes visible as
						// it moves into spot 3.
						if (i >= 4){
							waitingList[i].gameObject.SetActive(true);
						}
					}
				} else {
					if (waitingList[i].targetCity != null){
						index = i;
						canAdd = true;
					} else {
						if (waitingList[i].indexInStation > 4){
							BusScript pairReference = buses[waitingList[i].indexInStation % 5];
							if (pairReference.targetCity != null){
								waitingList[i].targetCity = pairReference.targetCity;
								// A bus that takes its pair's target starts with an empty load.
								waitingList[i].passangersOnBoard = 0;
								index = i;
								canAdd = true;
							}
						}
					}
				}
			}
		}
		if (canAdd){
			BusScript busReference = waitingList[index];
			if (waitingList.Count > 4){
				// With more than four buses waiting, the chosen bus may be one that was hidden.
				busReference.gameObject.SetActive(true);
			}
			waitingList.RemoveAt(index);
			linesOccupied[fromLane] = busReference;
			busReference.parkLine = fromLane;
			busReference.enabled = true;
			busReference.sphereCol.enabled = true;
			switch(fromLane){
			case 0:
				busReference.animType = CarScript.wayType.Station_fromRight_1;
				busReference.evaluationTime = level1StartTime_I;
				break;
			case 1:
				busReference.animType = CarScript.wayType.Station_fromRight_2;
				busReference.evaluationTime = level2StartTime_I;
				break;
			case 2:
				busReference.animType = CarScript.wayType.Station_fromRight_3;
				busReference.evaluationTime = level3StartTime_I;
				break;
			}
			busReference.startPosition = animStartA.transform.position;
			busReference.setMultiplier();
			// Keeps the yaw in whole degrees and non-negative for calculateAnimation.
			busReference.rotation = (int)transform.eulerAngles.y;
			if (busReference.rotation < 0){
				busReference.rotation += 360;
			}
			busReference.calculateAnimation();
			// Slots 10 to 14 copy the target of slot index minus 10, and 5 to 9 that of index
			// minus 5, e.g. 12 copies from 2.
			if (busReference.indexInStation >= 10){
				busReference.targetCity = buses[busReference.indexInStation - 10].targetCity;
			} else {
				if (busReference.indexInStation >= 5){
					busReference.targetCity = buses[busReference.indexInStation - 5].targetCity;
				}
			}
			busReference.prepareToRide();
		} else {
			// With no eligible waiting bus, the lane goes to the oldest incoming bus, or is marked
			// free.
			if (waitingListOfIncomingBuses.Count > 0){
				BusScript busFromQueue = waitingListOfIncomingBuses.Dequeue();
				linesOccupied[fromLane] = busFromQueue;
				busFromQueue.parkLine = fromLane;
				busFromQueue.restartToStation();
			} else {
				linesOccupied[fromLane] = null;
			}
		}
	}

	public void unlogBus(BusScript busCheck){
		// Searches by lanes, not level, for the lane this bus holds, and frees only the first
		// match.
		for (int i = 0; i < lanes; i++){
			if (linesOccupied[i] == busCheck){
				unlogBus(i);
				break;
			}
		}
	}

	public bool Upgrade(){
		// Level 1 goes to 2, and any other level goes to 3. The upgrade needs enough money; false
		// means nothing changed.
		if (level == 1){
			if (GameManager.money >= GameManager.instance.priceofUpgradedBusStop){
				level2.SetActive(true);
				level1.SetActive(false);
				level = 2;
				city.passangerCapacityBonusFromStations += GameManager.instance.busStationLevel2Capacity;
				city.updateLimits();
				GUI_Tycoon.instance.pay(GameManager.instance.priceofUpgradedBusStop);
				returnMoney += Mathf.FloorToInt(GameManager.instance.priceofUpgradedBusStop * 0.5f);
				DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, GameManager.instance.priceofUpgradedBusStop, DataStorage.kindOfSource.other);
				// The new lane (index 1 or 2) is filled at once: by unlogBus's pick if some
				// waiting bus has a target, otherwise by an incoming bus.
				if (waitingList.Count > 0 || waitingListOfIncomingBuses.Count > 0){
					for (int i = 0; i < waitingList.Count; i++){
						if (waitingList[i].targetCity != null){
							unlogBus(1);
							return true;
						}
					}
					if (waitingListOfIncomingBuses.Count > 0){
						unlogBus(1);
					}
				}
				return true;
			}
		} else {
			if (GameManager.money >= GameManager.instance.priceofUpgradedBusStop2){
				level3.SetActive(true);
				level2.SetActive(false);
				level = 3;
				city.passangerCapacityBonusFromStations += GameManager.instance.busStationLevel3Capacity;
				city.updateLimits();
				GUI_Tycoon.instance.pay(GameManager.instance.priceofUpgradedBusStop2);
				returnMoney += Mathf.FloorToInt(GameManager.instance.priceofUpgradedBusStop2 * 0.5f);
				DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, GameManager.instance.priceofUpgradedBusStop2, DataStorage.kindOfSource.other);
				if (waitingList.Count > 0 || waitingListOfIncomingBuses.Count > 0){
					for (int i = 0; i < waitingList.Count; i++){
						if (waitingList[i].targetCity != null){
							unlogBus(2);
							return true;
						}
					}
					if (waitingListOfIncomingBuses.Count > 0){
						unlogBus(2);
					}
				}
				return true;
			}
		}
		return false;
	}

	IEnumerator waitToRemoveHouses(){
		// Waits one frame before running the overlap test below.
		yield return null;
		bool canDestroy = true;

		Collider[] col = Physics.OverlapSphere(pivotTr.position, 0.4f, mask);
		for (int i = 0; i < col.Length; i++){
			// A town hall under the pivot cancels the placement, with no charge.
			if (col[i].CompareTag("TownHall")){
				Destroy(gameObject);
				canDestroy = false;
				break;
			}
		}

		if (canDestroy){
			for (int i = 0; i < col.Length; i++){
				// Each house collider (layer 9) in range locks its zone in the parent
				// TesterScript, and each tester is recorded once so RemoveStation can unlock it.
				if (col[i] && col[i].gameObject.layer == 9){
					TesterScript testerReference = col[i].transform.parent.gameObject.GetComponent<TesterScript>();
					testerReference.lockZone(col[i].gameObject);
					if (!lockedQuarters.Contains(testerReference)){
						lockedQuarters.Add(testerReference);
					}
				}
			}
			city.passangerCapacityBonusFromStations += passangerCapacity;
			city.updateLimits();
			city.allStations.Add(this);
			city.allBusStations.Add(this);
			// Charges the builder's current price and keeps half of it as the refund.
			GUI_Tycoon.instance.pay(GameManager.instance.currentPrice);
			DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, GameManager.instance.currentPrice, DataStorage.kindOfSource.other);
			returnMoney += Mathf.FloorToInt(GameManager.instance.currentPrice * 0.5f);
		}
		// Runs whether the stop was kept or destroyed.
		MyMovementTycoon.builderInstance.deactivatePreview();
	}
	
	public override void RemoveStation(){
		// Undoes placement: unlocks houses, refunds returnMoney, and records the refund as a
		// negative purchase.
		for (int i = 0; i < lockedQuarters.Count; i++){
			lockedQuarters[i].unlockZones();
		}
		GUI_Tycoon.instance.earnMoney(returnMoney);
		DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, -returnMoney, DataStorage.kindOfSource.other);
		road.station = null;
		// A road shared with a depot is kept. If it is parented under this stop, it is detached so
		// that Destroy below does not take it too.
		if (road.depot == null){
			road.RemoveRoad();
		} else {
			if (road.transform.root == transform){
				road.transform.parent = null;
			}
		}
		// Every bus owned by this stop is recycled, whatever lane or queue it is in.
		for (int i = 0; i < buses.Length; i++){
			if (buses[i] != null){
				buses[i].recycleBus();
			}
		}
		city.allStations.Remove(this);
		city.allBusStations.Remove(this);
		city.passangerCapacityBonusFromStations -= passangerCapacity;
		city.updateLimits();
		Destroy(gameObject);
	}

	void OnMouseEnter(){
		GUI_Tycoon.instance.activateBusStationCanvas(this);
	}

	void OnMouseExit(){
		// A pinned canvas (hardActive) stays open after the cursor leaves.
		if (!GUI_Tycoon.instance.busStationCanvas.hardActive){
			GUI_Tycoon.instance.busStationCanvas.deactivate();
		}
		GUI_Tycoon.instance.tooltipGO.SetActive(false);
	}

	void OnMouseOver(){
		// A click while the canvas is showing pins it; releasing the button records the real time
		// in hardTime.
		if (Input.GetMouseButtonDown(0)){
			if (GUI_Tycoon.instance.busStationCanvas.activated){
				GUI_Tycoon.instance.busStationCanvas.hardActive = true;
			}
		}
		if (Input.GetMouseButtonUp(0)){
			if (GUI_Tycoon.instance.busStationCanvas.activated){
				GUI_Tycoon.instance.busStationCanvas.hardTime = Time.realtimeSinceStartup;
			}
		}
	}

	/// <summary>
	/// Claims the first free lane below level for bus and returns its index, or -1 if all are
	/// taken.
	/// </summary>
	public int getParkPermission(BusScript bus){
		for (int i = 0; i < level; i++){
			if (linesOccupied[i] == null){
				linesOccupied[i] = bus;
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Same claim as getParkPermission, but reports only success.
	/// </summary>
	public bool getFreeSpot(BusScript bus){
		for (int i = 0; i < level; i++){
			if (linesOccupied[i] == null){
				linesOccupied[i] = bus;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Spawns a bus of prefab A, B or C (busType 0 to 2) into slot position. It drives off at once
	/// only if position is at least 5, the pair slot position minus 5 has a target, and a lane is
	/// free; otherwise it waits. Always returns true.
	/// </summary>
	public bool addBus(int position, int busType){
		bool freePlace = false;
		if (position >= 5){
			if (buses[position - 5].targetCity){
				for (int i = 0; i < level; i++){
					if (linesOccupied[i] == null){
						freePlace = true;
					}
				}
			}
		}

		GameObject reference = null;
		switch(busType){
		case 0:
			if (freePlace){
				reference = Instantiate(GameManager.instance.BusA, transform.position, Quaternion.identity);
			} else {
				// With more than three buses waiting, the new bus spawns on spot 0 and is hidden
				// below, since it gets list index 4 or more.
				if (waitingList.Count > 3){
					reference = Instantiate(GameManager.instance.BusA, waitingQueueTransformsLvl1_2[0].position,
					                        waitingQueueTransformsLvl1_2[0].rotation);
				} else {
					reference = Instantiate(GameManager.instance.BusA, waitingQueueTransformsLvl1_2[waitingList.Count].position, 
					                                     waitingQueueTransformsLvl1_2[waitingList.Count].rotation);
				}
			}
			break;
		case 1:
			if (freePlace){
				reference = Instantiate(GameManager.instance.BusB, transform.position, Quaternion.identity);
			} else {
				if (waitingList.Count > 3){
					reference = Instantiate(GameManager.instance.BusB, waitingQueueTransformsLvl1_2[0].position,
					                        waitingQueueTransformsLvl1_2[0].rotation);
				} else {
					reference = Instantiate(GameManager.instance.BusB, waitingQueueTransformsLvl1_2[waitingList.Count].position, 
					                                     waitingQueueTransformsLvl1_2[waitingList.Count].rotation);
				}
			}
			break;
		case 2:
			if (freePlace){
				reference = Instantiate(GameManager.instance.BusC, transform.position, Quaternion.identity);
			} else {
				if (waitingList.Count > 3){
					reference = Instantiate(GameManager.instance.BusC, waitingQueueTransformsLvl1_2[0].position,
					                        waitingQueueTransformsLvl1_2[0].rotation);
				} else {
					reference = Instantiate(GameManager.instance.BusC, waitingQueueTransformsLvl1_2[waitingList.Count].position, 
					                                     waitingQueueTransformsLvl1_2[waitingList.Count].rotation);
				}
			}
			break;
		}

		BusScript busComponent =  reference.GetComponent<BusScript>();
		buses[position] = busComponent;
		busComponent.indexInStation = position;
		busComponent.homeStation = this;
		// freePlace is only true for slots 5 and up, so the else branch at 536 covers slots 5 to
		// 9.
		if (freePlace){
			for (int i = 0; i < level; i++){
				if (linesOccupied[i] == null){
					busComponent.parkLine = i;
					linesOccupied[i] = busComponent;
					break;
				}
			}
			switch(busComponent.parkLine){
			case 0:
				busComponent.animType = CarScript.wayType.Station_fromRight_1;
				busComponent.evaluationTime = level1StartTime_I;
				break;
			case 1:
				busComponent.animType = CarScript.wayType.Station_fromRight_2;
				busComponent.evaluationTime = level2StartTime_I;
				break;
			case 2:
				busComponent.animType = CarScript.wayType.Station_fromRight_3;
				busComponent.evaluationTime = level3StartTime_I;
				break;
			}
			busComponent.startPosition = animStartA.transform.position;
			busComponent.setMultiplier();
			busComponent.rotation = (int)transform.eulerAngles.y;
			if (busComponent.rotation < 0){
				busComponent.rotation += 360;
			}
			busComponent.calculateAnimation();
			if (position >= 10){
				if (buses[position - 10].targetCity){
					busComponent.targetCity = buses[position - 10].targetCity;
					busComponent.prepareToRide();
				}
			} else {
				busComponent.targetCity = buses[position - 5].targetCity;
				busComponent.prepareToRide();
			}
		} else {
			// Waiting buses in slots 5 and up still take their pair's target now, so that unlogBus
			// can pick them later.
			if (position >= 5){
				busComponent.targetCity = buses[position - 5].targetCity;
				busComponent.prepareToRide();
			}
			waitingList.Add(busComponent);
			busComponent.enabled = false;
			busComponent.sphereCol.enabled = false;
			if (waitingList.Count > 4){
				busComponent.gameObject.SetActive(false);
			}
		}
		return true;
	}
}
