/*
 * Runs an airfield placed in a city. It checks where the airfield is placed, locks or clears what
 * lies under its footprint, and adds passenger capacity to the city for each level. A newly built
 * port goes through Start and then the waitToRemoveHouses coroutine, which pays for it and
 * registers it. A port restored from a save is made by instantiateStation, which sets loaded so
 * that Start returns at once. linesOccupied is shared by getLandingPermission, logoutPlane,
 * releasePlane and addPlane: planes bought with addPlane either take a free runway lane or join
 * waitingList, and releasePlane hands a freed lane to the first waiting plane that has a target
 * airport.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AirPort : MonoBehaviour {
	/// <summary>
	/// Registry of ports in play. The coroutine adds a port once its placement checks pass, and
	/// RemoveStation removes it.
	/// </summary>
	public static List<AirPort> allPorts = new List<AirPort>();
	public int level = 1;

	public GameObject level2, level3;

	public CityScript city;
	/// <summary>
	/// Ten slots indexed by the position argument of addPlane. RemoveStation scraps every non-null
	/// entry.
	/// </summary>
	public AirPlane[] planes;
	/// <summary>
	/// Owners of the zones locked under the footprint. Each one is unlocked when the port is
	/// removed.
	/// </summary>
	public List<TesterScript> lockedQuarters = new List<TesterScript>();

	public const int perLevelCapacity = 5;
	/// <summary>
	/// Passenger capacity added to the city per level. A level 3 port adds 3 × 2000 = 6000, and
	/// RemoveStation subtracts 2000 × level.
	/// </summary>
	public const int perLevelPassangerCapacity = 2000;

	/// <summary>
	/// On a custom map, these four points and ColliderCenterRef must all pass verifyWater, or the
	/// new port is destroyed.
	/// </summary>
	public Transform[] testWater;
	public Transform[] NavBalls;
	public Transform[] landingPoints, landingPointsB, landingPoints_N, landingPointsB_N;

	/// <summary>
	/// The plane holding each runway lane. Lane 0 uses landingPoints and the other lanes use
	/// landingPointsB. At levels 1 and 2, only the first `level` entries are scanned.
	/// </summary>
	public AirPlane[] linesOccupied;

	public const float maxInclination = 14f;


	/// <summary>
	/// Visible queue slots. Planes after the third in waitingList are hidden until they move up to
	/// the last slot.
	/// </summary>
	public Transform[] waitingPositions;

	public List<AirPlane> waitingList = new List<AirPlane>(3);

	/// <summary>
	/// Set by instantiateStation, so Start skips the placement checks and payment for a restored
	/// port.
	/// </summary>
	public bool loaded;
	/// <summary>
	/// Half extents of the footprint box that waitToRemoveHouses tests around ColliderCenterRef.
	/// </summary>
	public Vector3 colliderSize = new Vector3 (2.75f, 0.5f, 1.43f);
	public Transform ColliderCenterRef;

	void Start () {
		if (loaded) {
			return;
		}
		if (GameManager.instance.customMap != null) {
			if (!GameManager.instance.customMap.verifyWater (testWater[0].position) || !GameManager.instance.customMap.verifyWater (testWater[1].position) || !GameManager.instance.customMap.verifyWater (testWater[2].position) || !GameManager.instance.customMap.verifyWater (testWater[3].position) || !GameManager.instance.customMap.verifyWater (ColliderCenterRef.position)) {
				Destroy (gameObject);
				return;
			}
		}

		city = PlaneStation.lastCity;

		// Placing the port within 2 units of any of the city's stations cancels the build and
		// closes the builder preview.
		for (int i = 0; i < city.allStations.Count; i++) {
			if (Vector3.Distance(transform.position, city.allStations[i].transform.position) <= 2) {
				Destroy (gameObject);
				MyMovementTycoon.builderInstance.deactivatePreview ();
				return;
			}
		}
		planes = new AirPlane[10];
		// The coroutine waits one frame before it tests for overlaps.
		StartCoroutine (waitToRemoveHouses ());
	}
	/// <summary>
	/// Runway taken from a saved level above 3. -1 is the default, and it is also what a saved
	/// level of 3 gives.
	/// </summary>
	public int prelockedRunway = -1;

	void SetLevelFromLoad ()
	{
		level2.SetActive (true);
		level = 2;

		city.passangerCapacityBonusFromStations += perLevelPassangerCapacity;
		city.updateLimits ();
	}
	void SetLevelFromLoad3 (int lvl)
	{
		level2.SetActive (true);
		level3.SetActive (true);
		// Example: a saved level of 5 gives runway 1, 4 gives runway 0, and 3 gives -1.
		prelockedRunway = lvl - 4;
		level = 3;
		// Loaded ports skip the coroutine; instantiateStation adds level 1's bonus, this the levels above.
		city.passangerCapacityBonusFromStations += perLevelPassangerCapacity * 2;
		city.updateLimits ();
	}
	public static AirPort instantiateStation(Vector3 position, Vector3 rotation, int level, int city, List<TesterScript> testers)
	{
		GameObject loadedGO = Instantiate(GameManager.instance.airport, position, Quaternion.Euler(rotation)) as GameObject;
		AirPort port = loadedGO.GetComponent<AirPort>();

		port.city = GameManager.instance.citiesRevealed[city];
		port.city.airport = port;
		// Makes Start return at once, so this port is neither checked nor paid for again.
		port.loaded = true;
		port.planes = new AirPlane[10];
		port.city.passangerCapacityBonusFromStations += perLevelPassangerCapacity;

		// Any saved level other than 1 or 2 takes the level 3 path.
		if (level != 1) {
			if (level == 2) {
				port.SetLevelFromLoad ();
			} else {
				port.SetLevelFromLoad3 (level);
			}
		}

		port.lockedQuarters = testers;

		for (int i = 0; i < testers.Count; i++) {
			testers[i].lockZoneFromSave ();
		}

		return port;
	}

	public float lastLandingTime;
	public const float landingTimeIntervals = 6.5f;

	/// <summary>
	/// Returns the lane granted, or -1. At level 3, lane 0 is granted by time rather than by
	/// occupancy: one landing every 6.5 seconds, so a grant at time 10 blocks further grants until
	/// 16.5. At lower levels, the first empty lane among the first `level` is taken.
	/// </summary>
	public int getLandingPermission(AirPlane plane)
	{
		if (level == 3) {
			if (lastLandingTime < Time.time) {
				linesOccupied[0] = plane;
				lastLandingTime = Time.time + landingTimeIntervals;
				return 0;
			}
		} else {
			for (int i = 0; i < level; i++) {
				if (linesOccupied [i] == null) {
					linesOccupied [i] = plane;
					return i;
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// Clears the plane's lane only when releasePlane gives it to no waiting plane. At level 3,
	/// only lane 1 is released this way.
	/// </summary>
	public void logoutPlane (AirPlane plane)
	{
		if (level == 3) {
			if (linesOccupied [1] == plane && releasePlane (1)) {
				linesOccupied [1] = null;
			}
		} else {
			for (int i = 0; i < level; i++) {
				if (linesOccupied [i] == plane && releasePlane (i)) {
					linesOccupied [i] = null;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Returns true when the caller should clear the lane, because nothing is waiting or no waiting
	/// plane has a target airport. Returns false when a waiting plane has taken the lane.
	/// </summary>
	public bool releasePlane (int lane) {
		if (waitingList.Count == 0) {
			return true;
		}
		int index = 0;
		bool activated = false;
		for (int i = 0; i < waitingList.Count; i++) {
			// Destroyed planes leave null entries. Removing an entry and stepping i back keeps the
			// scan on the next element.
			if (waitingList [i] == null) {
				Debug.Log ("Removing the nonexisting plane at " + city.name);
				waitingList.RemoveAt (i);
				i--;
				continue;
			}
			// Planes behind the chosen one move up a slot. Example: with [A without a target, B,
			// C, D], B is chosen at index 1; C moves to slot 1, and D moves to slot 2 and is
			// shown. Once B is removed, [A, C, D] matches the slots.
			if (activated) {
				if (i <= 3) {
					waitingList[i].transform.position = waitingPositions [i - 1].position;
					waitingList [i].transform.rotation = waitingPositions [i - 1].rotation;
					if (i == 3) {
						waitingList[i].gameObject.SetActive (true);
					}
				}
			} else {
				// The first plane with a target airport is chosen. Planes without one keep their
				// place.
				if (waitingList[i].targetAirport != null) {
					index = i;
					activated = true;
				}
			}
		}
		// True here only when removing null entries emptied the list.
		if (waitingList.Count <= index) {
			return true;
		}
		AirPlane plane = waitingList [index];
		// If no plane had a target airport, index is still 0 and this check fails, so the lane is
		// left for the caller to clear.
		if (plane.targetAirport != null) {
			// Planes past the third were hidden while queued.
			if (index >= 3) {
				plane.gameObject.SetActive (true);
			}
			linesOccupied [lane] = plane;
			plane.enabled = true;
			Transform landing = lane == 0 ? landingPoints [0] : landingPointsB [0];
			plane.transform.position = landing.position;
			plane.transform.rotation = landing.rotation;
			plane.landingTrace = lane == 0 ? landingPoints [1].position : landingPointsB [1].position;
			plane.landingTrace2 = NavBalls [1].position;
			plane.callStart ();
			waitingList.RemoveAt (index);

			// On lane 0 the plane takes off on its schedule. On the other lanes it rolls off after
			// a delay.
			if (lane == 0) {
				plane.hasFlightShedule = true;
				plane.TakeOffFirst ();
				plane.prepareToFlight (true);
			} else {
				plane.rollOffWithDelay ();
			}

			return false;
		} else {
			return true;
		}
	}

	/// <summary>
	/// Buys a plane of aeroType (0 basic, 1 advanced) into slot position. Returns false only when
	/// money is short.
	/// </summary>
	public bool addPlane(int position, int aeroType)
	{
		int price = aeroType == 0 ? GameManager.instance.priceOfAeroplaneBasic : GameManager.instance.priceOfAeroplaneAdvanced;
		
		if (GameManager.money < price) {
			return false;
		}
		bool hasAirspace = false;
		// For position 5 or more, the plane in the slot five below must have a target airport.
		// Then, at level 3, lane 1 must be free; at lower levels, any of the first `level` lanes
		// must be free.
		if (position >= 5) {
			if (planes [position - 5].targetAirport) {
				if (level == 3) {
					hasAirspace = linesOccupied [1] == null;
				} else {
					for (int i = 0; i < level; i++) {
						if (linesOccupied [i] == null) {
							hasAirspace = true;
						}
					}
				}
			}
		}
		// Without airspace, the plane is queued disabled, with its rotors hidden.
		if (!hasAirspace) {
			GameObject newAero;
			switch (aeroType)
			{
				case 0:
				// Once three planes are waiting no slot is free, so the new plane spawns at slot 0
				// and is hidden below.
				if (waitingList.Count >= 3) {
					newAero = Instantiate(GameManager.instance.plane1, waitingPositions [0].position, waitingPositions[0].rotation) as GameObject;
				} else {
					newAero = Instantiate(GameManager.instance.plane1, waitingPositions [waitingList.Count].position, waitingPositions[waitingList.Count].rotation) as GameObject;
				}
					
					break;
				case 1:
				if (waitingList.Count >= 3) {
					newAero = Instantiate(GameManager.instance.plane2, waitingPositions [0].position, waitingPositions[0].rotation) as GameObject;
				} else {
					newAero = Instantiate(GameManager.instance.plane2, waitingPositions [waitingList.Count].position, waitingPositions[waitingList.Count].rotation) as GameObject;
				}
					break;
				default:
					newAero = null;
					break;
			}

			AirPlane plane = newAero.GetComponent<AirPlane> ();

			plane.homeAirport = this;

			plane.enabled = false;

			planes [position] = plane;
			plane.indexInAirport = position;

			for (int i = 0; i < plane.speedRotor.Length; i++) {
				plane.speedRotor [i].gameObject.SetActive (false);
			}
			waitingList.Add (plane);

			GUI_Tycoon.instance.pay (price);
			DataStorage.instance.addPayment (DataStorage.kindOfPayment.purchase, price, DataStorage.kindOfSource.other);

			// Only the first three queued planes are shown.
			if (waitingList.Count > 3) {
				plane.gameObject.SetActive (false);
			}
			return true;

		} else {
			// With airspace, the plane spawns enabled at the landing point of the first free lane
			// and takes that lane at once.
			for (int i = 0; i < level; i++) {
				if (linesOccupied [i] == null) {
					GameObject newAero;
					switch (aeroType) {
					case 0:
						Transform start = i == 0 ? landingPoints [0] : landingPointsB [0];
						newAero = Instantiate (GameManager.instance.plane1, start.position, start.rotation) as GameObject;
						break;
					case 1:
						start = i == 0 ? landingPoints [0] : landingPointsB [0];
						newAero = Instantiate (GameManager.instance.plane2, start.position, start.rotation) as GameObject;
						break;
					default:
						newAero = null;
						break;
					}

					AirPlane plane = newAero.GetComponent<AirPlane> ();
					plane.homeAirport = this;
					plane.landingTrace = i == 0 ? landingPoints [1].position : landingPointsB [1].position;
					plane.landingTrace2 = NavBalls [1].position;
					planes [position] = plane;
					plane.indexInAirport = position;
					linesOccupied [i] = plane;
					GUI_Tycoon.instance.pay (price);
					DataStorage.instance.addPayment (DataStorage.kindOfPayment.purchase, price, DataStorage.kindOfSource.other);
					return true;
				}
			}

			// Reached only when the loop above found no free lane. The plane is queued at the slot
			// after the last waiting one.
			GameObject newAeroPlane;
			switch (aeroType)
			{
				case 0:
					newAeroPlane = Instantiate(GameManager.instance.plane1, waitingPositions [waitingList.Count].position, waitingPositions[waitingList.Count].rotation) as GameObject;
					break;
				case 1:
					newAeroPlane = Instantiate(GameManager.instance.plane2, waitingPositions [waitingList.Count].position, waitingPositions[waitingList.Count].rotation) as GameObject;
					break;
				default:
					newAeroPlane = null;
					break;
			}

			AirPlane newAeroPlaneScript = newAeroPlane.GetComponent<AirPlane> ();

			newAeroPlaneScript.homeAirport = this;

			newAeroPlaneScript.enabled = false;

			planes [position] = newAeroPlaneScript;

			newAeroPlaneScript.indexInAirport = position;

			for (int i = 0; i < newAeroPlaneScript.speedRotor.Length; i++) {
				newAeroPlaneScript.speedRotor [i].gameObject.SetActive (false);
			}

			waitingList.Add (newAeroPlaneScript);

			GUI_Tycoon.instance.pay (price);
			DataStorage.instance.addPayment (DataStorage.kindOfPayment.purchase, price, DataStorage.kindOfSource.other);
			return true;
		}
	}
	
	/// <summary>
	/// Refund: level 1 gets 60% of the basic airfield price, and higher levels get 75% of the
	/// upgraded price. A price of 1000 gives 600 or 750. The refund is logged as a negative
	/// purchase.
	/// </summary>
	public void RemoveStation()
	{
		for (int i = 0; i < lockedQuarters.Count; i++) {
			lockedQuarters [i].unlockZones ();
		}

		if (level == 1) {
			int earningCashBackAeroplaneLv1 = (int)(GameManager.instance.priceOfBasicAirfield * 0.6f);
			GUI_Tycoon.instance.earnMoney (earningCashBackAeroplaneLv1);
			DataStorage.instance.addPayment (DataStorage.kindOfPayment.purchase, -earningCashBackAeroplaneLv1, DataStorage.kindOfSource.other);
		} else {
			int earningCashBackAeroplaneLv2 = (int)(GameManager.instance.priceOfUpgradedAirfield * 0.75f);
			GUI_Tycoon.instance.earnMoney (earningCashBackAeroplaneLv2);
			DataStorage.instance.addPayment (DataStorage.kindOfPayment.purchase, -earningCashBackAeroplaneLv2, DataStorage.kindOfSource.other);
		}

		for (int i = 0; i < planes.Length; i++) {
			if (planes[i] != null) {
				planes[i].scrap ();
			}
		}

		// Takes back the bonus of every level: 2000 × level.
		city.passangerCapacityBonusFromStations -= perLevelPassangerCapacity * level;
		city.updateLimits ();
		
		allPorts.Remove(this);
		city.airport = null;
		Destroy(gameObject);
	}

	/// <summary>
	/// Placement check for a newly built port, run one frame after Start.
	/// </summary>
	IEnumerator waitToRemoveHouses ()
	{
		yield return null;
		bool canDestroy = true;
		Collider[] col = Physics.OverlapBox (ColliderCenterRef.position, colliderSize, transform.rotation, 4609);
		for (int i = 0; i < col.Length; i++) {
			if (col [i]) {
				// Any town hall, mountain or tree in the footprint cancels the build.
				if (col[i].CompareTag ("TownHall") || col[i].CompareTag ("Mountain") || col[i].CompareTag ("Trees")) {
					Destroy (gameObject);
					canDestroy = false;
					break;
				}
			}
		}
		if (canDestroy) {
			for (int i = 0; i < col.Length; i++) {
				// Layer 9 colliders are zones of a TesterScript on their parent; each zone is
				// locked and its owner is recorded once. Layer 12 colliders have a RoadScript, and
				// that road is removed.
				if (col[i].gameObject.layer == 9) {
					TesterScript ts = col[i].transform.parent.gameObject.GetComponent<TesterScript> ();
					ts.lockZone(col[i].gameObject);
					if (!lockedQuarters.Contains(ts)) {
						lockedQuarters.Add (ts);
					}
				} else if (col[i].gameObject.layer == 12) {
					col[i].gameObject.GetComponent<RoadScript> ().RemoveRoad ();

				}
			}

			// Only a build that passes gets the level 1 bonus, becomes the city's airport, joins
			// allPorts and is paid for at the current price.
			city.passangerCapacityBonusFromStations += perLevelPassangerCapacity;
			city.updateLimits ();

			city.airport = this;
			allPorts.Add (this);

			GUI_Tycoon.instance.pay (GameManager.instance.currentPrice);
			DataStorage.instance.addPayment (DataStorage.kindOfPayment.purchase, GameManager.instance.currentPrice, DataStorage.kindOfSource.other);
		}
		// The preview closes whether or not the build was kept.
		MyMovementTycoon.builderInstance.deactivatePreview ();
	}

	/// <summary>
	/// Raises level 1 to 2, or any other level to 3, and shows that level's model. Adds one level's
	/// capacity and pays the upgraded price. Returns false, changing nothing, when money is short.
	/// </summary>
	public bool Upgrade()
	{
		if (GameManager.money >= GameManager.instance.priceOfUpgradedAirfield) {
			if (level == 1) {
				level2.SetActive (true);
				level = 2;
			} else {
				level3.SetActive (true);
				level = 3;
			}

			city.passangerCapacityBonusFromStations += perLevelPassangerCapacity;
			city.updateLimits ();

			GUI_Tycoon.instance.pay (GameManager.instance.priceOfUpgradedAirfield);
			DataStorage.instance.addPayment (DataStorage.kindOfPayment.purchase, GameManager.instance.priceOfUpgradedAirfield, DataStorage.kindOfSource.other);
			return true;
		}
		return false;
	}

	void OnMouseEnter()
	{
		GUI_Tycoon.instance.activatePlaneCanvas (this);
	}

	void OnMouseExit()
	{
		// A pinned canvas stays open after the cursor leaves.
		if (!GUI_Tycoon.instance.airfieldCanvas.hardActive) {
			GUI_Tycoon.instance.airfieldCanvas.deactivate();
		}
		GUI_Tycoon.instance.tooltipGO.SetActive (false);
	}

	void OnMouseOver () {
		// A click while the canvas is shown pins it.
		if (Input.GetMouseButtonDown (0)) {
			if (GUI_Tycoon.instance.airfieldCanvas.activated) {
				GUI_Tycoon.instance.airfieldCanvas.hardActive = true;
			}
		}
		if (Input.GetMouseButtonUp (0)) {
			if (GUI_Tycoon.instance.busStationCanvas.activated) {
				GUI_Tycoon.instance.airfieldCanvas.hardTime = Time.realtimeSinceStartup;
			}
		}
	}
}
